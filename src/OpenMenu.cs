/*
 * Slides a side menu in and out with LeanTween and cross-fades the open and close buttons. Open
 * and Close each start the menu slide and fade the visible button out. When the fade finishes,
 * OnMenuOpened or OnMenuClosed swaps which button is active and fades the other one in. ComboTab
 * is shown only while the menu is open.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///     Menu opening and closing animations
/// </summary>
public class OpenMenu : MonoBehaviour
{
    //Reference menu for animation
    public Transform menu;
    public GameObject openButton;
    public GameObject closeButton;
    public GameObject ComboTab;

    /// <summary>
    /// Starts in the closed state: only the open button is visible, and ComboTab is hidden.
    /// </summary>
    public void Start()
    {
        closeButton.SetActive(false);
        ComboTab.SetActive(false);
    }

    /// <summary>
    ///     Opens the side bar
    /// </summary>
    public void Open()
    {
        //open bar
        LeanTween.moveLocalX(menu.gameObject, 230f, 0.5f).setEaseOutExpo().delay = 0.2f;

        //Toggle opening/closing buttons
        var openImage = openButton.GetComponent<Image>();

        // The menu slides to x=230 over 0.5 s after a 0.2 s delay, while the open button fades
        // from 1 to 0 over 0.15 s. The swap in OnMenuOpened waits for that fade to end.
        LeanTween.value(openButton, 1f, 0f, 0.15f).setOnUpdate(val =>
        {
            var tempColor = openImage.color;
            tempColor.a = val;
            openImage.color = tempColor;
        }).setOnComplete(OnMenuOpened);
        ComboTab.SetActive(true);
    }

    public void Close()
    {
        LeanTween.moveLocalX(menu.gameObject, -20f, 0.5f).setEaseOutExpo().delay = 0.2f;

        //Toggle opening/closing buttons
        var closeImage = closeButton.GetComponent<Image>();

        // The same timings as Open, but the slide goes to x=-20 and the close button's image is
        // the one faded out before OnMenuClosed swaps the buttons.
        LeanTween.value(openButton, 1f, 0f, 0.15f).setOnUpdate(val =>
        {
            var tempColor = closeImage.color;
            tempColor.a = val;
            closeImage.color = tempColor;
        }).setOnComplete(OnMenuClosed);
        ComboTab.SetActive(false);
    }

    /// <summary>
    /// The close button becomes active and fades in from 0 to 1.
    /// </summary>
    private void OnMenuOpened()
    {
        openButton.SetActive(false);
        closeButton.SetActive(true);
        var closeImage = closeButton.GetComponent<Image>();
        LeanTween.value(openButton, 0f, 1f, 0.15f).setOnUpdate(val =>
        {
            var tempColor = closeImage.color;
            tempColor.a = val;
            closeImage.color = tempColor;
        });
    }

    /// <summary>
    /// The open button becomes active and fades in from 0 to 1.
    /// </summary>
    private void OnMenuClosed()
    {
        openButton.SetActive(true);
        closeButton.SetActive(false);
        var openImage = openButton.GetComponent<Image>();

        LeanTween.value(openButton, 0f, 1f, 0.15f).setOnUpdate(val =>
        {
            var tempColor = openImage.color;
            tempColor.a = val;
            openImage.color = tempColor;
        });
    }
}
