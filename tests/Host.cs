using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Runs the example program as a user does, or drives the engine in this process.</summary>
static class Host
{
    /// <summary>Starts the example with the arguments, types the commands, then quits; returns what it printed.</summary>
    public static string Run(string[] args, params string[] commands) => Run(args, type => Array.ForEach(commands, type));

    /// <summary>The same, the test typing the commands between things of its own.</summary>
    public static string Run(string[] args, Action<Action<string>> session)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
        foreach (var a in args) start.ArgumentList.Add(a);
        start.Environment["XDG_DATA_HOME"] = TempFolder();
        using var process = Process.Start(start);
        var output = process.StandardOutput.ReadToEndAsync();
        process.StandardInput.AutoFlush = true;
        session(process.StandardInput.WriteLine);
        process.StandardInput.WriteLine("quit");
        if (!process.WaitForExit(60000)) process.Kill(true);
        return output.Result;
    }

    /// <summary>The last scene print of an output.</summary>
    public static string LastPrint(string output) => output[output.LastIndexOf("scene ")..];

    /// <summary>Each scene print of an output, in order.</summary>
    public static string[] Prints(string output) => output.Split("\nscene ")[1..];

    public static string TempFolder()
    {
        var dir = Path.Combine(Path.GetTempPath(), "viewer-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Resource(string name) => Path.Combine(AppContext.BaseDirectory, "Resources", name);

    /// <summary>An empty engine whose main thread is this one.</summary>
    public static void Reset()
    {
        EngineHost.Reset();
        Application.persistentDataPath = TempFolder();
        Application.platform = RuntimePlatform.WindowsPlayer;
    }

    /// <summary>Runs frames until the task is done; its result.</summary>
    public static T Await<T>(System.Threading.Tasks.Task<T> task)
    {
        for (var clock = Stopwatch.StartNew(); !task.IsCompleted; Thread.Sleep(1))
        {
            Assert.True(clock.ElapsedMilliseconds < 10000, "timed out");
            EngineHost.Frame();
        }
        return task.Result;
    }
}
