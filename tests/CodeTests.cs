/*
 * Checks how a share code reaches a model by running the example program against a local server
 * that holds example.json as demo.json. ParseCodeTests calls private Viewer methods by reflection
 * to check which server each code prefix picks.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CodeTests : IDisposable
{
    readonly HttpListener server;

    public CodeTests()
    {
        var folder = Host.TempFolder();
        File.Copy(Host.Resource("example.json"), Path.Combine(folder, "demo.json"));
        server = ShareServer.Start(folder);
    }

    public void Dispose() => server.Close();

    [Fact]
    public void CodeTypedInTheDialogLoadsThatModel()
    {
        // The lowercase l prefix still picks the local server, so the typed code loads demo. Every
        // dialog must close once the model has loaded.
        var print = Host.LastPrint(Host.Run(new string[0], "wait 0.5", "type CodeInput l:demo", "call CodeBox EnterClicked", "wait 3", "print"));
        Assert.Contains("  W1 (Wall) pos (-3.00, 0.00, 2.00)\n    mesh 8 vertices", print);
        Assert.Contains("  CodeBox (inactive)", print);
        Assert.Contains("  ButtonBlocker (inactive)", print);
        Assert.Contains("  LoadingDialog (inactive)", print);
    }

    [Fact]
    public void UnknownCodeIsInvalid()
    {
        var print = Host.LastPrint(Host.Run(new[] { "-code=L:nothing" }, "wait 1.5", "print"));
        Assert.Contains("  ErrorBox pos (0.00, 0.00, 0.00)\n    ErrorText pos (0.00, 0.00, 0.00)\n      text \"Invalid code\"", print);
        Assert.Contains("  LoadingDialog (inactive)", print);
    }

    [Fact]
    public void DemoBuildsTheExampleModel()
    {
        var print = Host.LastPrint(Host.Run(new string[0], "wait 0.5", "call CodeBox DemoClicked", "wait 3", "print"));
        Assert.Contains("  W2 (Wall) pos (-3.00, 0.00, 2.00)\n    mesh 18 vertices", print);
        Assert.Contains("  CodeBox (inactive)", print);
    }

    [Fact]
    public void EnterWithoutACodeOnlyClosesTheDialog()
    {
        var output = Host.Run(new string[0], "wait 1", "call CodeBox EnterClicked", "wait 0.3", "print", "wait 1.5", "print");
        // Cutting the output before the last scene print makes LastPrint return the first print.
        // That print is taken 0.3 s after Enter, while the dialog's y position is negative. The
        // later print shows the box closed and no model loaded.
        Assert.Contains("    Dialog pos (0.00, -", Host.LastPrint(output[..output.LastIndexOf("scene ")]));
        var print = Host.LastPrint(output);
        Assert.Contains("  CodeBox (inactive)", print);
        Assert.DoesNotContain("Model [Model] pos (-3", print);
    }
}

public class ParseCodeTests
{
    [Theory]
    [InlineData("abc", "abc", "https://api.viewer.example")]
    [InlineData("D:abc", "abc", "https://apidev.viewer.example")]
    [InlineData("dev:abc", "abc", "https://apidev.viewer.example")]
    [InlineData("T:abc", "abc", "https://apitest.viewer.example")]
    [InlineData("Test:abc", "abc", "https://apitest.viewer.example")]
    [InlineData("L:abc", "abc", "http://localhost:59890")]
    [InlineData("LOCAL:abc", "abc", "http://localhost:59890")]
    [InlineData("debug:abc", "abc", "http://localhost:59890")]
    [InlineData("x:abc", "abc", "https://api.viewer.example")]
    [InlineData("T:a:b", "a:b", "https://apitest.viewer.example")]
    public void PrefixPicksTheServer(string code, string expectedCode, string expectedServer)
    {
        Host.Reset();
        var viewer = new GameObject("Viewer").AddComponent<Viewer>();
        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        // An earlier call with the local prefix checks that a server choice does not carry over:
        // x:abc and a code with no prefix both go back to the production server.
        typeof(Viewer).GetMethod("ParseCode", flags).Invoke(viewer, new object[] { "L:previous" });
        // Prefixes match in any case, and only the first colon splits, so T:a:b keeps a:b as the
        // code.
        Assert.Equal(expectedCode, typeof(Viewer).GetMethod("ParseCode", flags).Invoke(viewer, new object[] { code }));
        Assert.Equal(expectedServer, typeof(Viewer).GetMethod("GetServerPath", flags).Invoke(viewer, null));
    }
}
