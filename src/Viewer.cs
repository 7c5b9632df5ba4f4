/*
 * Sets up a model viewer: on its first start it checks whether AR is available, reads settings,
 * and takes a model from the command line, either as a JSON file or as a share code. All of this
 * is kept in a static state that outlives scene loads. Loading is deferred: Init and Load set the
 * update flag, and the next Update starts ILoader. ILoader either fetches JSON for a share code
 * through LoadCode, which then calls Load again, or builds the model through Loader. On a later
 * Start the saved root transform and environment are restored instead of loading again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Cysharp.Threading.Tasks;

using TMPro;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.XR.ARFoundation;

using static JsonModelConverter;

public class Viewer : MonoBehaviour
{
    /// <summary>
    /// Static so it survives scene changes; Start reads Initialised to tell a first launch from a
    /// later reload of this scene.
    /// </summary>
    private static readonly ViewerState State = new ViewerState();

    private static readonly string cHippoApiServer = "https://api.viewer.example";
    private static readonly string cHippoApiDevServer = "https://apidev.viewer.example";
    private static readonly string cHippoApiTestServer = "https://apitest.viewer.example";
    private static readonly string cHippoApiLocalServer = "http://localhost:59890";

    public GameObject rootObject;

    public GameObject loadingDialog;

    public GameObject errorBox;

    public GameObject codeBox;

    public GameObject ARButton;

    public ReflectionProbe reflectionProbe;

    /// <summary>
    /// Requests a load on the next frame; Update clears it before starting the loader, so each
    /// request starts one load.
    /// </summary>
    private bool update = false;

    void Start()
    {
        if (!State.Initialised)
        {
            // The root is kept across scene loads and stored in State, so later instances of this
            // component adopt it in place of their own field.
            DontDestroyOnLoad(rootObject);
            State.rootObject = rootObject;

            StartCoroutine(DoInit());

            // Set as soon as the coroutine starts, not when it finishes, so any later Start takes
            // the restore branch.
            State.Initialised = true;
        }
        else
        {
            rootObject = State.rootObject;

            SetSupportsAR(State.ARLicensed);
            rootObject.transform.SetPositionAndRotation(State.saveTransform.position, State.saveTransform.rotation);
            rootObject.transform.localScale = State.saveTransform.scale;

            rootObject.SetActive(true);

            CameraManager.instance.SetCamera (State.config.Environment.Camera.CameraToUnity(), (State.config.Environment.CameraRotation.CameraToLH()));
            LightingHandler.instance.SetSceneLighting(State.config.Environment.Lighting);

            reflectionProbe.RenderProbe();
        }
    }

    IEnumerator DoInit()
    {
        State.ARSupported = false;

        Debug.Log("Checking for AR");
        // After the check, ARSession.state tells Ready, NeedsInstall or Unsupported apart.
        yield return ARSession.CheckAvailability();

        if (ARSession.state == ARSessionState.NeedsInstall)
        {
            Debug.Log("Your device supports AR, but requires a software update.");
            yield return ARSession.Install();
        }

        // The state is read again after a possible install; if it is still NeedsInstall, the
        // update is treated as failed or declined.
        if (ARSession.state == ARSessionState.Ready)
        {
            Debug.Log("Your device supports AR!");
            State.ARSupported = true;
        }
        else
        {
            switch (ARSession.state)
            {
                case ARSessionState.Unsupported:
                    Debug.Log("Your device does not support AR."); break;
                case ARSessionState.NeedsInstall:
                    Debug.Log("The software update failed, or you declined the update."); break;
            }
        }

        // Applies the current licence flag again now that ARSupported is known.
        SetSupportsAR(State.ARLicensed);

        Init();
    }

    void Init()
    {
        update = false;

        // Needs a text asset named settings in Resources.
        var manifest = Resources.Load<TextAsset>("settings");
        State.config = Config.Load(manifest.text);
        AssetLoader.BaseUrl = State.config.BaseUrl;
		AssetLoader.IsMobile = Application.isMobilePlatform;

        State.advertiser = new Advertiser();
        State.advertiser.OnLoad += DoLoad;

        // A later argument of the same kind overwrites an earlier one. For example, -code=D:abc
        // stores D:abc, which ParseCode later sends to the development server as code abc.
        foreach(var arg in System.Environment.GetCommandLineArgs())
        {
            if (arg.StartsWith("-valmemexLoad="))
            {
                State.jsonFilename = arg["-valmemexLoad=".Length..];

                // An empty value after the prefix leaves nothing to read, so no file is opened.
                if (!string.IsNullOrEmpty(State.jsonFilename))
                    State.jsonText = File.ReadAllText(State.jsonFilename);
            }
            if (arg.StartsWith("-code="))
            {
                State.codeToLoad = arg["-code=".Length..];
            }
        }

        State.advertiser.Init();

        // With neither a code nor JSON, the code entry box is shown; otherwise the loading dialog
        // is shown until the model is built.
        if (string.IsNullOrEmpty(State.codeToLoad) && string.IsNullOrEmpty(State.jsonText))
            codeBox?.SetActive (true);
        else
            ShowLoading();

        update = true;
    }

    void Update()
    {
        if (update)
        {
            update = false;

            StartCoroutine(ILoader());
        }
    }

    private IEnumerator ILoader()
    {
        // A code takes precedence over JSON. LoadCode clears codeToLoad, so its call to Load leads
        // to Loader on the next pass.
        if (State.codeToLoad != null)
            yield return LoadCode(State.codeToLoad);
        else
            yield return Loader();
    }

    private async Task Loader()
    {
        if (string.IsNullOrEmpty(State.jsonText))
        {
            HideLoading();
            return;
        }

        JsonModel model;

        try
        {
            model = Read(State.jsonText);
        }
        catch (Exception e)
        {
            HideLoading();

            Debug.LogException(e);

            Error("Couldn't load model - json error");

            return;
        }

        try
        {
            // The model's own supportsAR flag becomes the AR licence.
            SetSupportsAR(model.properties.supportsAR);

            if (State.config != null)
            {
                foreach (var asset in State.config.Assets)
                {
                    // Entries are url or url:index, split at the first colon, with a default index
                    // of 1. For example, bundles/env:3 gives url bundles/env and index 3. Text
                    // after the colon that is not an integer makes TryParse set the index to 0.
                    int index = 1;
                    string url = asset;

                    if (asset.Contains(':'))
                    {
                        int.TryParse(asset[(asset.IndexOf(':') + 1)..], out index);
                        url = asset[..asset.IndexOf(':')];
                    }
                    // Bundles are awaited one after another, before any materials are generated.
                    await AssetLoader.LoadUnityAssetBundle (url, index);
                }
            }

            MaterialGenerator materials = new MaterialGenerator();
            // Materials are generated first so the model builder can be given them.
            await materials.GenerateMaterials(model);

            CameraManager.instance.SetCamera (State.config.Environment.Camera.CameraToUnity(), (State.config.Environment.CameraRotation.CameraToLH()));
            LightingHandler.instance.SetSceneLighting(State.config.Environment.Lighting);

            // Removes a scene object named StartupLight once the configured lighting is applied.
            var l = GameObject.Find("StartupLight");
            if (l != null)
            {
                Destroy(l);
            }

            ModelGenerator modelGenerator = new ModelGenerator();
            modelGenerator.GenerateModel (rootObject, model, materials);
        }
        catch (Exception e)
        {
            HideLoading();

            Debug.LogException(e);

            Error("Couldn't load model - builder error");

            return;
        }

        HideLoading();

        // Renders the probe again now that the model exists, so reflections include it.
        reflectionProbe.RenderProbe();
    }

    private void DoLoad(string json)
    {
        Load (json);
    }

    public void Load(string json)
    {
        ShowLoading();

        // Non-empty JSON replaces the stored text. Otherwise the file named on the command line is
        // read again; without either, the previous text is kept and built again.
        if (!string.IsNullOrEmpty(json))
            State.jsonText = json;
        else if (!string.IsNullOrEmpty(State.jsonFilename))
            State.jsonText = File.ReadAllText(State.jsonFilename);

        update = true;
    }

    public void Error(string error)
    {
        if (errorBox == null) return;

        // Searches inactive children too, because the box may still be hidden.
        errorBox.GetComponentInChildren<TMP_Text>(true).text = error;
        errorBox.SetActive(true);
    }

    public void ErrorOk()
    {
        if (errorBox == null) return;

        errorBox.SetActive(false);
    }

    public void ShowLoading()
    {
        if (loadingDialog == null) return;

        if (!loadingDialog.activeSelf) loadingDialog.SetActive(true);
    }

    public void HideLoading()
    {
        if (loadingDialog == null) return;

        if (loadingDialog.activeSelf) loadingDialog.SetActive(false);
    }

    /// <summary>
    /// Strips any server prefix from the code, requests that code's data, and on success passes the
    /// text to Load, which schedules Loader. Returns true on success, false on a failed request.
    /// </summary>
    public async Task<bool> LoadCode(string code, DialogAnim dialogToHide = null)
    {
        try
        {
            State.codeToLoad = null;

            ShowLoading();

            await UniTask.WaitForSeconds(0.1f, false);

            code = ParseCode(code);

            using UnityWebRequest www = UnityWebRequest.Get(GetServerPath() + "/api/v2/sharedAsset/" + code + "/data");

            await www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                // Give the dialog time to animate closed
                if (dialogToHide != null)
                {
                    // The dialog is closed only after a successful response, then one second
                    // passes before loading starts.
                    dialogToHide.CloseDialog();
                    await UniTask.WaitForSeconds(1f, false);
                }

                var response = www.downloadHandler.text;

                Load(response);

                return true;
            }
            else
            {
                Error("Couldnt load model: " + www.error);
                return false;
            }
        }
        catch (UnityWebRequestException ex)
        {
            HideLoading();

            // A 404 means the server doesn't know the code; any other status is shown as its
            // number.
            if (ex.ResponseCode == 404)
                Error("Invalid code");
            else
                Error("Couldnt load model: " + ex.ResponseCode);

            return false;
        }
    }

    public void SwitchToAR()
    {
        // Saves the root transform so Start can restore it when this scene runs again.
        State.saveTransform.position = rootObject.transform.position;
        State.saveTransform.rotation = rootObject.transform.rotation;
        State.saveTransform.scale = rootObject.transform.localScale;
        SceneManager.LoadScene("AR");
    }

    private void SetSupportsAR(bool supported)
    {
        State.ARLicensed = supported;

        // The AR button is shown only when the device supports AR and the model allows it.
        ARButton?.SetActive (State.ARSupported && State.ARLicensed);
    }

    /// <summary>
    /// Resets to production on every call. The case-insensitive prefix before the first colon picks
    /// the server, and the rest is joined back. For example, test:ab:cd gives Testing and ab:cd,
    /// while x:abc keeps production but still returns abc.
    /// </summary>
    private string ParseCode(string code)
    {
        State.serverKind = ServerKind.Production;

        if (code.Contains(':'))
        {
            var parts = code.Split (':');
            var appType = parts[0].ToUpper();
            code = string.Join (':', parts[1..]);

            if (appType == "D" || appType == "DEV")
                State.serverKind = ServerKind.Development;
            else if (appType == "T" || appType == "TEST")
                State.serverKind = ServerKind.Testing;
            else if (appType == "L" || appType == "LOCAL" || appType == "DEBUG")
                State.serverKind = ServerKind.Local;
        }

        return code;
    }

    private string GetServerPath()
    {
        switch (State.serverKind)
        {
            case ServerKind.Production: return cHippoApiServer;
            case ServerKind.Development: return cHippoApiDevServer;
            case ServerKind.Testing: return cHippoApiTestServer;
            case ServerKind.Local: return cHippoApiLocalServer;
        }
        // Reached only for a ServerKind value not listed above.
        return cHippoApiServer;
    }

    /// <summary>
    /// Starts from the first enabled renderer so that the default bounds at the origin are not
    /// merged in. With no renderers, or none enabled, zero-size bounds at the origin are returned.
    /// The second loop merges the first renderer again, which leaves the result unchanged.
    /// </summary>
    public static Bounds GetBounds (GameObject obj)
    {
        var bounds = new Bounds();
        var renderers = obj.GetComponentsInChildren<Renderer>();

        if (renderers.Length > 0)
        {
            foreach (var renderer in renderers)
            {
                if (renderer.enabled)
                {
                    bounds = renderer.bounds;
                    break;
                }
            }

            foreach (var renderer in renderers)
            {
                if (renderer.enabled)
                    bounds.Encapsulate(renderer.bounds);
            }
        }

        return bounds;
    }
}
