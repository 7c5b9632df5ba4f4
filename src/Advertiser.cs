/*
 * Advertises this device over multicast DNS as a "_rpsviewer._tcp" service and runs an HTTP
 * endpoint on the same port that receives JSON and passes it to OnLoad. Init calls InitService,
 * which sets Port and Addresses and starts the listener loop in Run, and then builds the service
 * profile from those values with a Version property. Run accepts only a POST to /jsonContent with
 * a JSON content type. It gunzips the body when asked and reads it as text. It answers 200 with an
 * empty body and only then calls OnLoad. Any other request gets 400 with an empty body.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using MeaMod.DNS.Multicast;
using System.Linq;
using UnityEngine;

public class Advertiser
{
    public ushort Port { set; get; }
    public IPAddress[] Addresses { set; get; } = new IPAddress[0];

    public delegate void OnLoadDelegate(string json);

    public OnLoadDelegate OnLoad { set; get; }

    public void Init()
    {
        // InitService has to run first, because the profile below reads the Port and Addresses it
        // sets.
        this.InitService();
        ServiceProfile profile = new ServiceProfile(
            SystemInfo.deviceName,
            "_rpsviewer._tcp",
            this.Port,
            this.Addresses);
        profile.AddProperty("Version", Application.version);
        ServiceDiscovery discover = new ServiceDiscovery();
        discover.Advertise(profile);
    }

    void InitService()
    {
        this.Port = 9649;
        IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
        // Both loopback addresses are appended to whatever the host name resolves to, and
        // duplicates are not filtered out.
        this.Addresses = host.AddressList.Concat(new IPAddress[] { IPAddress.Loopback, IPAddress.IPv6Loopback }).ToArray();
        // The Task from Run is not awaited, so InitService returns once the listener reaches its
        // first await and the loop keeps running on its own.
        this.Run();
    }

    async public Task Run()
    {
        try
        {
            using HttpListener listener = new HttpListener();
            // The "*" host in the prefix makes the listener accept requests for any host name on
            // Port.
            listener.Prefixes.Add("http://*:" + this.Port.ToString() + "/");

            listener.Start();

            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();

                // A failed request is logged and closed, with 400 if it was not answered yet; the
                // listener goes on to the next one.
                try
                {
                    HttpListenerRequest request = context.Request;
                    HttpListenerResponse response = context.Response;

                    // A null ContentType yields null through "?." and is rejected. Split drops
                    // parameters, so "application/json; charset=utf-8" compares as
                    // "application/json". PathAndQuery must match exactly, so "/jsonContent?x=1"
                    // gets 400.
                    if (request.Url.PathAndQuery != "/jsonContent" ||
                        request.ContentType?.Split(';')[0] != "application/json" ||
                        request.HttpMethod != "POST")
                    {
                        response.StatusCode = 400;
                        response.ContentLength64 = 0;
                        response.OutputStream.Close();

                        continue;
                    }

                    Stream inputStream = request.InputStream;
                    string encoding = request.Headers["Content-Encoding"];
                    // Any Content-Encoding value containing "gzip" in any letter case wraps the
                    // body in a decompressing stream. Other encodings are read as they are.
                    if (encoding != null && encoding.ToString().ToLower().Contains("gzip"))
                    {
                        inputStream = new System.IO.Compression.GZipStream(inputStream, System.IO.Compression.CompressionMode.Decompress);
                    }

                    string json = new StreamReader(inputStream).ReadToEnd();

                    // The client gets its 200 before OnLoad runs, so an exception thrown by the
                    // handler lands in the catch below after the response is already closed.
                    response.StatusCode = 200;
                    response.ContentLength64 = 0;
                    response.OutputStream.Close();

                    if (OnLoad != null)
                    {
                        OnLoad(json);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    // Setting the status on a response that is already closed can throw
                    // ObjectDisposedException. That exception is ignored so that Abort still runs.
                    try { context.Response.StatusCode = 400; } catch (ObjectDisposedException) { }
                    context.Response.Abort();
                }
            }
        }
        catch (Exception e)
        {
            // Reaching this point ends the loop, for example when Start or GetContextAsync throws,
            // and from then on nothing answers on Port.
            Debug.LogException(e);
        }
    }
}
