/*
 * At start, shows the application version in parentheses on the assigned text element, or logs a
 * warning when none is assigned.
 */
using UnityEngine;
using TMPro;

public class AppVersionDisplay : MonoBehaviour
{
    public TextMeshProUGUI versionText;

    void Start()
    {
        if (versionText != null)
        {
            versionText.text = "(" + Application.version + ")";
        }
        else
        {
            Debug.LogWarning("No UI Text element assigned for displaying version!");
        }
    }
}
