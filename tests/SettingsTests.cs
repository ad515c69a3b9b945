using System;
using System.IO;
using System.Linq;
using ManagedNativeWifi;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// One boot to the home screen for all the settings tests (the boot takes most of their time): a kiosk whose board
// key is kept in ats.bin, its language chosen and the warning agreed, so that Title goes on to CommandPost.
public class HomeScreenFixture : IDisposable
{
    public string Data { get; }

    public HomeScreenFixture()
    {
        Environment.SetEnvironmentVariable("CALLEMEX_WIFI_NETWORKS", null);
        Data = TestEngine.NewRun();
        TestEngine.SeedAts("SGA0032N2401150001");

        SceneManager.LoadNow("Title");
        Assert.True(TestEngine.RunUntil(() => SceneManager.GetActiveScene().name == "CommandPost", 90), "stuck in " + SceneManager.GetActiveScene().name);
        // The offline promotion notice, then the attendance popup, wait for the user.
        Assert.True(TestEngine.RunUntil(() => NoticePanel.Instance.gameObject.activeSelf, 20));
        TestEngine.RunUntil(() => false, 0.5);
        Player.Run("key Return");
        Assert.True(TestEngine.RunUntil(() => !NoticePanel.Instance.gameObject.activeSelf, 10));
        Assert.True(TestEngine.RunUntil(() => SettingsTests.Active("Do not view again") != null, 10));
        Player.Run("click Do not view again");
        Console.WriteLine($"[HomeScreenFixture] home screen after {Time.realtimeSinceStartup:0.0} s");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("CALLEMEX_WIFI_NETWORKS", null);
    }
}

// Settings, shutdown, network and Wi-Fi from the home screen, through the program's own pages.
public class SettingsTests : IClassFixture<HomeScreenFixture>
{
    private readonly HomeScreenFixture home;

    public SettingsTests(HomeScreenFixture home)
    {
        this.home = home;
    }

    public static GameObject Active(string name) => Engine.Find<GameObject>(false).LastOrDefault(g => g.name == name);

    private static string Text(string name) => Active(name)?.GetComponent<TMP_Text>()?.text ?? Active(name)?.GetComponent<Text>()?.text;

    private static void Click(string name)
    {
        Assert.True(Active(name) != null, "no active " + name);
        Player.Run("click " + name);
    }

    private static void Click(GameObject target)
    {
        GraphicRaycaster.NextClickTarget = target;
        Input.QueueClick(target.transform.position);
        TestEngine.RunUntil(() => !Input.Pending, 2);
        Player.Frames(0);
    }

    private static void Key(string key) => Player.Run("key " + key);

    // The settings tab, from wherever a test left the screen.
    private static SettingPage Settings()
    {
        Assert.True(TestEngine.RunUntil(() =>
        {
            if (NoticePanel.Instance.gameObject.activeSelf)
            {
                var close = Active("Notice Close Small Button") ?? Active("Notice Close Big Button");
                if (close != null) Click(close);
                else Key("Return");
            }
            else if (Active("Shutdown Back") != null) Click("Shutdown Back");
            else if (Active("WifiInputPage") != null) Click("Password Close");
            else if (Active("Wifi Setup Back") != null && Idle()) Click("Wifi Setup Back");
            else if (Active("NetworkSetup Back") != null && Idle()) Click("NetworkSetup Back");
            else if (Active("Setup Button") != null) Click("Setup Button");
            return SettingPage.Instance != null && SettingPage.Instance.gameObject.activeSelf && !NoticePanel.Instance.gameObject.activeSelf;
        }, 30), "settings page not reached");
        return SettingPage.Instance;
    }

    private static string SavedSetting(string key)
    {
        var json = UnityEngine.Object.FindObjectOfType<LibAES256>().Read(Path.Combine(Application.persistentDataPath, "ATS", "setting.bin"));
        return Newtonsoft.Json.Linq.JObject.Parse(json)[key]?.ToString();
    }

    [Fact]
    public void ShotPointSizeIsChosenShownAndSaved()
    {
        Settings();
        Click("BulletLarge");
        Assert.Equal(70, SettingManager.setting.shotPointSize);
        Assert.Equal("[70]", Text("Shot Point Focus"));
        Click("BulletSmall");
        Assert.Equal("[30]", Text("Shot Point Focus"));
        Click("BulletSizeRightIcon");
        Assert.Equal("[50]", Text("Shot Point Focus"));
        Assert.Equal("50", SavedSetting("shotPointSize"));
    }

    [Fact]
    public void VolumesStepByTenAndTheSoundManagerFollows()
    {
        Settings();
        while (SettingManager.setting.effectVolume < 100) Click("SFX Right");
        Click("SFX Right");
        Assert.Equal(100, SettingManager.setting.effectVolume);
        Assert.Equal("10", Text("SFX Volume Value"));
        Click("SFX Left");
        Assert.Equal(90, SettingManager.setting.effectVolume);
        while (SettingManager.setting.bgmVolume > 0) Click("BGM Left");
        Click("BGM Left");
        Assert.Equal(0, SettingManager.setting.bgmVolume);
        Click("BGM Right");
        Assert.Equal("1", Text("BGM Volume Value"));
        Assert.Equal(0.1f, SoundManager.Instance.BGM_Sound.volume, 3);
        Assert.Equal("90", SavedSetting("effectVolume"));
        Assert.Equal("10", SavedSetting("bgmVolume"));
    }

    [Fact]
    public void LanguageCyclesAndTheTextsChangeAtOnce()
    {
        Settings();
        foreach (var (code, shown) in new[] { ("zh-Hant", "繁體中文"), ("en", "English"), ("ko", "한국어") })
        {
            Click("Language Right");
            Assert.True(TestEngine.RunUntil(() => LocalizationSettings.SelectedLocale.Identifier.Code == code, 3), "locale " + code);
            Assert.Equal(shown, Text("Language Value"));
            Assert.Equal(code, ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage));
        }
    }

    [Fact]
    public void RestoreSettingsAsksThenResetsToTheDefaults()
    {
        Settings();
        Click("BulletLarge");
        Click("SFX Right");
        Click("Restore Setup Btn");
        Assert.True(TestEngine.RunUntil(() => NoticePanel.Instance.gameObject.activeSelf, 3));
        Key("Return"); // the alarm's OK has the focus
        Assert.True(TestEngine.RunUntil(() => !NoticePanel.Instance.gameObject.activeSelf, 3));
        Assert.Equal((50, 30, 30), (SettingManager.setting.shotPointSize, SettingManager.setting.effectVolume, SettingManager.setting.bgmVolume));
        Assert.Equal("[50]", Text("Shot Point Focus"));
        Assert.True(TestEngine.RunUntil(() => LocalizationSettings.SelectedLocale.Identifier.Code == "en", 3));
    }

    [Fact]
    public void ShutdownPanelOpensGoesBackAndRunsExitThroughContentsManager()
    {
        Settings();
        Click("ShutdownBtn");
        Assert.NotNull(Active("CALLEMEX Reboot"));
        Click("Shutdown Back");
        Assert.Null(Active("Shutdown Panel"));
        Click("ShutdownBtn");
        Key("DownArrow"); // Reboot → Program Exit
        Key("Return");
        Assert.True(Engine.QuitRequested);
        Click("Shutdown Back");
    }

    [Fact]
    public void FactoryResetAsksThenStartsTheInstalledToolThroughContentsManager()
    {
        Settings();
        // Not installed: the alarm says so.
        Click("Factory Reset Btn");
        Key("Return");
        Assert.True(TestEngine.RunUntil(() => Text("infoTextEvent")?.Contains("not installed") == true, 3), Text("infoTextEvent"));
        Key("Return");
        Assert.True(TestEngine.RunUntil(() => !NoticePanel.Instance.gameObject.activeSelf, 3));
        // Installed (a FactoryReset.exe that this machine cannot run): ContentsManager starts it, which fails here.
        File.WriteAllText(Path.Combine(PathManager.Instance.folderFactoryReset, "FactoryReset.exe"), "not a program");
        UtilManager.Instance.RefreshLocalUtilStatus();
        var log = new StringWriter();
        var stdout = Console.Out;
        Console.SetOut(log);
        try
        {
            Click("Factory Reset Btn");
            Key("Return");
            TestEngine.RunUntil(() => log.ToString().Contains("FactoryReset.exe"), 10);
        }
        finally
        {
            Console.SetOut(stdout);
            File.Delete(Path.Combine(PathManager.Instance.folderFactoryReset, "FactoryReset.exe"));
        }
        Assert.Contains("FactoryReset.exe", log.ToString());
    }

    private static WifiSetupPage OpenWifi()
    {
        Settings();
        Click("Network Setup Btn");
        Assert.True(TestEngine.RunUntil(() => Idle() && Text("Connection Type") != null, 5));
        Click("Wifi Info");
        Assert.True(TestEngine.RunUntil(() => Active("WifiPrefabs(Clone)") != null && Idle(), 5), "no Wi-Fi list");
        return WifiSetupPage.Instance;
    }

    private static GameObject Row(string ssid) =>
        Engine.Find<PrefabsWifi>(false).Select(p => p.gameObject).FirstOrDefault(g => g.GetComponent<PrefabsWifi>().wifiName.text == ssid);

    // Picks a network in the list; returns when the page has its answer (and its spinner is off).
    private static void Connect(string ssid)
    {
        var row = Row(ssid);
        Assert.True(row != null, ssid + " not listed");
        Click(row);
    }

    // No page spinner on (the Wi-Fi page keeps its spinner for at least 7 s after a connection request).
    private static bool Idle() => !Engine.Find<Loading>(false).Any(l => l.transform.parent.GetComponent<SettingPage>() || l.transform.parent.GetComponent<NetworkSetupPage>() || l.transform.parent.GetComponent<WifiSetupPage>());

    [Fact]
    public void NetworkSetupShowsTheConnectionTogglesWifiAndOpensTheWifiPage()
    {
        Settings();
        Click("Network Setup Btn");
        Assert.True(TestEngine.RunUntil(() => Idle() && !string.IsNullOrEmpty(Text("Connection Type")), 5));
        string type = WifiManager_PC.Instance.connectedType;
        string expected = type == "Wifi" ? WifiManager_PC.Instance.GetCurrentWifiSSID()
            : LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", type == "Ethernet" ? "Ethernet" : "Network");
        Assert.Equal(expected, Text("Connection Type"));
        bool wasOn = WifiManager_PC.Instance.nowWifiStatus;
        Click("Wifi OnOff");
        Assert.Equal(LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", wasOn ? "Toggle_Off" : "Toggle_On"), Text("Wifi Toggle Text"));
        Assert.True(TestEngine.RunUntil(Idle, 15));
        Click("Wifi Info");
        Assert.True(TestEngine.RunUntil(() => WifiSetupPage.Instance != null && WifiSetupPage.Instance.gameObject.activeSelf, 3));
    }

    [Fact]
    public void WifiListPagesTenNetworksAtATime()
    {
        Environment.SetEnvironmentVariable("CALLEMEX_WIFI_NETWORKS", string.Join(";", Enumerable.Range(1, 13).Select(i => $"Net-{i:00}::{90 - i}")));
        try
        {
            OpenWifi();
            Assert.True(TestEngine.RunUntil(() => Text("totalPageText") == "2", 3));
            Assert.Equal(10, Engine.Find<PrefabsWifi>(false).Count());
            Click("Page Right");
            Assert.Equal("2", Text("currentPageText"));
            Assert.Equal(3, Engine.Find<PrefabsWifi>(false).Count());
        }
        finally
        {
            Environment.SetEnvironmentVariable("CALLEMEX_WIFI_NETWORKS", null);
        }
    }

    [Fact]
    public void OpenNetworkConnectsAndTheStatusIconFollows()
    {
        var icon = Engine.Find<NetworkStatusView>(true).First().transform.Find("icon").GetComponent<Image>();
        if (WifiManager_PC.Instance.GetCurrentWifiSSID() == "Kiosk-Open") WifiManager_PC.Instance.DisconnectWifi();
        OpenWifi();
        Connect("Kiosk-Open");
        Assert.True(TestEngine.RunUntil(() => Text("Wifi Connection") == "Kiosk-Open", 5), Text("Wifi Connection"));
        Assert.Null(Row("Kiosk-Open"));
        Assert.True(TestEngine.RunUntil(Idle, 10), "spinner still on");
        Settings();
        Click("Back Btn");
        // The icon shows the Wi-Fi once the maker's server answers (NetworkChecker's isInternet, held on here).
        var view = Engine.Find<NetworkStatusView>(true).First();
        var wifiIcon = (Sprite)typeof(NetworkStatusView).GetField("wifiIcon", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(view);
        try
        {
            if (Application.internetReachability != NetworkReachability.NotReachable)
                Assert.True(TestEngine.RunUntil(() => { Global.Instance.isInternet = true; return icon.sprite == wifiIcon; }, 5), "status icon " + icon.sprite?.name);
        }
        finally
        {
            Global.Instance.isInternet = false;
        }
    }

    private static void TypeOnKeyboard(string text)
    {
        foreach (char c in text) Click("Key " + char.ToUpperInvariant(c));
    }

    // The password typed on the on-screen keyboard (KeyButton clicks), with a slip mended by backspace.
    [Fact]
    public void SecuredNetworkJoinsWithThePasswordTypedOnTheOnScreenKeyboard()
    {
        WifiManager_PC.Instance.RemoveWifiProfile("Kiosk-Secure");
        OpenWifi();
        Connect("Kiosk-Secure");
        Assert.True(TestEngine.RunUntil(() => Active("WifiInputPage") != null, 5), "no password page");
        Assert.Equal("Kiosk-Secure", Text("Wifi Name"));
        TypeOnKeyboard("callemexx");
        Click("Key BACK");
        TypeOnKeyboard("123");
        Assert.Equal("•••••••••••", Text("Password Text"));
        Click("Key OK");
        Assert.True(TestEngine.RunUntil(() => Text("Wifi Connection") == "Kiosk-Secure", 8), Text("Wifi Connection"));
        Assert.Contains("Kiosk-Secure", NativeWifi.EnumerateProfileNames());
    }

    // A secured network whose profile is saved joins without the password page.
    [Fact]
    public void SavedNetworkJoinsWithoutAskingThePassword()
    {
        Settings();
        if (!NativeWifi.EnumerateProfileNames().Contains("Kiosk-Secure"))
        {
            var run = WifiManager_PC.Instance.ConnectToSecureWifi("Kiosk-Secure", "callemex123");
            WifiManager_PC.Instance.StartCoroutine(run);
            Assert.True(TestEngine.RunUntil(() => WifiManager_PC.Instance.GetCurrentWifiSSID() == "Kiosk-Secure" && !WifiManager_PC.Instance.isConnecting, 5));
        }
        if (WifiManager_PC.Instance.GetCurrentWifiSSID() == "Kiosk-Secure") WifiManager_PC.Instance.DisconnectWifi();
        OpenWifi();
        Connect("Kiosk-Secure");
        Assert.True(TestEngine.RunUntil(() => Text("Wifi Connection") == "Kiosk-Secure", 5), Text("Wifi Connection"));
        Assert.Null(Active("WifiInputPage"));
    }

    [Fact]
    public void WrongPasswordTypedOnAPhysicalKeyboardIsRefusedAndRolledBack()
    {
        OpenWifi();
        string previous = WifiManager_PC.Instance.GetCurrentWifiSSID();
        Connect("Cafe-WiFi");
        Assert.True(TestEngine.RunUntil(() => Active("WifiInputPage") != null, 5));
        Player.Run("type wrongpass");
        Assert.True(TestEngine.RunUntil(() => Active("Wifi Buttons") != null && Active("Keyboard") == null, 3), "physical keyboard layout");
        Click("Confirm Ok");
        Assert.True(TestEngine.RunUntil(() => Active("Loading") != null, 3));
        Assert.True(TestEngine.RunUntil(() => Idle() && !WifiManager_PC.Instance.isRollingBack, 15));
        if (previous != null)
            Assert.True(TestEngine.RunUntil(() => WifiManager_PC.Instance.GetCurrentWifiSSID() == previous, 5), "rolled back to " + previous);
        Assert.DoesNotContain("Cafe-WiFi", NativeWifi.EnumerateProfileNames());
        Assert.NotNull(Row("Cafe-WiFi"));
    }

    [Fact]
    public void EmptyPasswordIsRefusedAtOnce()
    {
        OpenWifi();
        Connect("Cafe-WiFi");
        Assert.True(TestEngine.RunUntil(() => Active("WifiInputPage") != null, 5));
        Click("Key OK");
        Assert.True(TestEngine.RunUntil(Idle, 3), "the refusal should come at once");
        Assert.NotEqual("Cafe-WiFi", WifiManager_PC.Instance.GetCurrentWifiSSID());
        Assert.DoesNotContain("Cafe-WiFi", NativeWifi.EnumerateProfileNames());
    }

    // The device check page, then the sensor check: five board shots counted through their error codes, twice.
    [Fact]
    public void DeviceCheckShowsTheKioskAndTheSensorCheckNamesTheSensorThatMissed()
    {
        string L(string table, string key) => LocalizationSettings.StringDatabase.GetLocalizedString(table, key);
        Settings();
        Click("Device Check Btn");
        Assert.Equal("CALLEMEX32", Text("Model"));
        Click("Sensor Check");
        foreach (var (masks, result) in new[] { (new[] { 15, 15, 7, 15, 15 }, L("SensorCheck", "Result_SensorPass")), (new[] { 7, 7, 7, 7, 7 }, "No. 4 " + L("SensorCheck", "Result_SensorError")) })
        {
            Click("Middle");
            foreach (int mask in masks) SerialManager.Instance.DataParsing("{\"E1\":[0,0,0,0,25.0],\"EC\":" + mask + "}");
            Assert.Equal(result, Text("Sensor Result"));
        }
        Click("Right");
    }
}
