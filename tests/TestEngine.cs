using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CallemexServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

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

    // A private or inherited field's value (the serialized fields the scenes and the code keep).
    public static T Field<T>(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new MissingFieldException(o.GetType().Name, name);
    }

    // ats.bin (written by LibAES256, as the program keeps it) from the shipped ATSCheck.json with the board's serial
    // key, the language (null: still to be chosen) and each given "key": value pair in place of the key's empty value.
    public static void WriteAts(string serial, string language, params string[] pairs)
    {
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src", "Assets", "Config", "ATSCheck.json"))
            .Replace("\"SerialNumber\": \"\"", $"\"SerialNumber\": \"{serial}\"");
        if (language != null) json = json.Replace("\"Language\": \"Not Select\"", $"\"Language\": \"{language}\"");
        foreach (var p in pairs) json = json.Replace(p.Substring(0, p.IndexOf(':') + 1) + " \"\"", p);
        var aes = new GameObject("aes").AddComponent<LibAES256>();
        aes.Write(Path.Combine(Application.persistentDataPath, "ATS", "ats.bin"), json);
        UnityEngine.Object.DestroyImmediate(aes.gameObject);
    }

    // A kiosk past its first-run screens: ats.bin with the serial key, Korean and the given pairs, and this version's
    // warning agreed, so that Title goes on to the home screen.
    public static void SeedAts(string serial, params string[] pairs)
    {
        WriteAts(serial, "ko", pairs);
        PlayerPrefs.SetString("WarningAgreedVersion", Application.version);
        PlayerPrefs.Save();
    }
}

// Console output to the real console and to a writer a test reads (locked while written).
public sealed class Tee : TextWriter
{
    private readonly TextWriter a, b;
    public Tee(TextWriter a, TextWriter b) { this.a = a; this.b = b; }
    public override System.Text.Encoding Encoding => a.Encoding;
    public override void Write(char value) { a.Write(value); lock (b) b.Write(value); }
    public override void Write(string value) { a.Write(value); lock (b) b.Write(value); }
    public override void WriteLine(string value) { a.WriteLine(value); lock (b) b.WriteLine(value); }
}

// Runs a class's tests in name order: [TestCaseOrderer("ByName", "tests")].
public sealed class ByName : ITestCaseOrderer
{
    public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
        testCases.OrderBy(t => t.TestMethod.Method.Name, StringComparer.Ordinal);
}

// One kiosk booted against the server stand-in on a free loopback port: the server (staged first, if asked), the
// program pointed at it, console output kept in Log, a new run with ats.bin seeded, then Title. Dispose puts the
// console, the server address and the engine back and stops the server.
public abstract class ServerFixture : IDisposable
{
    public Running Server { get; }
    private readonly string oldRedirect = Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT");
    private readonly TextWriter oldOut = Console.Out;
    private readonly StringWriter log = new StringWriter();

    protected ServerFixture(string serial, Action<ServerState> stage = null, params string[] atsPairs)
    {
        Server = StubServer.Start(StubServer.FreePort());
        stage?.Invoke(Server.State);
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", Server.BaseAddress);
        Console.SetOut(new Tee(oldOut, log));
        TestEngine.NewRun();
        TestEngine.SeedAts(serial, atsPairs);
        SceneManager.LoadNow("Title");
    }

    public string Log
    {
        get { lock (log) return log.ToString(); }
    }

    public void Dispose()
    {
        Console.SetOut(oldOut);
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", oldRedirect);
        Engine.Init();
        Server.Dispose();
    }
}
