/*
 * Shows the current network connection (Ethernet, Wi-Fi with its SSID and signal bars, or
 * disconnected) and the Wi-Fi and Bluetooth toggle rows, using the WifiManager_PC singleton's
 * state and events. Each time the page is enabled it subscribes to Global input events and
 * WifiManager_PC events, then runs a full refresh behind a spinner on the first open or a quick
 * refresh on later opens. OnDisable removes those subscriptions. A Wi-Fi toggle runs as a
 * coroutine guarded by _isWifiToggling: the off path settles after a fixed delay, and the on path
 * waits for a manager event or a 12 s timeout. Arcade keys and clicks both go to NoticePanel while
 * it is open and are dropped while the spinner is armed.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class NetworkSetupPage : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; a second instance destroys its own GameObject instead of replacing
    /// this one.
    /// </summary>
    public static NetworkSetupPage Instance;

    [Header("Connection Status Row")]
    [SerializeField] private Image connectionTypeIcon;
    [SerializeField] private TextMeshProUGUI connectionTypeText;
    [SerializeField] private TextMeshProUGUI connectionStatusText;
    [SerializeField] private Image wifiSignalIcon;

    [Header("Wi-Fi Row")]
    [SerializeField] private GameObject wifiToggleOn;
    [SerializeField] private GameObject wifiToggleOff;
    [SerializeField] private TextMeshProUGUI wifiToggleText;
    [SerializeField] private GameObject wifiRowFocus;
    [SerializeField] private GameObject wifiArrowBtn;

    [Header("Bluetooth Row")]
    [SerializeField] private GameObject bluetoothToggleOn;
    [SerializeField] private GameObject bluetoothToggleOff;
    [SerializeField] private TextMeshProUGUI bluetoothToggleText;
    [SerializeField] private GameObject bluetoothRowFocus;
    [SerializeField] private GameObject bluetoothArrowBtn;

    [Header("Back Button")]
    [SerializeField] private GameObject backBtn;

    [Header("Sub Pages")]
    [SerializeField] private GameObject wifiSetupPage;
    [SerializeField] private GameObject bluetoothSetupPage;

    [Header("Main Page")]
    [SerializeField] public GameObject mainPage;

    [Header("Loading")]
    [SerializeField] private Loading loadingSpinner;
    [SerializeField] private GameObject SettingCollection;

    /// <summary>
    /// Index 0 is the LAN icon, 1 is Wi-Fi and 2 is the disconnected globe; every SetConnectionUI
    /// caller picks from these three slots.
    /// </summary>
    private Sprite[] connectionIcons;
    /// <summary>
    /// Signal bar sprites 0 to 4, with 4 the strongest; SetSignalSprite maps the manager's strength
    /// text onto these indices.
    /// </summary>
    private Sprite[] wifiSignalSprites;
    bool isWifiOn;
    bool isBluetoothOn;

    /// <summary>
    /// True from StartLoading until StopLoading; both input handlers return early while it is set,
    /// so the page ignores input during loading.
    /// </summary>
    private bool _loadingArmed;
    /// <summary>
    /// Set when OnOffWifi starts. It is cleared by the off path after its delay, by the connect,
    /// Ethernet and disabled events, by the timeout, and in OnDisable. While it is set, ToggleWifi
    /// refuses new toggles and disconnect events are ignored.
    /// </summary>
    private bool _isWifiToggling = false;
    /// <summary>
    /// Handle of the running WifiOnTimeout_PC, kept so that connection events and OnDisable can
    /// stop it early.
    /// </summary>
    private Coroutine _wifiOnTimeoutCo;
    /// <summary>
    /// Only the first OnEnable runs the slower InitializeCoroutine with the spinner.
    /// </summary>
    private bool _isFirstOpen = true;

    /// <summary>
    /// Row that has arcade focus; top to bottom the order is WifiRow, BluetoothRow, Back.
    /// </summary>
    private ArcadeSelect arcadeSelect;
    private enum ArcadeSelect
    {
        WifiRow,
        BluetoothRow,
        Back
    }

    private void Awake()
    {
        if (Instance == null) Instance = this;
        else if (Instance != this) Destroy(gameObject);

        connectionIcons = new Sprite[3];
        connectionIcons[0] = Resources.Load<Sprite>("Image/Icon/Lan");
        connectionIcons[1] = Resources.Load<Sprite>("Image/Icon/Wifi");
        connectionIcons[2] = Resources.Load<Sprite>("Image/Icon/globe_disconnect");

        wifiSignalSprites = new Sprite[5];
        // Loads sprites named 0 through 4 from the WifiSignal folder into matching slots.
        for (var i = 0; i < 5; i++) wifiSignalSprites[i] = Resources.Load<Sprite>($"Image/Icon/WifiSignal/{i}");
    }

    private void OnEnable()
    {
        // Registers this page as the current page with Global each time it is shown.
        Global.Instance.nowPage = gameObject;

        // Each += here has a matching -= in OnDisable, so hiding and reshowing the page does not
        // add the handlers twice.
        Global.Instance.PassOnClickEvent += Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent += Global_PassOnArcadeEvent;

        // ★ WifiManager_PC 이벤트 구독
        WifiManager_PC.Instance.WifiConnect += OnWifiConnected_PC;
        WifiManager_PC.Instance.EthernetConnect += OnEthernetConnected_PC;
        WifiManager_PC.Instance.NetworkDisconnect += OnNetworkDisconnected_PC;
        WifiManager_PC.Instance.WifiEnabled += OnWifiEnabled_PC;
        WifiManager_PC.Instance.WifiDisabled += OnWifiDisabled_PC;
        WifiManager_PC.Instance.ConnectTypeEvent += OnConnectionTypeChanged_PC;

        // The first open shows the spinner and waits for the manager. Later opens, such as
        // returning from the Wi-Fi subpage, refresh immediately without blocking input.
        if (_isFirstOpen)
        {
            _isFirstOpen = false;
            StartCoroutine(InitializeCoroutine());
        }
        else
        {
            StartCoroutine(QuickRefreshCoroutine());
        }

        // Focus is reset to the Wi-Fi row every time the page is shown, whatever was selected
        // before.
        arcadeSelect = ArcadeSelect.WifiRow;
        AllFocusOff(); wifiRowFocus.SetActive(true);
    }

    private IEnumerator QuickRefreshCoroutine()
    {
        // Same order as InitializeCoroutine, but without the spinner and without the 0.5 s wait
        // between requesting a network check and reading connectedType.
        yield return StartCoroutine(RefreshWifiStatusCoroutine());
        RefreshBluetoothStatus();
        WifiManager_PC.Instance.CheckNetworkConnection();
        RefreshConnectionStatus_PC();
        yield return null;
    }

    private void OnDisable()
    {
        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;

        // Stops a pending Wi-Fi-on timeout and clears the toggle flag, so a toggle cut short by
        // leaving the page does not block toggling on the next open.
        CancelWifiOnTimeout();
        _isWifiToggling = false;

        // ★ WifiManager_PC 이벤트 구독 해제
        WifiManager_PC.Instance.WifiConnect -= OnWifiConnected_PC;
        WifiManager_PC.Instance.EthernetConnect -= OnEthernetConnected_PC;
        WifiManager_PC.Instance.NetworkDisconnect -= OnNetworkDisconnected_PC;
        WifiManager_PC.Instance.WifiEnabled -= OnWifiEnabled_PC;
        WifiManager_PC.Instance.WifiDisabled -= OnWifiDisabled_PC;
        WifiManager_PC.Instance.ConnectTypeEvent -= OnConnectionTypeChanged_PC;
    }

    private void CancelWifiOnTimeout()
    {
        // Does nothing when no timeout is pending, so any handler can call it unconditionally.
        if (_wifiOnTimeoutCo != null)
        {
            StopCoroutine(_wifiOnTimeoutCo);
            _wifiOnTimeoutCo = null;
        }
    }

    private IEnumerator InitializeCoroutine()
    {
        // Input is blocked for the whole sequence: about 0.5 s for the manager to settle, then 1 s
        // more after the status is drawn. An Ethernet or Wi-Fi event arriving meanwhile can stop
        // the spinner earlier.
        StartLoading();
        yield return StartCoroutine(RefreshWifiStatusCoroutine());
        RefreshBluetoothStatus();
        WifiManager_PC.Instance.CheckNetworkConnection();
        yield return new WaitForSeconds(0.5f);
        RefreshConnectionStatus_PC();
        yield return new WaitForSeconds(1.0f);
        StopLoading();
    }

    // ==================== ★ PC 전용 이벤트 핸들러 ★ ====================

    private void OnWifiConnected_PC()
    {
        // Ends a Wi-Fi-on toggle by cancelling the timeout, clearing the flag and stopping the
        // spinner. A null SSID falls back to the label "Wi-Fi", and the signal text selects the
        // bar sprite.
        Debug.Log("[NetworkSetupPage] PC Event: WiFi Connected");
        CancelWifiOnTimeout();
        _isWifiToggling = false;

        isWifiOn = true;
        UpdateWifiToggleUI();

        string ssid = WifiManager_PC.Instance.GetCurrentWifiSSID();
        string signal = WifiManager_PC.Instance.GetCurrentWifiSignalStrength();

        SetConnectionUI(ssid ?? "Wi-Fi", true, connectionIcons[1], signal);
        StopLoading();
    }

    private void OnEthernetConnected_PC()
    {
        // Also ends any pending toggle. Passing a null signal hides the signal bars, since a wired
        // link has none.
        Debug.Log("[NetworkSetupPage] PC Event: Ethernet Connected");
        CancelWifiOnTimeout();
        _isWifiToggling = false;
        StopLoading();
        SetConnectionUI(LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Ethernet"), true, connectionIcons[0], null);
    }

    private void OnNetworkDisconnected_PC()
    {
        Debug.Log("[NetworkSetupPage] PC Event: Network Disconnected");
        // Ignored mid-toggle, so a disconnect reported while Wi-Fi is switching does not stop the
        // spinner early. The off path has already drawn the disconnected state itself.
        if (_isWifiToggling) return;
        StopLoading();
        SetConnectionUI(LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Network"), false, connectionIcons[2], null);
    }

    private void OnWifiEnabled_PC()
    {
        // Only flips the toggle; the flag and spinner stay in place until a connect event, a
        // disable event or the timeout ends the toggle.
        Debug.Log("[NetworkSetupPage] PC Event: WiFi Enabled");
        isWifiOn = true;
        UpdateWifiToggleUI();
    }

    private void OnWifiDisabled_PC()
    {
        // Treated as the end of any toggle in progress, with the row shown as disconnected.
        Debug.Log("[NetworkSetupPage] PC Event: WiFi Disabled");
        CancelWifiOnTimeout();
        _isWifiToggling = false;
        StopLoading();

        isWifiOn = false;
        UpdateWifiToggleUI();
        SetConnectionUI(LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Network"), false, connectionIcons[2], null);
    }

    private void OnConnectionTypeChanged_PC(string type)
    {
        // Only logs the type; the UI is driven by the more specific events above.
        Debug.Log($"[NetworkSetupPage] PC ConnectTypeEvent: {type}");
    }

    private void RefreshConnectionStatus_PC()
    {
        // ★ PC: connectedType 프로퍼티로 간단히 조회
        string type = WifiManager_PC.Instance.connectedType;
        Debug.Log($"[NetworkSetupPage] PC connectedType: {type}");

        if (type == "Ethernet")
        {
            SetConnectionUI(LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Ethernet"), true, connectionIcons[0], null);
        }
        else if (type == "Wifi")
        {
            string ssid = WifiManager_PC.Instance.GetCurrentWifiSSID();
            string signal = WifiManager_PC.Instance.GetCurrentWifiSignalStrength();
            SetConnectionUI(ssid ?? "Wi-Fi", true, connectionIcons[1], signal);
        }
        else
        {
            SetConnectionUI(LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Network"), false, connectionIcons[2], null);
        }
    }

    // ==================== ★ 플랫폼 독립 UI 갱신 ★ ====================

    private void SetConnectionUI(string typeName, bool isConnected, Sprite icon, string signalStrength)
    {
        connectionTypeText.text = typeName;
        // The TextMeshPro color tag renders Connected in green and Disconnected in red.
        connectionStatusText.text = isConnected
            ? "<#80FF00>" + LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Connected")
            : "<#FF0000>" + LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Disconnected");
        connectionTypeIcon.sprite = icon;

        // Signal bars appear only for a non-empty strength. Null or "" hides them, and a non-empty
        // unknown value still shows them with sprite 0.
        if (!string.IsNullOrEmpty(signalStrength) && wifiSignalIcon != null)
        {
            wifiSignalIcon.gameObject.SetActive(true);
            SetSignalSprite(signalStrength);
        }
        else if (wifiSignalIcon != null)
        {
            wifiSignalIcon.gameObject.SetActive(false);
        }
    }

    private void SetSignalSprite(string signal)
    {
        if (wifiSignalSprites == null || wifiSignalIcon == null) return;

        // For example, "Fair" gives sprite 3. Any other text, including a different letter case,
        // falls to sprite 0.
        switch (signal)
        {
            case "Strong": wifiSignalIcon.sprite = wifiSignalSprites[4]; break;
            case "Fair": wifiSignalIcon.sprite = wifiSignalSprites[3]; break;
            case "Weak": wifiSignalIcon.sprite = wifiSignalSprites[2]; break;
            case "Very Weak": wifiSignalIcon.sprite = wifiSignalSprites[1]; break;
            default: wifiSignalIcon.sprite = wifiSignalSprites[0]; break;
        }
    }

    private IEnumerator RefreshWifiStatusCoroutine()
    {
        isWifiOn = WifiManager_PC.Instance.isWifiOn;
        // Waits one frame between reading the manager's flag and updating the toggle;
        // RefreshWifiStatus is the same step with no wait, used by the timeout.
        yield return null;
        UpdateWifiToggleUI();
    }

    private void RefreshWifiStatus()
    {
        isWifiOn = WifiManager_PC.Instance.isWifiOn;
        UpdateWifiToggleUI();
    }

    private void UpdateWifiToggleUI()
    {
        // Exactly one of the on and off objects is active at any time.
        wifiToggleOn.SetActive(isWifiOn);
        wifiToggleOff.SetActive(!isWifiOn);
        if (wifiToggleText != null)
        {
            wifiToggleText.text = isWifiOn
                ? LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Toggle_On")
                : LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Toggle_Off");
        }
    }

    private void ToggleWifi()
    {
        // Guards against a second press starting another coroutine while the first toggle is still
        // settling.
        if (_isWifiToggling)
        {
            Debug.LogWarning("[NetworkSetupPage] WiFi toggle already in progress");
            return;
        }
        StartCoroutine(OnOffWifi());
    }

    private IEnumerator OnOffWifi()
    {
        _isWifiToggling = true;
        StartLoading();

        // The direction comes from the manager's nowWifiStatus, not from the local isWifiOn, so a
        // stale toggle display cannot invert the action.
        if (WifiManager_PC.Instance.nowWifiStatus)
        {
            // ★★★ WiFi OFF ★★★
            WifiManager_PC.Instance.DisconnectWifi();
            // The UI is updated immediately without waiting for an event. The 1.5 s hold keeps
            // input blocked while the adapter goes down, and disconnect events are ignored during
            // it.
            isWifiOn = false;
            UpdateWifiToggleUI();
            SetConnectionUI(LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Network"), false, connectionIcons[2], null);

            yield return new WaitForSeconds(1.5f);
            _isWifiToggling = false;
            StopLoading();
        }
        else
        {
            // ★★★ WiFi ON ★★★
            WifiManager_PC.Instance.TurnWifiOn();
            // The flag and spinner are left set here; OnWifiConnected_PC, OnEthernetConnected_PC,
            // OnWifiDisabled_PC or the timeout clears them.
            isWifiOn = true;
            UpdateWifiToggleUI();

            // The handle is stored so that an early connection event can cancel the timeout.
            _wifiOnTimeoutCo = StartCoroutine(WifiOnTimeout_PC());
        }
        yield return null;
    }

    private IEnumerator WifiOnTimeout_PC()
    {
        // If an event has already cleared the flag within 12 s, this only releases the handle.
        // Otherwise it re-queries the manager, redraws both rows and unblocks input.
        yield return new WaitForSeconds(12f);
        if (_isWifiToggling)
        {
            Debug.LogWarning("[NetworkSetupPage] PC WiFi ON timeout");
            _isWifiToggling = false;
            WifiManager_PC.Instance.CheckNetworkConnection();
            RefreshConnectionStatus_PC();
            RefreshWifiStatus();
            StopLoading();
        }
        _wifiOnTimeoutCo = null;
    }

    //============================================================================
    // Bluetooth (★ Refresh/Update 모두 플랫폼 공통 — PC에서 항상 비활성)
    //============================================================================

    private void RefreshBluetoothStatus()
    {
        // ★ PC에서는 항상 비활성으로 표시
        isBluetoothOn = false;
        // isBluetoothOn is fixed to false here, and nothing in this class sets it to true.
        UpdateBluetoothToggleUI();
    }

    private void UpdateBluetoothToggleUI()
    {
        bluetoothToggleOn.SetActive(isBluetoothOn);
        bluetoothToggleOff.SetActive(!isBluetoothOn);
        if (bluetoothToggleText != null)
        {
            bluetoothToggleText.text = isBluetoothOn
                ? LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Toggle_On")
                : LocalizationSettings.StringDatabase.GetLocalizedString("NetworkSetup", "Toggle_Off");
        }
    }

    //============================================================================
    // Sub Page (★ PC 분기)
    //============================================================================

    private void OpenWifiSetupPage()
    {
        WifiSetupPage wifiSetupPageComponent = wifiSetupPage.GetComponent<WifiSetupPage>();
        if (wifiSetupPageComponent != null)
        {
            // ★ PC: connectedSSID 프로퍼티 사용
            string currentSSID = WifiManager_PC.Instance.connectedSSID;
            // With no SSID, the connection row's text is passed instead, which may be the Ethernet
            // or Network label.
            if (string.IsNullOrEmpty(currentSSID))
                currentSSID = connectionTypeText.text;

            string signalStrength = WifiManager_PC.Instance.GetCurrentWifiSignalStrength();

            // ★ PC: connectedType으로 연결 여부 확인
            bool isConnected = WifiManager_PC.Instance.connectedType == "Wifi";

            wifiSetupPageComponent.SetInitialData(currentSSID, signalStrength, isConnected, isWifiOn);
        }

        // The page switches even when the component is missing, just without initial data.
        // Reshowing this page later triggers the quick refresh in OnEnable.
        gameObject.SetActive(false);
        wifiSetupPage.SetActive(true);
    }

    private void OpenBluetoothSetupPage()
    {
        gameObject.SetActive(false);
        bluetoothSetupPage.SetActive(true);
    }

    private void GoBack()
    {
        // Returns to the settings collection; OnDisable runs for this page as it is hidden.
        gameObject.SetActive(false);
        SettingCollection.SetActive(true);
    }

    //============================================================================
    // 아케이드 & 클릭 처리
    //============================================================================

    private void AllFocusOff()
    {
        // Row highlights are plain GameObjects, while the back button uses ButtonEvent focus
        // calls, skipped when that component is absent.
        wifiRowFocus.SetActive(false);
        bluetoothRowFocus.SetActive(false);
        backBtn.GetComponent<ButtonEvent>()?.OnFocusExit();
    }

    private void UpdateFocus()
    {
        AllFocusOff();
        switch (arcadeSelect)
        {
            case ArcadeSelect.WifiRow: wifiRowFocus.SetActive(true); break;
            case ArcadeSelect.BluetoothRow: bluetoothRowFocus.SetActive(true); break;
            case ArcadeSelect.Back: backBtn.GetComponent<ButtonEvent>()?.OnFocusEnter(); break;
        }
    }

    private void Global_PassOnArcadeEvent(string keys)
    {
        // While the notice panel is open it receives every key, even during loading.
        if (NoticePanel.Instance.gameObject.activeSelf) { NoticePanel.Instance.OnArcadePush(keys); return; }
        if (_loadingArmed) return;

        // U and D move focus and stop at the ends. For example, D from WifiRow goes to
        // BluetoothRow, then to Back, and a further D stays on Back.
        if (keys == "U")
        {
            switch (arcadeSelect)
            {
                case ArcadeSelect.BluetoothRow: arcadeSelect = ArcadeSelect.WifiRow; break;
                case ArcadeSelect.Back: arcadeSelect = ArcadeSelect.BluetoothRow; break;
            }
            UpdateFocus(); return;
        }
        if (keys == "D")
        {
            switch (arcadeSelect)
            {
                case ArcadeSelect.WifiRow: arcadeSelect = ArcadeSelect.BluetoothRow; break;
                case ArcadeSelect.BluetoothRow: arcadeSelect = ArcadeSelect.Back; break;
            }
            UpdateFocus(); return;
        }
        // S toggles Wi-Fi on the Wi-Fi row and goes back on the Back row; it does nothing on the
        // Bluetooth row.
        if (keys == "S")
        {
            switch (arcadeSelect)
            {
                case ArcadeSelect.WifiRow: ToggleWifi(); break;
                case ArcadeSelect.Back: GoBack(); break;
            }
            return;
        }
        // R opens the Wi-Fi subpage, or the Prepare alarm notice on the Bluetooth row. Keys other
        // than U, D, S and R are ignored.
        if (keys == "R")
        {
            switch (arcadeSelect)
            {
                case ArcadeSelect.WifiRow: OpenWifiSetupPage(); break;
                case ArcadeSelect.BluetoothRow:
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                    NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.Prepare);
                    break;
            }
        }
    }

    private void Global_PassOnClickEvent(GameObject targetObj)
    {
        if (NoticePanel.Instance.gameObject.activeSelf) { NoticePanel.Instance.OnClickEvent(targetObj); return; }
        if (_loadingArmed) return;
        // Targets are matched by a substring of the object name, tested in order, and the first
        // match wins. A "Bluetooth OnOff" click is consumed with no action.
        if (targetObj == null) return;
        string name = targetObj.name;
        if (name.Contains("Wifi OnOff")) ToggleWifi();
        else if (name.Contains("Wifi Info")) OpenWifiSetupPage();
        else if (name.Contains("Bluetooth OnOff")) { return; }
        else if (name.Contains("Bluetooth Info"))
        {
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.Prepare);
        }
        else if (name.Contains("NetworkSetup Back")) GoBack();
    }

    private string ExtractValue(string data, string key)
    {
        // Returns null for empty data or a missing key. The key is found case-insensitively at its
        // first occurrence, even inside a longer word.
        if (string.IsNullOrEmpty(data)) return null;
        int startIndex = data.IndexOf(key, System.StringComparison.OrdinalIgnoreCase);
        if (startIndex < 0) return null;
        int valueStart = startIndex + key.Length;
        while (valueStart < data.Length && char.IsWhiteSpace(data[valueStart])) valueStart++;
        int commaIndex = data.IndexOf(',', valueStart);
        // Example: data "Signal: 70 , Auth: x" with key "Signal:" gives valueStart 8 after the
        // space is skipped and the comma at 11, so Substring(8,3) is "70 ", trimmed to "70". With
        // no comma, the value runs to the end of the data.
        string rawValue = commaIndex >= valueStart ? data.Substring(valueStart, commaIndex - valueStart) : data.Substring(valueStart);
        return rawValue.Trim().Replace("\"", "");
    }

    private void StartLoading()
    {
        // The flag is set even when no spinner is assigned, so input is still blocked.
        _loadingArmed = true;
        if (loadingSpinner != null) { loadingSpinner.gameObject.SetActive(true); loadingSpinner.StartLoading(); }
    }
    private void StopLoading()
    {
        // Clears the input block before hiding the spinner; it can be called repeatedly from
        // several event handlers.
        _loadingArmed = false;
        if (loadingSpinner != null) { loadingSpinner.StopLoading(); loadingSpinner.gameObject.SetActive(false); }
    }
}
