/*
 * Runs the PC Wi-Fi settings page. It shows the current connection, a paged list of scanned
 * networks that leaves out the one in use, and an on/off toggle, and it connects to a chosen
 * network. OnEnable subscribes to WifiManager_PC events, and OnDisable removes the same handlers
 * and resets all transient flags. A scan produces wifiList, and CreateList turns it into entry
 * objects split into pages of ten. Selecting an entry arms a connect spinner that stays up for at
 * least 7 seconds and at most 35 seconds. Shared flags such as _loadingArmed, _connLoadingArmed
 * and _isWifiToggling decide which manager events and input are ignored while an operation is in
 * flight.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using UnityEngine.Localization.Settings;

public class WifiSetupPage : MonoBehaviour
{

    /// <summary>
    /// Singleton handle set in Awake. When a second instance wakes while another is registered, the
    /// newcomer destroys its own GameObject and the first one stays.
    /// </summary>
    public static WifiSetupPage Instance;

    [SerializeField]
    private CustomInputField customInputField;

    /// <summary>
    /// Instantiated entry objects in creation order. wifiSelectIndex indexes this list directly,
    /// and pagination shows consecutive slices of itemsPerPage entries from it.
    /// </summary>
    private List<GameObject> wifiPrefabsList = new List<GameObject>();

    [Header("WiFi List")]
    [SerializeField] private GameObject wifiPrefabs;
    [SerializeField] private PrefabsWifi prefabsWifi;
    [SerializeField] private GameObject spawnPoint;
    [SerializeField] private ScrollRect contentsScrollRect;

    [Header("Connection Status")]
    [SerializeField] private TextMeshProUGUI connectedText;
    [SerializeField] private TextMeshProUGUI conntedTypeText;
    [SerializeField] private Image conntedTypeImage;
    [SerializeField] private Image wifiSignal;
    [SerializeField] private GameObject borderImage;

    [Header("Toggle")]
    [SerializeField] private GameObject wifiOnOffFocus;
    [SerializeField] private GameObject wifiToggleOn;
    [SerializeField] private GameObject wifiToggleOff;
    [SerializeField] private TextMeshProUGUI toggleText;

    [Header("Login Panel")]
    [SerializeField] GameObject wifiLoginBackground;
    [SerializeField] private WifiInputPage wifiLoginPanel;
    [SerializeField] private InputField inputField;

    [Header("Buttons")]
    [SerializeField] private GameObject backBtn;


    [Header("Pagination")]
    [SerializeField] private GameObject paginationPanel;

    [SerializeField] private Button leftArrowBtn;

    [SerializeField] private Button rightArrowBtn;
    [SerializeField] private TextMeshProUGUI currentPageText;
    [SerializeField] private TextMeshProUGUI totalPageText;
    [SerializeField] private GameObject wifiSetupBackButton;
    [SerializeField] private GameObject wifiBottom;

    [Header("Loading")]
    [SerializeField] private Loading loadingSpinner;
    [SerializeField] private GameObject networkSetupPage;

    /// <summary>
    /// Page number starting at 1. UpdatePagination clamps it to 1..totalPages, and the arrow
    /// handlers move it one page at a time.
    /// </summary>
    private int currentPage = 1;
    private int itemsPerPage = 10;
    private int totalPages = 1;
    private Color activePageColor = Color.yellow;
    private Color inactivePageColor = Color.white;


    /// <summary>
    /// Index 0 is the LAN icon, 1 the Wi-Fi icon and 2 the disconnected globe, in the order Awake
    /// loads them.
    /// </summary>
    private Sprite[] conntedTypeImages;
    /// <summary>
    /// Five signal sprites loaded from numbered files 0..4. SetSignalSprite only assigns indices 1
    /// to 4.
    /// </summary>
    private Sprite[] wifiSignalStrength;
    /// <summary>
    /// Absolute index into wifiPrefabsList, not relative to the page. UpdateWifiListFocus clamps it
    /// into the current page's range.
    /// </summary>
    private int wifiSelectIndex = 0;

    // ✅ Refresh 상태 추적
    private bool _isRefreshingList = false;
    private bool _refreshRequested = false;

    // ✅ Wi-Fi ON/OFF 처리 중인지
    private bool _isWifiToggling = false;

    // ✅ Wi-Fi ON 핸드셰이크 타임아웃
    private Coroutine _wifiOnTimeoutCo;

    // ✅ Login Password 페이지 표시 여부
    public static bool checkingConnectWifi = false;

    // ✅ 로딩 상태
    private bool _loadingArmed = false;

    // ✅ 연결 전용 로딩 (7~35초)
    private bool _connLoadingArmed = false;
    private float _connLoadingStart = 0f;
    private const float ConnMinSeconds = 7f;
    private const float ConnMaxSeconds = 35f;
    private Coroutine _connTimeoutCo;

    // ✅ OnEnable 코루틴 핸들
    private Coroutine _onEnableRoutine;

    // ✅ 연결 시도 중인 SSID (Ethernet 이벤트 차단용)
    private string _targetConnectSSID = null;

    // ✅ 비밀번호 시도 여부 (무한루프 방지)
    private bool _isPasswordAttempt = false;

    // ✅ 초기화 데이터
    private string _initialSSID;
    private string _initialSignal;
    private bool _initialIsConnected;
    private bool _initialIsWifiOn;
    private bool _hasInitialData = false;


    /// <summary>
    /// Region of the page that holds arcade focus: the toggle, the network list or the Back button.
    /// The U, D and S keys branch on it.
    /// </summary>
    private ArcadeSelect arcadeSelect;

    private enum ArcadeSelect
    {
        WifiOnOff,
        WifiList,
        Back,
    }

    // ============ Unity Lifecycle ============

    private void Awake()
    {


        // Logs the object name and instance ID so that duplicate instances can be told apart in
        // the console.
        Debug.Log("[WifiSetupPage] Awake called on: " + gameObject.name + " / InstanceID: " + GetInstanceID());

        // A duplicate is destroyed only when it differs from the registered instance. Re-running
        // Awake on the same object keeps it registered.
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(gameObject);

        // string : 경로 정보
        string wifiSignalpath = "Image/Icon/WifiSignal";

        // Sprites are loaded once here from Resources by path. A missing file leaves a null slot,
        // which later shows as an empty image.
        wifiSignalStrength = new Sprite[5];
        for (int i = 0; i < 5; i++)
        {
            wifiSignalStrength[i] = Resources.Load<Sprite>($"{wifiSignalpath}/{i}");
        }

        conntedTypeImages = new Sprite[3];
        conntedTypeImages[0] = Resources.Load<Sprite>("Image/Icon/Lan");
        conntedTypeImages[1] = Resources.Load<Sprite>("Image/Icon/Wifi");
        conntedTypeImages[2] = Resources.Load<Sprite>("Image/Icon/globe_disconnect");
    }

    /// <summary>
    /// StopLoading runs first so that a spinner left on from before the page was hidden cannot
    /// block input. _loadingArmed gates every input handler.
    /// </summary>
    void OnEnable()
    {
        // 진입 시 스피너 OFF 보장
        StopLoading();

        // Global input events are attached on each enable and detached in OnDisable, so the
        // handlers stay balanced across repeated show and hide cycles.
        Global.Instance.nowPage = gameObject;
        Global.Instance.PassOnClickEvent += Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent += Global_PassOnArcadeEvent;

        // 이전 OnEnable 코루틴이 아직 실행 중이면 먼저 중단
        if (_onEnableRoutine != null)
        {
            // A second enable before the previous routine finished would otherwise subscribe the
            // manager handlers twice and start two scans.
            StopCoroutine(_onEnableRoutine);
        }

        _onEnableRoutine = StartCoroutine(OnEnableRoutine());
    }

    /// <summary>
    /// Waits until the old entries are destroyed before subscribing, so that no manager event can
    /// act on entries that are about to disappear. It then refreshes the connection state and
    /// starts a scan with the spinner.
    /// </summary>
    private IEnumerator OnEnableRoutine()
    {
        // 기존 리스트 제거 완료 대기
        yield return DeleteList();

        // ✅ PC 이벤트 핸들러 구독
        WifiManager_PC.Instance.ConnectToSavedNetworkComplete += WifiManager_Pc_ConnectToSavedNetworkComplete;
        WifiManager_PC.Instance.ConnectTypeEvent += WifiManager_Pc_ConnectTypeEvent;
        WifiManager_PC.Instance.WifiConnect += WifiManager_Pc_WifiConnect;
        WifiManager_PC.Instance.NetworkDisconnect += WifiManager_Pc_NetworkDisconnect;
        WifiManager_PC.Instance.WifiConnectResult += WifiManager_Pc_WifiConnectResult;
        WifiManager_PC.Instance.WifiDisabled += WifiManager_Pc_WifiDisabled;
        WifiManager_PC.Instance.WifiEnabled += WifiManager_Pc_WifiEnabled;


        // 네트워크 상태 체크
        if (WifiManager_PC.Instance != null)
        {
            // CheckNetworkConnection comes before the scan, so the status panel is refreshed
            // before the list is rebuilt.
            WifiManager_PC.Instance.CheckNetworkConnection();
            StartWifiScanWithLoading_PC();
        }

        if (customInputField != null)
        {
            customInputField.EnterEvent += CustomInputField_EnterEvent;
            customInputField.ESCEvent += CustomInputField_ESCEvent;
        }
    }

    /// <summary>
    /// ✅ 부모 WifiDiagnostic에서 Wi-Fi 상태 받기
    /// </summary>
    public void SetInitialData(string ssid, string signal, bool isConnected, bool isWifiOn)
    {
        // Stores the Wi-Fi state passed in by the caller and raises _hasInitialData to mark that
        // these values were supplied.
        _initialSSID = ssid;
        _initialSignal = signal;
        _initialIsConnected = isConnected;
        _initialIsWifiOn = isWifiOn;
        _hasInitialData = true;
    }

    /// <summary>
    /// Resets the connect and toggle bookkeeping so that the next OnEnable starts from an idle
    /// state, because no result events are received while the page is disabled.
    /// </summary>
    private void OnDisable()
    {
        // 진행 중인 OnEnable 코루틴 중단
        if (_onEnableRoutine != null)
        {
            StopCoroutine(_onEnableRoutine);
            _onEnableRoutine = null;
        }

        // 진행 중인 타임아웃 코루틴 중단
        CancelWifiOnTimeout();

        // Wi-Fi 토글 플래그 리셋
        _isWifiToggling = false;

        // 로딩/타임아웃도 요청을 받을 수 없으니 중단
        _loadingArmed = false;
        // Clearing these flags means a stale connect attempt cannot later suppress
        // ConnectTypeEvent or NetworkDisconnect, and cannot reject a WifiConnect on a mismatched
        // SSID.
        _connLoadingArmed = false;
        _targetConnectSSID = null;
        _isPasswordAttempt = false;
        // The 35-second timeout coroutine is stopped here, so it cannot fire
        // RefreshAfterConnectFailed_PC while the page is hidden.
        if (_connTimeoutCo != null)
        {
            StopCoroutine(_connTimeoutCo);
            _connTimeoutCo = null;
        }

        // ✅ PC 이벤트 핸들러 해제
        WifiManager_PC.Instance.ConnectToSavedNetworkComplete -= WifiManager_Pc_ConnectToSavedNetworkComplete;
        WifiManager_PC.Instance.ConnectTypeEvent -= WifiManager_Pc_ConnectTypeEvent;
        WifiManager_PC.Instance.WifiConnect -= WifiManager_Pc_WifiConnect;
        WifiManager_PC.Instance.NetworkDisconnect -= WifiManager_Pc_NetworkDisconnect;
        WifiManager_PC.Instance.WifiConnectResult -= WifiManager_Pc_WifiConnectResult;
        WifiManager_PC.Instance.WifiDisabled -= WifiManager_Pc_WifiDisabled;
        WifiManager_PC.Instance.WifiEnabled -= WifiManager_Pc_WifiEnabled;

        if (customInputField != null)
        {
            customInputField.EnterEvent -= CustomInputField_EnterEvent;
            customInputField.ESCEvent -= CustomInputField_ESCEvent;
        }

        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;
    }

    // ============ List Management ============

    private void CancelWifiOnTimeout()
    {
        // Stops the coroutine held in _wifiOnTimeoutCo, if any, and clears the handle so that a
        // later call does nothing.
        if (_wifiOnTimeoutCo != null)
        {
            StopCoroutine(_wifiOnTimeoutCo);
            _wifiOnTimeoutCo = null;
        }
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame. The one-frame yield lets callers that
    /// wait on this coroutine rebuild the list without the old objects still present under
    /// spawnPoint.
    /// </summary>
    IEnumerator DeleteList()
    {
        // 모든 항목 제거
        foreach (var wifi in wifiPrefabsList)
        {
            if (wifi != null)
                Destroy(wifi);
        }
        wifiPrefabsList.Clear();

        // 한 프레임 대기하여 실제로 파괴되도록
        yield return null;
    }

    /// <summary>
    /// Builds one entry per scanned network, skipping every SSID that is currently connected. For
    /// example, with wifiList holding A, B and C and a live SSID of B, only A and C get entries.
    /// Focus then goes to the first entry, or to Back when the list is empty, and pagination hides
    /// everything past page 1.
    /// </summary>
    IEnumerator CreateList()
    {

        List<WifiManager_PC.Wifi> wifis = WifiManager_PC.Instance.wifiList;

        // ✅ 실시간으로 연결된 SSID 확인
        HashSet<string> connectedSSIDs = new HashSet<string>();

        // 현재 실제 Wi-Fi SSID 가져오기
        string liveSSID = WifiManager_PC.Instance.GetCurrentWifiSSID();
        // The live SSID and the cached connectedSSID are both collected, because either one can be
        // empty while the other already names the network.
        if (!string.IsNullOrEmpty(liveSSID))
        {
            connectedSSIDs.Add(liveSSID);
        }

        // connectedSSID도 추가 (캐시된 값)
        if (!string.IsNullOrEmpty(WifiManager_PC.Instance.connectedSSID))
        {
            connectedSSIDs.Add(WifiManager_PC.Instance.connectedSSID);
        }

        Debug.Log($"[WifiSetupPage] CreateList PC: live={liveSSID ?? "null"} cached={WifiManager_PC.Instance.connectedSSID ?? "null"} listCount={wifis.Count}");

        // 연결된 SSID가 없으면 리스트를 그대로 사용 (필터링 스킵)
        var filteredList = connectedSSIDs.Count == 0 ?
            wifis.ToList() :
            wifis.Where(w => !connectedSSIDs.Contains(w.Name)).ToList();

        Debug.Log($"[WifiSetupPage] CreateList PC: filteredCount={filteredList.Count}");

        // 연결된 SSID를 제외한 목록만 생성
        for (int i = 0; i < filteredList.Count; i++)
        {
            GameObject wifiPrefab = Instantiate(wifiPrefabs, spawnPoint.transform);
            wifiPrefab.transform.SetParent(spawnPoint.transform);

            PrefabsWifi prefabWifi = wifiPrefab.GetComponent<PrefabsWifi>();
            // Entries whose prefab lacks PrefabsWifi are still added to the list. SelectWifi later
            // ignores them because their component lookup returns null.
            if (prefabWifi != null)
            {
                prefabWifi.SetWifi(filteredList[i]);
            }

            // Hands the page's ScrollRect to each entry's ScrollRectHandler, if the entry has one.
            ScrollRectHandler handler = wifiPrefab.GetComponent<ScrollRectHandler>();
            if (handler != null)
            {
                handler.SetScrollRect(contentsScrollRect);
            }

            wifiPrefabsList.Add(wifiPrefab);
        }

        // Waits one frame after instantiating so the new entries exist before focus and pagination
        // act on them.
        yield return null;

        if (wifiPrefabsList.Count > 0)
        {
            arcadeSelect = ArcadeSelect.WifiList;
            wifiSelectIndex = 0;
            AllFocusOff();
            wifiPrefabsList[0].GetComponent<ButtonEvent>()?.OnFocusEnter();
        }
        else
        {
            arcadeSelect = ArcadeSelect.Back;
            AllFocusOff();
            backBtn.GetComponent<ButtonEvent>()?.OnFocusEnter();
        }



        CheckPosition();
        UpdatePagination();
    }

    /// <summary>
    /// Refresh order: clear the old entries, rescan, rebuild, then strip the connected network
    /// again. That last pass also uses the live and cached SSIDs looked up after the rebuild.
    /// </summary>
    IEnumerator RefreshWifiList_PC()
    {
        // 1. 기존 리스트 제거
        yield return DeleteList();

        // 2. Wi-Fi 스캔
        yield return StartCoroutine(WifiManager_PC.Instance.ScanWifiNetworksCoroutine());

        // 3. 리스트 생성
        yield return CreateList();

        // 4. ✅ 현재 연결된 Wi-Fi도 리스트에서 제거
        RemoveConnectedFromList_PC();
    }

    /// <summary>
    /// Used when Wi-Fi goes off. It clears the entries without scanning, and UpdatePagination then
    /// hides the pager because no items remain.
    /// </summary>
    IEnumerator ClearWifiList_PC()
    {
        // Wi-Fi OFF 시 리스트만 제거 (스캔 안 함)
        yield return DeleteList();

        // 페이지네이션 버튼 숨김
        UpdatePagination();
    }

    /// <summary>
    /// 스캔과 리스트 생성을 순차적으로 수행 (로딩 스피너 통합 관리)
    /// </summary>
    private void StartWifiScanWithLoading_PC()
    {
        // 어댑터/연결 상태를 먼저 확인 (아무 것도 안 띄운 상태에서 오진 방지)
        if (!WifiManager_PC.Instance.HasWifiAdapter_PC())
        {
            // With no adapter, the page shows the disconnected state and no spinner is started, so
            // input stays unblocked.
            NotConnectAny();
            return;
        }

        StartLoading();
        StartCoroutine(ScanAndCreateList_PC());
    }

    /// <summary>스캔 → (완료 후) 리스트 생성. 스피너는 이 안에서 한 번만 끈다.</summary>
    private IEnumerator ScanAndCreateList_PC()
    {
        yield return StartCoroutine(WifiManager_PC.Instance.ScanWifiNetworksCoroutine());
        StopLoading();
        yield return DeleteList();
        yield return CreateList();
        RemoveConnectedFromList_PC();
    }

    // ============ Event Handlers ============

    /// <summary>
    /// ✅ PC: 연결 타입 변경 (Wi-Fi/Ethernet/None)
    /// </summary>
    private void WifiManager_Pc_ConnectTypeEvent(string type)
    {
        // ✅ 연결 시도 중인 Ethernet 이벤트는 무시 (ping 오감지 방지)
        if (_connLoadingArmed || WifiManager_PC.Instance.isConnecting)
        {
            Debug.Log($"[WifiSetupPage] PC ConnectTypeEvent suppressed during connection: {type}");
            return;
        }

        // Only the exact strings "Wifi" and "Ethernet" are recognised. Any other value, including
        // null, shows the disconnected state.
        if (type == "Wifi")
        {
            WifiConnectObjectChange();
        }
        else if (type == "Ethernet")
        {
            EthernetConnectObjectChange();
        }
        else
        {
            NotConnectAny();
        }
    }

    /// <summary>
    /// ✅ PC: 저장된 네트워크 연결 완료 콜백
    /// </summary>
    private void WifiManager_Pc_ConnectToSavedNetworkComplete(bool success, string ssid, bool needPassword)
    {
        Debug.Log($"[WifiSetupPage] PC ConnectToSavedNetworkComplete: success={success} ssid={ssid} needPw={needPassword} _isPasswordAttempt={_isPasswordAttempt}");

        if (success)
        {
            _isPasswordAttempt = false;
            // Wi-Fi 연결 성공은 WifiManager_Pc_WifiConnect 이벤트에서 처리
            return;
        }

        // _isPasswordAttempt is true only after LoginProcess, so a wrong typed password does not
        // reopen the panel in a loop.
        if (needPassword && !_isPasswordAttempt)
        {
            // 비밀번호 필요 → 로그인 패널 열기 (첫 시도만)
            OpenLoginPanel(ssid);
        }
        else if (!needPassword)
        {
            // 비밀번호 불필요인데 연결 실패 → 리스트 새로고침
            StartCoroutine(RefreshAfterConnectFailed_PC());
        }

        // Reset on every non-success outcome, so the next selection of a secured network may open
        // the panel again.
        _isPasswordAttempt = false;
    }

    /// <summary>
    /// ✅ PC: Wi-Fi 연결 이벤트
    /// </summary>
    private void WifiManager_Pc_WifiConnect()
    {
        Debug.Log($"[WifiSetupPage] PC Event: WifiConnect, _connLoadingArmed={_connLoadingArmed}");

        // SSID 검증: 현재 연결된 SSID가 타겟과 일치해야 성공으로 판정
        if (_targetConnectSSID != null && _connLoadingArmed)
        {
            string currentSSID = WifiManager_PC.Instance.GetCurrentWifiSSID();
            if (currentSSID != _targetConnectSSID)
            {
                Debug.Log($"[WifiSetupPage] PC SSID mismatch: target={_targetConnectSSID} current={currentSSID ?? "null"} - keeping loading");
                // UI 업데이트는 하지만 로딩은 유지 (아직 연결 중일 수 있음)
                WifiConnectObjectChange();
                return;
            }
            Debug.Log($"[WifiSetupPage] PC SSID matched: {_targetConnectSSID}");
        }

        // From here the event counts as a confirmed connection. The target is cleared so later
        // WifiConnect events skip the SSID check.
        _targetConnectSSID = null;  // SSID 검증 완료

        string connectedSSID = WifiConnectObjectChange();
        // ✅ displayed 우선 — connectedSSID 아직 없을 수 있음
        RemoveConnectedFromList_PC(connectedSSID);
    }

    /// <summary>
    /// ✅ PC: 목록에서 연결된 Wi-Fi 항목 제거
    /// displayedSsid: UI에 표시된 SSID
    /// </summary>
    void RemoveConnectedFromList_PC(string displayedSsid = null)
    {
        HashSet<string> connectedSSIDs = new HashSet<string>();
        if (!string.IsNullOrEmpty(displayedSsid)) connectedSSIDs.Add(displayedSsid);
        string liveSSID = WifiManager_PC.Instance.GetCurrentWifiSSID();
        if (!string.IsNullOrEmpty(liveSSID)) connectedSSIDs.Add(liveSSID);
        if (!string.IsNullOrEmpty(WifiManager_PC.Instance.connectedSSID))
            connectedSSIDs.Add(WifiManager_PC.Instance.connectedSSID);

        Debug.Log($"[WifiSetupPage] RemoveConnectedFromList_PC: displayed={displayedSsid ?? "null"} live={liveSSID ?? "null"} cached={WifiManager_PC.Instance.connectedSSID ?? "null"} listCount={wifiPrefabsList.Count}");

        if (connectedSSIDs.Count == 0) return;

        bool removed = false;
        // The loop runs backwards so that RemoveAt does not shift the indices still to be visited.
        for (int i = wifiPrefabsList.Count - 1; i >= 0; i--)
        {
            var prefab = wifiPrefabsList[i].GetComponent<PrefabsWifi>();
            if (prefab != null && prefab.wifiDetails_Pc != null && connectedSSIDs.Contains(prefab.wifiDetails_Pc.Name))
            {
                Debug.Log($"[WifiSetupPage] Removing connected WiFi from list: {prefab.wifiDetails_Pc.Name}");
                Destroy(wifiPrefabsList[i]);
                wifiPrefabsList.RemoveAt(i);
                removed = true;
            }
        }

        if (removed)
        {
            UpdatePagination();
            if (wifiPrefabsList.Count > 0)
            {
                arcadeSelect = ArcadeSelect.WifiList;
                // Keeps the selection in range after removal. For example, with index 4 selected
                // among five entries, removing one leaves four entries and the index becomes
                // min(4, 3) = 3.
                wifiSelectIndex = Mathf.Min(wifiSelectIndex, wifiPrefabsList.Count - 1);
                if (wifiSelectIndex < 0) wifiSelectIndex = 0;
                UpdateWifiListFocus();
            }
            else
            {
                arcadeSelect = ArcadeSelect.Back;
                AllFocusOff();
                backBtn.GetComponent<ButtonEvent>()?.OnFocusEnter();
            }
        }
    }

    /// <summary>
    /// ✅ PC: 네트워크 연결 해제
    /// </summary>
    private void WifiManager_Pc_NetworkDisconnect()
    {
        Debug.Log($"[WifiSetupPage] PC Event: NetworkDisconnect, _connLoadingArmed={_connLoadingArmed}");

        // 연결 시도 중이면 무시 (타임아웃/실패 이벤트에서 처리)
        if (_connLoadingArmed)
        {
            return;
        }

        // Wi-Fi 토글 중이면 무시 (Wifi Off 이벤트에서 처리)
        if (_isWifiToggling)
        {
            return;
        }

        StopLoading();
        NotConnectAny();
    }

    /// <summary>
    /// ✅ PC: Wi-Fi 연결 결과 이벤트
    /// </summary>
    private void WifiManager_Pc_WifiConnectResult(bool success)
    {
        Debug.Log($"[WifiSetupPage] PC WifiConnectResult: {(success ? "Success" : "Failed")}, target={_targetConnectSSID ?? "null"}, _connLoadingArmed={_connLoadingArmed}");

        if (success)
        {
            // The target SSID is copied before the next line clears it, so that
            // RemoveConnectedFromList_PC still receives the name.
            string ssid = _targetConnectSSID;  // null 되기 전에 저장
            _targetConnectSSID = null;
            CompleteConnectLoading(true);
            WifiConnectObjectChange();
            // 타겟 SSID를 넘겨 목록 제거
            RemoveConnectedFromList_PC(ssid);
        }
        else
        {
            _targetConnectSSID = null;
            CancelConnectLoading();
        }
    }

    /// <summary>
    /// ✅ PC: Wi-Fi 비활성화
    /// </summary>
    private void WifiManager_Pc_WifiDisabled()
    {
        Debug.Log($"[WifiSetupPage] PC Event: WifiDisabled, isRollingBack={WifiManager_PC.Instance.isRollingBack}");

        // 롤백 중인 WifiDisabled는 무시
        if (WifiManager_PC.Instance.isRollingBack)
        {
            return;
        }

        CancelWifiOnTimeout();
        _isWifiToggling = false;
        CancelConnectLoading();
        UpdateToggleUI(false);
        ClearConnectionStatus();

        // Wi-Fi OFF 시 리스트만 제거 (스캔 안 함 - 하드웨어 OFF 상태)
        StartCoroutine(ClearWifiList_PC());

        // ✅ 포커스를 Back 버튼으로 이동
        arcadeSelect = ArcadeSelect.Back;
        AllFocusOff();
        backBtn.GetComponent<ButtonEvent>()?.OnFocusEnter();
    }

    /// <summary>
    /// ✅ PC: Wi-Fi 활성화
    /// </summary>
    private void WifiManager_Pc_WifiEnabled()
    {
        Debug.Log($"[WifiSetupPage] PC Event: WifiEnabled, isRollingBack={WifiManager_PC.Instance.isRollingBack}");

        // 롤백 중인 WifiEnabled는 무시
        if (WifiManager_PC.Instance.isRollingBack)
        {
            return;
        }

        UpdateToggleUI(true);
        ShowConnectionStatus();
        NotConnectAny();

        // Wi-Fi 토글 중이면 스캔만 시작
        if (_isWifiToggling)
        {
            // 이벤트 기반: 스캔 즉시 시작 (대기 불필요)
            WifiManager_PC.Instance.SetScanActive(true);
            WifiManager_PC.Instance.ScanWifiNow();
        }
        else
        {
            // 일반 케이스: 스캔 + 로딩
            if (!_loadingArmed)
            {
                WifiManager_PC.Instance.SetScanActive(true);
                StartWifiScanWithLoading_PC();
            }
        }
        return;
    }

    /// <summary>
    /// 연결 실패 후 리스트 새로고침
    /// </summary>
    IEnumerator RefreshAfterConnectFailed_PC()
    {
        yield return new WaitForSeconds(2f);
        yield return StartCoroutine(RefreshWifiList_PC());
    }

    /// <summary>
    /// Like RefreshWifiList_PC with a 1-second lead, but without the final
    /// RemoveConnectedFromList_PC pass. CreateList still leaves out the connected SSIDs.
    /// </summary>
    IEnumerator RefreshAfterConnect()
    {
        yield return new WaitForSeconds(1f);
        yield return DeleteList();
        yield return StartCoroutine(WifiManager_PC.Instance.ScanWifiNetworksCoroutine());
        yield return CreateList();
    }

    // ============ UI Update Methods ============

    //toggle UI 변경
    void UpdateToggleUI(bool isOn)
    {
        // Both toggle objects are always set, so exactly one of the on and off visuals is active.
        wifiToggleOn.SetActive(isOn);
        wifiToggleOff.SetActive(!isOn);
        if (toggleText != null)
        {
            toggleText.text = isOn ? "On" : "Off";
        }
    }

    /// <summary>
    /// Wi-Fi 연결 시 UI 변경 (성공 시) — 반환: 연결된 SSID (displayed)
    /// </summary>
    string WifiConnectObjectChange()
    {
        // 실시간으로 Wi-Fi SSID 가져오기
        string ssid = WifiManager_PC.Instance.GetCurrentWifiSSID();

        // 실시간 조회 실패 시 캐시된 값 사용
        if (string.IsNullOrEmpty(ssid))
        {
            ssid = WifiManager_PC.Instance.connectedSSID;
        }

        string signal = WifiManager_PC.Instance.GetCurrentWifiSignalStrength();

        conntedTypeText.text = ssid ?? "Wi-Fi";
        conntedTypeImage.gameObject.SetActive(true);
        // conntedTypeImages[1] is the Wi-Fi icon loaded in Awake.
        conntedTypeImage.sprite = conntedTypeImages[1];  // Wi-Fi 이미지
        // The text is prefixed with a TextMeshPro colour tag that turns the localised word green.
        // The string comes from the WifiSetup table under the key Connected.
        connectedText.text = $"<#80FF00>{LocalizationSettings.StringDatabase.GetLocalizedString("WifiSetup", "Connected")}";  // 실제 텍스트
        // The icon is activated before SetSignalSprite runs, because that method's default case
        // hides it again for an unknown strength.
        wifiSignal.gameObject.SetActive(true);  // Wi-Fi는 신호 강도 표시

        // 실시간 신호 강도 표시
        SetSignalSprite(signal);

        if (borderImage != null)
            borderImage.SetActive(true);

        return ssid;  // ✅ displayed SSID 반환
    }

    /// <summary>
    /// Ethernet 연결 시 UI 변경 (성공 시)
    /// </summary>
    void EthernetConnectObjectChange()
    {
        // Ethernet carries no signal strength, so the signal icon is hidden and only the LAN icon
        // and label remain.
        conntedTypeText.text = LocalizationSettings.StringDatabase.GetLocalizedString("WifiSetup", "Ethernet");
        conntedTypeImage.gameObject.SetActive(true);
        conntedTypeImage.sprite = conntedTypeImages[0];  // Ethernet 이미지
        connectedText.text = $"<#80FF00>{LocalizationSettings.StringDatabase.GetLocalizedString("WifiSetup", "Connected")}";  // 실제 텍스트
        wifiSignal.gameObject.SetActive(false);  // Ethernet은 신호 강도 숨김

        if (borderImage != null)
            borderImage.SetActive(true);
    }

    /// <summary>
    /// ✅ 연결 끊김 시 UI 변경
    /// </summary>
    void NotConnectAny()
    {
        // The icon and border stay visible here. ClearConnectionStatus, used when Wi-Fi is off,
        // blanks them as well.
        conntedTypeText.text = LocalizationSettings.StringDatabase.GetLocalizedString("WifiSetup", "NotConnected");
        conntedTypeImage.gameObject.SetActive(true);
        conntedTypeImage.sprite = conntedTypeImages[2];  // 연결 끊김 이미지
        connectedText.text = $"<#FF0000>{LocalizationSettings.StringDatabase.GetLocalizedString("WifiSetup", "Disconnected")}";
        wifiSignal.gameObject.SetActive(false);  // 연결 끊김은 신호 강도 숨김

        if (borderImage != null)
            borderImage.SetActive(true);
    }

    /// <summary>
    /// Wi-Fi OFF 시 연결 상태 완전 제거
    /// </summary>
    void ClearConnectionStatus()
    {
        Debug.Log("[WifiSetupPage] ClearConnectionStatus called");

        conntedTypeText.text = "";
        conntedTypeImage.gameObject.SetActive(false);
        connectedText.text = "";
        wifiSignal.gameObject.SetActive(false);

        if (borderImage != null)
            borderImage.SetActive(false);

        // 페이지네이션 숨김
        if (paginationPanel != null)
        {
            paginationPanel.SetActive(false);
            Debug.Log("[WifiSetupPage] Pagination hidden in ClearConnectionStatus");
        }
    }

    /// <summary>
    /// Wi-Fi ON 시 연결 상태 이미지 다시 활성화
    /// </summary>
    void ShowConnectionStatus()
    {
        conntedTypeImage.gameObject.SetActive(true);
        if (borderImage != null)
            borderImage.SetActive(true);
    }

    /// <summary>
    /// Maps the manager's strength labels to sprites: Strong to 4, Fair to 3, Weak to 2 and Very
    /// Weak to 1. Any other value, including null, hides the icon rather than showing an empty
    /// image.
    /// </summary>
    void SetSignalSprite(string signal)
    {
        // wifiSignalStrength 배열 초기화 확인
        if (wifiSignalStrength == null)
            return;

        switch (signal)
        {
            case "Strong":
                wifiSignal.sprite = wifiSignalStrength[4];
                break;
            case "Fair":
                wifiSignal.sprite = wifiSignalStrength[3];
                break;
            case "Weak":
                wifiSignal.sprite = wifiSignalStrength[2];
                break;
            case "Very Weak":
                wifiSignal.sprite = wifiSignalStrength[1];
                break;
            default:
                // Wired 또는 null인 경우 안 보이게
                wifiSignal.gameObject.SetActive(false);
                break;
        }
    }

    // ============ Login & Connection ============

    public void LoginProcess(string ssid, string password)
    {
        // Records the target for SSID matching and marks a typed-password attempt, so a failed
        // attempt does not reopen the login panel.
        _targetConnectSSID = ssid;
        _isPasswordAttempt = true;

        StartConnectLoading();

        StartCoroutine(WifiManager_PC.Instance.ConnectToSecureWifi(ssid, password));
    }

    private void OpenLoginPanel(string ssid)
    {
        // A network missing from the latest scan falls back to the Fair label in the login panel.
        string signalStrength = "Fair";
        var wifiInfo = WifiManager_PC.Instance.wifiList.Find(w => w.Name == ssid);
        if (wifiInfo != null)
        {
            signalStrength = wifiInfo.SignalStrength;
        }

        // Shows the login panel and hides the bottom bar and Back button.
        // CustomInputField_ESCEvent restores all four.
        wifiLoginBackground.SetActive(true);
        wifiLoginPanel.gameObject.SetActive(true);
        wifiBottom.SetActive(false);
        wifiSetupBackButton.SetActive(false);

        wifiLoginPanel.GetWifiInfo(ssid, signalStrength);
    }

    // ============ Loading Management ============

    // 스캔/수동 재시도 스피너 (단순 ON/OFF, 카운터 없음)
    private void StartLoading()
    {
        _loadingArmed = true;
        if (loadingSpinner != null)
        {
            loadingSpinner.gameObject.SetActive(true);
            loadingSpinner.StartLoading();
        }
    }

    private void StopLoading()
    {
        _loadingArmed = false;
        if (loadingSpinner != null)
        {
            loadingSpinner.StopLoading();
            loadingSpinner.gameObject.SetActive(false);
        }
    }

    // 연결 전용 스피너 (7~35초 최소/최대 보장)
    private void StartConnectLoading()
    {
        _connLoadingArmed = true;
        _connLoadingStart = Time.unscaledTime;
        StartLoading();

        // Restarting replaces any earlier timeout, so a second attempt gets its own full 35
        // seconds.
        if (_connTimeoutCo != null) StopCoroutine(_connTimeoutCo);
        _connTimeoutCo = StartCoroutine(ConnectTimeout());
    }

    private void CancelConnectLoading()
    {
        _connLoadingArmed = false;
        _targetConnectSSID = null;  // 타겟 SSID 클리어
        if (_connTimeoutCo != null)
        {
            StopCoroutine(_connTimeoutCo);
            _connTimeoutCo = null;
        }
        StopLoading();  // 즉시 중단
    }

    /// <summary>
    /// Uses real time, like the start stamp. If no result has disarmed the attempt by then, it
    /// resets the connect state and rescans after a 2-second delay.
    /// </summary>
    private IEnumerator ConnectTimeout()
    {
        // 35초 후 강제 종료 (실제 연결 성공/실패 이벤트 없이 타임아웃된 경우 대비)
        yield return new WaitForSecondsRealtime(ConnMaxSeconds);
        if (_connLoadingArmed)
        {
            Debug.Log($"[WifiSetupPage] ConnectTimeout: target={_targetConnectSSID ?? "null"}");
            _connLoadingArmed = false;
            _targetConnectSSID = null;
            _isPasswordAttempt = false;
            StopLoading();

            // 타임아웃 시 리스트 새로고침
            StartCoroutine(RefreshAfterConnectFailed_PC());
        }
        // The handle is cleared whether or not the timeout fired, so later Stop calls never
        // receive a finished coroutine.
        _connTimeoutCo = null;
    }

    private void CompleteConnectLoading(bool success)
    {
        // If the timeout or a cancel already disarmed the attempt, the spinner is left as those
        // paths set it.
        if (!_connLoadingArmed) return; // 이미 타임아웃 등으로 종료됨

        _connLoadingArmed = false;
        _targetConnectSSID = null;  // 타겟 SSID 클리어
        if (_connTimeoutCo != null)
        {
            StopCoroutine(_connTimeoutCo);
            _connTimeoutCo = null;
        }

        // Example: a success after 3 seconds gives a remaining wait of max(0, 7 − 3) = 4 seconds
        // before the spinner stops. A success after 10 seconds gives 0, so it stops at once.
        float elapsed = Time.unscaledTime - _connLoadingStart;
        float remainToMin = Mathf.Max(0f, ConnMinSeconds - elapsed);
        // 최소 7초는 보장, 35초는 ConnectTimeout에서 보장됨
        StartCoroutine(DelayThenStopLoading(remainToMin));
    }

    /// <summary>
    /// A zero or negative delay stops the spinner in the same frame without yielding.
    /// </summary>
    private IEnumerator DelayThenStopLoading(float delay)
    {
        if (delay > 0f)
            yield return new WaitForSecondsRealtime(delay);
        StopLoading();
    }


    // ============ Input & Input Field ============

    void CustomInputField_EnterEvent(string text)
    {
    }

    /// <summary>
    /// Escape closes the login panel and brings back the bottom bar and the page's Back button.
    /// </summary>
    void CustomInputField_ESCEvent()
    {
        wifiLoginBackground.SetActive(false);
        wifiLoginPanel.gameObject.SetActive(false);
        wifiBottom.SetActive(true);
        wifiSetupBackButton.SetActive(true);
    }

    // ============ Arcade Controls ============

    private void Global_PassOnArcadeEvent(string keys)
    {
        // 로딩 중 입력 완전 차단
        if (_loadingArmed)
        {
            return;
        }

        if (wifiLoginBackground != null && wifiLoginBackground.gameObject.activeSelf)
        {
            wifiLoginPanel.Global_PassOnArcadeEvent(keys);
        }
        else
        {
            if (keys == "U")
            {
                switch (arcadeSelect)
                {
                    case ArcadeSelect.WifiOnOff:
                        break;
                    case ArcadeSelect.WifiList:
                        // U moves up within the current page only. For example, on page 2 the
                        // first index is 10, so pressing U on entry 10 moves focus to the toggle
                        // rather than to entry 9.
                        int firstInPage = (currentPage - 1) * itemsPerPage;
                        if (wifiSelectIndex > firstInPage)
                        {
                            wifiSelectIndex--;
                            UpdateWifiListFocus();
                        }
                        else
                        {
                            arcadeSelect = ArcadeSelect.WifiOnOff;
                            AllFocusOff();
                            wifiOnOffFocus.SetActive(true);
                        }
                        break;
                    case ArcadeSelect.Back:
                        if (wifiPrefabsList.Count > 0)
                        {
                            arcadeSelect = ArcadeSelect.WifiList;
                            // From Back, U lands on the last entry visible on this page. For
                            // example, page 2 with 14 entries gives min(20, 14) − 1 = 13.
                            int lastVisible = Mathf.Min(currentPage * itemsPerPage, wifiPrefabsList.Count) - 1;
                            wifiSelectIndex = lastVisible;
                            UpdateWifiListFocus();
                        }
                        else
                        {
                            arcadeSelect = ArcadeSelect.WifiOnOff;
                            AllFocusOff();
                            wifiOnOffFocus.SetActive(true);
                        }
                        break;
                }
            }
            else if (keys == "L")
            {
                // L and R turn pages only while the list has focus and more than one page exists.
                if (arcadeSelect == ArcadeSelect.WifiList && totalPages > 1)
                {
                    OnPrevPageClick();
                }
            }
            else if (keys == "R")
            {
                if (arcadeSelect == ArcadeSelect.WifiList && totalPages > 1)
                {
                    OnNextPageClick();
                }
            }
            else if (keys == "D")
            {
                switch (arcadeSelect)
                {
                    case ArcadeSelect.WifiOnOff:
                        if (wifiPrefabsList.Count > 0)
                        {
                            arcadeSelect = ArcadeSelect.WifiList;
                            // Moving down from the toggle focuses the first entry of the current
                            // page, not entry 0.
                            wifiSelectIndex = (currentPage - 1) * itemsPerPage;
                            UpdateWifiListFocus();
                        }
                        else
                        {
                            arcadeSelect = ArcadeSelect.Back;
                            AllFocusOff();
                            backBtn.GetComponent<ButtonEvent>()?.OnFocusEnter();
                        }
                        break;
                    case ArcadeSelect.WifiList:
                        // At the last entry of the page, D moves focus to Back instead of to the
                        // next page.
                        int lastInPage = Mathf.Min(currentPage * itemsPerPage, wifiPrefabsList.Count) - 1;
                        if (wifiSelectIndex < lastInPage)
                        {
                            wifiSelectIndex++;
                            UpdateWifiListFocus();
                        }
                        else
                        {
                            arcadeSelect = ArcadeSelect.Back;
                            AllFocusOff();
                            backBtn.GetComponent<ButtonEvent>()?.OnFocusEnter();
                        }
                        break;
                    case ArcadeSelect.Back:
                        break;
                }

            }
            else if (keys == "S")
            {
                // S activates the focused region: it toggles Wi-Fi, connects to the selected
                // network, or leaves the page.
                switch (arcadeSelect)
                {
                    case ArcadeSelect.WifiOnOff:
                        ToggleWifi();
                        break;
                    case ArcadeSelect.WifiList:
                        SelectWifi();
                        break;
                    case ArcadeSelect.Back:
                        GoBack();
                        break;
                }

            }
        }
    }

    /// <summary>
    /// Clicks are matched by substrings of the clicked object's name, so renaming objects in the
    /// scene changes which branch runs. A null target is ignored.
    /// </summary>
    private void Global_PassOnClickEvent(GameObject targetObj)
    {
        // 로딩 중 입력 완전 차단
        if (_loadingArmed)
        {
            return;
        }


        if (wifiLoginPanel.gameObject.activeSelf)
        {
            wifiLoginPanel.Global_PassOnClickEvent(targetObj);
        }
        else
        {
            if (targetObj == null)
                return;

            string objName = targetObj.name;

            if (objName.Contains("Wifi On Off"))
            {
                ToggleWifi();
            }
            else if (objName.Contains("WifiToggle") || objName.Contains("Toggle"))
            {
                ToggleWifi();
            }
            else if (objName.Contains("Wifi Setup Back"))
            {
                GoBack();
            }
            else if (objName.Contains("Page Left"))
            {
                OnPrevPageClick();
                // Adds a button sound to the move sound already played inside the page handler
                // when the page actually changes.
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            }
            else if (objName.Contains("Page Right"))
            {
                OnNextPageClick();
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            }
            else if (objName.Contains("WifiPrefabs"))
            {
                // Matches the clicked object itself, a child of an entry, or a parent of an entry,
                // so a click on any part of an entry's hierarchy finds it. A click therefore both
                // selects the entry and starts connecting.
                int index = wifiPrefabsList.FindIndex(w => w == targetObj || w.transform.IsChildOf(targetObj.transform) || targetObj.transform.IsChildOf(w.transform));
                if (index >= 0)
                {
                    wifiSelectIndex = index;
                    arcadeSelect = ArcadeSelect.WifiList;
                    UpdateWifiListFocus();
                    SelectWifi();
                }
            }
        }
    }

    // ============ Focus & Navigation ============

    private void UpdateWifiListFocus()
    {
        // Clamps the selection into the current page. For example, page 2 with 14 entries allows
        // 10..13. With an empty list the range end is −1, the index becomes −1 and nothing gets
        // focus.
        AllFocusOff();

        int pageStart = (currentPage - 1) * itemsPerPage;
        int pageEnd = Mathf.Min(currentPage * itemsPerPage, wifiPrefabsList.Count) - 1;

        if (wifiSelectIndex < pageStart)
            wifiSelectIndex = pageStart;
        else if (wifiSelectIndex > pageEnd)
            wifiSelectIndex = pageEnd;

        if (wifiSelectIndex >= 0 && wifiSelectIndex < wifiPrefabsList.Count)
        {
            wifiPrefabsList[wifiSelectIndex].GetComponent<ButtonEvent>()?.OnFocusEnter();
        }
    }

    /// <summary>
    /// Clears every focus highlight: toggle, Back and all entries, including those hidden on other
    /// pages.
    /// </summary>
    private void AllFocusOff()
    {
        wifiOnOffFocus?.SetActive(false);
        backBtn.GetComponent<ButtonEvent>()?.OnFocusExit();

        foreach (var item in wifiPrefabsList)
        {
            item.GetComponent<ButtonEvent>()?.OnFocusExit();
        }
    }

    private void CheckPosition()
    {
    }

    // ============ Wi-Fi Control ============

    private void ToggleWifi()
    {
        // ✅ Wi-Fi 토글 중이면 무시
        if (_isWifiToggling)
        {
            Debug.LogWarning("[WifiSetupPage] WiFi toggle already in progress");
            return;
        }

        _isWifiToggling = true;
        StartLoading();

        // The direction is taken from the manager's nowWifiStatus. The toggle visuals change at
        // once and are reconciled later by the sequence or by the enable and disable events.
        if (WifiManager_PC.Instance.nowWifiStatus)
        {
            // Wi-Fi OFF
            WifiManager_PC.Instance.DisconnectWifi();
            UpdateToggleUI(false);
            StartCoroutine(WifiOffSequence_PC());
        }
        else
        {
            // Wi-Fi ON
            WifiManager_PC.Instance.TurnWifiOn();
            UpdateToggleUI(true);
            StartCoroutine(WifiOnSequence_PC());
        }
    }

    /// <summary>
    /// Waits 1.5 seconds of scaled time, then clears the list and pager, shows the disconnected
    /// state and releases the spinner and toggle guard.
    /// </summary>
    private IEnumerator WifiOffSequence_PC()
    {
        yield return new WaitForSeconds(1.5f);
        yield return DeleteList();
        UpdatePagination();
        NotConnectAny();
        StopLoading();
        _isWifiToggling = false;
    }

    /// <summary>
    /// After 1.5 seconds it rechecks the real status. If the adapter came on, it starts a scan;
    /// otherwise it clears the list and shows the disconnected state.
    /// </summary>
    private IEnumerator WifiOnSequence_PC()
    {
        yield return new WaitForSeconds(1.5f);
        WifiManager_PC.Instance.CheckNetworkConnection();

        // 실제 연결 상태로 토글 UI 갱신 (WifiEnabled 가 먼저 갱신하지만 재확인)
        UpdateToggleUI(WifiManager_PC.Instance.nowWifiStatus);

        if (WifiManager_PC.Instance.nowWifiStatus)
        {
            StartWifiScanWithLoading_PC();  // 스캔 시작
        }
        else
        {
            yield return DeleteList();
            UpdatePagination();
            NotConnectAny();
        }

        StopLoading();
        _isWifiToggling = false;
    }

    private void SelectWifi()
    {
        Debug.Log($"[WifiSetupPage] SelectWifi() called, wifiSelectIndex={wifiSelectIndex}");

        // Guards against a stale index, for example one left over after entries were destroyed.
        if (wifiSelectIndex < 0 || wifiSelectIndex >= wifiPrefabsList.Count)
        {
            Debug.Log($"[WifiSetupPage] SelectWifi() - invalid index, returning");
            return;
        }

        PrefabsWifi prefabWifi = wifiPrefabsList[wifiSelectIndex].GetComponent<PrefabsWifi>();

        if (prefabWifi == null)
        {
            Debug.Log($"[WifiSetupPage] SelectWifi() - prefabWifi is null");
            return;
        }

        // ✅ PC SSID 연결
        string ssid = prefabWifi.wifiDetails_Pc.Name;
        bool needPass = prefabWifi.wifiDetails_Pc.NeedPassword;
        string signalStrength = prefabWifi.wifiDetails_Pc.SignalStrength;

        // A secured network is first tried as a saved profile. ConnectToSavedNetworkComplete opens
        // the login panel only if the manager reports that a password is needed.
        if (needPass)
        {
            // 비밀번호 필요 → 저장된 네트워크로 연결 시도
            _targetConnectSSID = ssid;
            StartConnectLoading();
            StartCoroutine(WifiManager_PC.Instance.ConnectToSavedNetwork(ssid, needPass));
        }
        else
        {
            // 비밀번호 불필요 → 바로 연결
            _targetConnectSSID = ssid;
            StartConnectLoading();
            WifiManager_PC.Instance.ConnectWifiNonePassword(ssid);
        }
    }

    private void GoBack()
    {
        // Deactivating the page runs OnDisable first, which detaches all handlers. The network
        // setup page is shown only if its singleton and mainPage exist.
        gameObject.SetActive(false);

        if (NetworkSetupPage.Instance != null && NetworkSetupPage.Instance.mainPage != null)
        {
            networkSetupPage.SetActive(true);
        }
    }

    // ============ Helpers ============

    private string ExtractValue(string data, string key)
    {
        if (string.IsNullOrEmpty(data)) return null;

        int startIndex = data.IndexOf(key, StringComparison.OrdinalIgnoreCase);
        if (startIndex < 0) return null;

        startIndex += key.Length;

        while (startIndex < data.Length && char.IsWhiteSpace(data[startIndex]))
        {
            startIndex++;
        }

        int commaIndex = data.IndexOf(',', startIndex);
        string result = commaIndex < startIndex
            ? data.Substring(startIndex)
            : data.Substring(startIndex, commaIndex - startIndex);

        return result.Trim().Replace("\"", "");
    }

    private void UpdatePagination()
    {
        int totalItems = wifiPrefabsList.Count;
        // Example: 23 entries give ceil(23 / 10) = 3 pages. An empty list gives 0, which the next
        // branch treats like a single page.
        totalPages = Mathf.CeilToInt((float)totalItems / itemsPerPage);

        // DEBUG: Pagination 상태 출력
        Debug.Log($"[WifiSetupPage] UpdatePagination - totalItems: {totalItems}, totalPages: {totalPages}");

        // With one page or none, the pager is hidden, the page resets to 1 and ShowPageItems still
        // runs, so leftover entries from a later page become visible again.
        if (totalPages <= 1)
        {
            if (paginationPanel != null)
            {
                paginationPanel.SetActive(false);
                Debug.Log("[WifiSetupPage] Pagination hidden");
            }
            currentPage = 1;
            ShowPageItems();
            return;
        }

        if (paginationPanel != null)
        {
            paginationPanel.SetActive(true);
        }

        // Clamps the page after entries are removed. For example, being on page 3 when the count
        // drops to 15 moves to page 2.
        if (currentPage > totalPages)
            currentPage = totalPages;
        if (currentPage < 1)
            currentPage = 1;

        UpdatePageNumbersDisplay();
        UpdateArrowButtons();
        ShowPageItems();
    }

    // Update visual selection of page numbers
    private void UpdatePageNumbersDisplay()
    {
        if (currentPageText != null)
        {
            currentPageText.text = currentPage.ToString();
            currentPageText.color = activePageColor;
        }

        if (totalPageText != null)
        {
            totalPageText.text = totalPages.ToString();
            totalPageText.color = inactivePageColor;
        }
    }

    // Show only items for current page
    private void ShowPageItems()
    {
        // Example: page 3 of 23 entries shows indices 20 to 22 and deactivates every other entry.
        int startIndex = (currentPage - 1) * itemsPerPage;
        int endIndex = Mathf.Min(startIndex + itemsPerPage, wifiPrefabsList.Count);


        for (int i = 0; i < wifiPrefabsList.Count; i++)
        {
            if (wifiPrefabsList[i] != null)
            {
                bool show = (i >= startIndex && i < endIndex);
                wifiPrefabsList[i].SetActive(show);
            }
        }
    }

    // Update left and right arrow buttons state
    private void UpdateArrowButtons()
    {
        if (leftArrowBtn != null)
        {
            // Each arrow is interactable only when a page exists in its direction.
            leftArrowBtn.interactable = (currentPage > 1);
        }
        if (rightArrowBtn != null)
        {
            rightArrowBtn.interactable = (currentPage < totalPages); 
        }
    }

    // Button click handlers
    public void OnPrevPageClick()
    {
        if (currentPage > 1)
        {
            currentPage--;
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            UpdatePageNumbersDisplay();
            UpdateArrowButtons();
            ShowPageItems();
            wifiSelectIndex = (currentPage - 1) * itemsPerPage;
            UpdateWifiListFocus();
        }
    }

    /// <summary>
    /// Mirror of OnPrevPageClick. It does nothing on the last page, so R on the final page does not
    /// wrap around.
    /// </summary>
    public void OnNextPageClick()
    {
        if (currentPage < totalPages)
        {
            currentPage++;
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            UpdatePageNumbersDisplay();
            UpdateArrowButtons();
            ShowPageItems();
            wifiSelectIndex = (currentPage - 1) * itemsPerPage;
            UpdateWifiListFocus();
        }
    }

    public void OnInputPanelClosed()
    {
        StartCoroutine(DelayedShowButtons());
    }

    /// <summary>
    /// Waits one frame after the input panel closes, then reapplies pagination and shows the page's
    /// Back button again.
    /// </summary>
    IEnumerator DelayedShowButtons()
    {
        yield return null;
        UpdatePagination();
        wifiSetupBackButton.SetActive(true);
    }

}
