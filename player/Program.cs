// The start: plays the Unity player's part. It registers each scene the launcher loads as a short list of
// root components (the scene files are not part of the sources), loads the first one, runs frames all the time, and
// reads commands from standard input: click NAME, key KEYCODE, type TEXT, wait SECONDS, show, quit.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Player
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
        // Frames run all the time, as in the Unity player; a command is applied at the frame after it arrives.
        while (!commands.IsCompleted && !Engine.QuitRequested)
        {
            if (!commands.TryTake(out var line)) Frames(0);
            else if (!Run(line.Trim())) break;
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
                // NAME, or a path's end such as "Content 003/Content Area" to pick one of several of that name.
                var target = Engine.Find<GameObject>(false).Where(g => PathEndsWith(g.transform, arg.Split('/'))).LastOrDefault();
                if (target == null)
                {
                    Console.WriteLine($"[player] no active object named {arg}");
                    break;
                }
                GraphicRaycaster.NextClickTarget = target;
                Input.QueueClick(target.transform.position);
                // Unity's input module also presses a Button clicked on: its onClick listeners run.
                while (Input.Pending) Frames(0);
                target.GetComponent<Button>()?.OnPointerClick(null);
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

    private static bool PathEndsWith(Transform t, string[] names)
    {
        for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
        {
            if (t == null || t.name != names[i]) return false;
        }
        return true;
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
        foreach (var b in buttons)
        {
            var button = Btn(canvas, b);
            Child(button, b + " Label", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TMP_Text>().text = b;
        }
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

    // The home screen ("CommandPost"): a canvas with the panels the tab controller switches (0 home, 1 content
    // detail, 2 settings) and the server notice panels (they hide themselves in Awake; the detail is a sibling of
    // the list, as a child would never wake; so is the software-update list, which the home page and the settings
    // page both open). CommandPostPage sits on a child of the home panel, whose activeSelf
    // its click handler checks. The panels it holds are the scene-data stand-in's (the settings page is the one its
    // update display holds); set here is only what its code needs in a given shape: the names its click and focus
    // handlers switch on, arrays of three (tabs, top buttons, spawn points), a component on the scroll view's own
    // object, the card prefab, its own spinner, and the panels that start switched off (its message list starts on:
    // the code only closes it).
    private static void CommandPostScene()
    {
        Root("CommandPostManagers", typeof(WifiManager_PC), typeof(StorageManager));
        var canvas = new GameObject("Canvas", typeof(Canvas));
        canvas.SetActive(false);
        var home = Child(canvas, "CommandPost");
        var page = Child(home, "CommandPostPage").AddComponent<CommandPostPage>();
        var ui = page.gameObject;
        Wire(page, "contentsPrefabs", CardPrefab());
        var scroll = Get<ScrollRect>(page, "contentsScrollRect");
        Wire(scroll.gameObject.AddComponent<ScrollRectOutsideScroll>(), "scrollRect", scroll);
        Wire(page, "spawnPoints", new[] { "All", "Install", "NotInstall" }.Select(n => Child(scroll.viewport.gameObject, "Spawn " + n)).ToArray());
        var tabs = new[] { "AllContents", "Install", "NotInstall" }.Select(n => Btn(ui, n)).ToArray();
        Wire(page, "tabImages", tabs.Select(t => t.GetComponent<Image>()).ToArray());
        Wire(page, "tabTexts", tabs.Select(t => Child(t, "Text", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>()).ToArray());
        Wire(page, "tabFocus", tabs.Select(t => Child(t, "Focus")).ToArray());
        var top = new[] { "Setup Button", "Alarm Button", "NotRegi Button" }.Select(n => Btn(ui, n)).ToArray();
        Wire(page, "topFrame", top.Select(t => t.GetComponent<Image>()).ToArray());
        Wire(page, "topIcon", top.Select(t => Child(t, "Icon", typeof(Image)).GetComponent<Image>()).ToArray());
        Wire(page, "topIconFocus", top.Select(t => Child(t, "Focus")).ToArray());
        var pagination = Get<GameObject>(page, "paginationPanel");
        Wire(page, "leftArrowBtn", Btn(pagination, "Page Left").GetComponent<Button>());
        Wire(page, "rightArrowBtn", Btn(pagination, "Page Right").GetComponent<Button>());
        foreach (var f in new[] { "currentPageText", "totalPageText" }) Get<Component>(page, f).transform.SetParent(pagination.transform, false);
        Wire(page, "loadingSpinner", Child(ui, "Loading", typeof(Loading)).GetComponent<Loading>());

        var masterSlave = Get<MasterSlave>(page, "masterslave");
        Wire(masterSlave, "masterImg", Btn(masterSlave.gameObject, "Master").GetComponent<Image>());
        Wire(masterSlave, "slaveImg", Btn(masterSlave.gameObject, "Slave").GetComponent<Image>());
        Wire(masterSlave, "back", Btn(masterSlave.gameObject, "Back"));
        Wire(page, "masterslaveView", masterSlave.gameObject);
        var data = Get<DataDisplay>(page, "dataDisplay");
        var dataRect = data.gameObject.AddComponent<ScrollRect>();
        var entry = Engine.NewPrefab("Entry");
        entry.AddComponent<TMPro.TextMeshProUGUI>();
        Wire(data, "entryPrefab", entry);
        Wire(data, "contentRoot", dataRect.content);
        Wire(page, "dataDisplayRect", dataRect);
        var daily = Get<DailyCheckManager>(page, "dailyCheckManager");
        Btn(daily.gameObject, "Attend");
        Btn(daily.gameObject, "Do not view again");

        var updateDisplay = Get<ContentsUpdateDisplay>(page, "contentsUpdateDisplay");
        updateDisplay.transform.SetParent(canvas.transform, false);
        var setting = Get<SettingPage>(updateDisplay, "settingPage");
        setting.transform.SetParent(canvas.transform, false);
        Wire(setting, "commandpostCollection", home);
        Wire(setting, "settingCollection", setting.gameObject);
        var detail = Child(canvas, "ContentsDetails", typeof(ContentsDetails)).GetComponent<ContentsDetails>();
        Wire(detail, "commandPostCollection", home);
        Wire(detail, "contentDeatilCollection", detail.gameObject);
        Wire(Get<TabController>(page, "tabController"), "panels", new[] { home, detail.gameObject, setting.gameObject });
        foreach (var t in new[] { typeof(ServerNoticePanel), typeof(ServerNoticeDetail), typeof(ServerNoticeCollection) }) Child(canvas, t.Name, t);
        foreach (var off in new Component[] { masterSlave, daily, updateDisplay, Get<Loading>(page, "loadingSpinner"), detail, setting }) off.gameObject.SetActive(false);
        WireSettings(canvas, page);
        WireContents(canvas, page);
        WireOnlinePanels(canvas, page);
        WireAccount(canvas, page);
        canvas.SetActive(true);
        Root("CommandPostCoroutineHelper", typeof(CommandPostCoroutineHelper));
    }

    // The insides of the settings, contents and online panels, each in its own file beside this one.
    static partial void WireSettings(GameObject canvas, CommandPostPage page);
    static partial void WireContents(GameObject canvas, CommandPostPage page);
    static partial void WireOnlinePanels(GameObject canvas, CommandPostPage page);
    static partial void WireAccount(GameObject canvas, CommandPostPage page);

    // The content card prefab that CommandPostPage copies for each content: the card (focus and scroll events) and
    // the click areas its click handler switches on ("Content Area" runs the content, "Info" opens its detail).
    private static GameObject CardPrefab()
    {
        var card = Engine.NewPrefab("Content");
        foreach (var t in new[] { typeof(Image), typeof(ButtonEvent), typeof(PrefabsContent), typeof(ScrollRectHandler) }) card.AddComponent(t);
        foreach (var name in new[] { "Content Area", "Info" })
        {
            var area = Engine.NewPrefab(name);
            area.transform.SetParent(card.transform, false);
            area.AddComponent<Image>();
            area.AddComponent<Button>();
        }
        Set(card.GetComponent<PrefabsContent>(), "infoIcon", card.transform.Find("Info").GetComponent<Image>());
        return card;
    }

    // A child object carrying the given components (added while the scene's canvas is still off).
    internal static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    // A named button as the page's click and focus handlers expect it.
    internal static GameObject Btn(GameObject parent, string name) => Child(parent, name, typeof(Image), typeof(Button), typeof(ButtonEvent));

    // A serialized field's value (as the scene-data stand-in filled it).
    internal static T Get<T>(Component c, string field)
    {
        for (var t = c.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(c);
        }
        throw new MissingFieldException(c.GetType().Name, field);
    }

    // A notice's localized text: the "Notice" string table (the code sets only the entry), shown in a TMP text.
    internal static void NoticeText(Component notice, string field)
    {
        var ev = Get<UnityEngine.Localization.Components.LocalizeStringEvent>(notice, field);
        ev.StringReference.TableReference = "Notice";
        if (ev.GetComponent<TMPro.TextMeshProUGUI>() == null) ev.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
    }

    // Sets a serialized field as the scene file does and drops the blank children the stand-in made for it.
    internal static void Wire(Component c, string field, object value)
    {
        var old = Get<object>(c, field);
        Set(c, field, value);
        foreach (var o in old is Array a ? a.Cast<object>() : new[] { old })
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null && go.transform.parent == c.transform && go.name.StartsWith(field)) UnityEngine.Object.DestroyImmediate(go);
        }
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
            // Empty in the Title scene file: a scene cannot reference another scene's panels (the code finds them itself).
            foreach (var (type, fields) in new[] { (typeof(Alarm_Notice), new[] { "settingPage", "contentsDetails" }), (typeof(BuyContents_Notice), new[] { "contentsDetails", "dataDisplay" }),
                (typeof(UnRegistration_Notice), new[] { "dataDisplay" }), (typeof(UpdateNotice), new[] { "settingPage" }), (typeof(UtilManager), new[] { "updatePage" }) })
            {
                var c = managers.GetComponentsInChildren<Component>(true).First(type.IsInstanceOfType);
                foreach (var f in fields) Wire(c, f, null);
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
        SceneManager.RegisterScene("CommandPost", CommandPostScene);
        SceneManager.RegisterScene("Updater", () => { Root("Updater", typeof(GameManager), typeof(PathManager)); Root("UpdateStartPage", typeof(UpdateStartPage)); });
    }
}
