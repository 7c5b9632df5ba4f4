/*
 * Exercises the viewer's HTTP endpoint on local port 9649 and its mDNS advertisement while the
 * viewer runs inside Host.Run. Requests are sent from the callback that also types console
 * commands, so each POST is followed by a wait and a print whose scene dump is checked later.
 * Plain and gzip-compressed JSON bodies must be accepted, while a wrong method, path, content type
 * or encoding must get 400.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Makaretu.Dns;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// One shared client is used for all requests, and each request has a 10-second timeout.
    /// </summary>
    static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    const string Address = "http://127.0.0.1:9649/";

    /// <summary>Sends until the viewer listens; its status code.</summary>
    static HttpStatusCode Send(HttpMethod method, string path, HttpContent content = null)
    {
        // The viewer may not be listening yet, so connection failures are retried every 200 ms.
        // After 50 retries, about ten seconds, the exception filter stops matching and the error
        // propagates.
        for (int i = 0; ; i++)
        {
            try { return client.Send(new HttpRequestMessage(method, Address + path) { Content = content }).StatusCode; }
            catch (HttpRequestException) when (i < 50) { Thread.Sleep(200); }
        }
    }

    static HttpContent Json(byte[] body, string type = "application/json")
    {
        var content = new ByteArrayContent(body);
        // TryAddWithoutValidation lets a test send any Content-Type string, such as text/plain,
        // without header parsing rejecting it.
        content.Headers.TryAddWithoutValidation("Content-Type", type);
        return content;
    }

    [Fact]
    public void PushedModelIsBuiltAndTheViewerIsFound()
    {
        var model = File.ReadAllBytes(Host.Resource("example.json"));
        var zipped = new MemoryStream();
        // leaveOpen is true so zipped can still be read after disposing the gzip stream flushes
        // the compressed bytes. The body is a slab made of one triangle.
        using (var gzip = new GZipStream(zipped, CompressionLevel.Fastest, true)) gzip.Write(Encoding.UTF8.GetBytes("{ \"properties\": { \"requiredPaks\": [] }, \"material_map\": [], \"wireframe\": [ { \"id\": \"Z\", \"type\": \"Slab\", \"meshes\": [ { \"faces\": [ { \"texture\": \"S\", \"normal\": [0, 1, 0], \"points\": [ [ [0, 0, 0], [0, 0, 2000], [2000, 0, 0] ] ] } ] } ] } ] }"));
        string answers = "";
        HttpStatusCode plain = 0, compressed = 0;
        var output = Host.Run(new string[0], type =>
        {
            plain = Send(HttpMethod.Post, "jsonContent", Json(model));
            type("wait 1");
            type("print");
            using var mdns = MeaMod.DNS.Multicast.ServiceDiscovery.Loopback();
            mdns.AnswerReceived += (s, e) => answers += string.Join("\n", e.Message.Answers.Concat(e.Message.AdditionalRecords));
            // Queries for the service type up to ten times, 1.5 s apart, and stops as soon as an
            // answer containing Version=1.0 has arrived.
            for (int i = 0; i < 10 && !answers.Contains("Version=1.0"); i++)
            {
                mdns.SendQuery("_rpsviewer._tcp.local", type: DnsType.PTR);
                Thread.Sleep(1500);
            }
            var gzipped = Json(zipped.ToArray());
            gzipped.Headers.ContentEncoding.Add("gzip");
            compressed = Send(HttpMethod.Post, "jsonContent", gzipped);
            type("wait 1");
            type("print");
        });
        Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (plain, compressed));
        // The earlier dump, everything before the last "scene " marker, must hold the plain
        // upload's wall, and the last dump must hold the gzipped slab.
        Assert.Contains("  W1 (Wall) pos (-3.00, 0.00, 2.00)\n    mesh 8 vertices", output[..output.LastIndexOf("scene ")]);
        Assert.Contains("\n  Z (Slab) pos (-1.00, 0.00, 1.00) scale (-1.00, 1.00, 1.00)\n    mesh 3 vertices", Host.LastPrint(output));
        Assert.Contains("_rpsviewer._tcp.local IN PTR ", answers);
        Assert.Contains(" IN SRV 0 0 9649 ", answers);
        Assert.Contains("Version=1.0", answers);
    }

    [Fact]
    public void AnythingButAJsonPostIsRefused()
    {
        var body = File.ReadAllBytes(Host.Resource("example.json"));
        var codes = new HttpStatusCode[4];
        var print = Host.LastPrint(Host.Run(new string[0], type =>
        {
            var broken = Json(body);
            broken.Headers.ContentEncoding.Add("gzip");
            // A body labelled gzip but left uncompressed must be refused. It is sent first, but
            // its code goes in the last slot.
            codes[3] = Send(HttpMethod.Post, "jsonContent", broken);
            codes[0] = Send(HttpMethod.Get, "jsonContent");
            codes[1] = Send(HttpMethod.Post, "model", Json(body));
            codes[2] = Send(HttpMethod.Post, "jsonContent", Json(body, "text/plain"));
            type("wait 1");
            type("print");
        }));
        Assert.All(codes, c => Assert.Equal(HttpStatusCode.BadRequest, c));
        // After all four refusals the model root stays at the origin and the code box is still
        // visible.
        Assert.Contains("Model [Model] pos (0.00, 0.00, 0.00)\n", print);
        Assert.Contains("  CodeBox pos", print);
    }
}
