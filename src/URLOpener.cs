/*
 * Opens the configured url through Unity's platform URL handler.
 */
using UnityEngine;

public class URLOpener : MonoBehaviour
{
    public string url;

    public void Open()
    {
        Application.OpenURL(url);
    }
}
