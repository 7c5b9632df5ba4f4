/*
 * Launches the viewer through Host.Run with command-line arguments and typed console commands,
 * then checks the last printed scene dump. The cases are a start with no file, a model file passed
 * with -valmemexLoad, and a file that is not JSON.
 */
using System.IO;
using Xunit;

public class ModelFileTests
{
    [Fact]
    public void StartWithoutArgumentsShowsTheCodeBox()
    {
        // With no arguments no model is loaded, so the code box stays on screen and the loading
        // dialog ends inactive.
        var print = Host.LastPrint(Host.Run(new string[0], "wait 1", "print"));
        Assert.Contains("  CodeBox pos (0.00, 0.00, 0.00)", print);
        Assert.Contains("  LoadingDialog (inactive)", print);
        Assert.DoesNotContain("Model [Model] pos (0.00, 0.00, 0.00) scale", print);
    }

    [Fact]
    public void ModelFileIsBuiltMirroredAndCentred()
    {
        var print = Host.LastPrint(Host.Run(new[] { "-valmemexLoad=" + Host.Resource("example.json") }, "wait 2", "print"));
        Assert.Contains("Main Camera [MainCamera] pos (0.00, 4.00, -16.00) rot (14.04, 0.00, 0.00)", print);
        // The model root is expected to be mirrored on x with scale -1 and moved to (-3, 0, 2),
        // and each wall carries the same offset.
        Assert.Contains("Model [Model] pos (-3.00, 0.00, 2.00) scale (-1.00, 1.00, 1.00)", print);
        Assert.Contains("  W1 (Wall) pos (-3.00, 0.00, 2.00)\n    mesh 8 vertices\n      submesh 0: 8 triangles, material Wall", print);
        Assert.Contains("  W2 (Wall) pos (-3.00, 0.00, 2.00)\n    mesh 18 vertices\n      submesh 0: 6 triangles, material Wall", print);
        Assert.Contains("  SpawnableLight(Clone) pos (0.00, 0.00, 0.00) rot (90.00, 0.00, 0.00)\n    light Directional", print);
        // The startup light must be gone, and the light spawned from the file takes its place.
        Assert.DoesNotContain("StartupLight", print);
        Assert.Contains("  LoadingDialog (inactive)", print);
    }

    [Fact]
    public void FileThatIsNotJsonShowsTheJsonError()
    {
        var file = Path.Combine(Host.TempFolder(), "model.json");
        File.WriteAllText(file, "not json");
        var print = Host.LastPrint(Host.Run(new[] { "-valmemexLoad=" + file }, "wait 1", "print"));
        // A JSON parse failure must appear as text in the error box and still leave the loading
        // dialog closed.
        Assert.Contains("  ErrorBox pos (0.00, 0.00, 0.00)\n    ErrorText pos (0.00, 0.00, 0.00)\n      text \"Couldn't load model - json error\"", print);
        Assert.Contains("  LoadingDialog (inactive)", print);
    }
}
