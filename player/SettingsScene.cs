// The insides of the settings tab (SettingPage), its shutdown panel, the device and sensor check pages, and the network pages it opens
// (NetworkSetupPage → WifiSetupPage → WifiInputPage with its on-screen keyboard). As in CommandPostScene, only
// what a scene file would set: the names the click and focus handlers switch on, arrays of the length the code
// indexes, components on the right objects, labels (TMP text with a LocalizeStringEvent of the "Setting" table),
// a 2-D layout where the code moves focus by position, and the panels that start switched off.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public static partial class Player
{
    static partial void WireSettings(GameObject canvas, CommandPostPage page)
    {
        var setting = Get<SettingPage>(Get<ContentsUpdateDisplay>(page, "contentsUpdateDisplay"), "settingPage");
        var labels = new List<LocalizeStringEvent>();
        var ui = setting.gameObject;

        // The rows, top to bottom; names as SettingPage's click (Contains) and focus handlers read them.
        GameObject Row(string field, string name, string key)
        {
            var b = SettingsWiring.Button(ui, name, key, labels);
            Wire(setting, field, b);
            return b;
        }
        var rows = new List<GameObject>
        {
            Row("needProductRegiBtn", "Register Device Btn", "Setting_Register"),
            Row("accountInfoBtn", "Account Info Btn", "Setting_Account"),
            Row("networkSetupBtn", "Network Setup Btn", "Setting_Network"),
            Row("softwareUpdateBtn", "Software Update Btn", "Setting_SoftwareUpdate"),
            Row("deviceCheckBtn", "Device Check Btn", "Setting_DeviceCheck"),
        };

        // Shot point size: three bullets at the x the code moves its focus frame to (-390, -250, -110), arrows beside.
        var shot = Row("shotPointSizeObj", "ShotPointSizePanel", "Setting_ShotPoint");
        var bullets = new[] { ("BulletSmall", 30, -390), ("BulletMiddle", 50, -250), ("BulletLarge", 70, -110) }.Select(b =>
        {
            var go = Btn(shot, b.Item1);
            SettingsWiring.Text(go, b.Item1 + " Text", b.Item2.ToString());
            ((RectTransform)go.transform).anchoredPosition = new Vector2(b.Item3, 0);
            return go;
        }).ToArray();
        Btn(shot, "BulletSizeLeftIcon");
        Btn(shot, "BulletSizeRightIcon");
        var frame = Get<RectTransform>(setting, "shotPointFocusImg");
        frame.SetParent(shot.transform, false);
        frame.gameObject.name = "Shot Point Focus";
        frame.gameObject.AddComponent<TextMeshProUGUI>();
        frame.gameObject.AddComponent<ShotPointFocusView>().bullets = bullets;

        // Volumes: the value text and the knob the code moves, and the step arrows.
        foreach (var (prefix, field, panel, key) in new[] { ("SFX", "sfx", "SFX Volume Panel", "Setting_SFX"), ("BGM", "bgm", "BGM Volume Panel", "Setting_BGM") })
        {
            var row = Row(field + "VolumeObj", panel, key);
            Btn(row, prefix + " Left");
            Btn(row, prefix + " Right");
            Get<Component>(setting, field + "VolumeRectTransform").transform.SetParent(row.transform, false);
            var value = Get<Component>(setting, field + "VolumeObjectText");
            value.transform.SetParent(row.transform, false);
            value.gameObject.name = prefix + " Volume Value";
        }

        var language = Row("languageObj", "Language Panel", "Setting_Language");
        Btn(language, "Language Left");
        Btn(language, "Language Right");
        labels.Add(SettingsWiring.Label(language, "Language Value", "Setting_LanguageValue"));

        rows.AddRange(new[] { shot, Get<GameObject>(setting, "sfxVolumeObj"), Get<GameObject>(setting, "bgmVolumeObj"), language });
        rows.Add(Row("restoreSetupBtn", "Restore Setup Btn", "Setting_Restore"));
        rows.Add(Row("factoryResetBtn", "Factory Reset Btn", "Setting_FactoryReset"));
        rows.Add(Row("backBtn", "Back Btn", "Setting_Back"));
        rows.Add(Row("shutdownBtn", "ShutdownBtn", "Setting_Shutdown"));
        Wire(setting, "buttonFocus", rows.Select(r => r.GetComponent<ButtonEvent>()).ToList());
        Get<Component>(setting, "detectionCountText").gameObject.name = "Detection Count";
        Get<Component>(setting, "programVer").gameObject.name = "Program Version";

        // The settings page's own spinner (the scene-data stand-in may have handed it the home page's).
        Wire(setting, "loadingSpinner", Child(ui, "Loading", typeof(Loading)).GetComponent<Loading>());
        Get<Loading>(setting, "loadingSpinner").gameObject.SetActive(false);
        Get<Component>(setting, "accountInfoObj").gameObject.SetActive(false);

        // Shutdown panel: the three buttons it indexes 0..2 (reboot, exit, back), switched off until "Shutdown".
        var shutdown = Get<ShutdownPanel>(setting, "shutdownPanel");
        shutdown.gameObject.name = "Shutdown Panel";
        Wire(shutdown, "btnObjects", new[] { ("CALLEMEX Reboot", "Shutdown_Reboot"), ("Program Exit", "Shutdown_Exit"), ("Shutdown Back", "Setting_Back") }
            .Select(b => SettingsWiring.Button(shutdown.gameObject, b.Item1, b.Item2, labels)).ToArray());
        shutdown.gameObject.SetActive(false);

        // Network setup and Wi-Fi pages: siblings of the settings page, switched off.
        var network = Child(canvas, "NetworkSetupPage", typeof(NetworkSetupPage)).GetComponent<NetworkSetupPage>();
        var wifi = Child(canvas, "WifiSetupPage", typeof(WifiSetupPage)).GetComponent<WifiSetupPage>();
        Wire(setting, "networkSetupCollection", network.gameObject);
        WireNetworkSetup(network, wifi, setting, labels);
        WireWifiSetup(wifi, network, labels);

        // Device check and sensor check pages: siblings of the settings page, switched off.
        var deviceCheck = Child(canvas, "DeviceCheck", typeof(DeviceCheck)).GetComponent<DeviceCheck>();
        var sensorCheck = Child(canvas, "SensorCheckPage", typeof(SensorCheckPage)).GetComponent<SensorCheckPage>();
        Wire(setting, "deviceCheckCollection", deviceCheck.gameObject);
        WireDeviceCheck(deviceCheck, sensorCheck, setting);
        WireSensorCheck(sensorCheck, deviceCheck, setting);

        Set(setting, "localizeEvents", labels.ToArray());
        network.gameObject.SetActive(false);
        wifi.gameObject.SetActive(false);
        deviceCheck.gameObject.SetActive(false);
        sensorCheck.gameObject.SetActive(false);
    }

    // A page's buttons, named as its click handler switches on, in the order of its focus (its buttonEvents).
    private static void Buttons(Component page, params (string field, string name)[] buttons)
    {
        Wire(page, "buttonEvents", buttons.Select(b =>
        {
            var go = Btn(page.gameObject, b.name);
            Wire(page, b.field, go);
            return go.GetComponent<ButtonEvent>();
        }).ToArray());
    }

    // The device check page: the pages it switches to, its three buttons, the status texts it sets (named for `show`),
    // and the install validation test's button, whose onClick the scene's listener points at the test.
    private static void WireDeviceCheck(DeviceCheck device, SensorCheckPage sensor, SettingPage setting)
    {
        Wire(device, "settingCollection", setting.gameObject);
        Wire(device, "commandPostCollection", Get<GameObject>(setting, "commandpostCollection"));
        Wire(device, "sensorCheckCollection", sensor.gameObject);
        Buttons(device, ("sensorCheckBtn", "Sensor Check"), ("backBtn", "Back"), ("gotoCpBtn", "GoToCp"));
        foreach (var (field, name) in new[] { ("launcherVerText", "Launcher Version"), ("factoryResetVerText", "FactoryReset Version"),
            ("updaterVerText", "Updater Version"), ("newmathDllVerText", "Sensor Math Version"), ("shortSerialText", "Short Serial"),
            ("modelNameText", "Model"), ("spaceText", "Storage"), ("installedContents", "Installed Contents"), ("networkIpText", "IP Address"),
            ("serialPortStatusText", "Board Status"), ("installTestResultText", "Install Test Result") })
        {
            Get<Component>(device, field).gameObject.name = name;
        }
        Btn(device.gameObject, "Install Validation Test").GetComponent<Button>().onClick.AddListener(device.OnClickInstallValidationTest);
    }

    // The sensor check page: the pages it switches to; its start, shooting and end pages; Left (device check), Middle
    // (start, try again; its caption inside), Right (home); five shot marks, four sensor results and the texts it sets
    // (named for `show`); the title and info its LocalizeStringEvents fill, on the start page.
    private static void WireSensorCheck(SensorCheckPage sensor, DeviceCheck device, SettingPage setting)
    {
        Wire(sensor, "deviceCheckCollection", device.gameObject);
        Wire(sensor, "commandPostCollection", Get<GameObject>(setting, "commandpostCollection"));
        Buttons(sensor, ("leftBtn", "Left"), ("middleBtn", "Middle"), ("rightBtn", "Right"));
        var caption = Get<Component>(sensor, "middleBtnText");
        caption.transform.SetParent(Get<GameObject>(sensor, "middleBtn").transform, false);
        caption.gameObject.name = "Middle Text";
        var (start, shooting, end) = (Get<GameObject>(sensor, "startPage"), Get<GameObject>(sensor, "shootingPage"), Get<GameObject>(sensor, "shotEndPage"));
        Wire(sensor, "shotImages", Enumerable.Range(1, 5).Select(i => Child(shooting, "Shot " + i, typeof(Image)).GetComponent<Image>()).ToArray());
        Wire(sensor, "resultEffectImages", Enumerable.Range(1, 4).Select(i => Child(end, "Sensor " + i + " Detected")).ToArray());
        Wire(sensor, "resultNumber", Enumerable.Range(1, 4).Select(i => Child(end, "Sensor " + i, typeof(Image)).GetComponent<Image>()).ToArray());
        Get<Component>(sensor, "shotCountText").gameObject.name = "Shot Count";
        Get<Component>(sensor, "shotResult").gameObject.name = "Shot Result";
        Get<Component>(sensor, "resultText").gameObject.name = "Sensor Result";
        Get<Component>(sensor, "resultText").transform.SetParent(end.transform, false);
        foreach (var (field, name) in new[] { ("localizedTitleEvent", "Sensor Check Title"), ("localizedInfoEvent", "Sensor Check Info") })
        {
            var text = Get<Component>(sensor, field);
            text.gameObject.AddComponent<TextMeshProUGUI>();
            text.gameObject.name = name;
            text.transform.SetParent(start.transform, false);
        }
    }

    private static void WireNetworkSetup(NetworkSetupPage network, WifiSetupPage wifi, SettingPage setting, List<LocalizeStringEvent> labels)
    {
        var ui = network.gameObject;
        var wifiRow = SettingsWiring.Button(ui, "Wifi Info", "Network_Wifi", labels);
        var onOff = Btn(wifiRow, "Wifi OnOff");
        Get<Component>(network, "wifiToggleText").transform.SetParent(onOff.transform, false);
        foreach (var f in new[] { "wifiToggleOn", "wifiToggleOff" }) Get<GameObject>(network, f).transform.SetParent(onOff.transform, false);
        Get<GameObject>(network, "wifiRowFocus").transform.SetParent(wifiRow.transform, false);
        Get<GameObject>(network, "wifiRowFocus").SetActive(false);
        var btRow = SettingsWiring.Button(ui, "Bluetooth Info", "Network_Bluetooth", labels);
        var btOnOff = Btn(btRow, "Bluetooth OnOff");
        foreach (var f in new[] { "bluetoothToggleOn", "bluetoothToggleOff" }) Get<GameObject>(network, f).transform.SetParent(btOnOff.transform, false);
        Get<GameObject>(network, "bluetoothRowFocus").transform.SetParent(btRow.transform, false);
        Get<GameObject>(network, "bluetoothRowFocus").SetActive(false);
        Wire(network, "backBtn", SettingsWiring.Button(ui, "NetworkSetup Back", "Setting_Back", labels));
        Wire(network, "wifiSetupPage", wifi.gameObject);
        Wire(network, "SettingCollection", setting.gameObject);
        Wire(network, "loadingSpinner", Child(ui, "Loading", typeof(Loading)).GetComponent<Loading>());
        Get<Loading>(network, "loadingSpinner").gameObject.SetActive(false);
        Get<GameObject>(network, "bluetoothSetupPage").SetActive(false);
        Get<Component>(network, "connectionTypeText").gameObject.name = "Connection Type";
        Get<Component>(network, "connectionStatusText").gameObject.name = "Connection Status";
        Get<Component>(network, "wifiToggleText").gameObject.name = "Wifi Toggle Text";
        Get<Component>(network, "bluetoothToggleText").gameObject.name = "Bluetooth Toggle Text";
    }

    private static void WireWifiSetup(WifiSetupPage wifi, NetworkSetupPage network, List<LocalizeStringEvent> labels)
    {
        var ui = wifi.gameObject;
        Btn(ui, "Wifi On Off");
        var back = SettingsWiring.Button(ui, "Wifi Setup Back", "Setting_Back", labels);
        Wire(wifi, "backBtn", back);
        Wire(wifi, "wifiSetupBackButton", back);
        Wire(wifi, "networkSetupPage", network.gameObject);
        Wire(wifi, "loadingSpinner", Child(ui, "Loading", typeof(Loading)).GetComponent<Loading>());
        Get<Loading>(wifi, "loadingSpinner").gameObject.SetActive(false);
        Get<Component>(wifi, "conntedTypeText").gameObject.name = "Wifi Connection";
        Get<Component>(wifi, "connectedText").gameObject.name = "Wifi Connection Status";
        Get<Component>(wifi, "toggleText").gameObject.name = "Wifi Toggle Text";

        // The list: a prefab row ("WifiPrefabs", its name, lock and signal icons) copied under the spawn point.
        var row = Engine.NewPrefab("WifiPrefabs");
        foreach (var t in new[] { typeof(Image), typeof(Button), typeof(ButtonEvent), typeof(PrefabsWifi) }) row.AddComponent(t);
        var focus = Engine.NewPrefab("Focus");
        focus.transform.SetParent(row.transform, false);
        focus.SetActive(false);
        Set(row.GetComponent<ButtonEvent>(), "focusImage", focus);
        Wire(wifi, "wifiPrefabs", row);
        Wire(wifi, "prefabsWifi", row.GetComponent<PrefabsWifi>());
        var scroll = Get<ScrollRect>(wifi, "contentsScrollRect");
        Get<GameObject>(wifi, "spawnPoint").transform.SetParent(scroll.transform, false);

        var pagination = Get<GameObject>(wifi, "paginationPanel");
        Wire(wifi, "leftArrowBtn", Btn(pagination, "Page Left").GetComponent<Button>());
        Wire(wifi, "rightArrowBtn", Btn(pagination, "Page Right").GetComponent<Button>());
        foreach (var f in new[] { "currentPageText", "totalPageText" }) Get<Component>(wifi, f).transform.SetParent(pagination.transform, false);
        pagination.SetActive(false);

        // The password panel over a dimmed background, both off until a secured network needs a password.
        var background = Get<GameObject>(wifi, "wifiLoginBackground");
        var input = Get<WifiInputPage>(wifi, "wifiLoginPanel");
        input.gameObject.name = "WifiInputPage";
        background.SetActive(false);
        input.gameObject.SetActive(false);
        WireWifiInput(input, wifi, background, labels);
        Wire(wifi, "customInputField", Get<CustomInputField>(input, "customInputField"));
    }

    // The password page: the field (bullets), the on-screen keyboard of KeyButtons on a grid (the code moves focus by
    // position), the close key, and the Cancel/Confirm pair shown instead of the keyboard when a physical one is typed on.
    private static void WireWifiInput(WifiInputPage input, WifiSetupPage wifi, GameObject background, List<LocalizeStringEvent> labels)
    {
        var ui = input.gameObject;
        Set(input, "wifiSetupPage", wifi);
        Wire(input, "wifiLoginBackground", background);
        Get<Component>(input, "wifiNameText").gameObject.name = "Wifi Name";
        var field = Get<CustomInputField>(input, "customInputField");
        field.gameObject.name = "Password Field";
        field.transform.SetParent(ui.transform, false);
        var shown = Child(field.gameObject, "Password Text", typeof(Text));
        Wire(field, "inputFieldText", shown.GetComponent<Text>());
        var placeholder = SettingsWiring.Label(field.gameObject, "Password Placeholder", "Wifi_Password");
        labels.Add(placeholder);
        Wire(field, "externalPlaceholder", placeholder.gameObject);
        Btn(ui, "Password Close");

        var keyboard = Child(ui, "Keyboard");
        Wire(input, "keyboardRoot", keyboard.transform);
        var rows = new[]
        {
            new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "0", "BACK" },
            new[] { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" },
            new[] { "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T" },
            new[] { "SHIFT", "U", "V", "W", "X", "Y", "Z" },
            new[] { "#+=", "LANG", "SPACE", "ENTER" },
        };
        var captions = new Dictionary<string, string> { { "BACK", "←" }, { "SHIFT", "Shift" }, { "LANG", "한/A" }, { "SPACE", "Space" }, { "ENTER", "OK" }, { "#+=", "#+=" } };
        for (int y = 0; y < rows.Length; y++)
        {
            for (int x = 0; x < rows[y].Length; x++)
            {
                string id = rows[y][x];
                var key = Child(keyboard, "Key " + (id == "ENTER" ? "OK" : id), typeof(TextMeshProUGUI), typeof(KeyButton));
                key.GetComponent<KeyButton>().keyId = id;
                key.GetComponent<TextMeshProUGUI>().text = captions.TryGetValue(id, out var c) ? c : id;
                key.transform.localPosition = new Vector3(x * 100 + (rows[y].Length < 10 ? 50 : 0), -y * 100, 0);
                if (id == "SHIFT") Wire(input, "shiftIconImage", Child(key, "Shift Icon", typeof(Image)).GetComponent<Image>());
            }
        }
        var highlight = Child(ui, "Key Focus", typeof(Image));
        Wire(input, "focusHighlight", (RectTransform)highlight.transform);
        highlight.SetActive(false);

        var buttons = Get<GameObject>(input, "wifiButtons");
        buttons.name = "Wifi Buttons";
        foreach (var (name, focusField, key) in new[] { ("Cancel Close", "cancelButtonFocus", "Wifi_Cancel"), ("Confirm Ok", "confirmButtonFocus", "Wifi_Confirm") })
        {
            var b = SettingsWiring.Button(buttons, name, key, labels);
            var f = Get<GameObject>(input, focusField);
            f.transform.SetParent(b.transform, false);
            f.SetActive(false);
        }
        buttons.SetActive(false);
    }
}

// Helpers of the settings wiring (a class of its own, so that the other wiring files' helpers cannot clash).
internal static class SettingsWiring
{
    // A named button with a focus frame and a label of the "Setting" string table.
    public static GameObject Button(GameObject parent, string name, string key, List<LocalizeStringEvent> labels)
    {
        var b = Player.Btn(parent, name);
        var focus = Player.Child(b, "Focus");
        focus.SetActive(false);
        Player.Set(b.GetComponent<ButtonEvent>(), "focusImage", focus);
        labels.Add(Label(b, name + " Text", key));
        return b;
    }

    // A text that follows the selected language.
    public static LocalizeStringEvent Label(GameObject parent, string name, string key)
    {
        var go = Player.Child(parent, name, typeof(TextMeshProUGUI), typeof(LocalizeStringEvent));
        var e = go.GetComponent<LocalizeStringEvent>();
        e.SetTable("Setting");
        e.SetEntry(key);
        return e;
    }

    public static GameObject Text(GameObject parent, string name, string text)
    {
        var go = Player.Child(parent, name, typeof(TextMeshProUGUI));
        go.GetComponent<TextMeshProUGUI>().text = text;
        return go;
    }
}

// Nothing is drawn, so the settings' shot-point focus frame shows as text: the label of the bullet it sits on.
public class ShotPointFocusView : MonoBehaviour
{
    public GameObject[] bullets;

    private void Update()
    {
        var frame = (RectTransform)transform;
        var under = bullets.FirstOrDefault(b => ((RectTransform)b.transform).anchoredPosition == frame.anchoredPosition);
        var text = GetComponent<TMP_Text>();
        string value = under == null ? "" : "[" + under.GetComponentInChildren<TMP_Text>().text + "]";
        if (text.text != value) text.text = value;
    }
}
