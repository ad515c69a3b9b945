using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the engine stand-in for a test: a fresh data folder and the player's frames.
public static class TestEngine
{
    private static bool started;

    // A new, empty run folder (Application.persistentDataPath and friends live under it).
    public static string NewRun()
    {
        var dir = Path.Combine(Path.GetTempPath(), "callemex-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("CALLEMEX_DATA", dir);
        PlayerPrefs.Reload();
        if (!started)
        {
            started = true;
            Player.RegisterScenes();
        }
        Engine.Init();
        return dir;
    }

    // Runs frames until the condition holds or the time runs out; returns the condition.
    public static bool RunUntil(Func<bool> condition, double seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < end)
        {
            if (condition()) return true;
            Player.Frames(0);
        }
        return condition();
    }
}
