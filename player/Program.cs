// The start: plays the Unity player's part. It registers each scene the launcher loads as a short list of
// root components (the scene files are not part of the sources), loads the first one, runs frames, and reads
// commands from standard input: click NAME, key KEYCODE, type TEXT, wait SECONDS, show, quit.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    private const double FrameSeconds = 1.0 / 60;

    public static void Main(string[] args)
    {
        Engine.Init();
        RegisterScenes();
        SceneManager.LoadNow(args.Length > 0 ? args[0] : "Title");
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();
        foreach (var line in commands.GetConsumingEnumerable())
        {
            if (!Run(line.Trim())) break;
        }
        Engine.Quit();
    }

    // Runs one command; false ends the player.
    public static bool Run(string line)
    {
        var parts = line.Split(' ', 2);
        string arg = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "click":
                var target = Engine.Find<GameObject>(false).Where(g => g.name == arg).LastOrDefault();
                if (target == null)
                {
                    Console.WriteLine($"[player] no active object named {arg}");
                    break;
                }
                GraphicRaycaster.NextClickTarget = target;
                Input.QueueClick(target.transform.position);
                break;
            case "key":
                Input.QueueKey(Enum.Parse<KeyCode>(arg, true));
                break;
            case "type":
                Input.QueueText(arg);
                break;
            case "wait":
                Frames(double.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                return !Engine.QuitRequested;
            case "show":
                Show();
                break;
            case "quit":
                return false;
            case "":
                break;
            default:
                Console.WriteLine("[player] commands: click NAME, key KEYCODE, type TEXT, wait SECONDS, show, quit");
                break;
        }
        while (Input.Pending) Frames(0);
        Frames(0.1);
        return !Engine.QuitRequested;
    }

    // Runs frames in real time for the given number of seconds (at least one frame).
    public static void Frames(double seconds)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        do
        {
            Engine.Tick();
            Thread.Sleep(TimeSpan.FromSeconds(FrameSeconds));
        }
        while (DateTime.UtcNow < end && !Engine.QuitRequested);
    }

    // Prints the scene's name and the text of every active object that shows one.
    public static void Show()
    {
        Console.WriteLine($"[show] scene {SceneManager.GetActiveScene().name}");
        foreach (var go in Engine.Find<GameObject>(false))
        {
            string text = go.GetComponent<TMPro.TMP_Text>()?.text ?? go.GetComponent<Text>()?.text;
            if (!string.IsNullOrWhiteSpace(text)) Console.WriteLine($"[show] {go.name}: {text.Replace("\n", " | ")}");
        }
    }

    // A root object carrying the given components, added while it is inactive so that Awake runs
    // once all of them are in place, as when Unity loads a scene.
    public static GameObject Root(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var t in components)
        {
            if (UnityEngine.Object.FindObjectOfType(t) == null && !Engine.Find<Component>(true).Any(t.IsInstanceOfType)) go.AddComponent(t);
        }
        go.SetActive(true);
        return go;
    }

    // An inactive child carrying one component (a panel that the scene holds switched off).
    private static GameObject Hidden(GameObject parent, Type component)
    {
        var go = new GameObject(component.Name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        go.AddComponent(component);
        return go;
    }

    // The page's canvas with named buttons (the page's click handler switches on their names); `wire` sets
    // the serialized fields that the scene file would set, before Awake runs.
    private static void Page(Type page, string[] buttons, Action<Component, Func<string, GameObject>> wire = null)
    {
        var canvas = new GameObject("Canvas", typeof(Canvas));
        canvas.SetActive(false);
        foreach (var b in buttons) new GameObject(b, typeof(Image), typeof(Button), typeof(ButtonEvent)).transform.SetParent(canvas.transform, false);
        var c = canvas.AddComponent(page);
        wire?.Invoke(c, name => canvas.transform.Find(name).gameObject);
        canvas.SetActive(true);
    }

    private static void Page(Type page, params string[] buttons) => Page(page, buttons, null);

    // Sets a serialized field as the scene file does.
    public static void Set(Component c, string field, object value)
    {
        for (var t = c.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(c, value);
                return;
            }
        }
        throw new MissingFieldException(c.GetType().Name, field);
    }

    public static void RegisterScenes()
    {
        SceneManager.RegisterScene("Title", () =>
        {
            var managers = new GameObject("Managers");
            managers.SetActive(false);
            managers.AddComponent<Singleton>();
            Hidden(managers, typeof(Loading));
            Hidden(managers, typeof(ErrorPanel)).SetActive(true);
            Hidden(managers, typeof(NoticePanel)).SetActive(true);
            foreach (var t in new[]
            {
                typeof(PathManager), typeof(FolderManager), typeof(LibAES256), typeof(FileManager), typeof(SettingManager),
                typeof(SoundManager), typeof(SerialManager), typeof(LocalizationManager), typeof(KeyboardManager),
                typeof(CursorEvent), typeof(CALLEMEXLog), typeof(UnityWebRequestManager), typeof(NewMath), typeof(ConfigManager),
                typeof(StartUpManager), typeof(TimeSyncManager), typeof(UtilManager), typeof(ContentsManager),
                typeof(USBConnectCheck), typeof(FocusWindow), typeof(Global)
            })
            {
                managers.AddComponent(t);
            }
            managers.SetActive(true);
            Page(typeof(TitlePage), "Close", "Ok");
        });
        SceneManager.RegisterScene("Boot", () => Page(typeof(BootPage)));
        SceneManager.RegisterScene("Booting", () => Page(typeof(BootPage)));
        SceneManager.RegisterScene("LanguageSelect", () => Page(typeof(LanguagePage), "EngText", "KorText", "ChineseText", "Next"));
        SceneManager.RegisterScene("Warning", () => Page(typeof(WarningPage), new[] { "Left", "Agree", "Right" },
            (page, find) =>
            {
                Set(page, "warningBtns", new[] { find("Left"), find("Agree"), find("Right") });
                Set(page, "warningImage", Enumerable.Range(1, 3).Select(i => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero)).ToArray());
            }));
        SceneManager.RegisterScene("CommandPost", () => Page(typeof(CommandPostPage)));
        SceneManager.RegisterScene("Updater", () => Root("Updater", typeof(GameManager), typeof(PathManager), typeof(UpdateStartPage)));
    }
}
