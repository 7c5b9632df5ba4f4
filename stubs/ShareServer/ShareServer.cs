// Stand-in for the share-code server, on this machine only (http://localhost:59890), serving a folder:
// GET /api/v2/sharedAsset/{code}/data answers the file {code}.json (404 when there is none); any
// other GET path is a static file of the folder with an ETag, 304 when If-None-Match matches.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public static class ShareServer
{
    public const string Address = "http://localhost:59890/";

    public static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : ".");
        Console.WriteLine($"Serving {Path.GetFullPath(args.Length > 0 ? args[0] : ".")} on {Address}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string folder)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(Address);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                try { Serve(Path.GetFullPath(folder), await listener.GetContextAsync()); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { }
            }
        });
        return listener;
    }

    static void Serve(string folder, HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var path = Uri.UnescapeDataString(request.Url.AbsolutePath);
        var code = Regex.Match(path, "^/api/v2/sharedAsset/([^/]+)/data$");
        var file = Path.GetFullPath(Path.Combine(folder, code.Success ? code.Groups[1].Value + ".json" : path.TrimStart('/')));

        if (request.HttpMethod != "GET" || !file.StartsWith(folder + Path.DirectorySeparatorChar) || !File.Exists(file))
            response.StatusCode = 404;
        else
        {
            var data = File.ReadAllBytes(file);
            if (!code.Success)
            {
                var etag = "\"" + Convert.ToHexString(SHA1.HashData(data))[..16] + "\"";
                response.Headers["ETag"] = etag;
                if (request.Headers["If-None-Match"] == etag)
                {
                    response.StatusCode = 304;
                    data = null;
                }
            }
            else response.ContentType = "application/json";
            if (data != null) response.OutputStream.Write(data);
        }
        Console.WriteLine($"{request.HttpMethod} {path} {response.StatusCode}");
        response.Close();
    }
}
