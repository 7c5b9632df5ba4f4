using UnityEngine;

/// <summary>
/// Slides the dialog in from below on enable and out on close. buttonBlocker blocks other input
/// while the dialog is open.
/// </summary>
public class DialogAnim : MonoBehaviour
{

    public Transform dialogBox;
    public GameObject buttonBlocker;
    //!! buttonBlocker must be a child of the LoadingScreenCanvas.Canvas !!

    private void OnEnable()
    {
        // Move the dialog off screen
        dialogBox.localPosition = new Vector2(0, -Screen.height);


        // move the container box to it's final home using Lean Tween.

        dialogBox.LeanMoveLocalY(0, 0.5f).setEaseOutExpo().delay = 0.1f;

        // then enable the units that should be disabled
        buttonBlocker.gameObject.SetActive(true);
    }

    public void CloseDialog()
    {
        dialogBox.LeanMoveLocalY(-Screen.height, 0.5f).setEaseInExpo().setOnComplete(OnComplete);
    }

    /// <summary>
    /// Runs after the slide-out, so the object is deactivated only once it is off screen.
    /// </summary>
    private void OnComplete()
    {
        this.gameObject.SetActive(false);
        buttonBlocker.SetActive(false);
    }
}
