/*
 * Tracks whether the PC is on Ethernet, Wi-Fi or no network, using ManagedNativeWifi and
 * System.Net, and scans, joins, disconnects from and forgets Wi-Fi networks, reporting each
 * outcome through C# events. MonitorLoop, started in Start, runs a detection pass on a thread-pool
 * thread about every three seconds, and an extra pass after an OS address or availability change;
 * the worker commits its result under _detectLock, and ProcessDetectionResults reads it back on
 * the main thread, where all events fire. Each connect method registers a profile or sends the
 * connection request off the main thread, then calls SetPending and starts
 * MonitorConnectionResult. Success is settled by whichever of the poller or a detection pass first
 * sees the target SSID, and failure by the poller or the 20-second timeout; a null _pendingSsid
 * tells the other paths the attempt is over. A failed attempt deletes its profile and tries to
 * rejoin the network that was connected before it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security;
using System.Text;
using ManagedNativeWifi;
using UnityEngine;

public class WifiManager_PC : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance; any later instance destroys its own GameObject, so this
    /// keeps pointing at the first one.
    /// </summary>
    public static WifiManager_PC Instance;

    /// <summary>
    /// Rows from the latest scan, one per SSID, strongest label first. It is cleared when a scan
    /// starts and replaced by a new list when the scan ends, so a reference held across a scan ends
    /// up on the old, ungrouped list.
    /// </summary>
    public List<Wifi> wifiList = new List<Wifi>();
    /// <summary>
    /// Despite the name, this is true for any connection, Ethernet included, because detection sets
    /// it to type != "NoConnect".
    /// </summary>
    public bool nowWifiStatus;
    /// <summary>
    /// At Start this needs both an adapter and a live connection; after that, detection sets it
    /// from adapter presence alone.
    /// </summary>
    public bool isWifiOn;
    /// <summary>
    /// Raised when a connect attempt starts (or by BeginConnect), and lowered by every result path:
    /// early failure, success, failure or timeout.
    /// </summary>
    public bool isConnecting;
    /// <summary>
    /// Holds "Ethernet", "Wifi" or "NoConnect". Start fills it through CheckNetworkConnection
    /// before the monitor loop reads it.
    /// </summary>
    public string connectedType = "";

    private string _connectedSSID = "";

    [Header("Scan Control")]
    [SerializeField] private float scanMinInterval = 10f;
    /// <summary>
    /// Passed to ScanNetworksAsync as its timeout.
    /// </summary>
    [SerializeField] private float scanTimeoutSec = 3f;
    /// <summary>
    /// Starting far in the past lets the first unforced request through: at now = 0, 0 - (-999) =
    /// 999 is not below 10.
    /// </summary>
    private float _lastScanAt = -999f;

    public string connectedSSID
    {
        get => _connectedSSID;
        // Null is stored as "", so readers never see null.
        private set => _connectedSSID = value ?? "";
    }
    /// <summary>
    /// The most recent non-empty SSID seen, written by GetCurrentWifiSSID and by detection. A
    /// disconnect does not clear it, which is why TurnWifiOn can use it later.
    /// </summary>
    private string lastSSID;
    /// <summary>
    /// SSID of the attempt in flight, or null when none is in flight. Every success or failure path
    /// checks it first and nulls it, so each attempt is resolved once.
    /// </summary>
    private string _pendingSsid;
    private string _pendingPassword;
    /// <summary>
    /// Passed back unchanged in ConnectToSavedNetworkComplete, so the listener knows which kind of
    /// attempt ended.
    /// </summary>
    private bool _pendingNeedPassword;
    /// <summary>
    /// The timeout coroutine and the result poller race each other. Whichever path resolves the
    /// attempt stops the other coroutine, but never the one that is making the call.
    /// </summary>
    private Coroutine _pendingTimeoutCo;
    private Coroutine _monitorResultCo;
    /// <summary>
    /// Captured before a connect attempt changes anything. RollbackAndVerify reads it to rejoin
    /// that network, then clears it.
    /// </summary>
    private string _previousSSID;
    /// <summary>
    /// Used as the real-time limit in PendingTimeoutCoroutine and as the wait budget inside
    /// MonitorConnectionResult.
    /// </summary>
    private const float CONNECT_TIMEOUT = 20f;

    // Events
    public event Action WifiConnect;
    public event Action EthernetConnect;
    public event Action NetworkDisconnect;
    public event Action WifiLoadComplete;
    public event Action WifiEnabled;
    public event Action WifiDisabled;
    /// <summary>
    /// Fires once per attempt. It can come from the early checks in the connect methods, or later
    /// from OnPendingSuccess or OnPendingFailed.
    /// </summary>
    public event Action<bool> WifiConnectResult;
    public event Action<string> ConnectTypeEvent;
    /// <summary>
    /// Receives (success, ssid, needPassword) from the same places as WifiConnectResult, for every
    /// kind of connect, not only saved networks.
    /// </summary>
    public event Action<bool, string, bool> ConnectToSavedNetworkComplete;

    /// <summary>
    /// True from the start of RollbackAndVerify until it ends on any path. It is already true when
    /// the failure events fire.
    /// </summary>
    public bool isRollingBack { get; private set; }

    /// <summary>
    /// One scan row. SignalStrength holds a label from GetSignalQualityDescription, not a number,
    /// and scan rows always leave IsConnected at false.
    /// </summary>
    public class Wifi
    {
        public string Name { get; set; }
        public bool NeedPassword { get; set; }
        public string SignalStrength { get; set; }
        public bool IsConnected { get; set; }

        public Wifi(string name, bool needPassword, string signalStrength, bool isConnected = false)
        {
            Name = name;
            NeedPassword = needPassword;
            SignalStrength = signalStrength;
            IsConnected = isConnected;
        }
    }

    #region Unity Behaviours
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(gameObject);
    }

    bool _scanActive = false;
    private Coroutine _scanCo;
    private Coroutine _monitorCo;

    /// <summary>
    /// isWifiOn starts out as adapter AND connected, which is why it can be false with the adapter
    /// present. CheckNetworkConnection runs before MonitorLoop starts so that the loop can seed its
    /// change-detection memory from that state; a connection that already exists at startup then
    /// fires no connect event.
    /// </summary>
    void Start()
    {
        isWifiOn = HasWifiAdapter_PC() && GetCurrentWifiStatus();
        CheckNetworkConnection();
        // NetworkChange raises these on threads other than the main one. The handlers only set a
        // volatile flag, and MonitorLoop does the actual work on the main thread.
        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        _monitorCo = StartCoroutine(MonitorLoop());
    }

    /// <summary>
    /// NetworkChange events are static, so without unsubscribing they would keep calling into this
    /// destroyed component.
    /// </summary>
    void OnDestroy()
    {
        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
        NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        if (_monitorCo != null) StopCoroutine(_monitorCo);
        if (_pendingTimeoutCo != null) StopCoroutine(_pendingTimeoutCo);
        if (_monitorResultCo != null) StopCoroutine(_monitorResultCo);
        if (_scanCo != null) StopCoroutine(_scanCo);
    }

    // Async flags - set by OS events (called from background thread)
    private volatile bool _networkChanged;

    // Background detection shared state (lock-guarded)
    private readonly object _detectLock = new object();
    /// <summary>
    /// These fields are written by the detection worker and read by ProcessDetectionResults, both
    /// under _detectLock. _detectResultReady marks a result that has not been consumed yet, so each
    /// result is processed once.
    /// </summary>
    private string _detectType = "";
    private string _detectSSID = "";
    private volatile bool _detectResultReady;
    private bool _detectAdapterEnabled;
    private bool _detectHasEthernet;
    /// <summary>
    /// Main-thread memory of adapter presence, so that WifiEnabled and WifiDisabled fire only on a
    /// change. MonitorLoop seeds it from isWifiOn.
    /// </summary>
    private bool _lastAdapterEnabled;

    private void OnNetworkAddressChanged(object sender, EventArgs e)
    {
        _networkChanged = true;
    }

    private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
    {
        _networkChanged = true;
    }

    // Runs NetworkInterface + ManagedNativeWifi on background thread
    private void RunDetectionOnBackground()
    {
        // Each probe has its own try, so a failing API leaves its default (false or "") and the
        // pass still commits. Ethernet wins over Wi-Fi: with a cable up and Wi-Fi connected, the
        // type is "Ethernet" and the SSID is "". Calls are not serialized, so when two passes
        // overlap and neither result has been consumed, the later commit overwrites the earlier
        // one.
        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                bool adapterEnabled = false;
                // True when any WLAN interface is listed, whatever its state.
                try { adapterEnabled = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().Any(); }
                catch { }

                bool hasEthernet = false;
                try
                {
                    foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (ni.OperationalStatus == OperationalStatus.Up &&
                            ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                        { hasEthernet = true; break; }
                    }
                }
                catch { }

                string type, ssid = "";

                if (hasEthernet)
                {
                    type = "Ethernet";
                }
                else if (adapterEnabled)
                {
                    bool connected = false;
                    try
                    {
                        connected = ManagedNativeWifi.NativeWifi.EnumerateInterfaces()
                            .Any(i => i.State == ManagedNativeWifi.InterfaceState.Connected);
                    }
                    catch { }

                    if (connected)
                    {
                        type = "Wifi";
                        try
                        {
                            // Only the first connected SSID is reported.
                            var id = ManagedNativeWifi.NativeWifi.EnumerateConnectedNetworkSsids()
                                .FirstOrDefault();
                            ssid = id?.ToString() ?? "";
                        }
                        catch { }
                    }
                    else
                    {
                        type = "NoConnect";
                    }
                }
                else
                {
                    type = "NoConnect";
                }

                // --- Commit shared state under lock ---
                lock (_detectLock)
                {
                    // All fields are written together under the lock, and the ready flag last, so
                    // the reader never takes a half-written result.
                    _detectType = type;
                    _detectSSID = ssid;
                    _detectAdapterEnabled = adapterEnabled;
                    _detectHasEthernet = hasEthernet;
                    _detectResultReady = true;
                }
            }
            catch (Exception ex)
            {
                // When the pass throws here, nothing is committed and the previous ready state
                // stays as it was.
                Debug.LogWarning($"[WifiManager_PC] Background detection error: {ex.Message}");
            }
        });
    }

    // Called from main thread - fires Unity events from detection results
    private void ProcessDetectionResults()
    {
        // Returns at once when no fresh result is waiting. Values are copied inside the lock and
        // handled outside it, so event handlers never run while the lock is held.
        string type, ssid;
        bool adapterEnabled;

        lock (_detectLock)
        {
            if (!_detectResultReady) return;
            _detectResultReady = false;
            type = _detectType;
            ssid = _detectSSID;
            adapterEnabled = _detectAdapterEnabled;
        }

        // WiFi adapter enabled/disabled change
        if (adapterEnabled != _lastAdapterEnabled)
        {
            // isWifiOn follows adapter presence from here on, no longer connection state.
            _lastAdapterEnabled = adapterEnabled;
            isWifiOn = adapterEnabled;

            if (adapterEnabled)
            {
                Debug.Log("[WifiManager_PC] WiFi adapter Enabled");
                WifiEnabled?.Invoke();
            }
            else
            {
                Debug.Log("[WifiManager_PC] WiFi adapter Disabled");
                WifiDisabled?.Invoke();
            }
        }

        // Update shared state
        connectedType = type;
        nowWifiStatus = type != "NoConnect";
        connectedSSID = ssid;
        // Only a non-empty SSID is remembered, so a disconnect keeps the last network for
        // TurnWifiOn.
        if (!string.IsNullOrEmpty(ssid))
            lastSSID = ssid;

        // Fire connect/disconnect events on actual changes only
        bool typeChanged = type != _lastDetectedType;
        // Changes are measured against _lastDetected*, not against connectedType, because
        // CheckNetworkConnection also writes connectedType. Examples: Wifi(A) to Wifi(B) fires
        // WifiConnect through the second branch; Wifi to Ethernet fires EthernetConnect; Wifi(A)
        // to Wifi("") after a failed SSID lookup fires only ConnectTypeEvent.
        bool ssidChanged = ssid != _lastDetectedSSID;

        if (typeChanged || ssidChanged)
        {
            Debug.Log($"[WifiManager_PC] Network changed: {_lastDetectedType}({_lastDetectedSSID}) -> {type}({ssid})");

            if (type == "Wifi" && _lastDetectedType != "Wifi")
                WifiConnect?.Invoke();
            else if (type == "Wifi" && _lastDetectedType == "Wifi" && ssidChanged && !string.IsNullOrEmpty(ssid))
                WifiConnect?.Invoke();
            else if (type == "Ethernet" && _lastDetectedType != "Ethernet")
                EthernetConnect?.Invoke();
            else if (type == "NoConnect" && _lastDetectedType != "NoConnect")
                NetworkDisconnect?.Invoke();

            // Fires on any type or SSID change, including a change of SSID alone.
            ConnectTypeEvent?.Invoke(connectedType);

            // Success detection via OS event path
            if (_pendingSsid != null && type == "Wifi" && ssid == _pendingSsid)
            {
                // Matches only when the SSID changes into the pending one. If the machine was
                // already on the target, there is no change here, and MonitorConnectionResult has
                // to report the success instead.
                Debug.Log($"[WifiManager_PC] Pending connection SUCCESS via monitor: {_pendingSsid}");
                OnPendingSuccess("DetectEvents");
            }

            // The memory is updated only after the events have fired and only inside the change
            // branch; OnPendingFailed also resets it.
            _lastDetectedType = type;
            _lastDetectedSSID = ssid;
        }
    }

    private string _lastDetectedType = "";
    private string _lastDetectedSSID = "";

    /// <summary>
    /// One cycle waits 0.5 s, spawns a pass, waits 0.3 s, processes, then waits 2.2 s, so 3.0 s in
    /// all, plus 0.8 s when an OS change was flagged. A pass that is not finished after 0.3 s is
    /// picked up by the ProcessDetectionResults call at the top of the next cycle.
    /// </summary>
    private IEnumerator MonitorLoop()
    {
        // Initialize from current state
        _lastDetectedType = connectedType;
        _lastDetectedSSID = connectedSSID;
        _lastAdapterEnabled = isWifiOn;

        while (true)
        {
            // Fast path: OS event-driven detection
            if (_networkChanged)
            {
                // The flag is cleared before the wait, so a change arriving during the wait sets
                // it again and gets its own pass on the next cycle.
                _networkChanged = false;
                yield return new WaitForSeconds(0.5f);
                RunDetectionOnBackground();
                yield return new WaitForSeconds(0.3f);
                ProcessDetectionResults();
            }

            // Process results that arrived from timer-based pass last cycle
            ProcessDetectionResults();

            yield return new WaitForSeconds(0.5f);
            RunDetectionOnBackground();
            yield return new WaitForSeconds(0.3f);  // give background thread time to finish
            ProcessDetectionResults();

            yield return new WaitForSeconds(2.2f);  // ~3s total cycle
        }
    }
    #endregion

    #region Network Status Check

    /// <summary>
    /// Runs synchronously on the calling thread with the same Ethernet-first order as background
    /// detection. It fires only ConnectTypeEvent and leaves the change-detection memory alone, so
    /// it raises no connect or disconnect event. On an exception it reports "NoConnect" and leaves
    /// connectedSSID as it was.
    /// </summary>
    public void CheckNetworkConnection()
    {
        try
        {
            var ethPort = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up &&
                                     n.NetworkInterfaceType == NetworkInterfaceType.Ethernet);

            if (ethPort != null)
            {
                connectedType = "Ethernet";
                nowWifiStatus = true;
                ConnectTypeEvent?.Invoke(connectedType);
                return;
            }

            // WLAN
            var wifi = ManagedNativeWifi.NativeWifi.EnumerateInterfaces()
                .FirstOrDefault(i => i.State == ManagedNativeWifi.InterfaceState.Connected);

            if (wifi != null)
            {
                connectedType = "Wifi";
                nowWifiStatus = true;
                connectedSSID = GetCurrentWifiSSID() ?? "";
                ConnectTypeEvent?.Invoke(connectedType);
                return;
            }

            connectedType = "NoConnect";
            nowWifiStatus = false;
            connectedSSID = "";
            ConnectTypeEvent?.Invoke(connectedType);
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] CheckNetworkConnection error: {e.Message}");
            connectedType = "NoConnect";
            nowWifiStatus = false;
            ConnectTypeEvent?.Invoke(connectedType);
        }
    }

    /// <summary>
    /// Also returns false when enumeration throws, so false can mean either no connection or an
    /// error.
    /// </summary>
    public bool GetCurrentWifiStatus()
    {
        try
        {
            var interfaces = ManagedNativeWifi.NativeWifi.EnumerateInterfaces();
            return interfaces.Any(i => i.State == ManagedNativeWifi.InterfaceState.Connected);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Also updates lastSSID as a side effect. Returns null when no SSID is connected or the call
    /// throws.
    /// </summary>
    public string GetCurrentWifiSSID()
    {
        try
        {
            var ssid = ManagedNativeWifi.NativeWifi.EnumerateConnectedNetworkSsids().FirstOrDefault();
            if (ssid != null)
            {
                lastSSID = ssid.ToString();
                return lastSSID;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] GetCurrentWifiSSID error: {e.Message}");
        }
        return null;
    }

    /// <summary>
    /// Looks up the first available network whose SSID text matches and returns its label, such as
    /// "Fair". Returns null when not connected, when no network matches, or on an error.
    /// </summary>
    public string GetCurrentWifiSignalStrength()
    {
        string ssid = GetCurrentWifiSSID();
        if (ssid == null) return null;

        try
        {
            var network = ManagedNativeWifi.NativeWifi.EnumerateAvailableNetworks()
                .FirstOrDefault(n => n.Ssid.ToString() == ssid);

            if (network != null)
            {
                return GetSignalQualityDescription(network.SignalQuality);
            }
        }
        catch { }

        return null;
    }

    public bool HasWifiAdapter_PC()
    {
        try
        {
            var interfaces = ManagedNativeWifi.NativeWifi.EnumerateInterfaces();
            return interfaces.Any();
        }
        catch
        {
            return false;
        }
    }

    #endregion
    #region Scan

    /// <summary>
    /// Gates all scanning: while inactive, RequestScan returns at once, even for forced requests.
    /// Turning scanning on starts a forced scan right away.
    /// </summary>
    public void SetScanActive(bool active)
    {

        _scanActive = active;
        if (active)
            RequestScan(force: true);
    }

    public void ScanWifiNow()
    {
        RequestScan(force: true);
    }

    /// <summary>
    /// force skips only the interval check, not the active check. Example: last scan at 100 s,
    /// scanMinInterval 10, a request at 105 s: unforced, it is dropped; forced, it runs and sets
    /// _lastScanAt to 105. A running scan coroutine is stopped and restarted, but the native scan
    /// it started is not cancelled.
    /// </summary>
    private void RequestScan(bool force = false)
    {
        if (!_scanActive) return;

        float now = Time.realtimeSinceStartup;
        if (!force && (now - _lastScanAt) < scanMinInterval) return;
        _lastScanAt = now;

        if (_scanCo != null) StopCoroutine(_scanCo);
        _scanCo = StartCoroutine(ScanWifiNetworksCoroutine());
    }


    /// <summary>
    /// Public, so callers can also run it directly with StartCoroutine; RequestScan's interval and
    /// active checks are then bypassed.
    /// </summary>
    public IEnumerator ScanWifiNetworksCoroutine()
    {
        // Cleared first, so listeners reading during a scan see an empty list.
        wifiList.Clear();

        // Latched background task - never cancel early.
        var scanTask = ManagedNativeWifi.NativeWifi.ScanNetworksAsync(
            System.TimeSpan.FromSeconds(scanTimeoutSec));
        // The task is polled once per frame, so the coroutine and the list updates stay on the
        // main thread.
        while (!scanTask.IsCompleted)
            yield return null;

        // A faulted scan is only logged. Enumeration still reads whatever networks the OS already
        // lists, and WifiLoadComplete still fires.
        if (scanTask.IsFaulted)
            Debug.LogWarning($"[WifiManager_PC] Scan failed: {scanTask.Exception?.Message}");

        // Enumerate cached results
        try
        {
            foreach (var network in ManagedNativeWifi.NativeWifi.EnumerateAvailableNetworks())
            {
                string ssidStr = network.Ssid.ToString();
                // Entries with an empty SSID are skipped.
                if (string.IsNullOrEmpty(ssidStr)) continue;

                bool needsPassword = network.IsSecurityEnabled;
                string signal = GetSignalQualityDescription(network.SignalQuality);
                wifiList.Add(new Wifi(ssidStr, needsPassword, signal));
            }

            // Duplicate SSIDs collapse to the first one enumerated, then sort by label rank.
            // OrderByDescending is stable, so equal labels keep enumeration order. Example: SSID A
            // listed at quality 50 and then at 85 is kept as "Weak", not "Strong".
            wifiList = wifiList
                .GroupBy(w => w.Name)
                .Select(g => g.First())
                .OrderByDescending(w => ConvertQualityDescriptionToValue(w.SignalStrength))
                .ToList();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] EnumerateAvailableNetworks error: {e.Message}");
        }

        // Fires after a successful or a failed scan.
        WifiLoadComplete?.Invoke();
        Debug.Log($"[WifiManager_PC] Scan completed, count={wifiList.Count}");
        // Clearing the handle stops RequestScan and OnDestroy from stopping a coroutine that has
        // already finished.
        _scanCo = null;
    }

    #endregion

    #region Connect Methods

    /// <summary>
    /// Must be started as a coroutine by the caller, and uses only the first WLAN interface. Any
    /// profile named after the SSID is deleted first, then a WPA2PSK/AES profile is written and a
    /// connection is requested. The outcome is decided later by SetPending and
    /// MonitorConnectionResult; only failures that happen here are reported through
    /// SendConnectResult, and they start no rollback.
    /// </summary>
    public IEnumerator ConnectToSecureWifi(string ssid, string password)
    {
        var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
        if (iface == null)
        {
            Debug.LogError("[WifiManager_PC] No Wi-Fi interface found");
            SendConnectResult(false, ssid, needPassword: true);
            yield break;
        }

        isConnecting = true;
        // Read before any profile changes, so RollbackAndVerify knows which network to rejoin.
        _previousSSID = GetCurrentWifiSSID();
        Guid ifaceId = iface.Id;

        // Run profile registration + ConnectNetwork on a background thread
        // so the main thread is not blocked.
        bool profileOk = false;
        bool reqOk = false;
        bool bgDone = false;

        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                try { ManagedNativeWifi.NativeWifi.DeleteProfile(ifaceId, ssid); }
                catch { }

                string xml = GenerateWifiProfileXml(ssid, password);
                profileOk = SetProfileSafe(ifaceId, xml);

                if (profileOk)
                {
                    reqOk = ManagedNativeWifi.NativeWifi.ConnectNetwork(ifaceId, ssid, ManagedNativeWifi.BssType.Infrastructure, null);
                    Debug.Log($"[WifiManager_PC] ConnectNetwork request: {ssid} -> {(reqOk ? "sent" : "failed")}");
                }
                else
                {
                    Debug.LogError($"[WifiManager_PC] Profile registration failed: {ssid}");
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"[WifiManager_PC] ConnectToSecureWifi bg error: {e.Message}");
            }
            bgDone = true;
        });

        while (!bgDone) yield return null;

        // profileOk and reqOk are filled in by the worker and are final once bgDone is set. At
        // this point any older profile for this SSID has already been deleted by the worker.
        if (!profileOk || !reqOk)
        {
            isConnecting = false;
            if (profileOk && !reqOk)
            {
                // ConnectNetwork failed - remove orphaned profile
                try { ManagedNativeWifi.NativeWifi.DeleteProfile(ifaceId, ssid); } catch { }
            }
            SendConnectResult(false, ssid, needPassword: true);
            yield break;
        }

        // SetPending runs ClearPending, which stops any earlier monitor. The new monitor is
        // therefore started and stored after SetPending; started before it, it would be stopped at
        // once.
        SetPending(ssid, password, needPw: true);
        _monitorResultCo = StartCoroutine(MonitorConnectionResult(ssid, ifaceId));
    }

    /// <summary>
    /// Starts the coroutine and returns immediately; the result arrives through the events.
    /// </summary>
    public void ConnectWifiNonePassword(string ssid)
    {
        StartCoroutine(ConnectWifiNonePasswordInternal(ssid));
    }

    /// <summary>
    /// ConnectOpenNetwork both registers the open profile and requests the connection, so profileOk
    /// is true only when both steps succeeded.
    /// </summary>
    private IEnumerator ConnectWifiNonePasswordInternal(string ssid)
    {
        var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
        if (iface == null)
        {
            SendConnectResult(false, ssid, needPassword: false);
            yield break;
        }

        isConnecting = true;
        _previousSSID = GetCurrentWifiSSID();
        Guid ifaceId = iface.Id;
        bool profileOk = false;
        bool bgDone = false;

        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                try { ManagedNativeWifi.NativeWifi.DeleteProfile(ifaceId, ssid); }
                catch { }
                profileOk = ConnectOpenNetwork(ifaceId, ssid);
            }
            catch (Exception e)
            {
                Debug.LogError($"[WifiManager_PC] ConnectWifiNonePassword bg error: {e.Message}");
            }
            bgDone = true;
        });

        while (!bgDone) yield return null;

        if (!profileOk)
        {
            isConnecting = false;
            SendConnectResult(false, ssid, needPassword: false);
            yield break;
        }

        SetPending(ssid, null, needPw: false);
        _monitorResultCo = StartCoroutine(MonitorConnectionResult(ssid, ifaceId));
    }

    /// <summary>
    /// Attempt to connect to a known WLAN profile (no password required) and fire ConnectToSavedNetworkComplete on result.
    /// </summary>
    public IEnumerator ConnectToSavedNetwork(string ssid, bool needPassword)
    {
        // Writes no profile and relies on one the OS already has for this SSID. needPassword is
        // only passed through to the result events.
        var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
        if (iface == null)
        {
            SendConnectResult(false, ssid, needPassword);
            yield break;
        }

        isConnecting = true;
        _previousSSID = GetCurrentWifiSSID();
        Guid ifaceId = iface.Id;
        bool reqOk = false;
        bool bgDone = false;

        System.Threading.ThreadPool.QueueUserWorkItem(_ =>
        {
            try
            {
                reqOk = ManagedNativeWifi.NativeWifi.ConnectNetwork(ifaceId, ssid, ManagedNativeWifi.BssType.Infrastructure, null);
                Debug.Log($"[WifiManager_PC] ConnectToSavedNetwork: {ssid} -> {(reqOk ? "sent" : "failed")}");
            }
            catch (Exception e)
            {
                Debug.LogError($"[WifiManager_PC] ConnectToSavedNetwork bg error: {e.Message}");
            }
            bgDone = true;
        });

        while (!bgDone) yield return null;

        if (!reqOk)
        {
            isConnecting = false;
            SendConnectResult(false, ssid, needPassword);
            yield break;
        }

        // Once this attempt is pending, a failure through the timeout or the poller deletes the
        // saved profile for this SSID, because OnPendingFailed calls RemoveWifiProfile.
        SetPending(ssid, null, needPassword);
        _monitorResultCo = StartCoroutine(MonitorConnectionResult(ssid, ifaceId));
    }

    /// <summary>
    /// Disconnects the first interface without touching any pending attempt. Errors are logged, and
    /// the rescan is scheduled in every case.
    /// </summary>
    public void DisconnectWifi()
    {
        try
        {
            var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
            if (iface != null)
            {
                ManagedNativeWifi.NativeWifi.DisconnectNetwork(iface.Id);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] DisconnectWifi error: {e.Message}");
        }

        StartCoroutine(DisconnectThenScan());
    }

    private IEnumerator DisconnectThenScan()
    {
        // The active-scan check runs after the one-second wait, so turning scanning off during
        // that wait skips the scan.
        yield return new WaitForSeconds(1.0f);
        if (_scanActive) RequestScan(force: true);
    }

    /// <summary>
    /// Requests a connection to lastSSID using a profile the OS already has, synchronously on the
    /// main thread. It does not switch the radio on, sets no pending attempt, and fires no result
    /// event.
    /// </summary>
    public void TurnWifiOn()
    {
        if (string.IsNullOrEmpty(lastSSID))
        {
            Debug.LogWarning("[WifiManager_PC] No last SSID to reconnect");
            return;
        }

        var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
        if (iface != null)
        {
            bool ok = ManagedNativeWifi.NativeWifi.ConnectNetwork(iface.Id, lastSSID, ManagedNativeWifi.BssType.Infrastructure, null);
            Debug.Log($"[WifiManager_PC] TurnWifiOn: {lastSSID} -> {(ok ? "sent" : "failed")}");
        }
    }

    /// <summary>
    /// Remove the saved profile for a specific SSID.
    /// Called on connection failure so the user can retry with the correct password.
    /// </summary>
    public void RemoveWifiProfile(string ssid)
    {
        // Profile names written here equal the SSID, which is why the SSID can be passed as the
        // profile name.
        var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
        if (iface == null) return;
        try
        {
            ManagedNativeWifi.NativeWifi.DeleteProfile(iface.Id, ssid);
            Debug.Log($"[WifiManager_PC] Removed profile: {ssid}");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] RemoveWifiProfile error: {e.Message}");
        }
    }

    /// <summary>
    /// Disconnects the first interface, then deletes every enumerated profile name from it. A
    /// failure on one profile is ignored so the rest are still deleted; if the disconnect itself
    /// throws, no profile is deleted.
    /// </summary>
    public void DisconnectAndRemoveAllConfigs()
    {
        var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
        if (iface == null) return;

        try
        {
            ManagedNativeWifi.NativeWifi.DisconnectNetwork(iface.Id);

            foreach (var profileName in ManagedNativeWifi.NativeWifi.EnumerateProfileNames())
            {
                try { ManagedNativeWifi.NativeWifi.DeleteProfile(iface.Id, profileName); }
                catch { }
            }

            Debug.Log("[WifiManager_PC] All profiles removed and disconnected");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] DisconnectAndRemoveAllConfigs error: {e.Message}");
        }
    }

    #endregion

    #region Connection Lifecycle

    /// <summary>
    /// ClearPending stops both coroutines of any earlier attempt without firing a result for it.
    /// The timeout counts real time from this call.
    /// </summary>
    private void SetPending(string ssid, string password, bool needPw)
    {
        ClearPending();
        _pendingSsid = ssid;
        _pendingPassword = password;
        _pendingNeedPassword = needPw;
        _pendingTimeoutCo = StartCoroutine(PendingTimeoutCoroutine());
        Debug.Log($"[WifiManager_PC] SetPending: {ssid} (timeout={CONNECT_TIMEOUT}s)");
    }

    private void ClearPending()
    {
        _pendingSsid = null;
        _pendingPassword = null;
        _pendingNeedPassword = false;
        if (_pendingTimeoutCo != null) { StopCoroutine(_pendingTimeoutCo); _pendingTimeoutCo = null; }
        if (_monitorResultCo != null) { StopCoroutine(_monitorResultCo); _monitorResultCo = null; }
    }

    /// <summary>
    /// The null guard lets only the first failing path act. callerName decides which coroutine to
    /// stop; the caller's own coroutine is left running because it is the one executing this
    /// method. State is cleared before the events, so handlers see isConnecting false and no
    /// pending SSID.
    /// </summary>
    private void OnPendingFailed(string callerName)
    {
        if (_pendingSsid == null) return;

        string failedSsid = _pendingSsid;
        bool needPw = _pendingNeedPassword;

        Debug.LogWarning($"[WifiManager_PC] Connection FAILED ({callerName}): {failedSsid}");

        // Clear state BEFORE firing events
        _pendingSsid = null;
        _pendingPassword = null;
        _pendingNeedPassword = false;
        isConnecting = false;

        // Stop the OTHER coroutine only - don't kill ourselves
        if (callerName == "Timeout")
        {
            if (_monitorResultCo != null) { StopCoroutine(_monitorResultCo); _monitorResultCo = null; }
        }
        else if (callerName == "Monitor")
        {
            if (_pendingTimeoutCo != null) { StopCoroutine(_pendingTimeoutCo); _pendingTimeoutCo = null; }
        }

        // Reset monitor memory so the next Wi-Fi event isn't incorrectly flagged as a change
        _lastDetectedType = "NoConnect";
        _lastDetectedSSID = "";

        // StartCoroutine runs RollbackAndVerify up to its first yield right away, so isRollingBack
        // is already true when the failure events below fire.
        RemoveWifiProfile(failedSsid);
        StartCoroutine(RollbackAndVerify(failedSsid));

        Debug.Log($"[WifiManager_PC] Firing WifiConnectResult(false) + ConnectToSavedNetworkComplete(false)");
        WifiConnectResult?.Invoke(false);
        ConnectToSavedNetworkComplete?.Invoke(false, failedSsid, needPw);
    }

    /// <summary>
    /// Called when the target SSID shows up as connected.
    /// callerName: "Monitor" (MonitorConnectionResult detected it) or "DetectEvents" (OS event path detected it).
    /// </summary>
    private void OnPendingSuccess(string callerName = "DetectEvents")
    {
        // Returns when the other path has already resolved the attempt.
        if (_pendingSsid == null) return;  // already cleared by the other path

        string ssid = _pendingSsid;
        bool needPassword = _pendingNeedPassword;
        Debug.Log($"[WifiManager_PC] Connection SUCCESS ({callerName}): {ssid}");

        // Clear pending state
        _pendingSsid = null;
        _pendingPassword = null;
        _pendingNeedPassword = false;
        isConnecting = false;
        // Set directly so connectedSSID is correct before the next detection pass confirms it.
        connectedSSID = ssid;

        // Cancel coroutines:
        // - If Monitor detected success: stop the timeout only.
        // - If DetectEvents detected success: stop both coroutines to avoid double-fire.
        if (callerName == "Monitor")
        {
            // The poller called this, so it is left running; it clears its own handle and ends
            // just after.
            if (_pendingTimeoutCo != null) { StopCoroutine(_pendingTimeoutCo); _pendingTimeoutCo = null; }
        }
        else if (callerName == "DetectEvents")
        {
            if (_pendingTimeoutCo != null) { StopCoroutine(_pendingTimeoutCo); _pendingTimeoutCo = null; }
            if (_monitorResultCo != null) { StopCoroutine(_monitorResultCo); _monitorResultCo = null; }
        }

        Debug.Log($"[WifiManager_PC] Firing WifiConnectResult(true) + ConnectToSavedNetworkComplete(true)");
        WifiConnectResult?.Invoke(true);
        ConnectToSavedNetworkComplete?.Invoke(true, ssid, needPassword);
    }

    /// <summary>
    /// WaitForSecondsRealtime ignores Time.timeScale, while the poller's WaitForSeconds does not,
    /// so the timeout still fires when scaled time is paused.
    /// </summary>
    private IEnumerator PendingTimeoutCoroutine()
    {
        yield return new WaitForSecondsRealtime(CONNECT_TIMEOUT);

        if (_pendingSsid != null)
        {
            OnPendingFailed("Timeout");
        }
        // After a timeout failure, OnPendingFailed stops the poller, and this coroutine then
        // clears its own handle.
        _pendingTimeoutCo = null;
    }

    /// <summary>
    /// elapsed counts only the waits (1.5 s at the start, then 0.5 s per poll), not the time a poll
    /// takes, so the loop allows at most (20 - 1.5) / 0.5 = 37 polls. The loop also ends once
    /// another path clears _pendingSsid; the failure check after the loop then does nothing.
    /// </summary>
    private IEnumerator MonitorConnectionResult(string targetSsid, Guid ifaceId)
    {
        yield return new WaitForSeconds(1.5f);

        int consecutiveDisconnect = 0;
        int consecutiveWrong = 0;
        float elapsed = 1.5f;

        while (elapsed < CONNECT_TIMEOUT && _pendingSsid != null)
        {
            // Poll the interface state on a background thread
            ManagedNativeWifi.InterfaceState? state = null;
            string currentSSID = null;
            bool pollDone = false;

            // Each poll runs on a pool thread, and the coroutine checks once per frame until it
            // has finished.
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var interfaces = ManagedNativeWifi.NativeWifi.EnumerateInterfaces();
                    var iface2 = interfaces.FirstOrDefault(x => x.Id == ifaceId);
                    state = iface2?.State;

                    if (state == ManagedNativeWifi.InterfaceState.Connected)
                        currentSSID = ManagedNativeWifi.NativeWifi.EnumerateConnectedNetworkSsids()
                            .FirstOrDefault()?.ToString();
                }
                catch { }
                pollDone = true;
            });

            while (!pollDone) yield return null;

            Debug.Log($"[WifiManager_PC] MonitorConnectionResult: state={state} ssid={currentSSID ?? "null"} target={targetSsid} disc={consecutiveDisconnect} wrong={consecutiveWrong}");

            if (state == ManagedNativeWifi.InterfaceState.Connected)
            {
                if (currentSSID == targetSsid)
                {
                    // OnPendingSuccess("Monitor") does not stop this coroutine, so the coroutine
                    // clears its own handle and ends.
                    OnPendingSuccess("Monitor");
                    _monitorResultCo = null;
                    yield break;
                }
                else
                {
                    // Connected, but to another network. Example: still on Home while the target
                    // is Cafe; after 8 such polls in a row (about 4 s of waits) the loop gives up,
                    // and the failure fires.
                    consecutiveWrong++;
                    consecutiveDisconnect = 0;
                    if (consecutiveWrong >= 8)
                        break;
                }
            }
            else if (state == ManagedNativeWifi.InterfaceState.Disconnected ||
                     state == ManagedNativeWifi.InterfaceState.Disconnecting)
            {
                // 6 disconnected polls in a row, about 3 s of waits, end the attempt as failed.
                consecutiveDisconnect++;
                consecutiveWrong = 0;
                if (consecutiveDisconnect >= 6)
                    break;
            }
            else
            {
                // Any other state, or a null state when the interface is missing or the poll
                // threw, counts as in progress and resets both counters.
                consecutiveDisconnect = 0;
                consecutiveWrong = 0;
            }

            yield return new WaitForSeconds(0.5f);
            elapsed += 0.5f;
        }

        // If we exited without detecting success, fire failure.
        // OnPendingFailed will stop _pendingTimeoutCo but NOT us - we are already ending.
        if (_pendingSsid != null)
            OnPendingFailed("Monitor");

        _monitorResultCo = null;
    }

    // ---- Rollback ----

    private IEnumerator RollbackAndVerify(string failedSsid)
    {
        isRollingBack = true;
        Debug.Log($"[WifiManager_PC] RollbackAndVerify: failed={failedSsid}, previous={_previousSSID}");

        // Example: previous Home, failed Home — there is nothing different to return to.
        if (string.IsNullOrEmpty(_previousSSID) || _previousSSID == failedSsid)
        {
            // _previousSSID is cleared on both paths, so a later failure cannot reuse it.
            _previousSSID = null;
            yield return new WaitForSeconds(1f);
            RunDetectionOnBackground();
            yield return new WaitForSeconds(0.5f);
            ProcessDetectionResults();
            isRollingBack = false;
            yield break;
        }

        string targetSSID = _previousSSID;
        _previousSSID = null;

        // Re-connect to previous network
        yield return new WaitForSeconds(0.5f);

        var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
        if (iface == null)
        {
            isRollingBack = false;
            yield break;
        }

        try
        {
            // Uses the previous network's existing profile; this attempt deleted only the failed
            // SSID's profile, and that SSID differs here.
            bool ok = ManagedNativeWifi.NativeWifi.ConnectNetwork(iface.Id, targetSSID, ManagedNativeWifi.BssType.Infrastructure, null);
            Debug.Log($"[WifiManager_PC] RollbackAndVerify: reconnect {targetSSID} -> {(ok ? "sent" : "failed")}");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] RollbackAndVerify error: {e.Message}");
        }

        // Verify reconnection (up to 8 seconds)
        for (int vi = 0; vi < 8; vi++)
        {
            yield return new WaitForSeconds(1f);
            RunDetectionOnBackground();
            yield return new WaitForSeconds(0.4f);
            ProcessDetectionResults();

            if (connectedType == "Wifi" || connectedType == "Ethernet")
            {
                Debug.Log($"[WifiManager_PC] RollbackAndVerify: reconnected as {connectedType}");
                isRollingBack = false;
                yield break;
            }
        }

        Debug.LogWarning("[WifiManager_PC] RollbackAndVerify: failed to reconnect after 8 seconds");
        isRollingBack = false;
    }

    // ---- Helpers ----

    private void SendConnectResult(bool success, string ssid, bool needPassword)
    {
        isConnecting = false;
        WifiConnectResult?.Invoke(success);
        ConnectToSavedNetworkComplete?.Invoke(success, ssid, needPassword);
    }

    /// <summary>
    /// Tries an all-users profile first and falls back to a per-user one. The trailing true is the
    /// overwrite flag, so a profile with the same name is replaced. Only Win32Exception is caught
    /// here; any other exception reaches the caller, and both callers wrap this call in try.
    /// </summary>
    private bool SetProfileSafe(Guid ifaceId, string xml)
    {
        // Try AllUser first
        try
        {
            bool ok = ManagedNativeWifi.NativeWifi.SetProfile(
                ifaceId, ManagedNativeWifi.ProfileType.AllUser, xml, null, true);
            if (ok)
            {
                Debug.Log("[WifiManager_PC] SetProfile(AllUser) success");
                return true;
            }
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            Debug.LogWarning($"[WifiManager_PC] SetProfile(AllUser) failed: {e.NativeErrorCode} - {e.Message}");
        }

        // Fallback: PerUser
        try
        {
            bool ok = ManagedNativeWifi.NativeWifi.SetProfile(
                ifaceId, ManagedNativeWifi.ProfileType.PerUser, xml, null, true);
            if (ok)
            {
                Debug.Log("[WifiManager_PC] SetProfile(PerUser) success");
                return true;
            }
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            Debug.LogError($"[WifiManager_PC] SetProfile(PerUser) also failed: {e.NativeErrorCode} - {e.Message}");
        }

        return false;
    }

    /// <summary>
    /// The profile name and the SSID element both take the escaped SSID, which is why DeleteProfile
    /// can use the SSID as the name. SecurityElement.Escape turns characters such as &amp; and &lt;
    /// into entities, for example A&amp;B becomes A&amp;amp;B. The profile connects automatically
    /// and stores the key as a plain passphrase (protected false).
    /// </summary>
    public string GenerateWifiProfileXml(string ssid, string password,
        string authentication = "WPA2PSK", string encryption = "AES")
    {
        string safeSsid = SecurityElement.Escape(ssid);
        var sb = new StringBuilder();
        sb.AppendLine("<?xml version=\"1.0\"?>");
        sb.AppendLine("<WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">");
        sb.AppendLine($"  <name>{safeSsid}</name>");
        sb.AppendLine("  <SSIDConfig><SSID>");
        sb.AppendLine($"    <name>{safeSsid}</name>");
        sb.AppendLine("  </SSID></SSIDConfig>");
        sb.AppendLine("  <connectionType>ESS</connectionType>");
        sb.AppendLine("  <connectionMode>auto</connectionMode>");
        sb.AppendLine("  <MSM><security><authEncryption>");
        sb.AppendLine($"    <authentication>{SecurityElement.Escape(authentication)}</authentication>");
        sb.AppendLine($"    <encryption>{SecurityElement.Escape(encryption)}</encryption>");
        sb.AppendLine("    <useOneX>false</useOneX>");
        sb.AppendLine("  </authEncryption><sharedKey>");
        sb.AppendLine("    <keyType>passPhrase</keyType>");
        sb.AppendLine("    <protected>false</protected>");
        sb.AppendLine($"    <keyMaterial>{SecurityElement.Escape(password)}</keyMaterial>");
        sb.AppendLine("  </sharedKey></security></MSM>");
        sb.AppendLine("</WLANProfile>");
        return sb.ToString();
    }

    /// <summary>
    /// Builds an open, unencrypted profile set to manual connection mode, then requests the
    /// connection. Returns true only when the profile was stored and the request was accepted; any
    /// exception yields false.
    /// </summary>
    public bool ConnectOpenNetwork(Guid ifaceId, string ssid)
    {
        string safeSsid = SecurityElement.Escape(ssid);
        string xml =
            "<?xml version=\"1.0\"?><WLANProfile xmlns=\"http://www.microsoft.com/networking/WLAN/profile/v1\">" +
            $"  <name>{safeSsid}</name>" +
            $"  <SSIDConfig><SSID><name>{safeSsid}</name></SSID></SSIDConfig>" +
            "  <connectionType>ESS</connectionType>" +
            "  <connectionMode>manual</connectionMode>" +
            "  <MSM><security><authEncryption>" +
            "    <authentication>open</authentication>" +
            "    <encryption>none</encryption>" +
            "    <useOneX>false</useOneX>" +
            "  </authEncryption></security></MSM></WLANProfile>";

        try
        {
            if (!SetProfileSafe(ifaceId, xml))
            {
                Debug.LogError($"[WifiManager_PC] OpenNetwork profile registration failed: {ssid}");
                return false;
            }
            return ManagedNativeWifi.NativeWifi.ConnectNetwork(ifaceId, ssid, ManagedNativeWifi.BssType.Infrastructure, null);
        }
        catch (Exception e)
        {
            Debug.LogError($"[WifiManager_PC] ConnectOpenNetwork error: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Does the same as ScanWifiNow; the active-scan gate still applies.
    /// </summary>
    public void ForceWifiRescan()
    {
        RequestScan(force: true);
    }

    /// <summary>
    /// Lower bounds are inclusive: 85 is Strong, 60 is Fair, 59 is Weak, 39 is Very Weak.
    /// </summary>
    private string GetSignalQualityDescription(int quality)
    {
        if (quality >= 80) return "Strong";
        if (quality >= 60) return "Fair";
        if (quality >= 40) return "Weak";
        return "Very Weak";
    }

    /// <summary>
    /// Reverses the labels into ranks 3 to 0 for sorting; any unknown label gets -1 and sorts last.
    /// </summary>
    private int ConvertQualityDescriptionToValue(string desc)
    {
        if (desc == "Strong") return 3;
        if (desc == "Fair") return 2;
        if (desc == "Weak") return 1;
        if (desc == "Very Weak") return 0;
        return -1;
    }

    /// <summary>
    /// Only raises the flag; no attempt starts here. The next result path of a connect attempt
    /// lowers it again.
    /// </summary>
    public void BeginConnect()
    {
        isConnecting = true;
    }

    #endregion
}
