/*
 * Loads Unity asset bundles from versioned, per-platform URLs and hands out named assets from
 * them, keeping two process-wide static caches. LoadUnityAssetBundle downloads a bundle once per
 * versioned path and records a map from each asset's bare file name to its full name inside the
 * bundle. GetUnityAsset then searches the loaded bundles through those maps and memoizes what it
 * finds under the requested name, so bundles must be loaded before their assets can be found.
 * AddUnityAsset puts objects straight into the asset cache, where they win over bundle contents,
 * and Clear unloads every bundle and empties both caches.
 */
using UnityEngine.Networking;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Text;
using Object = UnityEngine.Object;

// This class manages asset creation for a game. It manages caching, so asset instancing can be done.
// Internal asset bundles are specified with a "-Internal".
internal class AssetLoader
{
    /// <summary>
    /// Assets by requested name, compared case-insensitively; filled by GetUnityAsset and
    /// AddUnityAsset.
    /// </summary>
    private static readonly Dictionary<string, Object> _assetCache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keyed by the versioned bundle path; each entry holds the loaded bundle and a
    /// case-insensitive map from bare asset file name to the full name stored in the bundle.
    /// </summary>
    private static readonly Dictionary<string, Tuple<AssetBundle, Dictionary<string, string>>> _bundleCache = new Dictionary<string, Tuple<AssetBundle, Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);
    private static UnityWebCache _cache = new UnityWebCache();

    /// <summary>
    /// Prefix for relative bundle paths in AbsolutePath; while it is empty, relative paths are used
    /// as they are.
    /// </summary>
    public static string BaseUrl { get; set; } = string.Empty;
    /// <summary>
    /// Only consulted on WebGL, to choose between the mobile and desktop bundle builds.
    /// </summary>
    public static bool IsMobile { get; set; } = false;
   
    public static void Clear()
	{
        foreach (Tuple<AssetBundle, Dictionary<string, string>> bundle in _bundleCache.Values)
        {
            // Unload(true) also destroys objects already loaded from the bundle, so bundle assets
            // held in _assetCache are no longer usable, which is why that cache is emptied as
            // well.
            bundle.Item1.Unload(true);
        }

        _bundleCache.Clear();
        _assetCache.Clear();
    }

	public static async Task<bool> LoadUnityAssetBundle(string assetPath, int assetVersion)
    {
        // The asset version becomes a directory before the lowercased file name, e.g. relative
        // "models/Chair" with version 7 becomes "models/7/chair"; for an absolute URI only the
        // path part is rewritten, and a file URI keeps just that path.
        Uri assetUri = new Uri(assetPath, UriKind.RelativeOrAbsolute);
        if (assetUri.IsAbsoluteUri)
        {
            UriBuilder builder = new UriBuilder(assetUri);
            string filename = Path.GetFileName(assetUri.AbsolutePath).ToLower();
            string dirname = Path.GetDirectoryName(assetUri.AbsolutePath);
            builder.Path = string.Format("{0}/{1}/{2}", dirname, assetVersion, filename);
            if (assetUri.IsFile) assetPath = builder.Path; else assetPath = builder.Uri.ToString();
        }
        else
        {
            string filename = Path.GetFileName(assetPath).ToLower();
            string dirname = Path.GetDirectoryName(assetPath);
            assetPath = string.Format("{0}/{1}/{2}", dirname, assetVersion, filename);
        }
        // Because the key includes the version, asking for a new version loads a second bundle
        // instead of reusing the old one; repeating the same version returns true without
        // downloading.
        if (_bundleCache.ContainsKey(assetPath)) return true;

        // The platform name is appended as a suffix so each build target fetches its own bundle
        // file; any other platform fails with false.
        string platform;
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            platform = "Windows";
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
            platform = "iOS";
        else if (Application.platform == RuntimePlatform.Android)
            platform = "Android";
        else if (Application.platform == RuntimePlatform.WebGLPlayer)
            platform = (IsMobile) ? "WebGL_Mobile" : "WebGL_Desktop";
        else
        {
            Debug.LogError("Unknown platform " + Application.platform.ToString());
            return false;
        }

        AssetBundle bundle = null;

        Debug.Log("Load asset startTime " + DateTime.Now.ToString());
        // For example "models/7/chair" on Android becomes "models/7/chair.mat.Android", which is
        // then prefixed with BaseUrl because it is relative.
        string url = AbsolutePath(assetPath + ".mat." + platform);

        // When hash text is found next to the bundle, it is parsed into a Hash128 and passed to
        // GetAssetBundle, which lets Unity reuse a cached copy with that hash; without it the
        // bundle is requested with no version check.
        byte[] hashData = await _cache.OpenFileAsync(url + ".hash", false);
        Hash128? shash = null;
        UnityWebRequest uwr;
        if (hashData != null)
        {
            Debug.Log("Looking for " + url + " / " + Encoding.UTF8.GetString(hashData));
            shash = Hash128.Parse(Encoding.UTF8.GetString(hashData));
            uwr = UnityWebRequestAssetBundle.GetAssetBundle(url, (Hash128)shash);
        }
        else
        {
            Debug.Log("Looking for " + url + " / no hash");
            uwr = UnityWebRequestAssetBundle.GetAssetBundle(url);
        }
        if (uwr != null)
        {
            using var request = uwr;
            var operation = uwr.SendWebRequest();
            // Polls once per frame through UniTask until the request finishes.
            while (!operation.isDone)
                await Cysharp.Threading.Tasks.UniTask.Yield();

            // A failed download is logged and reported as false, and nothing is cached, so a later
            // call tries again.
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.Log("Asset bundle error " + uwr.error);
                return false;
            }
            
            bundle = DownloadHandlerAssetBundle.GetContent(uwr);
        }

        if (bundle == null)
        {
            Debug.Log("Asset bundle incorrect");
            return false;
        }

        Debug.Log("Load asset endTime " + DateTime.Now.ToString());

        // Keys drop directory and extension, e.g. "assets/props/chair.mat" is reached as "chair";
        // TryAdd keeps the first of two assets that share a bare name.
        Dictionary<string, string> assetMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach( var assetName in bundle.GetAllAssetNames())
        {
            assetMap.TryAdd(Path.GetFileNameWithoutExtension(assetName), assetName);
        }

        _bundleCache.Add(assetPath, new Tuple<AssetBundle, Dictionary<string, string>>(bundle, assetMap));

        return true;
    }

    public static async Task<T> GetUnityAsset<T>(string assetName) where T : Object
    {
        // A cached hit is cast to T, so asking for the same name as a different type throws
        // InvalidCastException.
        if (_assetCache.ContainsKey(assetName)) return (T)_assetCache[assetName];
        T asset = default;

        if (asset == null)
        {
            // Bundles are tried in dictionary order, and the first one that yields a non-null
            // asset wins.
            foreach (Tuple<AssetBundle, Dictionary<string, string>> forEachBundle in _bundleCache.Values)
            {
                AssetBundle bundle = forEachBundle.Item1;
                Dictionary<string, string> nMap = forEachBundle.Item2;
                string lookupName = assetName;

                if (!nMap.ContainsKey( lookupName ))
                {
                    // Both suffixes are nine characters long; when the exact name is absent,
                    // "Chair-Internal" is retried as "Chair".
                    if (lookupName.EndsWith("-Internal") || lookupName.EndsWith("-External"))
                    {
                        lookupName = lookupName[..^9];
                    }
                }
                if (nMap.ContainsKey(lookupName))
                {
                    var req = bundle.LoadAssetAsync<T>(nMap[lookupName]);
                    while (!req.isDone)
                        await Cysharp.Threading.Tasks.UniTask.Yield();
                    asset = (T)req.asset;
                    if (asset != null)
                    {
                        // Material resolution
                        if (asset is Material)
                        {
                            Material mat = asset as Material;
                            // Replaces the material's shader with one of the same name found at
                            // runtime, when one exists; otherwise the bundle's shader stays.
                            Shader internalShader = Shader.Find(mat.shader.name);
                            if (internalShader != null)
                            {
                                mat.shader = internalShader;
                            }
                        }
                        break;
                    }
                }
            }
        }
        // A failed lookup is not cached, so the next call searches again. An overlapping call
        // for the same name may have cached it meanwhile.
        if (asset != null)
            _assetCache[assetName] = asset;
        return asset;
    }

    /// <summary>
    /// The asset is keyed by its own name, and Dictionary.Add throws if that name, ignoring case,
    /// is already cached. Since GetUnityAsset checks this cache first, an added asset shadows any
    /// bundle asset with that name.
    /// </summary>
    public static void AddUnityAsset(Object asset)
	{
        _assetCache.Add(asset.name, asset);
    }

    /// <summary>
    /// Backslashes become slashes; paths with an http, https or file scheme, a drive letter such as
    /// "C:", or a leading "//" are kept, and others are joined to BaseUrl with one slash, e.g.
    /// BaseUrl "base" and "/models/7/chair.mat.iOS" give "base/models/7/chair.mat.iOS".
    /// </summary>
    private static string AbsolutePath(string url)
    {
        if (string.IsNullOrEmpty(url)) return "";
        url = url.Replace('\\', '/');
        if (
            url.StartsWith("http:") || url.StartsWith("https:") ||
            url.StartsWith("file:") ||
            url[1] == ':' ||
            url.StartsWith("//"))
        {
            return url;
        }
        if (String.IsNullOrEmpty(BaseUrl)) return url;
        return BaseUrl + "/" + url.TrimStart('/');
    }
}
