using UnityEngine;

/// <summary>
///     The server that a share code is loaded from.
/// </summary>
public enum ServerKind
{
    Production,
    Development,
    Testing,
    Local
}

/// <summary>
///     A saved pose: world position and rotation, and local scale.
/// </summary>
public struct Transform_t
{
    public Vector3 position;
    public Quaternion rotation;
    public Vector3 scale;
}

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
