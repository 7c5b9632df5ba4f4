using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Cysharp.Threading.Tasks;
using System;

public class DesignCode : MonoBehaviour
{
    public TMP_InputField userInput;
    public Button EnterButton;
    public Button CancelButton;


    // The window to be closed.
    public DialogAnim closeWindow;

    // A publicly available viewer to render the stuff.
    public Viewer viewer;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Closes first and waits out the 0.5 s slide before loading, so the dialog animation is not
    /// interrupted.
    /// </summary>
    public async void EnterClicked()
    {
        // close the window and let the animation do its job.
        closeWindow.CloseDialog();
        await UniTask.WaitForSeconds(0.5f);

        // Is anything actually in the box?
        if (!string.IsNullOrEmpty (userInput.text))
        {
            // Then pass the 'user input' to the load method to render the stuff.
            await viewer.LoadCode(userInput.text, closeWindow);
        }
        else
        {
            closeWindow.CloseDialog();
        }
    }

    public async void CancelClicked()
    {
        closeWindow.CloseDialog();
        await UniTask.WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Shows the loading screen, pauses, then loads the "example" text resource. If that resource
    /// is missing, the cast result is null and .text throws.
    /// </summary>
    public async void DemoClicked()
    {
        closeWindow.CloseDialog();
        await UniTask.WaitForSeconds(0.5f);

        viewer?.ShowLoading();

        await UniTask.WaitForSeconds(1);

        // Now load an 'example', which in this case is an 'Asset', call it directly
        string image = ((TextAsset)await UnityEngine.Resources.LoadAsync<TextAsset>("example")).text;

        viewer?.Load(image);
    }
}
