/*
 * Checks asset loading against a local HTTP server that ShareServer runs over a temporary folder.
 * It covers bundle URLs built from name, version and platform, material lookup with -Internal and
 * -External fallbacks, how material_map becomes submesh materials, and the web cache. The
 * constructor starts the server and Dispose closes it, so each test instance has its own folder.
 * Each test writes the files it needs with Serve before asking for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static JsonModelConverter;

public class AssetTests : IDisposable
{
    readonly string folder = Host.TempFolder();
    readonly HttpListener server;

    public AssetTests() { server = ShareServer.Start(folder); }

    public void Dispose() => server.Close();

    /// <summary>
    /// Writes the text to a path under the served folder, creating its directories, and returns the
    /// full file path; tests also pass that path to the program as a model file.
    /// </summary>
    string Serve(string path, string text)
    {
        var file = Path.Combine(folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
        return file;
    }

    [Fact]
    public void BundleMaterialsDressTheSlots()
    {
        // Here a bundle is a text file of asset paths, one per line. The .hash file beside it
        // supplies the hash the loader reports it is looking for.
        Serve("paks/3/mats.bundle.mat.Windows", "Assets/Resin/BlueResin.mat\nAssets/Base/Brick.mat\nAssets/Base/GlazingClear.mat\n");
        Serve("paks/3/mats.bundle.mat.Windows.hash", "0123456789abcdef0123456789abcdef");
        string Triangle(string slot) => $"{{ \"texture\": \"{slot}\", \"normal\": [0,0,0], \"points\": [ [ [0,0,0], [1000,0,0], [0,1000,0] ] ] }}";
        var model = Serve("model.json", "{ \"properties\": { \"requiredPaks\": [ { \"assetClass\": \"http://localhost:59890/paks/Mats.bundle\", \"assetVersion\": 3 } ] }, \"materials\": [ \"Brick\", \"Brick\" ], \"material_map\": [" +
            "{ \"slot\": \"R\", \"resin\": \"BlueResin\", \"rgb\": { \"r\": 0, \"g\": 0, \"b\": 255, \"a\": 255 } }," +
            "{ \"slot\": \"B\", \"material\": \"Brick\", \"rgb\": { \"r\": 0, \"g\": 255, \"b\": 255, \"a\": 255 }, \"tint\": 128 }," +
            "{ \"slot\": \"T\", \"rgb\": { \"r\": 255, \"g\": 0, \"b\": 0, \"a\": 100 } }, { \"slot\": \"G\", \"material\": \"GlazingClear\" }, { \"slot\": \"M\", \"material\": \"Missing\" } ]," +
            $"\"wireframe\": [ {{ \"id\": \"X\", \"type\": \"Box\", \"meshes\": [ {{ \"faces\": [ {Triangle("R")}, {Triangle("B")}, {Triangle("T")}, {Triangle("G")}, {Triangle("M")} ] }} ] }} ] }}");
        var output = Host.Run(new[] { "-valmemexLoad=" + model }, "wait 2", "print");
        Assert.Contains("Looking for http://localhost:59890/paks/3/mats.bundle.mat.Windows / 0123456789abcdef0123456789abcdef", output);
        Assert.Contains("Material Missing missing", output);
        // R, a resin, is blue with queue 3001. B, a tinted material, keeps its colour but with red
        // at 0.498. T, colour only, gets alpha 100/255 = 0.392 and queue 3000. G and M end with no
        // material, and M also logs that it is missing.
        Assert.Contains("submesh 0: 1 triangles, material R RGBA(0.000, 0.000, 1.000, 1.000) queue 3001\n" +
            "      submesh 1: 1 triangles, material B RGBA(0.498, 1.000, 1.000, 1.000) queue 2000\n" +
            "      submesh 2: 1 triangles, material T RGBA(1.000, 0.000, 0.000, 0.392) queue 3000\n" +
            "      submesh 3: 1 triangles, no material\n      submesh 4: 1 triangles, no material", Host.LastPrint(output));
    }

    [Fact]
    public void BundlePathTakesTheVersionAndThePlatform()
    {
        Host.Reset();
        Serve("bundles/2/foo.mat.Windows", "Assets/A.mat");
        Serve("abs/5/bar.b.mat.Android", "Assets/B.mat");
        AssetLoader.BaseUrl = "http://localhost:59890";
        // bundles/Foo at version 2 becomes BaseUrl/bundles/2/foo.mat.Windows: the version goes in
        // as a folder, the name is lowercased, and .mat plus the platform is added. Version 3 has
        // no file, so that load fails.
        Assert.True(Host.Await(AssetLoader.LoadUnityAssetBundle("bundles/Foo", 2)));
        Assert.False(Host.Await(AssetLoader.LoadUnityAssetBundle("bundles/Foo", 3)));
        Application.platform = RuntimePlatform.Android;
        // A full URL is used as given, and on Android Bar.B becomes bar.b.mat.Android, keeping its
        // inner dot.
        Assert.True(Host.Await(AssetLoader.LoadUnityAssetBundle("http://localhost:59890/abs/Bar.B", 5)));
        Application.platform = RuntimePlatform.LinuxPlayer;
        Assert.False(Host.Await(AssetLoader.LoadUnityAssetBundle("bundles/Other", 1)));
    }

    [Fact]
    public void InternalAndExternalNamesFallBackToTheBaseName()
    {
        Host.Reset();
        Serve("names/1/n.mat.Windows", "Assets/Wood.mat\nAssets/Stone-Internal.mat\nAssets/Tile.mat");
        Assert.True(Host.Await(AssetLoader.LoadUnityAssetBundle("http://localhost:59890/names/N", 1)));
        // Wood-Internal and Wood-External fall back to Wood. Stone-Internal exists under its own
        // name, so that name wins. Any other suffix finds nothing.
        Assert.Equal("Wood", Host.Await(AssetLoader.GetUnityAsset<Material>("Wood-Internal")).name);
        Assert.Equal("Wood", Host.Await(AssetLoader.GetUnityAsset<Material>("Wood-External")).name);
        Assert.Equal("Stone-Internal", Host.Await(AssetLoader.GetUnityAsset<Material>("Stone-Internal")).name);
        Assert.Null(Host.Await(AssetLoader.GetUnityAsset<Material>("Wood-Outside")));
        var model = new JsonModel { properties = new Properties { requiredPaks = new List<RequiredPak>() }, material_map = new List<MaterialMap> { new MaterialMap { slot = "S", material = "Tile" } } };
        // Two generators fill materials for the same model at once, and both must finish. A new
        // generator then already holds slot S, so the material table outlives the generator that
        // filled it.
        var overlapping = Task.WhenAll(new MaterialGenerator().GenerateMaterials(model), new MaterialGenerator().GenerateMaterials(model));
        Assert.True(Host.Await(overlapping.ContinueWith(t => t.IsCompletedSuccessfully)));
        Assert.Equal("S", new MaterialGenerator().Materials["S"].name);
    }

    [Fact]
    public void CacheKeepsTaggedAnswersAndReadsThemBackOnNotModified()
    {
        Host.Reset();
        Serve("c/file.hash", "first");
        Serve("code.json", "{}");
        var cache = new UnityWebCache();
        var url = "http://localhost:59890/c/file.hash";
        // The first fetch returns the server's body and saves a .tag file beside the cache file.
        // Overwriting the cache file and fetching again returns the local copy, which proves the
        // second answer came from disk.
        Assert.Equal("first", Encoding.UTF8.GetString(Host.Await(cache.OpenFileAsync(url))));
        Assert.True(File.Exists(cache.CacheFileName(url) + ".tag"));
        File.WriteAllText(cache.CacheFileName(url), "cached");
        Assert.Equal("cached", Encoding.UTF8.GetString(Host.Await(cache.OpenFileAsync(url))));
        Assert.Null(Host.Await(cache.OpenFileAsync("http://localhost:59890/c/none.hash")));
        // A shared-asset code URL is fetched but not written to the cache. A URL the server lacks
        // gives null.
        var untagged = "http://localhost:59890/api/v2/sharedAsset/code/data";
        Assert.Equal("{}", Encoding.UTF8.GetString(Host.Await(cache.OpenFileAsync(untagged))));
        Assert.False(File.Exists(cache.CacheFileName(untagged)));
    }
}
