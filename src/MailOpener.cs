using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Every click opens the support mail; the link check chooses between two constants that hold the
/// same address.
/// </summary>
public class MailOpener : MonoBehaviour, IPointerClickHandler
{
    const string MailUrl = "mailto:support@vendor.example";
    const string DefaultUrl = "mailto:support@vendor.example";

    /// <summary>
    /// The UI GameObject having the TextMesh Pro component.
    /// </summary>
    [SerializeField, Tooltip("The UI GameObject having the TextMesh Pro component.")]
    private TMP_Text text;

    /// <summary>
    /// Method from the UnityEngine.EventSystems.IPointerClickHandler interface.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Uses the mouse position with a null camera, which only suits a Screen Space Overlay
        // canvas.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, Input.mousePosition, null);

        //If the clicked link id is email_support then open the support mail
        if (linkIndex >= 0 && text.textInfo.linkInfo[linkIndex].GetLinkID() == "email_support")
        {
            Application.OpenURL(MailUrl);
        }
        else
        {
            Application.OpenURL(DefaultUrl); 
        }
    }
}
