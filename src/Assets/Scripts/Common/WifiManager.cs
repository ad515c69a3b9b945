/*
 * Keeps one shared record of the device's network state and the nearby Wi-Fi networks, updated
 * through public methods that each take a status string and raise C# events for listeners. Status
 * methods map strings such as "Wi-Fi", "Ethernet" or "Disconnect" onto networkType, isWifiOn and
 * connectedSSID, and may also ask for a rescan. Scan text is parsed line by line into wifiList,
 * dropping malformed lines and duplicates, and then WifiLoadComplete fires. isConnecting is set by
 * BeginConnect and cleared by a connect result or by a Wifi or Ethernet status, and while it is
 * set, Disconnect reports are ignored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class WifiManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static WifiManager Instance;

    [SerializeField] private Text logtext;

    public bool isConnecting = false;
    public bool isWifiOn = false;

    [SerializeField] private bool verboseLog = false;

    [Header("Android Settings-style Connect (A9 + USB WiFi dongle)")]
    [SerializeField] private int settingsStyleTimeoutMs = 30000;

    [SerializeField] private int settingsStyleMaxAttempts = 6;

    [SerializeField] private bool settingsStyleAllowWifiToggleFix = true;

    [System.Serializable]
    public class Wifi
    {
        public string SSID;
        public bool NeedPassword;
        public string SignalStrength;

        /// <summary>
        /// Alias for SSID, so both names read and write the same field.
        /// </summary>
        public string Name { get { return SSID; } set { SSID = value; } }

        public Wifi(string ssid, bool needPassword, string signalStrength)
        {
            this.SSID = ssid;
            this.NeedPassword = needPassword;
            this.SignalStrength = signalStrength;
        }
    }

    public List<Wifi> wifiList = new List<Wifi>();

    public event Action WifiLoadComplete;
    public event Action WifiConnect;
    public event Action EthernetConnect;
    public event Action NetworkDisconnect;
    public event Action WifiEnabled;
    public event Action WifiDisabled;
    public event Action<bool> WifiConnectResult;

    public enum NetworkType
    {
        Ethernet = 0,
        Wifi = 1,
        NoConnect = 2
    }

    public NetworkType networkType = NetworkType.NoConnect;

    private string _connectedSSID = string.Empty;
    public string connectedSSID
    {
        get => _connectedSSID;
        // Null is stored as an empty string, so the parser's connected-network filter and the ??
        // fallbacks below never see null.
        set => _connectedSSID = value ?? string.Empty;
    }

    [Header("Scan Control")]
    [SerializeField] private float scanMinInterval = 10f;
    [SerializeField] private float scanDebounceSec = 0.6f;
    /// <summary>
    /// Starts far in the past so that the time elapsed since the last scan is large at startup;
    /// ScanDebounced restamps it with real time.
    /// </summary>
    private float _lastScanAt = -999f;

    public static bool wifiSerachRoop = true;
    private bool _scanActive = false;
    /// <summary>
    /// Handle of the pending debounced scan, reset to null when that coroutine finishes.
    /// </summary>
    private Coroutine _scanDebounceCrt;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        // Init runs even on a duplicate, because Destroy only takes effect later in the frame and
        // Awake carries on.
        Init();
    }

    private void Start()
    {
        transform.position = Vector3.zero;
    }

    public void SetScanActive(bool active)
    {
        _scanActive = active;
        if (active)
        {
            // Turning scanning on forces a scan request, while turning it off only records the
            // flag.
            RequestScan(force: true);
        }
    }

    public void ScanWifiNow()
    {
        RequestScan(force: true);
    }

    public string ConnectedWifi()
    {
        return string.Empty;
    }

    public void WifiOnOff()
    {
    }

    public void ConnectWifiPassword(string ssid, string password)
    {
        BeginConnect();
    }

    public void ConnectWifiNonePassword(string ssid)
    {
        BeginConnect();
    }

    public bool GetSavedNetworks(string wifiName)
    {
        BeginConnect();
        return false;
    }

    public bool IsAuthFailed(string ssid) { return false; }

    public void WifiConfigReset() { }

    private void Init()
    {
    }

    private IEnumerator CheckNetworkRoutine()
    {
        // Waits half a second, then queries the Wi-Fi status before the network type.
        yield return new WaitForSeconds(0.5f);
        GetWifiStatus();
        GetNetworkType();
    }

    public void GetWifiStatus()
    {
    }

    public void GetNetworkType()
    {
    }

    public void OnWifiStatusFetched(string value)
    {
        Log($"[OnWifiStatusFetched] {value}");
        // Only the exact, case-sensitive "Enabled" counts as on; any other value counts as off.
        isWifiOn = (value == "Enabled");
    }

    public void OnNetworkTypeFetched(string value)
    {
        Log($"[OnNetworkTypeFetched] {value}");

        // Values not listed here leave all state unchanged.
        switch (value)
        {
            case "Wi-Fi":
                networkType = NetworkType.Wifi;
                isWifiOn = true;
                RequestScan(force: false);
                var info = ConnectedWifi();
                // ExtractSsid returns null when the text has no "SSID:", and the ?? then keeps the
                // previously known SSID instead of clearing it.
                connectedSSID = ExtractSsid(info) ?? connectedSSID;
                break;

            case "Ethernet":
                networkType = NetworkType.Ethernet;
                connectedSSID = string.Empty;
                GetWifiStatus();
                break;

            // "Unknown" is treated the same as having no connection.
            case "Unknown":
            case "NoConnect":
                networkType = NetworkType.NoConnect;
                connectedSSID = string.Empty;
                GetWifiStatus();
                RequestScan(force: false);
                break;
        }
    }

    public void OnNetworkStatusChanged(string status)
    {
        Log($"[OnNetworkStatusChanged] {status}");

        switch (status)
        {
            case "Wifi":
                networkType = NetworkType.Wifi;
                isWifiOn = true;
                // Because isConnecting is cleared here, later Disconnect reports are handled
                // normally.
                isConnecting = false;

                // Listeners run before connectedSSID is refreshed, so during WifiConnect they
                // still see the previous SSID.
                WifiConnect?.Invoke();
                GetWifiStatus();

                var info = ConnectedWifi();
                connectedSSID = ExtractSsid(info) ?? connectedSSID;
                RequestScan(force: false);
                break;

            case "Ethernet":
                networkType = NetworkType.Ethernet;
                isConnecting = false;

                EthernetConnect?.Invoke();
                connectedSSID = string.Empty;
                break;

            case "Disconnect":
                // Prevent firing NetworkDisconnect during connection attempt
                if (isConnecting)
                {
                    Log("Ignore: Disconnect event during connection attempt");
                    return;
                }

                networkType = NetworkType.NoConnect;

                // Raised before connectedSSID is cleared, so handlers can still read the network
                // that was lost.
                NetworkDisconnect?.Invoke();
                connectedSSID = string.Empty;
                GetWifiStatus();
                RequestScan(force: false);
                break;
        }
    }

    public void ScanWifiListValue(string wifiListString)
    {
        ParseWifiListImmediate(wifiListString);
    }

    private void ParseWifiListImmediate(string data)
    {
        // The whole list is replaced on each call, and WifiLoadComplete fires even when no line
        // parsed.
        wifiList.Clear();

        var wifiArray = data.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        var seen = new HashSet<string>();

        foreach (var raw in wifiArray)
        {
            // For example, "SSID: Home, Encrypted: Yes, Signal Strength: -60" gives ssid "Home",
            // needPassword true and signal "-60". An SSID that itself contains ", " yields more
            // than three parts, so that line is skipped.
            var parts = raw.Split(new[] { ", " }, StringSplitOptions.None);
            if (parts.Length != 3) continue;

            var ssid = parts[0].Replace("SSID: ", "").Trim();
            if (string.IsNullOrEmpty(ssid)) continue;
            // The network already connected is left out, so the list shows only the other
            // networks.
            if (!string.IsNullOrEmpty(connectedSSID) && ssid == connectedSSID) continue;
            // The first line for an SSID wins, and any later duplicates are dropped.
            if (!seen.Add(ssid)) continue;

            var needPassword = parts[1].Replace("Encrypted: ", "") == "Yes";
            var signal = parts[2].Replace("Signal Strength: ", "");
            wifiList.Add(new Wifi(ssid, needPassword, signal));
        }

        WifiLoadComplete?.Invoke();
    }

    public void ConnectResult(string value)
    {
        Log($"[ConnectResult] {value}");
    }

    public void OnWifiConnectResult(string value)
    {
        Log($"[OnWifiConnectResult] {value}");
        isConnecting = false;

        // Only the exact string "Success" counts as success; anything else reports false.
        bool success = (value == "Success");
        WifiConnectResult?.Invoke(success);

        if (!success)
        {
            Log("WiFi connection failed - wrong password or timeout");
        }
    }

    public void OnWifiConnectProgress(string msg)
    {
    }

    private void RequestScan(bool force = false)
    {
    }

    private IEnumerator ScanDebounced()
    {
        // Real-time wait, so Time.timeScale does not stretch the debounce delay.
        yield return new WaitForSecondsRealtime(scanDebounceSec);
        _lastScanAt = Time.realtimeSinceStartup;
        ScanWifiListCore();
        // Cleared so that a new debounced scan can be started.
        _scanDebounceCrt = null;
    }

    private void ScanWifiListCore()
    {
    }

    public void ScanWifiList()
    {
        RequestScan(force: false);
    }

    private string _pendingWifiListString;

    /// <summary>
    /// Drains _pendingWifiListString in passes, handing control back to Unity during parsing.
    /// Unlike ParseWifiListImmediate, it neither trims SSIDs nor drops empty or connected ones.
    /// </summary>
    private IEnumerator ParseWifiLoop()
    {
        _parseLoopRunning = true;

        while (!string.IsNullOrEmpty(_pendingWifiListString))
        {
            var data = _pendingWifiListString;
            // The data is taken and the field nulled before parsing, so a string stored during a
            // yield is picked up by the while condition on the next pass.
            _pendingWifiListString = null;

            wifiList.Clear();

            string[] wifiArray = data.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var seen = new HashSet<string>();

            for (int i = 0; i < wifiArray.Length; i++)
            {
                var parts = wifiArray[i].Split(new[] { ", " }, StringSplitOptions.None);
                if (parts.Length != 3) continue;

                string ssid = parts[0].Replace("SSID: ", "");
                if (!seen.Add(ssid)) continue;

                bool needPassword = (parts[1].Replace("Encrypted: ", "") == "Yes");
                string signal = parts[2].Replace("Signal Strength: ", "");

                wifiList.Add(new Wifi(ssid, needPassword, signal));

                if ((i & 7) == 0) yield return null;
            }

            WifiLoadComplete?.Invoke();
            yield return null;
        }

        _parseLoopRunning = false;
    }

    private bool _parseLoopRunning = false;

    /// <summary>
    /// Example: for `SSID: "Office", BSSID: x`, the match is case-insensitive, leading spaces are
    /// skipped, text up to the first comma is taken, and the matching quotes are stripped to give
    /// Office. With no comma, the rest of the string is used. An empty value returns "", not null.
    /// </summary>
    private static string ExtractSsid(string info)
    {
        if (string.IsNullOrEmpty(info))
            return null;

        int idx = info.IndexOf("SSID:", StringComparison.OrdinalIgnoreCase);
        if (idx < 0) return null;

        int start = idx + "SSID:".Length;
        while (start < info.Length && char.IsWhiteSpace(info[start]))
            start++;

        int end = info.IndexOf(',', start);
        string val = (end >= start ? info.Substring(start, end - start) : info.Substring(start)).Trim();

        if (val.Length >= 2 &&
            ((val[0] == '"' && val[val.Length - 1] == '"') ||
             (val[0] == '\'' && val[val.Length - 1] == '\'')))
        {
            val = val.Substring(1, val.Length - 2);
        }

        return val;
    }

    /// <summary>
    /// Calls to VLog are compiled out unless DEVELOPMENT_BUILD or UNITY_EDITOR is defined, and even
    /// then they log only when verboseLog is set.
    /// </summary>
    [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
    private void VLog(string msg) { if (verboseLog) Log(msg); }

    private void Log(string msg)
    {
        try { UnityEngine.Debug.Log(msg); }
        catch { UnityEngine.Debug.Log(msg); }
    }

    public void BeginConnect()
    {
        // While this flag is set, Disconnect status reports are ignored, until OnWifiConnectResult
        // or a Wifi or Ethernet status clears it.
        isConnecting = true;
    }

    public bool HasWifiAdapter()
    {
        return false;
    }

    public void OnClick_EthernetOn() { }
    public void OnClick_EthernetOff() { }
    public void OnClick_EthernetEnsureOn() { }
    public void OnClick_EthernetRenew() { }
    public bool OnClick_EthernetIsOn() { return false; }

    public void OnWifiStateChanged(string state)
    {
        Debug.Log($"[WifiManager] WiFi State Changed: {state}");

        // Only the exact strings "Disabled" and "Enabled" change state and raise events; any other
        // state is just logged.
        if (state == "Disabled")
        {
            isWifiOn = false;
            WifiDisabled?.Invoke();
        }
        else if (state == "Enabled")
        {
            isWifiOn = true;
            WifiEnabled?.Invoke();
        }
    }
}
