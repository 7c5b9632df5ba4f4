using UnityEngine;

/// <summary>
///     Keeps track of current state for loaded building information
/// </summary>
public class ViewerState
{
    public Config config;

    public string jsonFilename;
    public string jsonText;
    public string codeToLoad;

    public ServerKind serverKind;

    public Transform_t saveTransform;

    public Advertiser advertiser;

    public bool ARSupported;
    public bool ARLicensed;
    public bool Initialised;

    /// <summary>
    /// Parent under which ModelGenerator places the generated items.
    /// </summary>
    public GameObject rootObject;
}
