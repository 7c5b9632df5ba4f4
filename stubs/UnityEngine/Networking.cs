// Stand-in for the Unity engine's web requests and asset bundles (UnityEngine.Networking,
// UnityEngine.AssetBundle): real HTTP (and file:) through HttpClient, finishing on the frame loop.
// An asset bundle file here is plain text, one asset path a line; a Material asset is made by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal string[] assetNames;

        public string[] GetAllAssetNames() => assetNames.ToArray();

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            // Only a Material can come back, with a fixed shader and nothing read from the file;
            // Unity loads the stored asset of whatever type it is.
            if (assetNames.Contains(name, StringComparer.OrdinalIgnoreCase) && typeof(T).IsAssignableFrom(typeof(Material)))
                request.asset = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = Path.GetFileNameWithoutExtension(name) };
            EngineHost.Post(request.Complete);
            return request;
        }

        /// <summary>
        /// The argument is ignored and no loaded asset is destroyed; in Unity, true also destroys
        /// the objects that were loaded from the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T>
    {
        public struct ReadOnly
        {
            internal T[] items;
            public T[] ToArray() => (T[])items.Clone();
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes = new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);
        public Unity.Collections.NativeArray<byte>.ReadOnly nativeData => new Unity.Collections.NativeArray<byte>.ReadOnly { items = bytes };
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            if (www.result != UnityWebRequest.Result.Success) return null;
            var lines = www.downloadHandler.text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { name = Path.GetFileName(new Uri(www.url).AbsolutePath), assetNames = lines };
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) =>
            new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAssetBundle() };

        /// <summary>
        /// The hash is dropped, so nothing is cached or version-checked; Unity uses it to find the
        /// bundle in its cache.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash) => GetAssetBundle(uri);
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false, UseCookies = false });
        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() };

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(Fetch).ContinueWith(_ => EngineHost.Post(operation.Complete));
            return operation;
        }

        async Task Fetch()
        {
            try
            {
                var uri = new Uri(url, UriKind.Absolute);
                if (uri.IsFile)
                {
                    downloadHandler.bytes = File.ReadAllBytes(uri.LocalPath);
                    responseCode = 200;
                    result = Result.Success;
                    return;
                }
                var message = new HttpRequestMessage(HttpMethod.Get, uri);
                foreach (var h in requestHeaders) message.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var response = await client.SendAsync(message);
                responseCode = (long)response.StatusCode;
                responseHeaders = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(h => h.Key, h => string.Join(", ", h.Value), StringComparer.OrdinalIgnoreCase);
                downloadHandler.bytes = await response.Content.ReadAsByteArrayAsync();
                result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
                if (result == Result.ProtocolError) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UriFormatException || e is UnauthorizedAccessException)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
        }

        /// <summary>
        /// Nothing is freed here; Unity's Dispose releases the request's native resources and, by
        /// default, its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
