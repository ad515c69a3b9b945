/*
 * Runs the command-post screen that lists content cards and routes click and arcade-key input to
 * them. At start, BootUpdateCheck runs the network and registration checks, the online refreshes
 * and a fixed sequence of notice, attendance, server-notice and update popups. Until it finishes,
 * the _isBootUpdateChecking and _bootUpdateCompleted flags hold back product polling, registration
 * refreshes, attendance and date checks, and hiding of the spinner. Cards are built from
 * ContentsManager.listCommandPostShow into three parallel lists under three spawn points (All,
 * Install, NotInstall), sorted, and shown seven per page; install and delete events move single
 * cards between the lists and then restore focus by name or index. Focus is tracked by
 * arcadeSelect together with contentsSelectIndex, where -1 means focus is outside the card list.
 * Update polls the registration check, and a change from the recorded baseline queues a content
 * refresh through OR-merged pending flags that one coroutine drains.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using System.Text.RegularExpressions;


/// <summary>
/// 명령전비소 초기 페이지
/// </summary>
public class CommandPostPage : BasePage
{
    /// <summary>
    /// Tab values double as array indexes: (int)All = 0, Install = 1 and NotInstall = 2 select
    /// entries in spawnPoints, tabFocus, tabImages and tabTexts, so the order here must match the
    /// order of those serialized arrays.
    /// </summary>
    public enum TabSelect
    {
        All,
        Install,
        NotInstall
    }

    /// <summary>
    /// Logical position of the arcade cursor: the three top icons, the three tabs, the card list,
    /// or the pagination bar at the bottom. The L/R/U/D handlers in Global_PassOnArcadeEvent move
    /// between these states.
    /// </summary>
    private enum ArcadeSelect
    {
        Setting,
        Notice,
        Reg,
        Tab_All,
        Tab_Install,
        Tab_NotInstall,
        Contents,
        BottomFocus
    }

    /// <summary>
    /// Three parallel card lists. All holds one card per entry of listCommandPostShow, and each
    /// entry also gets a second card in either Install (needInstall false) or NotInstall
    /// (needInstall true), so the same item exists as two GameObjects. List order is kept equal to
    /// sibling order under the matching spawn point.
    /// </summary>
    List<GameObject> allContentsPrefabsList = new List<GameObject>();
    List<GameObject> installContentsPrefabsList = new List<GameObject>();
    List<GameObject> notInstallContentsPrefabsList = new List<GameObject>();

    /// <summary>
    /// Info of the card most recently run, opened or bookmarked; ContentCheckAndRun and
    /// BookmarkAddDelete overwrite it before using it.
    /// </summary>
    ContentsDataManager.ContentsInfo contentsInfo;

    /// <summary>
    /// Starts on the Install tab because Init and TabClick open that tab by default.
    /// </summary>
    private ArcadeSelect arcadeSelect = ArcadeSelect.Tab_Install;

    TabSelect tabSelect = TabSelect.Install;

    /// <summary>
    /// Set by RegClick and cleared on every enable; when true, a successful product check also
    /// posts a completion message to dataDisplay.
    /// </summary>
    private bool startProductRegi;

    /// <summary>
    /// Shared by both polling intervals in Update, so time gathered under one interval carries over
    /// after the registration state changes.
    /// </summary>
    float regiCheckTimer;

    float wifiSignalTimer;

    /// <summary>
    /// Index into the current tab's card list; -1 means the cursor is on a tab or a top icon, and
    /// ContentFocus ignores any value outside the list.
    /// </summary>
    int contentsSelectIndex = 0;
    /// <summary>
    /// Offset of one card row (200 units up), multiplied by a row count in PageUpCheck and
    /// PageDownCheck to scroll the spawn point.
    /// </summary>
    Vector3 vector3Move = new Vector3(0, 200, 0);


    /// <summary>
    /// Card prefab; every card must carry PrefabsContent, ButtonEvent and ScrollRectHandler,
    /// because the code calls those components without null checks.
    /// </summary>
    [Header("Contents Prefabs")]
    [SerializeField] GameObject contentsPrefabs;
    /// <summary>
    /// Card parents indexed by TabSelect; SpawnObjectSelect keeps only the chosen one active, so
    /// cards of hidden tabs are inactive in the hierarchy.
    /// </summary>
    [SerializeField] GameObject[] spawnPoints;

    [SerializeField] Image[] tabImages;
    [SerializeField] TextMeshProUGUI[] tabTexts;
    /// <summary>
    /// One focus highlight per tab, indexed by TabSelect.
    /// </summary>
    [SerializeField] GameObject[] tabFocus;

    Color focusTabColor = Color.white;
    /// <summary>
    /// Unselected tabs are drawn white at 30% alpha, the selected one fully opaque.
    /// </summary>
    Color unfocusTabColor = new Color(1, 1, 1, 0.3f);

    [Header("ScrollView")]
    [SerializeField] ScrollRect contentsScrollRect;
    /// <summary>
    /// Rows per scroll screen used by the PageUpCheck/PageDownCheck arithmetic.
    /// </summary>
    int showRowCount = 8;

    [SerializeField] Image[] topIcon;
    [SerializeField] Image[] topFrame;
    /// <summary>
    /// Highlights for the top icons: index 0 Setting, 1 Notice, 2 Reg, matching FocusTopIcon.
    /// </summary>
    [SerializeField] GameObject[] topIconFocus;

    [Header("Show Notifications")]
    [SerializeField] DataDisplay dataDisplay;
    [SerializeField] ScrollRect dataDisplayRect;

    [SerializeField] GameObject masterslaveView;
    [SerializeField] MasterSlave masterslave;

    /// <summary>
    /// Singleton set in Awake; a second instance destroys its own GameObject.
    /// </summary>
    public static CommandPostPage Instance { get; private set; }

    /// <summary>
    /// Makes OnLocalizationLoaded run Init only once even if the event fires again.
    /// </summary>
    private bool _hasInitialized = false;
    /// <summary>
    /// Handle of the running ProductCheckWrapper so it can be stopped before a restart or on
    /// disable.
    /// </summary>
    private Coroutine _productCheckLoop;
    private bool _isProductChecking = false;
    /// <summary>
    /// Turns true only in CompleteBootUpdateCheck; until then, product checks, refresh requests,
    /// date checks and attendance checks skip or queue.
    /// </summary>
    private bool _bootUpdateCompleted = false;
    /// <summary>
    /// The baseline is the first known registration state; transitions are detected only against
    /// it, so the first check result never triggers a refresh.
    /// </summary>
    private bool _hasRegistrationBaseline = false;
    private bool _isRegistrationRefreshRunning = false;
    /// <summary>
    /// Refresh requests are OR-merged into these flags, so several requests made while the boot or
    /// a refresh is running collapse into one pass with the union of their options.
    /// </summary>
    private bool _pendingRefreshInstall = false;
    private bool _pendingOnlineUpdate = false;


    // [Modular Components]
    [Header("Modular Components")]
    [SerializeField] ContentListView contentListView;
    [SerializeField] NetworkStatusView networkStatusView;
    [SerializeField] LocalizationTimeUpdater timeUpdater;
    [SerializeField] RegistrationChecker registrationChecker;

    const int VISIBLE_ROWS = 8;

    /// <summary>
    /// Last registration state seen by ProductCheckSuccess; null until a baseline exists.
    /// </summary>
    private bool? lastRegistrationStatus = null;

    [SerializeField] GameObject couponObject;
    [SerializeField] Loading loadingSpinner;
    [Header("Attendance")]
    [SerializeField] DailyCheckManager dailyCheckManager;
    /// <summary>
    /// True once the attendance popup has been shown in the current day; CheckDateChange clears it
    /// when the date rolls over.
    /// </summary>
    private bool _attendanceShown = false;
    /// <summary>
    /// Marks that the open NoticePanel was raised by the boot flow, so OnNoticePanelClosed knows
    /// whether to continue with the attendance check.
    /// </summary>
    private bool _bootNoticeShown = false;

    /// <summary>
    /// Local date as yyyy-MM-dd; CheckDateChange compares against it to detect midnight rollover.
    /// </summary>
    private string _lastCheckedDate = "";

    [Header("Pagination")]
    [SerializeField] GameObject paginationPanel;
    [SerializeField] Button leftArrowBtn;
    [SerializeField] Button rightArrowBtn;
    [SerializeField] TextMeshProUGUI currentPageText;
    [SerializeField] TextMeshProUGUI totalPageText;
    [SerializeField] GameObject bottomFocus;

    List<GameObject> pageNumberButtons = new List<GameObject>();
    /// <summary>
    /// 1-based page of the visible tab; TabClick resets it to 1.
    /// </summary>
    int currentPage = 1;
    /// <summary>
    /// Seven cards per page; for example, 15 cards give pages of 7, 7 and 1.
    /// </summary>
    int itemsPerPage = 7;
    /// <summary>
    /// Kept up to date by UpdatePagination and read by swipe, arrow and U/D navigation to decide
    /// whether the bottom bar is reachable.
    /// </summary>
    int totalPages = 1;
    Color activePageColor = Color.white;
    Color inactivePageColor = Color.white;

    /// <summary>
    /// Press position at the start of a drag; swipeProcessed limits a press to one page turn.
    /// </summary>
    Vector2 swipeStartPos;
    bool isSwiping;
    bool swipeProcessed;
    /// <summary>
    /// Minimum horizontal drag in screen pixels before a page turn.
    /// </summary>
    float swipeThreshold = 100f;

    [Header("Software Update")]
    [SerializeField] GameObject updateDisplayBackGround;
    [SerializeField] ContentsUpdateDisplay contentsUpdateDisplay;

    /// <summary>
    /// True while the boot sequence owns the UI; StopLoading refuses to hide the spinner while it
    /// is set.
    /// </summary>
    private bool _isBootUpdateChecking = false;
    /// <summary>
    /// Set when a content load reports "OK" or "Refresh", or when the online boot branch finishes;
    /// the boot flow and the attendance check wait up to 30 seconds for it.
    /// </summary>
    private bool _contentLoadComplete = false;

    /// <summary>
    /// Codes installed this session; the Install tab sorts these first, and ClearLastInstalledCodes
    /// empties the set.
    /// </summary>
    private HashSet<string> _lastInstalledCodes = new HashSet<string>();

    /// <summary>
    /// Shows the coupon icon when any of the three coupon sources is present and leaves it
    /// untouched if the icon is not assigned.
    /// </summary>
    public void UpdateCouponIcon()
    {
        if (couponObject != null)
        {
            bool shouldShow = Global.Instance.couponCount > 0 ||
                          Global.Instance.hasEventCoupon ||
                          Global.Instance.shopCouponCount > 0;
            couponObject.SetActive(shouldShow);
        }
    }

    // [추가] 컨텐츠 로딩이 완료되면 화면을 갱신하는 함수
    void OnContentLoadComplete(string result)
    {
        Debug.Log($"[OnContentLoadComplete] Called with result = '{result}'");

        // Handles ContentEvents.LoadCompleteEvent. It rebuilds every card first; for any result
        // other than "Refresh" it then re-sorts the current tab without the just-installed
        // priority, while "Refresh" keeps the order StartPrefabsSetting produced and restores the
        // previous focus.
        StartPrefabsSetting();
        if (result != "Refresh")
        {
            if (tabSelect == TabSelect.All) SortListByBookmarkAndName(allContentsPrefabsList, spawnPoints[0]);
            else if (tabSelect == TabSelect.Install) SortListByBookmarkAndName(installContentsPrefabsList, spawnPoints[1]);
            else if (tabSelect == TabSelect.NotInstall) SortListByBookmarkAndName(notInstallContentsPrefabsList, spawnPoints[2]);
        }

        if (result == "OK")
        {
            _contentLoadComplete = true;
            Debug.Log("[OnContentLoadComplete] _contentLoadComplete set to TRUE");

            // "OK" is the full-load result: the flag releases the 30-second waits in the boot and
            // attendance flows, and tabController index 0 is shown.
            tabController.Show(0);
        }
        else if (result == "Refresh")
        {
            _contentLoadComplete = true;
            Debug.Log("[OnContentLoadComplete] Refresh - skip sort, preserve InstallUpdate order");

            RestoreLastFocus();
        }
        else
        {
            // Any other result still rebuilds and sorts the cards above but does not release the
            // waits.
            Debug.Log("[OnContentLoadComplete] Unknown result - _contentLoadComplete NOT changed");
        }
    }

    /// <summary>
    /// Runs the page initialization on the first LocalizationManager load event only, then
    /// unsubscribes itself so later locale loads do not repeat Init.
    /// </summary>
    void OnLocalizationLoaded()
    {
        if (_hasInitialized)
            return;

        _hasInitialized = true;
        LocalizationManager.Instance.LoadCompleteEvent -= OnLocalizationLoaded;

        Init();
        DataDisplayInput();
    }

    /// <summary>
    /// Boots the page: starts BootUpdateCheck, hooks NoticePanel events (removed again in
    /// UnbindEvents), clears leftover files, starts the background music and logs the launcher
    /// version.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        FocusWindow.instance?.EnsureFocus();
        // Stops the player from updating while the window is in the background.
        Application.runInBackground = false;

        // Seeds the date baseline so CheckDateChange only reacts to a real rollover after boot.
        _lastCheckedDate = System.DateTime.Now.ToString("yyyy-MM-dd");

        var currentType = WifiManager_PC.Instance.connectedType;

        LaunchDevCheck();
        CopyOld();

        StartCoroutine(BootUpdateCheck());

        NoticePanel.Instance.OnPanelClosed += OnNoticePanelClosed;

        NoticePanel.Instance.OnRegistrationSuccess += OnRegistrationSuccessAtCommandPost;

        CleanupLeftoverZipFiles();

        // A "Tab_" name tells RestoreLastFocus to restore tab focus instead of looking for a card
        // with that name.
        Global.Instance.lastSelectName = "Tab_Install";
        SoundManager.Instance.Play_BGMSound(SoundManager.BGM_SOUND.COMMANDPOSTBGM);

        CALLEMEXLog.Instance.SendToLogDB($"Launcher Boot. Ver : {Application.version}");
    }

    /// <summary>
    /// Ends boot ownership of the UI. It must run before StopLoading in the boot flow, because
    /// StopLoading is ignored while _isBootUpdateChecking is true; it also flushes any refresh
    /// requested during the boot.
    /// </summary>
    void CompleteBootUpdateCheck()
    {
        _isBootUpdateChecking = false;
        _bootUpdateCompleted = true;
        FlushPendingRegistrationRefresh();
    }

    /// <summary>
    /// Queues a content refresh. Flags are merged first so a request is never lost: during boot it
    /// waits for CompleteBootUpdateCheck, and while a refresh runs the running loop picks it up.
    /// For example, a (true, false) request followed by a (false, true) request during boot leads
    /// to one pass with both options.
    /// </summary>
    void RequestRegistrationRefresh(bool refreshInstall, bool onlineUpdate)
    {
        _pendingRefreshInstall |= refreshInstall;
        _pendingOnlineUpdate |= onlineUpdate;

        if (_isBootUpdateChecking || !_bootUpdateCompleted)
        {
            Debug.Log("[RegistrationRefresh] Boot flow is not complete. Refresh is pending.");
            return;
        }

        if (_isRegistrationRefreshRunning)
        {
            Debug.Log("[RegistrationRefresh] Refresh is already running. Refresh is pending.");
            return;
        }

        StartCoroutine(RegistrationRefreshRoutine());
    }

    /// <summary>
    /// Starts the refresh loop only when boot is done, no loop is running and something is pending.
    /// </summary>
    void FlushPendingRegistrationRefresh()
    {
        if (_isBootUpdateChecking || !_bootUpdateCompleted || _isRegistrationRefreshRunning)
            return;

        if (_pendingRefreshInstall || _pendingOnlineUpdate)
            StartCoroutine(RegistrationRefreshRoutine());
    }

    /// <summary>
    /// Drains the pending flags in a loop, so requests that arrive during a pass cause one more
    /// pass instead of a second concurrent coroutine.
    /// </summary>
    IEnumerator RegistrationRefreshRoutine()
    {
        _isRegistrationRefreshRunning = true;
        try
        {
            while (_pendingRefreshInstall || _pendingOnlineUpdate)
            {
                // Flags are copied and cleared before the yield; new requests made during
                // RunContentRefreshQueue set them again and keep the while loop going.
                bool refreshInstall = _pendingRefreshInstall;
                bool onlineUpdate = _pendingOnlineUpdate;
                _pendingRefreshInstall = false;
                _pendingOnlineUpdate = false;

                yield return StartCoroutine(
                    StartUpManager.Instance.RunContentRefreshQueue(refreshInstall, onlineUpdate, SerialManager.Instance.serialKey)
                );
            }
        }
        finally
        {
            // Clears the running flag when the loop ends or throws, so RequestRegistrationRefresh
            // can start a new loop.
            _isRegistrationRefreshRunning = false;
        }
    }

    /// <summary>
    /// Boot sequence. It runs the network check and then branches. Online, it verifies
    /// registration, fetches the short serial if needed and runs the refresh steps, then shows
    /// attendance, server notices and the update or registration prompt, waiting on each popup the
    /// user has to close. Offline, it shows cached cards and an offline notice. It ends with
    /// CheckRegi unless the beta-end notice exits early.
    /// </summary>
    IEnumerator BootUpdateCheck()
    {
        // Marks boot as running so ProductCheck, CheckDateChange, CheckEventAndShowPopup and
        // RequestRegistrationRefresh hold back, and so StopLoading cannot hide the spinner
        // mid-boot.
        _bootUpdateCompleted = false;
        _isBootUpdateChecking = true;
        StartLoading();
        BootStep("01 시작");

        yield return StartCoroutine(StartUpManager.Instance.RunNetworkCheckOnce());
        BootStep("02 넷체크 완료 isInternet=" + Global.Instance.isInternet + " regi=" + Global.Instance.CheckRegistration + " organCheck=" + Global.Instance.organCheck);


        if (Global.Instance.isInternet)
        {
            BootStep("03 온라인 분기 진입");

            // Verification writes the stored registration and Global.CheckRegistration through its
            // own callbacks, which do not trigger refreshes.
            yield return StartCoroutine(VerifyRegistrationStatus());
            BootStep("04 VerifyRegistrationStatus 완료");

            // Sets the baseline here so the first ProductCheckSuccess after boot compares against
            // this value instead of treating its result as the first one.
            lastRegistrationStatus = (Global.Instance.CheckRegistration == "Success");
            _hasRegistrationBaseline = true;
            Debug.Log($"[BootUpdateCheck] Registration baseline set: {lastRegistrationStatus.Value}");


            // The short serial is needed by the attendance server request in
            // CheckEventAndShowPopup, which skips without it.
            if (string.IsNullOrEmpty(ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial)))
            {
                Debug.Log("[BootUpdateCheck] ShortSerial empty - fetching");
                yield return StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));
                string check = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
                Debug.Log($"[BootUpdateCheck] ShortSerial after fetch: {(string.IsNullOrEmpty(check) ? "<EMPTY>" : "OK")}");
            }

            BootStep("05 UtilVerCheck 시작");
            // The three online steps run one after another, each awaited before the next.
            yield return StartCoroutine(StartUpManager.Instance.UtilVerCheck());

            BootStep("06 RunOnlineUpdateCheck 시작");
            yield return StartCoroutine(StartUpManager.Instance.RunOnlineUpdateCheck(SerialManager.Instance.serialKey));

            BootStep("07 StartGetAllCoupons 시작");
            yield return StartCoroutine(StartUpManager.Instance.productService.StartGetAllCoupons());

            BootStep("08 온라인 갱신 3종 완료");

            // The online branch counts as loaded once its refresh steps finish.
            _contentLoadComplete = true;
        }


        // Waits for the content load only when online and registered, summing frame time up to 30
        // seconds and then continuing with a warning.
        if (Global.Instance.isInternet && Global.Instance.CheckRegistration == "Success")
        {
            float contentLoadTimeout = 30f;
            float contentLoadElapsed = 0f;
            while (!_contentLoadComplete && contentLoadElapsed < contentLoadTimeout)
            {
                contentLoadElapsed += Time.deltaTime;
                yield return null;
            }
            if (!_contentLoadComplete)
                Debug.LogWarning("[BootUpdateCheck] Content load wait timed out after 30s, proceeding.");
            BootStep("09 콘텐츠 로딩 대기 종료");
        }


        // When the beta has ended for a participant who has not seen the notice yet, the notice is
        // shown and the rest of the boot, including CheckRegi, is skipped.
        if (StartUpManager.Instance.productService.isBetaEnd && StartUpManager.Instance.productService.isBetaParticipant
            && !StartUpManager.Instance.productService.isBetaNoticeShown)
        {

            // Started without waiting, so the notice appears without waiting for the server call.
            StartCoroutine(StartUpManager.Instance.productService.SetBetaNoticeShown(SerialManager.Instance.serialKey));
            // Flagging the notice as a boot notice makes OnNoticePanelClosed run the attendance
            // check when the user closes it.
            _bootNoticeShown = true;

            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.BetaEnded);
            yield return null;

            // Boot is marked complete before StopLoading so the spinner is actually hidden.
            CompleteBootUpdateCheck();

            StopLoading();
            yield break;
        }

        if (Global.Instance.isInternet)
        {
            // Completed before the attendance check because CheckEventAndShowPopup skips while
            // boot is incomplete.
            CompleteBootUpdateCheck();


            // Skipped when attendance was already shown, for example after a boot notice closed
            // earlier.
            if (!_attendanceShown)
            {
                BootStep("10 CheckEventAndShowPopup 시작");
                yield return StartCoroutine(CheckEventAndShowPopup());
                BootStep("11 CheckEventAndShowPopup 완료");
            }

            // The spinner is stopped first so the attendance popup is visible while the coroutine
            // waits for the user to close it.
            if (dailyCheckManager != null && dailyCheckManager.gameObject.activeSelf)
            {
                yield return null;
                StopLoading();
                BootStep("12 출석체크 팝업 닫히기를 대기 (사용자 입력 필요)");
                yield return new WaitUntil(() => !dailyCheckManager.gameObject.activeSelf);
                BootStep("13 출석체크 팝업 닫힘");
            }
            else
            {
                StopLoading();
            }


            // Server notices come after attendance; when the notice panel stays open, the boot
            // waits for it to close before checking updates.
            if (Global.Instance.isInternet && ServerNoticePanel.Instance != null)
            {
                BootStep("14 서버 공지 로드 시작");
                yield return StartCoroutine(ServerNoticePanel.Instance.LoadAndShowNotices());
                BootStep("15 서버 공지 로드 완료");


                if (ServerNoticePanel.Instance.gameObject.activeSelf)
                {
                    BootStep("16 서버 공지 닫히기를 대기 (사용자 입력 필요)");
                    yield return new WaitUntil(() => !ServerNoticePanel.Instance.gameObject.activeSelf);
                    BootStep("17 서버 공지 닫힘");
                }
            }


            // Re-enters boot ownership while update availability is computed, so polling and
            // spinner hiding wait again.
            _isBootUpdateChecking = true;
            StartLoading();

            // A master update exists when UtilManager has queued installs; content updates are
            // counted only for a registered device.
            bool hasMasterUpdate = UtilManager.Instance.listInstallCollection.Count > 0;

            bool hasContentUpdate = false;

            if (Global.Instance.CheckRegistration == "Success")
            {
                hasContentUpdate = ContentsManager.Instance.CheckInfoDownloadContents().Count > 0;
            }

            // The update screen takes priority over the registration prompt; only one of the three
            // outcomes runs, and each ends the boot and hides the spinner.
            if (hasMasterUpdate || hasContentUpdate)
            {
                contentsUpdateDisplay.gameObject.SetActive(true);
                yield return null;

                CompleteBootUpdateCheck();

                StopLoading();
            }

            else if (ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration) != "Success")
            {
                // Not a boot notice, so closing the registration prompt does not start the
                // attendance check.
                _bootNoticeShown = false;
                NoticePanel.Instance.gameObject.SetActive(true);
                NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.ProductReg);
                yield return null;
                CompleteBootUpdateCheck();
                StopLoading();
            }
            else
            {
                CompleteBootUpdateCheck();
                StopLoading();
            }
            // Sets the coupon icon from the coupon count and the event-coupon flag.
            couponObject.SetActive(Global.Instance.couponCount > 0 || Global.Instance.hasEventCoupon);
        }
        else
        {
            // Offline branch: no server calls are made, and cached cards are shown if a merged
            // content list was already loaded.
            BootStep("30 오프라인 분기 진입");

            // Builds and sorts all three card lists at once because no load event will arrive
            // offline.
            if (ContentsManager.Instance.DataManager.MergeContents != null &&
                ContentsManager.Instance.DataManager.MergeContents.Count > 0)
            {
                Debug.Log("[BootUpdateCheck] Offline - MergeContents already loaded, calling StartPrefabsSetting directly");
                StartPrefabsSetting();

                SortListByBookmarkAndName(allContentsPrefabsList, spawnPoints[0]);
                SortListByBookmarkAndName(installContentsPrefabsList, spawnPoints[1]);
                SortListByBookmarkAndName(notInstallContentsPrefabsList, spawnPoints[2]);

                tabController.Show(0);
            }


            BootStep("31 오프라인 목록 표시 완료 - CompleteBootUpdateCheck 호출");
            // Completed before the offline notices so StopLoading below can hide the spinner and
            // the attendance check is allowed to run.
            CompleteBootUpdateCheck();

            BootStep("32 organCheck=" + Global.Instance.organCheck);
            // When organCheck is false, an offline notice is chosen by the stored registration: a
            // registration prompt for unregistered devices, an internet prompt for registered
            // ones.
            if (!Global.Instance.organCheck)
            {
                if (ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration) != "Success")
                {
                    _bootNoticeShown = true;
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                    NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.OfflineRegiPromotion);
                }
                else
                {
                    _bootNoticeShown = true;
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                    NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.OfflineInternetPromotion);
                }


                // One frame lets the notice become active before the wait below checks its state.
                yield return null;
                StopLoading();

                BootStep("33 오프라인 공지 닫히기를 대기 (사용자 입력 필요) activeSelf=" + NoticePanel.Instance.gameObject.activeSelf);
                yield return new WaitUntil(() => !NoticePanel.Instance.gameObject.activeSelf);
                BootStep("34 오프라인 공지 닫힘");
                // Attendance runs here rather than from OnNoticePanelClosed, which only clears the
                // boot-notice flag while offline.
                if (!_attendanceShown)
                {
                    BootStep("35 오프라인 CheckEventAndShowPopup 시작");
                    yield return StartCoroutine(CheckEventAndShowPopup());
                    BootStep("36 오프라인 CheckEventAndShowPopup 완료");
                }
                if (dailyCheckManager != null && dailyCheckManager.gameObject.activeSelf)
                {
                    BootStep("37 오프라인 출석체크 팝업 닫히기를 대기 (사용자 입력 필요)");
                    yield return new WaitUntil(() => !dailyCheckManager.gameObject.activeSelf);
                    BootStep("38 오프라인 출석체크 팝업 닫힘");
                }
            }
            else
            {
                BootStep("39 organCheck=true 라 공지/출석 건너뜀");
                StopLoading();
            }


            // Coupons are never shown offline.
            couponObject.SetActive(false);


        }

        BootStep("99 BootUpdateCheck 종료 - CheckRegi 호출");
        // Refreshes the register icon from the final registration state.
        CheckRegi();
    }
    /// <summary>
    /// Logs a numbered boot step so the sequence can be followed in the log.
    /// </summary>
    private void BootStep(string msg)
    {
        Debug.Log("[BootStep] " + msg);
    }

    /// <summary>
    /// Re-evaluates the scroll position for the visible tab; bound to card ScrollRectHandler
    /// events, the outside-scroll event and ScrollRect value changes.
    /// </summary>
    void CommandPostPage_ScrollEvent()
    {
        switch (tabSelect)
        {
            case TabSelect.All:
                StartCoroutine(CheckPosition(spawnPoints[0], allContentsPrefabsList));
                break;
            case TabSelect.Install:
                StartCoroutine(CheckPosition(spawnPoints[1], installContentsPrefabsList));
                break;
            case TabSelect.NotInstall:
                StartCoroutine(CheckPosition(spawnPoints[2], notInstallContentsPrefabsList));
                break;
        }
    }

    /// <summary>
    /// Each enable flushes queued messages, marks the game state as CommandPost (needed by Update's
    /// wheel handling and DetectSwipe) and tries a product check, which is skipped before the boot
    /// completes.
    /// </summary>
    private void OnEnable()
    {
        DataDisplayInput();
        startProductRegi = false;
        Global.Instance.gameState = Global.GAMESTATE.CommandPost;
        SafeStartProductCheck();
    }

    /// <summary>
    /// Keeps the first instance; a duplicate page destroys its whole GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// StopAllCoroutines also stops the boot, refresh and attendance coroutines. The product-check
    /// flags are reset by hand because a stopped wrapper never reaches the lines after its yield.
    /// </summary>
    void OnDisable()
    {
        if (_productCheckLoop != null)
        {
            StopCoroutine(_productCheckLoop);
            _productCheckLoop = null;
        }
        _isProductChecking = false;
        StopAllCoroutines();
    }

    /// <summary>
    /// Starts the product-check loop only after the boot and only when no check is running,
    /// replacing a stale handle if one is left over.
    /// </summary>
    void SafeStartProductCheck()
    {
        if (!_bootUpdateCompleted || _isBootUpdateChecking)
        {
            Debug.Log("[CommandPostPage] ProductCheck skipped until BootUpdateCheck completes");
            return;
        }

        if (_isProductChecking)
        {
            Debug.Log("[CommandPostPage] ProductCheck already running, skip");
            return;
        }

        if (_productCheckLoop != null)
        {
            StopCoroutine(_productCheckLoop);
            _productCheckLoop = null;
        }

        _productCheckLoop = StartCoroutine(ProductCheckWrapper());
    }

    /// <summary>
    /// Brackets ProductCheck with the running flag; if it is stopped midway, the flag is reset by
    /// OnDisable.
    /// </summary>
    IEnumerator ProductCheckWrapper()
    {
        _isProductChecking = true;
        yield return StartCoroutine(ProductCheck());
        _isProductChecking = false;
        _productCheckLoop = null;
    }

    /// <summary>
    /// Each frame handles swipe paging and wheel scrolling, then polls registration: every 5
    /// seconds while unregistered and every 120 seconds once registered.
    /// </summary>
    void Update()
    {
        // [추가] 클릭/드래그(Down→Up) 방식 넘기기 지원
        DetectSwipe();

        // Wheel input only matters on this page, which OnEnable marks through gameState.
        if (Input.GetAxis("Mouse ScrollWheel") != 0f && Global.Instance.gameState == Global.GAMESTATE.CommandPost)
        {
            switch (tabSelect)
            {
                case TabSelect.All:
                    StartCoroutine(CheckPosition(spawnPoints[0], allContentsPrefabsList));
                    break;
                case TabSelect.Install:
                    StartCoroutine(CheckPosition(spawnPoints[1], installContentsPrefabsList));
                    break;
                case TabSelect.NotInstall:
                    StartCoroutine(CheckPosition(spawnPoints[2], notInstallContentsPrefabsList));
                    break;
            }
        }

        // For example, an unregistered device checks every 5 seconds; after registration succeeds,
        // the next check waits until the shared timer reaches 120 seconds. The timer resets even
        // when SafeStartProductCheck skips.
        if (Global.Instance.CheckRegistration != "Success")
        {
            regiCheckTimer += Time.deltaTime;
            if (regiCheckTimer >= 5f)
            {
                regiCheckTimer = 0;
                SafeStartProductCheck();
            }
        }
        else
        {
            regiCheckTimer += Time.deltaTime;
            if (regiCheckTimer >= 120f)
            {
                regiCheckTimer = 0;
                SafeStartProductCheck();
            }
        }
    }

    /// <summary>
    /// ACS,마우스 조작시 이벤트를 ENK에서 받아와 배분시켜주는 함수
    /// </summary>
    /// <param name="targetObj"></param>
    protected override void Global_PassOnClickEvent(GameObject targetObj)
    {
        // Clicks are ignored while the page's parent is hidden. Popups take clicks first in a
        // fixed order (notice, server notice detail, collection, panel, attendance, master/slave,
        // update screen), and only the first active one receives the click.
        if (!this.gameObject.transform.parent.gameObject.activeSelf) return;
        if (targetObj != null)
        {
            if (NoticePanel.Instance.gameObject.activeSelf)
            {
                NoticePanel.Instance.OnClickEvent(targetObj);
                return;
            }
            if (ServerNoticeDetail.Instance.gameObject.activeSelf)
            {
                ServerNoticeDetail.Instance.OnClickEvent(targetObj);
                return;
            }
            if (ServerNoticeCollection.Instance.gameObject.activeSelf)
            {
                ServerNoticeCollection.Instance.OnClickEvent(targetObj);
                return;
            }
            if (ServerNoticePanel.Instance.gameObject.activeSelf)
            {
                ServerNoticePanel.Instance.OnClickEvent(targetObj);
                return;
            }
            if (dailyCheckManager.gameObject.activeSelf)
            {
                dailyCheckManager.PassOnClickEvent(targetObj);
                return;
            }
            if (masterslave.gameObject.activeSelf)
            {
                //마스터 슬레이브화면이 활성화 된 상태
                masterslave.PassOnClickEvent(targetObj);
                return;
            }
            if (contentsUpdateDisplay.gameObject.activeSelf)
            {
                contentsUpdateDisplay.OnClickEvent(targetObj);
                return;
            }
            // While tabController index 1 is active, clicks on this page are swallowed.
            if (tabController.ActiveSelfCheck(1))
            {
                return;
            }

            // Buttons are matched by substring in this order. "NotInstall" must be tested before
            // "Install", because a name containing "NotInstall" also contains "Install".
            if (targetObj.name.Contains("AllContents"))//전체탭 선택
            {
                arcadeSelect = ArcadeSelect.Tab_All;
                TabClick(TabSelect.All);
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
            }
            else if (targetObj.name.Contains("NotInstall"))//미설치 탭 선택
            {
                arcadeSelect = ArcadeSelect.Tab_NotInstall;
                TabClick((TabSelect.NotInstall));
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
            }
            else if (targetObj.name.Contains("Install"))//설치 탭 선택
            {
                arcadeSelect = ArcadeSelect.Tab_Install;
                TabClick(TabSelect.Install);
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
            }
            else if (targetObj.name.Contains("Setup"))//설정 선택
            {
                arcadeSelect = ArcadeSelect.Setting;
                Global.Instance.lastSelectName = targetObj.name;
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                tabController.Show(2);
            }
            else if (targetObj.name.Contains("Page Left"))//페이지버튼
            {
                // Page buttons also move the arcade cursor to the bottom bar so key navigation
                // continues from there.
                OnPrevPageClick();
                arcadeSelect = ArcadeSelect.BottomFocus;
                AllFocusOff();
                if (bottomFocus != null)
                {
                    bottomFocus.SetActive(true);
                }
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            }
            else if (targetObj.name.Contains("Page Right"))//페이지버튼
            {
                OnNextPageClick();
                arcadeSelect = ArcadeSelect.BottomFocus;
                AllFocusOff();
                if (bottomFocus != null)
                {
                    bottomFocus.SetActive(true);
                }
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            }
            else if (targetObj.name.Contains("Content Area"))//컨텐츠 선택
            {
                // Clicking a card runs or opens it (infoSelect false); the info button below
                // passes its parent card and always opens the detail view.
                arcadeSelect = ArcadeSelect.Contents;
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                ContentCheckAndRun(targetObj, false, false);
            }
            else if (targetObj.name.Contains("Info"))//컨텐츠 정보창 선택
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                ContentCheckAndRun(targetObj.transform.parent.gameObject, false, true);
            }
            else if (targetObj.name.Contains("NotRegi"))//미등록 선택
            {
                // The register icon restarts the product check with the completion message
                // enabled.
                arcadeSelect = ArcadeSelect.Reg;
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                RegClick();
            }
            else if (targetObj.name.Contains("Alarm"))//공지 선택
            {
                StartCoroutine(ServerNoticeCollection.Instance.LoadAndShowNotices());
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            }
            else
            {
                // Anything unmatched only plays the miss sound.
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MissSound);
            }
        }
    }
    
    /// <summary>
    /// 아케이드 선택받은 Item에 맞춰 이벤트 ButtonPush
    /// </summary>
    void ButtonArcadePush()
    {
        // Acts on the S key for the current arcade position; tab positions do nothing.
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        switch (arcadeSelect)
        {
            case ArcadeSelect.Setting:
                // Clearing the stored selection means Init does not try to restore a card when the
                // page returns from settings.
                Global.Instance.lastSelectName = null;
                tabController.Show(2);
                break;
            case ArcadeSelect.Notice:
                StartCoroutine(ServerNoticeCollection.Instance.LoadAndShowNotices());
                break;
            case ArcadeSelect.Reg:
                RegClick();
                break;
            case ArcadeSelect.Contents:
                // The cursor is assumed to be on a valid card while arcadeSelect is Contents; the
                // index is used without a range check.
                GameObject contentsObj = null;
                switch (tabSelect)
                {
                    case TabSelect.All:
                        contentsObj = allContentsPrefabsList[contentsSelectIndex];
                        break;
                    case TabSelect.Install:
                        contentsObj = installContentsPrefabsList[contentsSelectIndex];
                        break;
                    case TabSelect.NotInstall:
                        contentsObj = notInstallContentsPrefabsList[contentsSelectIndex];
                        break;
                }
                ContentCheckAndRun(contentsObj, true, false);
                break;
            case ArcadeSelect.Tab_All:
            case ArcadeSelect.Tab_Install:
            case ArcadeSelect.Tab_NotInstall:
                break;

        }
    }

    /// <summary>
    /// 모든컨텐츠 탭 Click Event
    /// </summary>
    public void TabAllClick()
    {
        // Public wrappers for UI button bindings.
        TabClick(TabSelect.All);
    }
    /// <summary>
    /// 설치 탭 Click Event
    /// </summary>
    public void TabInstallClick()
    {
        TabClick(TabSelect.Install);
    }
    /// <summary>
    /// 미설치 탭 Click Event
    /// </summary>
    public void TabNotInstallClick()
    {
        TabClick(TabSelect.NotInstall);
    }

    #region Content List Init
    /// <summary>
    /// Builds the cards, wires focus handlers and opens a tab. When a card name is stored in
    /// Global.lastSelectName, it reopens the stored tab, restores the spawn-point position and
    /// refocuses that card; otherwise it opens the Install tab.
    /// </summary>
    void Init()
    {
        // The first run records the default tab so later returns have a tab name to restore.
        if (!Global.Instance.isCommandPostRun)
        {
            Global.Instance.isCommandPostRun = true;
            Global.Instance.cpTabSelect = tabSelect.ToString();
        }

        // Cards must exist before FocusEventAdd, which subscribes handlers only to cards already
        // in the lists.
        StartPrefabsSetting();

        // [Start ENK]
        FocusEventAdd();
        // [End ENK]

        CheckRegi();
        //[Start] 커스텀탭 이동 시 Reload Contents TabList

        if (!string.IsNullOrEmpty(Global.Instance.lastSelectName))
        {
            // The stored tab name and position are written on the way out of the page;
            // Transform.Find searches only the chosen spawn point's direct children.
            AllFocusOff();
            Debug.Log(Global.Instance.lastSelectName);
            GameObject focusObj = null;
            string selectName = Global.Instance.lastSelectName;
            if (Global.Instance.cpTabSelect == "All")
            {
                tabSelect = TabSelect.All;
                TabClick(tabSelect);
                // Restores the scroll offset the spawn point had when the page was left.
                spawnPoints[0].transform.position = Global.Instance.contentPosition;
                focusObj = spawnPoints[0].transform.Find(selectName)?.gameObject;

            }
            else if (Global.Instance.cpTabSelect == "Install")
            {
                tabSelect = TabSelect.Install;
                TabClick(tabSelect);
                spawnPoints[1].transform.position = Global.Instance.contentPosition;
                focusObj = spawnPoints[1].transform.Find(selectName)?.gameObject;
            }
            else if (Global.Instance.cpTabSelect == "NotInstall")
            {
                tabSelect = TabSelect.NotInstall;
                TabClick(tabSelect);
                spawnPoints[2].transform.position = Global.Instance.contentPosition;
                focusObj = spawnPoints[2].transform.Find(selectName)?.gameObject;
            }
            // When no card has the stored name, focusObj is null; the resulting exception is
            // caught and logged so Init still finishes.
            try
            {
                ButtonEvent _focusObj = focusObj.GetComponent<ButtonEvent>();
                PrefabsContent _prefabsContent = focusObj.GetComponent<PrefabsContent>();
                if (_focusObj != null)
                {
                    _prefabsContent.OnFocusEnter();
                    _focusObj.OnFocusEnter();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
            }

            // Clears the restore data so it applies once.
            Global.Instance.lastSelectName = null;
            Global.Instance.contentPosition = Vector2.zero;
            StartCoroutine(CheckPosition(spawnPoints[(int)tabSelect], GetCurrentList()));
        }
        else
        {
            // Default path: the Install tab with no card selected.
            TabClick(TabSelect.Install);
        }

        //[End]
        Global.Instance.bIsRunLauncher = true;

    }

    /// <summary>
    /// ContentsManager가 넘겨준 리스트를 통해 표시되는 컨텐츠 생성
    /// </summary>
    public void StartPrefabsSetting()
    {

        // Rebuilds every card from listCommandPostShow. The existing UI is kept when the source
        // list is null, or when it is empty but cards already exist; an empty list on the first
        // build produces no cards.
        List<ContentsDataManager.ContentsInfo> newInfoList = ContentsManager.Instance != null ? ContentsManager.Instance.listCommandPostShow : null;
        bool hasExistingUiState = allContentsPrefabsList.Count > 0 || notInstallContentsPrefabsList.Count > 0 || installContentsPrefabsList.Count > 0;

        if (newInfoList == null)
        {
            Debug.LogWarning("[StartPrefabsSetting] listCommandPostShow is null. Keep existing UI.");
            return;
        }

        if (newInfoList.Count == 0 && hasExistingUiState)
        {
            Debug.LogWarning("[StartPrefabsSetting] listCommandPostShow is empty. Keep existing UI.");
            return;
        }

        // 기존 UI 제거
        foreach (var obj in allContentsPrefabsList)
        {
            // Old cards are destroyed and each list cleared before rebuilding, so no card from an
            // earlier build is left behind.
            if (obj != null) GameObject.Destroy(obj);
        }
        allContentsPrefabsList.Clear();
        foreach (var obj in notInstallContentsPrefabsList)
        {
            if (obj != null) GameObject.Destroy(obj);
        }
        notInstallContentsPrefabsList.Clear();
        foreach (var obj in installContentsPrefabsList)
        {
            if (obj != null) GameObject.Destroy(obj);
        }
        installContentsPrefabsList.Clear();

        // 최신 리스트로 UI 재생성
        for (int i = 0; i < newInfoList.Count; i++)
        {
            // Card names come from the source index (see CreateContents), so the All card and the
            // Install or NotInstall card for one item share the same name.
            if (newInfoList[i].needInstall)
                CreateContents(notInstallContentsPrefabsList, spawnPoints[2], i);
            else
                CreateContents(installContentsPrefabsList, spawnPoints[1], i);

            CreateContents(allContentsPrefabsList, spawnPoints[0], i);
        }
        // NotInstall is sorted last, so the scroll rect's content ends up pointing at that spawn
        // point until TabClick rebinds it.
        SortListByBookmarkAndName(allContentsPrefabsList, spawnPoints[0]);
        SortListByBookmarkAndName(installContentsPrefabsList, spawnPoints[1], _lastInstalledCodes);
        SortListByBookmarkAndName(notInstallContentsPrefabsList, spawnPoints[2]);

        // 페이지네이션 초기화
        if (tabSelect == TabSelect.All)
        {
            // Only the visible tab is paginated; contentsSelectIndex keeps its old value, and
            // ContentFocus ignores it when it is out of range.
            UpdatePagination(allContentsPrefabsList);
            ContentFocus(allContentsPrefabsList);
        }
        else if (tabSelect == TabSelect.Install)
        {
            UpdatePagination(installContentsPrefabsList);
            ContentFocus(installContentsPrefabsList);
        }
        else if (tabSelect == TabSelect.NotInstall)
        {
            UpdatePagination(notInstallContentsPrefabsList);
            ContentFocus(notInstallContentsPrefabsList);
        }
    }

    /// <summary>
    /// A normalized vertical position of 1 is the top of the scroll view and 0 is the bottom.
    /// </summary>
    void ScrollToTop()
    {
        contentsScrollRect.verticalNormalizedPosition = 1f;
    }

    void ScrollToDown()
    {
        contentsScrollRect.verticalNormalizedPosition = 0f;
    }
    #endregion
    #region Control Contents
    /// <summary>
    /// Moves the cursor one card up or down. The previous highlight is cleared first, and
    /// ContentsFoucsMove decides whether the new index has left the list.
    /// </summary>
    void UpDownContents(bool isUp, List<GameObject> prefabsListObj)
    {
        LastSelectOff();
        if (isUp)
        {
            contentsSelectIndex--;

        }
        else
        {
            contentsSelectIndex++;
        }

        ContentsFoucsMove(prefabsListObj);
    }

    /// <summary>
    /// Scrolls the spawn point so the selected card stays visible after a move.
    /// </summary>
    public void NextItem(bool up, GameObject spawnObject)
    {

        if (up)
            PageUpCheck(spawnObject);
        else PageDownCheck(spawnObject);
    }

    /// <summary>
    /// Scroll offset after moving up. Example with showRowCount 8 and 30 cards: unView = (30 - 17)
    /// % 8 = 5, so indexes below 25 are handled; index 5 snaps to the top, and index 15 gives step
    /// (7 / 7) + 1 = 2 and an offset of 2 * 7 rows = 2800 units.
    /// </summary>
    void PageUpCheck(GameObject spawnObject)
    {
        int count = spawnObject.transform.childCount; // 총 아이템 개수
        // With fewer than 17 cards, C#'s % keeps the negative sign, e.g. 10 cards give -7, so the
        // bound count - unView exceeds every valid index.
        int unView = (count - (showRowCount * 2) - 1) % showRowCount;


        if (contentsSelectIndex < count - unView)
        {
            if (contentsSelectIndex < showRowCount)
            {
                spawnObject.GetComponent<RectTransform>().anchoredPosition = Vector3.zero; // 처음 위치로
            }
            else
            {
                // Scrolling moves in blocks of seven rows (showRowCount - 1), so one row from the
                // previous screen stays visible.
                int step = ((contentsSelectIndex - showRowCount) / (showRowCount - 1)) + 1;
                spawnObject.GetComponent<RectTransform>().anchoredPosition = vector3Move * (step * (showRowCount - 1));
            }
        }
    }

    /// <summary>
    /// Scroll offset after moving down. An index past the card count wraps to 0; index 8 scrolls
    /// seven rows when there are more than 8 cards, and higher indexes use the same block formula
    /// as PageUpCheck, e.g. index 9 gives 1 * 7 rows = 1400 units.
    /// </summary>
    void PageDownCheck(GameObject spawnObject)
    {
        int count = spawnObject.transform.childCount; // 총 아이템 개수
        int unView = (count - (showRowCount * 2) - 1) % showRowCount;

        if (contentsSelectIndex > count)
        {
            contentsSelectIndex = 0;
        }

        if (contentsSelectIndex > showRowCount - 1)
        {
            if (contentsSelectIndex == showRowCount)
            {
                if (count != showRowCount)
                {
                    spawnObject.GetComponent<RectTransform>().anchoredPosition = vector3Move * (contentsSelectIndex - 1);
                }
            }
            else
            {
                RectTransform targetRect = spawnObject.GetComponent<RectTransform>();
                int step = ((contentsSelectIndex - showRowCount) / (showRowCount - 1)) + 1;
                targetRect.anchoredPosition = vector3Move * (step * (showRowCount - 1));
            }
        }
    }

    /// <summary>
    /// 아래,위 페이지 이동버튼 클릭시 뷰 이동 함수
    /// </summary>
    /// <param name="_spawnPoint"></param>
    /// <returns></returns>
    IEnumerator CheckPosition(GameObject _spawnPoint, List<GameObject> listContents)
    {
        // Waits a frame and forces a canvas rebuild so that layout sizes read afterwards reflect
        // changes made in the same frame; it stops early when the scroll rect parts are
        // unassigned.
        yield return null;
        Canvas.ForceUpdateCanvases();

        if (listContents != null)
        {
            int contentCount = listContents.Count;
        }

        if (contentsScrollRect == null || contentsScrollRect.viewport == null || contentsScrollRect.content == null)
            yield break;

        RectTransform viewport = contentsScrollRect.viewport;
        RectTransform content = contentsScrollRect.content;

        float contentY = content.anchoredPosition.y;
        float viewportHeight = viewport.rect.height;

        float contentHeight = content.rect.height;

    }
    #endregion
    #region Contents Update
    /// <summary>
    /// Toggles the bookmark of the selected card with the M key, stores it, copies the new state to
    /// the matching card in every list, re-sorts the visible list and refocuses the same slot. The
    /// index must be inside the list or nothing happens.
    /// </summary>
    void BookmarkAddDelete()
    {
        List<GameObject> prefabsListObj = GetCurrentList();
        if (prefabsListObj == null || contentsSelectIndex < 0 || contentsSelectIndex >= prefabsListObj.Count)
            return;

        GameObject selectedObj = prefabsListObj[contentsSelectIndex];

        // The following card is remembered before sorting because the bookmarked card moves; focus
        // is placed relative to it afterwards.
        GameObject nextSelectObj = null;
        if (contentsSelectIndex + 1 < prefabsListObj.Count)
            nextSelectObj = prefabsListObj[contentsSelectIndex + 1];

        PrefabsContent selectedItem = selectedObj.GetComponent<PrefabsContent>();
        contentsInfo = selectedItem.ReturnContentsInfo();
        // BookmarkOnOff flips the flag on contentsInfo, which is then read back as the new state
        // and persisted.
        selectedItem.BookmarkOnOff(contentsInfo);

        // 북마크 상태 변경 후 서버/패키지에 저장
        bool newBookmarkState = contentsInfo.bookMark;
        ContentsManager.Instance.ModifiedPackageBinInfo(contentsInfo);

        // 모든 리스트에서 contentCode가 같은 프리팹을 찾아 북마크 상태를 동기화
        string contentCode = contentsInfo.contentCode;

        // Each list holds at most one card per content code, so the first match is updated and the
        // loop stops.
        foreach (var go in allContentsPrefabsList)
        {
            var pc = go.GetComponent<PrefabsContent>();
            if (pc.ReturnContentsInfo().contentCode == contentCode)
            {
                pc.ReturnContentsInfo().bookMark = newBookmarkState;
                pc.RefreshBookmarkIcon();
                break;
            }
        }

        foreach (var go in installContentsPrefabsList)
        {
            var pc = go.GetComponent<PrefabsContent>();
            if (pc.ReturnContentsInfo().contentCode == contentCode)
            {
                pc.ReturnContentsInfo().bookMark = newBookmarkState;
                pc.RefreshBookmarkIcon();
                break;
            }
        }

        foreach (var go in notInstallContentsPrefabsList)
        {
            var pc = go.GetComponent<PrefabsContent>();
            if (pc.ReturnContentsInfo().contentCode == contentCode)
            {
                pc.ReturnContentsInfo().bookMark = newBookmarkState;
                pc.RefreshBookmarkIcon();
                break;
            }
        }

        // 현재 리스트만 재정렬
        SortListByBookmarkAndName(prefabsListObj, spawnPoints[(int)tabSelect]);


        // 포커스 처리 (다음 아이템 or 자리 유지)
        AllFocusOff();

        int targetIndex = -1;
        if (nextSelectObj != null)
        {
            targetIndex = prefabsListObj.IndexOf(nextSelectObj);
            // Keeps the cursor on the same slot. Example: [A,B,C,D,E] with D (index 3) bookmarked
            // becomes [D,A,B,C,E]; E moves to index 4, minus 1 gives 3. When D is unbookmarked
            // from the front, the next card A lands at index 0, the old slot.
            if (newBookmarkState) targetIndex = Mathf.Max(targetIndex - 1, 0);
        }
        else if (prefabsListObj.Count > 1)
        {
            // Without a following card, the cursor goes to index Count - 2; a one-card list
            // focuses index 0.
            targetIndex = prefabsListObj.Count - 2; // 새 마지막 아이템
        }
        else if (prefabsListObj.Count == 1)
        {
            targetIndex = 0;
        }
        else
        {
            targetIndex = -1;
        }

        // targetIndex가 있으면 해당 페이지로 이동
        if (targetIndex >= 0)
        {
            // Jumps to the page holding the target, e.g. index 9 with 7 per page gives page 2.
            currentPage = (targetIndex / itemsPerPage) + 1;
        }

        UpdatePagination(prefabsListObj);

        // The focus is set after UpdatePagination so the target card is already active on the
        // shown page.
        if (targetIndex >= 0)
        {
            contentsSelectIndex = targetIndex;
            GameObject focusObj = prefabsListObj[targetIndex];
            ButtonEvent btn = focusObj.GetComponent<ButtonEvent>();
            if (btn != null) btn.OnFocusEnter();
            focusObj.GetComponent<PrefabsContent>().OnFocusEnter();
        }

    }

    /// <summary>
    /// Redraws the top-icon highlight from arcadeSelect; positions other than the three icons leave
    /// all highlights off.
    /// </summary>
    void FocusTopIcon()
    {
        TopIconInit();

        switch (arcadeSelect)
        {
            case ArcadeSelect.Setting:
                TopIconFrameFocus(0);
                break;
            case ArcadeSelect.Notice:
                TopIconFrameFocus(1);
                break;
            case ArcadeSelect.Reg:
                TopIconFrameFocus(2);
                break;
        }

    }
    #endregion
    /// <summary>
    /// One registration poll: it checks for a date rollover, posts the board serial to the
    /// registration endpoint, reloads the stored registration state and refreshes coupons. It does
    /// nothing during the boot or while offline.
    /// </summary>
    IEnumerator ProductCheck()
    {
        if (!_bootUpdateCompleted || _isBootUpdateChecking)
        {
            Debug.Log("[ProductCheck] BootUpdateCheck is not complete. Skip.");
            yield break;
        }

        // The date rollover check rides on this poll, so it runs at most every 5 or 120 seconds.
        CheckDateChange();
        if (!Global.Instance.isInternet) yield break;



        string url = "https://device-api.example/callemex/device/3.0_Test/CALLEMEX.GetProductConnect_ID.php";

        // Uses the board SerialNumber value; without it no request is sent.
        var pcbSerialKey = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);

        if (string.IsNullOrEmpty(pcbSerialKey))
        {
            Debug.LogWarning("[CheckEventAndShowPopup] ShortSerial empty - skip");
            yield break;
        }

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
            formData.Add(new MultipartFormDataSection("pcbSerialkey", pcbSerialKey));

        LogManager.WriteLog("pcbSerialKey = " + ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber));
        // The success callback may write a new registration, so Global.CheckRegistration is
        // re-read from the config after the request completes.
        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(url, formData, ProductCheckSuccess, ProductCheckError));
        Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);

        // Coupons are refetched on every poll, and the icon is set from the coupon count and the
        // event-coupon flag.
        yield return StartUpManager.Instance.productService.StartGetAllCoupons();
        if (Global.Instance.couponCount > 0 || Global.Instance.hasEventCoupon)
        {
            couponObject.SetActive(true);
        }
        else
        {
            couponObject.SetActive(false);
        }
    }

    public void CouponObjectChagne()
    {
        if (Global.Instance.couponCount == 0 || Global.Instance.hasEventCoupon == false)
        {
            couponObject.SetActive(false);
        }
        else
        {
            couponObject.SetActive(true);
        }

    }
    /// <summary>
    /// Applies one registration response. A response containing "Success" stores the user ID and
    /// marks the device registered; "Fail" clears both; any other text leaves the config unchanged
    /// but counts as unregistered for transition tracking. A change against the baseline then
    /// queues a refresh.
    /// </summary>
    private void ProductCheckSuccess(string value)
    {
        LogManager.WriteLog($"ProductCheckSuccess, {value}");
        // 연동상태 체크
        bool isRegistered = value.Contains("Success");

        // 등록 상태 변경 감지
        bool registrationChanged = _hasRegistrationBaseline &&
                                   lastRegistrationStatus.HasValue &&
                                   lastRegistrationStatus.Value != isRegistered;
        // The ID is the text after "ID : ", trimmed; e.g. "Success ID : abc " gives "abc", and
        // without the marker an empty ID is stored.
        if (value.Contains("Success"))
        {
            string[] resultSplit = value.Split(new string[] { "ID : " }, System.StringSplitOptions.None);
            string extractedValue = "";

            if (resultSplit.Length > 1)
                extractedValue = resultSplit[1].Trim();

            Global.Instance.isRegistrationCheck = true;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, extractedValue);
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "Success");
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);

            // CheckRegi hides the register icon on success, so a cursor sitting on it is moved to
            // Notice first.
            if (arcadeSelect == ArcadeSelect.Reg)
            {
                arcadeSelect = ArcadeSelect.Notice;
                CheckRegi();
                FocusTopIcon();
            }
            else
            {
                CheckRegi();
            }

            // The message appears only for checks started by the register button.
            if (startProductRegi)
            {
                dataDisplay.AddData("Product registration has been completed.");
            }
        }
        else if (value.Contains("Fail"))
        {
            // A "Fail" clears the stored ID and registration, and CheckRegi shows the register
            // icon again.
            Global.Instance.isRegistrationCheck = false;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, "");
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "");
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);
            CheckRegi();
        }

        // 이전 상태 업데이트
        if (!_hasRegistrationBaseline)
        {
            // The first response only records the baseline and never triggers a refresh.
            _hasRegistrationBaseline = true;
            lastRegistrationStatus = isRegistered;
            Debug.Log($"[ProductCheck] Registration baseline set: {isRegistered}");
        }
        else if (!registrationChanged)
        {
            // Boot 이후 등록 상태 변경이 없으면 일반 상태 확인으로 처리한다.
        }
        else if (!isRegistered)
        {
            // Lost registration queues an online update pass; gained registration queues an
            // install refresh. For example, a baseline of true followed by "Fail" calls
            // RequestRegistrationRefresh(false, true).
            RequestRegistrationRefresh(false, true);
        }
        else
        {
            RequestRegistrationRefresh(true, false);
        }

        // The latest state becomes the reference for the next poll.
        lastRegistrationStatus = isRegistered;
    }

    /// <summary>
    /// A failed request only clears the session flag; the stored registration stays as it was.
    /// </summary>
    private void ProductCheckError(string value)
    {
        Global.Instance.isRegistrationCheck = false;
    }

    void FocusNotInstallAfterRemoval(int removedIndex)
    {
        if (!spawnPoints[2].activeSelf)
        {
            return;
        }

        if (notInstallContentsPrefabsList.Count == 0)
        {
            arcadeSelect = ArcadeSelect.Tab_NotInstall;
            tabSelect = TabSelect.NotInstall;
            contentsSelectIndex = -1;

            TabClick(TabSelect.NotInstall, true);
            TabFocusOn(tabSelect);
            FocusTopIcon();
            return;
        }

        int focusIndex = Mathf.Clamp(removedIndex, 0, notInstallContentsPrefabsList.Count - 1);
        GameObject target = notInstallContentsPrefabsList[focusIndex];
        Global.Instance.lastSelectName = target.name;
        contentsSelectIndex = focusIndex;

        ButtonEvent btn = target.GetComponent<ButtonEvent>();
        if (btn != null)
        {
            btn.OnFocusEnter();
        }
    }

    /// <summary>
    /// Moves installed items into the Install list. With an info object, only that item is added or
    /// updated, removed from NotInstall, and focus is restored if the cursor was on a card. Without
    /// one, every installed item in the All list that lacks an Install card gets one.
    /// </summary>
    public void InstallUpdate(ContentsDataManager.ContentsInfo contentInfo = null)
    {
        // contentInfo == null: 탭 전환 경로 (설치 리스트 전체 갱신)
        // contentInfo != null: CommandPostUpdateEvent 경로 (해당 항목만 반영)

        // 현재 상태 기록
        var beforeList = GetCurrentList();
        // The spawn point, index and name are captured before the lists change so focus can be
        // restored afterwards.
        var beforeSpawn = GetCurrentSpawnPoint();
        int oldIndex = contentsSelectIndex;
        string oldName = Global.Instance.lastSelectName;

        if (contentInfo != null)
        {
            // "(SLAVE)" items are never shown as separate cards.
            if (!string.IsNullOrEmpty(contentInfo.contentName) && contentInfo.contentName.Contains("(SLAVE)"))
                return;

            // 설치 리스트에 이미 있는지 확인
            bool foundInInstall = false;
            for (int i = 0; i < installContentsPrefabsList.Count; i++)
            {
                var pc = installContentsPrefabsList[i].GetComponent<PrefabsContent>();
                if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
                {
                    foundInInstall = true;
                    break;
                }
            }

            // 설치 리스트에 없으면 새로 추가 (needInstall == false)
            if (!foundInInstall && !contentInfo.needInstall)
            {
                // Cards added here are named "Content_" plus the code, unlike the numbered names
                // from CreateContents.
                GameObject instObj = Instantiate(contentsPrefabs, spawnPoints[1].transform);
                instObj.name = "Content_" + contentInfo.contentCode;
                installContentsPrefabsList.Add(instObj);
                instObj.GetComponent<PrefabsContent>().SetItem(contentInfo);
            }

            // 설치리스트 정렬 (방금 설치한 항목 → game111 → bookMark → 이름)
            installContentsPrefabsList = installContentsPrefabsList
                .OrderByDescending(go => {
                    // Sort keys in order: the just-installed code first, then "game111", then
                    // bookmarked cards, then names by ordinal comparison; LINQ ordering is stable,
                    // so ties keep their current order.
                    var pc = go.GetComponent<PrefabsContent>();
                    return pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode;
                })
                .ThenByDescending(go => {
                    var pc = go.GetComponent<PrefabsContent>();
                    return pc != null && pc.ReturnContentsInfo().contentCode == "game111";
                })
                .ThenByDescending(go => {
                    var pc = go.GetComponent<PrefabsContent>();
                    return pc != null && pc.ReturnContentsInfo().bookMark;
                })
                .ThenBy(go => {
                    var pc = go.GetComponent<PrefabsContent>();
                    return pc != null ? pc.ReturnContentsInfo().contentName : "";
                }, System.StringComparer.Ordinal)
                .ToList();

            // 설치리스트 sibling index 갱신 + 썸네일 유지
            for (int i = 0; i < installContentsPrefabsList.Count; i++)
            {
                // Sibling order is set to list order so the layout matches the sort.
                GameObject instObj = installContentsPrefabsList[i];
                instObj.transform.SetSiblingIndex(i);
                PrefabsContent pc = instObj.GetComponent<PrefabsContent>();

                // The card keeps its loaded thumbnail by copying it into the new info before
                // SetItem.
                if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
                {
                    contentInfo.SetThumbnail(pc.ReturnContentsInfo());
                    pc.SetItem(contentInfo);
                }
            }

            // 전체리스트에 해당 항목 갱신
            for (int i = 0; i < allContentsPrefabsList.Count; i++)
            {
                PrefabsContent pc = allContentsPrefabsList[i].GetComponent<PrefabsContent>();
                if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
                {
                    pc.SetItem(contentInfo);
                    break;
                }
            }

            // 설치 후 미설치 리스트에서 삭제
            for (int i = notInstallContentsPrefabsList.Count - 1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift an index still to be visited.
                PrefabsContent dst = notInstallContentsPrefabsList[i].GetComponent<PrefabsContent>();
                if (dst != null && dst.ReturnContentsInfo().contentCode == contentInfo.contentCode)
                {
                    Destroy(notInstallContentsPrefabsList[i]);
                    notInstallContentsPrefabsList.RemoveAt(i);
                    break;
                }
            }

            // Focus is only moved when the cursor was already on a card; otherwise tab or icon
            // focus is left alone.
            if (arcadeSelect != ArcadeSelect.Contents)
            {
                return;
            }

            // Restores against the current list, which may differ from the list captured above if
            // the tab changed.
            RestoreFocusNearIndex(GetCurrentList(), beforeSpawn, oldIndex, oldName);
            return;
        }
        else
        {
            // Full-sync path used by TabClick: every installed item in the All list gets an
            // Install card if none exists.
            for (int i = 0; i < allContentsPrefabsList.Count; i++)
            {
                // Starts true and turns false once a matching Install card is found; a card is
                // created only when it is still true.
                bool isInInstalled = true;
                var contentObj = allContentsPrefabsList[i].GetComponent<PrefabsContent>().ReturnContentsInfo();

                // 마스터/슬레이브 구분 : (SLAVE)는 목록에 표시 x
                if (!string.IsNullOrEmpty(contentObj.contentName) && contentObj.contentName.Contains("(SLAVE)"))
                    continue;

                if (!contentObj.needInstall)
                {
                    for (int j = 0; j < installContentsPrefabsList.Count; j++)
                    {
                        if (installContentsPrefabsList[j].GetComponent<PrefabsContent>().ReturnContentsInfo().contentCode == contentObj.contentCode)
                        {
                            isInInstalled = false;
                            break;
                        }
                    }
                    if (isInInstalled == true)
                    {
                        GameObject installObj = Instantiate(contentsPrefabs, spawnPoints[1].transform);
                        installObj.name = "Content_" + contentObj.contentCode;
                        installContentsPrefabsList.Add(installObj);
                        installObj.GetComponent<PrefabsContent>().SetItem(contentObj);
                    }
                }
            }
            // Order here is "game111" first, then names; TabClick sorts again with bookmarks and
            // install recency right after this call.
            installContentsPrefabsList = installContentsPrefabsList
                 .OrderByDescending(go => {
                     var pc = go.GetComponent<PrefabsContent>(); // PrefabsContent 컴포넌트를 가져옴
                     return pc != null && pc.ReturnContentsInfo().contentCode == "game111";
                 })
                 .ThenBy(go => {
                     var pc = go.GetComponent<PrefabsContent>();
                     return pc != null ? pc.ReturnContentsInfo().contentName : "";
                 }, System.StringComparer.Ordinal)
                 .ToList();
            for (int i = 0; i < installContentsPrefabsList.Count; i++)
            {
                installContentsPrefabsList[i].transform.SetSiblingIndex(i);
            }
        }

    }

    /// <summary>
    /// Refocuses a card after a list change: first the card with the old name, otherwise the old
    /// index clamped to the list, e.g. old index 5 in a list now 4 long gives 3. An empty list
    /// moves the cursor to the current tab.
    /// </summary>
    private void RestoreFocusNearIndex(
        List<GameObject> list, GameObject spawnPoint, int oldIndex, string oldName)
    {
        if (list == null || list.Count == 0)
        {
            contentsSelectIndex = -1;
            arcadeSelect = tabSelect == TabSelect.All ? ArcadeSelect.Tab_All
                : tabSelect == TabSelect.Install ? ArcadeSelect.Tab_Install : ArcadeSelect.Tab_NotInstall;
            TabFocusOn(tabSelect);
            return;
        }

        int focusIndex = -1;
        if (!string.IsNullOrEmpty(oldName))
        {
            focusIndex = list.FindIndex(go => go != null && go.name == oldName);
        }

        if (focusIndex == -1)
        {
            focusIndex = Mathf.Clamp(oldIndex, 0, list.Count - 1);
        }

        contentsSelectIndex = focusIndex;
        var focusObj = list[focusIndex];
        // Stores the focused name so later restores and LastSelectOff find the same card.
        Global.Instance.lastSelectName = focusObj.name;
        focusObj.GetComponent<ButtonEvent>()?.OnFocusEnter();
        focusObj.GetComponent<PrefabsContent>()?.OnFocusEnter();


    }

    /// <summary>
    /// Syncs the NotInstall layout and its focus. The sibling order is always fixed; focus work
    /// runs only while the NotInstall spawn point is active. With suppressFocus, the cursor goes to
    /// the tab, which is what TabClick needs.
    /// </summary>
    public void NotInstallUpdate(bool suppressFocus = false)
    {

        // 미설치 리스트에서 갱신
        for (int i = 0; i < notInstallContentsPrefabsList.Count; i++)
        {
            GameObject notInstallObj = notInstallContentsPrefabsList[i];
            notInstallObj.transform.SetSiblingIndex(i);
        }

        if (!spawnPoints[2].activeSelf)
        {
            return;
        }

        List<GameObject> arr = notInstallContentsPrefabsList;

        if (suppressFocus)
        {
            contentsSelectIndex = -1;
            Global.Instance.lastSelectName = null;
            AllFocusOff();
            TabFocusOn(TabSelect.NotInstall);
            StartCoroutine(CheckPosition(spawnPoints[2], arr));
            return;
        }

        // An empty list puts the cursor on the NotInstall tab.
        if (arr.Count == 0)
        {
            arcadeSelect = ArcadeSelect.Tab_NotInstall;
            tabSelect = TabSelect.NotInstall;
            contentsSelectIndex = -1;
            TabFocusOn(tabSelect);
            StartCoroutine(CheckPosition(spawnPoints[2], arr));
            return;
        }

        int targetIndex = -1;

        // Prefers the card that was last focused, by name.
        if (!string.IsNullOrEmpty(Global.Instance.lastSelectName))
        {
            targetIndex = arr.FindIndex(go => go != null && go.name == Global.Instance.lastSelectName);
        }

        if (targetIndex == -1)
        {
            // Otherwise it keeps the current index if valid, or clamps it; e.g. index -1 becomes 0
            // and index 9 in a 6-card list becomes 5.
            if (contentsSelectIndex >= 0 && contentsSelectIndex < arr.Count)
            {
                targetIndex = contentsSelectIndex;
            }
            else
            {
                targetIndex = Mathf.Clamp(contentsSelectIndex, 0, arr.Count - 1);
            }

            if (targetIndex < 0) targetIndex = 0;
        }

        // The index and name are updated even when the visual focus below is skipped.
        contentsSelectIndex = targetIndex;
        GameObject focusObj = arr[targetIndex];
        Global.Instance.lastSelectName = focusObj.name;

        // The highlight is only drawn when the cursor is on the card list.
        if (arcadeSelect != ArcadeSelect.Contents)
        {
            return;
        }

        AllFocusOff();
        focusObj.GetComponent<ButtonEvent>()?.OnFocusEnter();
        focusObj.GetComponent<PrefabsContent>()?.OnFocusEnter();
        StartCoroutine(CheckPosition(spawnPoints[2], arr));
    }
    #region Tab Input
    /// <summary>
    /// Tab FocusIndex 활성화,비활성화 함수
    /// </summary>
    /// <param name="tabValue"></param>
    void TabFocusOn(TabSelect tabValue)
    {
        // Turns every tab highlight off and then only the one for the given tab on.
        for (int i = 0; i < tabFocus.Length; i++)
        {
            tabFocus[i].SetActive(false);
        }
        tabFocus[(int)tabValue].SetActive(true);
    }
    /// <summary>
    /// Turns all tab highlights off, used when the cursor leaves the tab row.
    /// </summary>
    void TabFocusOff()
    {
        for (int i = 0; i < tabFocus.Length; i++)
        {
            tabFocus[i].SetActive(false);
        }
    }


    #endregion
    /// <summary>
    /// 모든 Contents, Tab, top 버튼에 Focus Event 발생시키는 함수
    /// </summary>
    void FocusEventAdd()
    {
        // Routes hover or focus on every card, tab and top icon into HandleFocusEntered. Handlers
        // are added once per call, so calling it again on the same objects adds duplicate
        // subscriptions.
        foreach (var item in allContentsPrefabsList)
        {
            ButtonEvent btn = item.GetComponent<ButtonEvent>();
            if (btn != null)
            {
                btn.OnFocusEntered += HandleFocusEntered;
            }
        }

        foreach (var item in installContentsPrefabsList)
        {
            ButtonEvent btn = item.GetComponent<ButtonEvent>();
            if (btn != null)
            {
                btn.OnFocusEntered += HandleFocusEntered;
            }
        }

        foreach (var item in notInstallContentsPrefabsList)
        {
            ButtonEvent btn = item.GetComponent<ButtonEvent>();
            if (btn != null)
            {
                btn.OnFocusEntered += HandleFocusEntered;
            }
        }


        // Each tab image and top frame must carry a ButtonEvent, since GetComponent is used
        // without a null check.
        for (int i = 0; i < tabImages.Length; i++)
        {
            tabImages[i].GetComponent<ButtonEvent>().OnFocusEntered += HandleFocusEntered;
        }

        for (int i = 0; i < topFrame.Length; i++)
        {
            topFrame[i].GetComponent<ButtonEvent>().OnFocusEntered += HandleFocusEntered;
        }



    }
    /// <summary>
    /// Syncs arcadeSelect and contentsSelectIndex with a pointer or focus event so key navigation
    /// continues from where the pointer was. It does nothing while this page object is inactive.
    /// </summary>
    private void HandleFocusEntered(ButtonEvent focusedButton)
    {
        if (!this.gameObject.activeSelf)
            return;

        // All highlights are cleared first; the branches below only update the cursor state.
        AllFocusOff();

        // Tab buttons are matched by exact name and move the cursor off the cards (-1).
        if (focusedButton.name.Equals("AllContents"))
        {
            contentsSelectIndex = -1;
            arcadeSelect = ArcadeSelect.Tab_All;
        }
        else if (focusedButton.name.Equals("Install"))
        {
            contentsSelectIndex = -1;
            arcadeSelect = ArcadeSelect.Tab_Install;
        }
        else if (focusedButton.name.Equals("NotInstall"))
        {
            contentsSelectIndex = -1;
            arcadeSelect = ArcadeSelect.Tab_NotInstall;
        }
        else
        {
            // Card names must contain "Content " with a space, as produced by CreateContents; the
            // index is then looked up in the visible tab's list.
            if (focusedButton.name.Contains("Content "))
            {
                switch (tabSelect)
                {
                    case TabSelect.All:
                        arcadeSelect = ArcadeSelect.Contents;
                        ButtonHoverContentsEvent(focusedButton, allContentsPrefabsList);
                        break;
                    case TabSelect.Install:
                        arcadeSelect = ArcadeSelect.Contents;
                        ButtonHoverContentsEvent(focusedButton, installContentsPrefabsList);
                        break;
                    case TabSelect.NotInstall:
                        arcadeSelect = ArcadeSelect.Contents;
                        ButtonHoverContentsEvent(focusedButton, notInstallContentsPrefabsList);
                        break;

                }
            }
            else if (focusedButton.name.Contains("Setup "))
            {
                // Top icons are matched by substrings that include a trailing space, except
                // "NotRegi".
                arcadeSelect = ArcadeSelect.Setting;
            
            }
            else if (focusedButton.name.Contains("Alarm "))
            {
                arcadeSelect = ArcadeSelect.Notice;
            }
            else if (focusedButton.name.Contains("NotRegi"))
            {
                arcadeSelect = ArcadeSelect.Reg;
            }

        }
        // Redraws the top-icon highlight for the new cursor position.
        FocusTopIcon();
    }
    /// <summary>
    /// 설치, 삭제 Event되었을 때 UI UPdate
    /// </summary>
    public void CommandPostUpdateEvent(ContentsDataManager.ContentsInfo obj)
    {

        // 모든 UI 선택 해제
        AllFocusOff();

        // Handles ContentEvents.InstallCompleted. The installed code is recorded first so the
        // Install tab sorts it to the front; a null info makes InstallUpdate take its full-sync
        // path.
        if (obj != null)
            _lastInstalledCodes.Add(obj.contentCode);

        // obj를 전달하여 정확한 contentsInfo 사용
        InstallUpdate(obj);

        // 미설치 리스트 UI 갱신
        NotInstallUpdate();

        // 최신 리스트 기준 페이지네이션 적용
        UpdatePagination(GetCurrentList());

    }


    /// <summary>
    /// 모든 Button Focus 해제
    /// </summary>
    void AllFocusOff()
    {
        // Clears every highlight on every card, tab, top icon and the bottom bar; each card must
        // have ButtonEvent and PrefabsContent.
        foreach (GameObject item in allContentsPrefabsList)
        {
            item.GetComponent<ButtonEvent>().OnFocusExit();
            item.GetComponent<PrefabsContent>().OnFocusExit();
        }
        foreach (GameObject item in installContentsPrefabsList)
        {
            item.GetComponent<ButtonEvent>().OnFocusExit();
            item.GetComponent<PrefabsContent>().OnFocusExit();
        }
        foreach (GameObject item in notInstallContentsPrefabsList)
        {
            item.GetComponent<ButtonEvent>().OnFocusExit();
            item.GetComponent<PrefabsContent>().OnFocusExit();
        }
        // Tabs and top icons are cleared as well, so callers redraw the one they want afterwards.
        TabFocusOff();
        TopIconInit();
        
        // 하단 포커스도 해제
        if (bottomFocus != null)
        {
            bottomFocus.SetActive(false);
        }
    }
    /// <summary>
    /// 좌/우 아케이드 선택 시 최초 포커스 위치 선택
    /// </summary>
    /// <param name="prefabsList"></param>
    void ContentFocus(List<GameObject> prefabsList)
    {
        // ENK SELECT 수정 이슈 방지
        if (contentsSelectIndex < 0 || contentsSelectIndex >= prefabsList.Count)
        {
            // The -1 "no card" index and stale indexes after a rebuild are ignored here instead of
            // throwing.
            return;
        }

        // Highlights both the button frame and the card's own visuals.
        ButtonEvent buttonEvent = prefabsList[contentsSelectIndex].GetComponent<ButtonEvent>();
        PrefabsContent contentObj = prefabsList[contentsSelectIndex].GetComponent<PrefabsContent>();
        buttonEvent.OnFocusEnter();
        contentObj.OnFocusEnter();
    }

    /// <summary>
    /// Contents 영역의 상,하 이벤트에 따른 포커스 이동
    /// </summary>
    /// <param name="prefabsList"></param>
    void ContentsFoucsMove(List<GameObject> prefabsList)
    {
        // Moving past the last card sends the cursor to the Setting icon and scrolls to the top;
        // e.g. five cards at index 4 plus one step gives 5, which is off the end.
        if (contentsSelectIndex >= prefabsList.Count)
        {
            arcadeSelect = ArcadeSelect.Setting;
            ScrollToTop();
            AllFocusOff();
        }
        else if (contentsSelectIndex < 0)
        {
            // Moving above the first card sends the cursor to the current tab and resets the index
            // to -1.
            switch (tabSelect)
            {
                case TabSelect.All:
                    arcadeSelect = ArcadeSelect.Tab_All;
                    break;
                case TabSelect.Install:
                    arcadeSelect = ArcadeSelect.Tab_Install;
                    break;
                case TabSelect.NotInstall:
                    arcadeSelect = ArcadeSelect.Tab_NotInstall;
                    break;
            }
            AllFocusOff();
            contentsSelectIndex = -1;
            TabFocusOn(tabSelect);
            return;
        }
        else
        {
            // Inside the list, the card name is stored and only that card is highlighted.
            Global.Instance.lastSelectName = prefabsList[contentsSelectIndex].name;
            AllFocusOff();
            ContentFocus(prefabsList);
        }
    }
    /// <summary>
    /// 포커스 이동 시 해당 라인 Off
    /// </summary>
    void LastSelectOff()
    {
        // GameObject.Find returns only active objects, so of the two cards sharing a name, only
        // the one on the visible tab is found.
        if (!string.IsNullOrEmpty(Global.Instance.lastSelectName))
        {
            GameObject focus = GameObject.Find(Global.Instance.lastSelectName);
            if (focus != null)
            {
                PrefabsContent content = focus.GetComponent<PrefabsContent>();
                if (content != null)
                {
                    content.FocusExitContents();
                }
            }

        }
    }
    /// <summary>
    /// 현재 선택된 탭에 맞는 리스트 반환
    /// </summary>
    List<GameObject> GetCurrentList()
    {
        // All is the fallback for any value other than Install and NotInstall.
        List<GameObject> list;
        switch (tabSelect)
        {
            case TabSelect.Install:
                list = installContentsPrefabsList;
                break;
            case TabSelect.NotInstall:
                list = notInstallContentsPrefabsList;
                break;
            default:
                list = allContentsPrefabsList;
                break;
        }
        return list;
    }
    /// <summary>
    /// Same mapping as GetCurrentList, for spawn points.
    /// </summary>
    GameObject GetCurrentSpawnPoint()
    {
        GameObject spawnPoint;
        switch (tabSelect)
        {
            case TabSelect.Install:
                spawnPoint = spawnPoints[1];
                break;
            case TabSelect.NotInstall:
                spawnPoint = spawnPoints[2];
                break;
            default:
                spawnPoint = spawnPoints[0];
                break;
        }
        return spawnPoint;
    }

    /// <summary>
    /// 탭 Click시 탭 활성화 이벤트 실행 및 UI 활성화
    /// </summary>
    /// <param name="tabValue"></param>
    void TabClick(TabSelect tabValue, bool isArcade = false)
    {
        // Switching tabs always returns to page 1.
        tabSelect = tabValue;
        currentPage = 1;

        int valueIndex = (int)tabValue;
        // Activating the spawn point here comes before NotInstallUpdate, which does nothing while
        // the NotInstall spawn point is inactive.
        TabObjectFocus(valueIndex);
        // The Install tab first picks up items installed in the meantime.
        if (valueIndex == 1)
        {
            InstallUpdate();
        }

        else if (valueIndex == 2)
        {
            // Opening the NotInstall tab puts the cursor on the tab, not on a card.
            NotInstallUpdate(true);
        }

        // Removes the highlight of the last focused card before the selection is cleared.
        LastSelectOff();

        // 탭에 맞는 리스트 선택
        List<GameObject> content;
        GameObject spawnPoint;
        switch (tabSelect)
        {
            case TabSelect.All:
                content = allContentsPrefabsList;
                spawnPoint = spawnPoints[0];
                break;
            case TabSelect.Install:
                content = installContentsPrefabsList;
                spawnPoint = spawnPoints[1];
                break;
            default:
                content = notInstallContentsPrefabsList;
                spawnPoint = spawnPoints[2];
                break;
        }

        if (content == null) return;

        // Points the scroll rect at the newly visible spawn point.
        if (contentsScrollRect != null)
        {
            contentsScrollRect.content = spawnPoint.GetComponent<RectTransform>();
        }

        var currentList = GetCurrentList();

        // Only the Install tab sorts recent installs first.
        var lastCodes = tabSelect == TabSelect.Install ? _lastInstalledCodes : null;
        SortListByBookmarkAndName(currentList, spawnPoint, lastCodes);
        // A tab switch always leaves the cursor on the tab with no card selected.
        contentsSelectIndex = -1;
        Global.Instance.lastSelectName = null;
        AllFocusOff();
        TabFocusOn(tabSelect);
        // Pagination shows only the first page of the sorted list.
        UpdatePagination(currentList);

        Canvas.ForceUpdateCanvases();
        // Stored so Init can reopen this tab when the page returns.
        Global.Instance.cpTabSelect = tabSelect.ToString();

        FocusTopIcon();

    }

    IEnumerator DeferredCheckPosition()
    {
        yield return null; // 1프레임 기다림
        GameObject spawnObj = GetCurrentSpawnPoint();
        var list = GetCurrentList();
        if (spawnObj != null && list != null)
            StartCoroutine(CheckPosition(spawnObj, list));
    }
    /// <summary>
    /// Parses the first run of digits in a name, e.g. "Content 012" gives 12; a name without digits
    /// makes int.Parse throw.
    /// </summary>
    int ExtractNumber(string name)
    {
        return int.Parse(Regex.Match(name, @"\d+").Value);
    }
    /// <summary>
    /// Routes arcade keys. Key strings are tested by substring: L/R move sideways, U/D vertically,
    /// S activates, M toggles the bookmark. Popups take the keys first in the same order as clicks.
    /// </summary>
    protected override void Global_PassOnArcadeEvent(string keys)
    {
        // "SPACE" is dropped first because it contains "S" and would otherwise count as the S key.
        if (keys == "SPACE") return;
        // Keys are ignored while the parent is hidden, while tabController index 0 is inactive or
        // index 1 is active, and while the spinner is shown.
        if (!this.gameObject.transform.parent.gameObject.activeSelf) return;

        if (tabController.ActiveSelfCheck(0) == false)
            return;
        if (tabController.ActiveSelfCheck(1))
            return;
        if (loadingSpinner.gameObject.activeSelf) return;
        // The first active popup in this order receives the key and the page does not move.
        if (NoticePanel.Instance.gameObject.activeSelf)
        {
            NoticePanel.Instance.OnArcadePush(keys);
            return;
        }
        if (ServerNoticeDetail.Instance.gameObject.activeSelf)
        {
            ServerNoticeDetail.Instance.OnArcadePush(keys);
            return;
        }
        if (ServerNoticeCollection.Instance.gameObject.activeSelf)
        {
            ServerNoticeCollection.Instance.OnArcadePush(keys);
            return;
        }
        if (ServerNoticePanel.Instance.gameObject.activeSelf)
        {
            ServerNoticePanel.Instance.OnArcadePush(keys);
            return;
        }
        if (dailyCheckManager.gameObject.activeSelf)
        {
            dailyCheckManager.PassOnArcadeEvent(keys);
            return;
        }
        if (masterslave.gameObject.activeSelf)
        {
            //마스터 슬레이브화면이 활성화 된 상태
            masterslave.PassOnArcadeEvent(keys);
            return;
        }
        if (contentsUpdateDisplay.gameObject.activeSelf)
        {
            contentsUpdateDisplay.OnArcadePush(keys);
            return;
        }
        // While the message log is open, U and D scroll it by 0.1 of its height, clamped to 0..1,
        // and L or R close it and move the cursor to Setting.
        if (dataDisplay.gameObject.activeSelf)
        {
            var sensitive = 0.1f;
            if (keys.Contains("U"))
            {
                dataDisplayRect.verticalNormalizedPosition += sensitive;

                if (dataDisplayRect.verticalNormalizedPosition > 1)
                    dataDisplayRect.verticalNormalizedPosition = 1;
                return;
            }
            else if (keys.Contains("D"))
            {
                dataDisplayRect.verticalNormalizedPosition -= sensitive;

                if (dataDisplayRect.verticalNormalizedPosition < 0)
                    dataDisplayRect.verticalNormalizedPosition = 0;
                return;
            }
            else if (keys.Contains("L") || keys.Contains("R"))
            {
                dataDisplay.gameObject.SetActive(false);
                arcadeSelect = ArcadeSelect.Setting;
                FocusTopIcon();
                return;
            }
        }

        // L moves left. The top icons cycle Setting → Notice → Reg → Setting, and Reg is skipped
        // when CheckRegi has hidden it. The tabs wrap, so L on All goes to NotInstall; on a card
        // it jumps to Setting, and on the bottom bar it turns to the previous page.
        if (keys.Contains("L"))
        {
            switch (arcadeSelect)
            {
                case ArcadeSelect.Setting:
                    arcadeSelect = ArcadeSelect.Notice;
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Notice:
                    if (topFrame[2].gameObject.activeSelf)
                    {
                        arcadeSelect = ArcadeSelect.Reg;
                    }
                    else
                    {
                        arcadeSelect = ArcadeSelect.Setting;
                    }
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Reg:
                    arcadeSelect = ArcadeSelect.Setting;
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Tab_All:
                    TabArcadeSelect(2);
                    break;
                case ArcadeSelect.Tab_Install:
                    TabArcadeSelect(0);
                    break;
                case ArcadeSelect.Tab_NotInstall:
                    TabArcadeSelect(1);
                    break;
                case ArcadeSelect.Contents:
                    arcadeSelect = ArcadeSelect.Setting;
                    AllFocusOff();
                    FocusTopIcon();
                    break;
                case ArcadeSelect.BottomFocus:
                    // 좌측 화살표 클릭 (이전 페이지)
                    OnPrevPageClick();
                    break;
            }
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
        }
        else if (keys.Contains("R"))
        {
            // R moves the opposite way: Setting → Reg (or Notice when Reg is hidden) → Notice →
            // Setting, and the tabs go All → Install → NotInstall → All.
            switch (arcadeSelect)
            {
                case ArcadeSelect.Setting:
                    if (topFrame[2].gameObject.activeSelf)
                    {
                        arcadeSelect = ArcadeSelect.Reg;
                    }
                    else
                    {
                        arcadeSelect = ArcadeSelect.Notice;
                    }
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Notice:
                    arcadeSelect = ArcadeSelect.Setting;
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Reg:
                    arcadeSelect = ArcadeSelect.Notice;
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Tab_All:
                    TabArcadeSelect(1);

                    break;
                case ArcadeSelect.Tab_Install:
                    TabArcadeSelect(2);
                    break;
                case ArcadeSelect.Tab_NotInstall:
                    TabArcadeSelect(0);
                    break;
                // R on a card always opens its detail view when online; offline it shows the
                // need-internet notice. The online path returns before the move sound.
                case ArcadeSelect.Contents:

                    GameObject contentsObj = null;
                    switch (tabSelect)
                    {
                        case TabSelect.All:
                            contentsObj = allContentsPrefabsList[contentsSelectIndex];
                            break;
                        case TabSelect.Install:
                            contentsObj = installContentsPrefabsList[contentsSelectIndex];
                            break;
                        case TabSelect.NotInstall:
                            contentsObj = notInstallContentsPrefabsList[contentsSelectIndex];
                            break;
                    }
                    if (Global.Instance.isInternet)
                    {
                        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                        ContentCheckAndRun(contentsObj, true, true);
                        return;
                    }
                    else
                    {
                        NoticePanel.Instance.gameObject.SetActive(true);
                        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                        NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
                    }

                    break;
                case ArcadeSelect.BottomFocus:
                    // 우측 화살표 클릭 (다음 페이지)
                    OnNextPageClick();
                    break;
            }
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
        }
        else if (keys.Contains("U"))
        {
            // U moves up. From a top icon, the cursor goes to the tab if the list is empty, to the
            // bottom bar when there are several pages, and otherwise to the last card on the page.
            switch (arcadeSelect)
            {
                case ArcadeSelect.Setting:
                case ArcadeSelect.Notice:
                case ArcadeSelect.Reg:
                    // 컨텐츠 리스트가 비어 있으면 Tab으로 이동
                    List<GameObject> currentList = GetCurrentList();
                    if (currentList.Count == 0)
                    {
                        // 현재 탭에 따라 Tab으로 포커스 이동
                        switch (tabSelect)
                        {
                            case TabSelect.All:
                                arcadeSelect = ArcadeSelect.Tab_All;
                                break;
                            case TabSelect.Install:
                                arcadeSelect = ArcadeSelect.Tab_Install;
                                break;
                            case TabSelect.NotInstall:
                                arcadeSelect = ArcadeSelect.Tab_NotInstall;
                                break;
                        }
                        AllFocusOff();
                        TabFocusOn(tabSelect);
                        FocusTopIcon();
                    }
                    else
                    {
                        // 컨텐츠가 있으면 하단 포커스로 이동
                        if (totalPages > 1)
                        {
                            arcadeSelect = ArcadeSelect.BottomFocus;
                            AllFocusOff();
                            if (bottomFocus != null)
                            {
                                bottomFocus.SetActive(true);
                            }
                            FocusTopIcon();
                        }
                        else
                        {
                            // 페이지가 1개면 하단 포커스 열지 않고 컨텐츠 리스트로 바로 이동함.
                            arcadeSelect = ArcadeSelect.Contents;
                            TabFocusOff();
                            List<GameObject> contentsList = GetCurrentList();
                            // Last card on the current page; e.g. 5 cards on page 1 give min(7, 5)
                            // - 1 = 4.
                            int lastItemIndex = Mathf.Min(currentPage * itemsPerPage, contentsList.Count) - 1;
                            contentsSelectIndex = lastItemIndex;
                            AllFocusOff();
                            ContentFocus(contentsList);
                            FocusTopIcon();
                        }
                    }
                    break;
                // From a tab, U wraps up to the Setting icon.
                case ArcadeSelect.Tab_All:
                case ArcadeSelect.Tab_Install:
                case ArcadeSelect.Tab_NotInstall:
                    // Tab에서 Setting으로 이동
                    arcadeSelect = ArcadeSelect.Setting;
                    TabFocusOff();
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Contents:
                    // The first card of the current page is at (page - 1) * 7; e.g. on page 2, U
                    // at index 7 moves the cursor to the tab instead of to index 6 on the hidden
                    // page 1.
                    int boundary = (currentPage - 1) * itemsPerPage;

                    if (contentsSelectIndex <= boundary)
                    {
                        // 현재 활성화된 탭을 확인
                        switch (tabSelect)
                        {
                            case TabSelect.All:
                                arcadeSelect = ArcadeSelect.Tab_All;
                                break;
                            case TabSelect.Install:
                                arcadeSelect = ArcadeSelect.Tab_Install;
                                break;
                            case TabSelect.NotInstall:
                                arcadeSelect = ArcadeSelect.Tab_NotInstall;
                                break;
                        }
                        AllFocusOff();
                        contentsSelectIndex = -1;
                        TabFocusOn(tabSelect);
                    }
                    else
                    {
                        // Inside the page, U moves one card up.
                        switch (tabSelect)
                        {
                            case TabSelect.All:
                                UpDownContents(true, allContentsPrefabsList);
                                break;
                            case TabSelect.Install:
                                UpDownContents(true, installContentsPrefabsList);
                                break;
                            case TabSelect.NotInstall:
                                UpDownContents(true, notInstallContentsPrefabsList);
                                break;
                        }
                    }
                    FocusTopIcon();
                    break;
                // From the bottom bar, U lands on the last card of the current page; e.g. page 3
                // of 17 cards gives min(21, 17) - 1 = 16.
                case ArcadeSelect.BottomFocus:
                    // 하단 포커스에서 컨텐츠 리스트로 이동
                    arcadeSelect = ArcadeSelect.Contents;
                    if (bottomFocus != null)
                    {
                        bottomFocus.SetActive(false);
                    }
                    List<GameObject> currentContentsList = GetCurrentList();
                    int lastItemIndexInCurrentPage = Mathf.Min(currentPage * itemsPerPage, currentContentsList.Count) - 1;
                    contentsSelectIndex = lastItemIndexInCurrentPage;
                    AllFocusOff();
                    ContentFocus(currentContentsList);
                    FocusTopIcon();
                    break;
            }
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
        }
        else if (keys.Contains("D"))
        {
            // D moves down through Setting/Notice/Reg → tab → cards → bottom bar → Setting.
            switch (arcadeSelect)
            {
                case ArcadeSelect.Setting:
                case ArcadeSelect.Notice:
                case ArcadeSelect.Reg:
                    // Tab으로 이동 (현재 탭에 따라)
                    switch (tabSelect)
                    {
                        case TabSelect.All:
                            arcadeSelect = ArcadeSelect.Tab_All;
                            break;
                        case TabSelect.Install:
                            arcadeSelect = ArcadeSelect.Tab_Install;
                            break;
                        case TabSelect.NotInstall:
                            arcadeSelect = ArcadeSelect.Tab_NotInstall;
                            break;
                    }
                    AllFocusOff();
                    TabFocusOn(tabSelect);
                    FocusTopIcon();
                    break;
                case ArcadeSelect.Tab_All:
                case ArcadeSelect.Tab_Install:
                case ArcadeSelect.Tab_NotInstall:
                    // An empty list skips the cards and goes back to Setting.
                    if (GetCurrentList().Count == 0)
                    {
                        arcadeSelect = ArcadeSelect.Setting;
                        TabFocusOff();
                        FocusTopIcon();
                    }
                    else
                    {
                        TabFocusOff();
                        arcadeSelect = ArcadeSelect.Contents;
                        // Enters the list at the first card of the current page, e.g. index 14 on
                        // page 3.
                        int firstItemIndex = (currentPage - 1) * itemsPerPage;
                        contentsSelectIndex = firstItemIndex;
                        AllFocusOff();
                        ContentFocus(GetCurrentList());
                        FocusTopIcon();
                    }
                    break;
                case ArcadeSelect.Contents:
                    List<GameObject> currentList = GetCurrentList();
                    // At the last card of the page with more than one page, D goes to the bottom
                    // bar; with one page, UpDownContents moves past the end and ContentsFoucsMove
                    // sends the cursor to Setting.
                    int lastItemIndex = Mathf.Min(currentPage * itemsPerPage, currentList.Count) - 1;
                    if (contentsSelectIndex >= lastItemIndex && totalPages > 1)
                    {
                        // 현재 페이지 마지막 → 하단 포커스로 이동
                        arcadeSelect = ArcadeSelect.BottomFocus;
                        AllFocusOff();
                        if (bottomFocus != null)
                        {
                            bottomFocus.SetActive(true);
                        }
                        FocusTopIcon();
                    }
                    else
                    {
                        // 컨텐츠 리스트 내에서 아래로 이동
                        switch (tabSelect)
                        {
                            case TabSelect.All:
                                UpDownContents(false, allContentsPrefabsList);
                                break;
                            case TabSelect.Install:
                                UpDownContents(false, installContentsPrefabsList);
                                break;
                            case TabSelect.NotInstall:
                                UpDownContents(false, notInstallContentsPrefabsList);
                                break;
                        }
                        FocusTopIcon();
                    }
                    break;
                // From the bottom bar, D wraps to the Setting icon.
                case ArcadeSelect.BottomFocus:
                    // 하단에서 Setting으로 이동
                    arcadeSelect = ArcadeSelect.Setting;
                    AllFocusOff();
                    if (bottomFocus != null)
                    {
                        bottomFocus.SetActive(false);
                    }
                    FocusTopIcon();
                    break;
            }
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
        }
        else if (keys.Contains("S"))
        {
            // S activates whatever the cursor is on.
            ButtonArcadePush();
        }
        else if (keys.Contains("M"))
        {
            // M only acts on a card; elsewhere it just plays the button sound.
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            switch (arcadeSelect)
            {
                case ArcadeSelect.Contents:
                    BookmarkAddDelete();
                    break;
            }
        }
    }
    /// <summary>
    /// Switches tab from the arcade tab row: 0 All, 1 Install, 2 NotInstall; any other value keeps
    /// the current tab but still runs the TabClick reset.
    /// </summary>
    void TabArcadeSelect(int value)
    {
        switch (value)
        {
            case 0:
                arcadeSelect = ArcadeSelect.Tab_All;
                tabSelect = TabSelect.All;
                StartCoroutine(CheckPosition(spawnPoints[0], allContentsPrefabsList));
                break;
            case 1:
                arcadeSelect = ArcadeSelect.Tab_Install;
                tabSelect = TabSelect.Install;
                StartCoroutine(CheckPosition(spawnPoints[1], installContentsPrefabsList));
                break;
            case 2:
                arcadeSelect = ArcadeSelect.Tab_NotInstall;
                tabSelect = TabSelect.NotInstall;
                StartCoroutine(CheckPosition(spawnPoints[2], notInstallContentsPrefabsList));
                break;
        }
        // The cursor stays on the tab after the switch.
        contentsSelectIndex = -1;
        TabClick(tabSelect, true);
        TabFocusOn(tabSelect);
        FocusTopIcon();
    }
    /// <summary>
    /// Sorts a card list in place and applies the order to the siblings. The list object is cleared
    /// and refilled rather than replaced, so callers holding the same list still see the new order.
    /// It also repoints the scroll rect at the given spawn point, even for a tab that is not shown.
    /// </summary>
    void SortListByBookmarkAndName(List<GameObject> list, GameObject spawnPoint, HashSet<string> lastInstalledCodes = null)
    {
        // Install 탭: 마지막 설치 아이템 → game111 → bookMark → playCount → 이름 순
        // All/NotInstall 탭: 마지막 설치 아이템 → game111 → bookMark → 이름 순
        List<GameObject> sortedList;

        // The Install spawn point adds play count (higher first) before the name and compares
        // names case-insensitively with the current culture; the other tabs use the default
        // comparer. A null lastInstalledCodes makes the first key false for every card, so it has
        // no effect.
        if (spawnPoint == spawnPoints[1])
        {
            // Sort keys in order: recently installed code, the "game111" code, bookmarked, play
            // count, name. LINQ ordering is stable, so fully tied cards keep their order.
            sortedList = list
                .OrderByDescending(go => lastInstalledCodes != null &&
                    lastInstalledCodes.Contains(go.GetComponent<PrefabsContent>().ReturnContentsInfo().contentCode))
                .ThenByDescending(go => go.GetComponent<PrefabsContent>().ReturnContentsInfo().contentCode == "game111" ? 1 : 0)
                .ThenByDescending(go => go.GetComponent<PrefabsContent>().ReturnContentsInfo().bookMark)
                .ThenByDescending(go => go.GetComponent<PrefabsContent>().ReturnContentsInfo().playCount)
                .ThenBy(go => go.GetComponent<PrefabsContent>().ReturnContentsInfo().contentName, System.StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }
        else
        {
            sortedList = list
                .OrderByDescending(go => lastInstalledCodes != null &&
                    lastInstalledCodes.Contains(go.GetComponent<PrefabsContent>().ReturnContentsInfo().contentCode))
                .ThenByDescending(go => go.GetComponent<PrefabsContent>().ReturnContentsInfo().contentCode == "game111" ? 1 : 0)
                .ThenByDescending(go => go.GetComponent<PrefabsContent>().ReturnContentsInfo().bookMark)
                .ThenBy(go => go.GetComponent<PrefabsContent>().ReturnContentsInfo().contentName)
                .ToList();
        }

        // Refilling the same List instance keeps references held by BookmarkAddDelete and other
        // callers valid.
        list.Clear();
        list.AddRange(sortedList);

        // Sibling order equals list order, which the layout and pagination rely on.
        for (int i = 0; i < list.Count; i++)
        {
            list[i].transform.SetSiblingIndex(i);
        }

        contentsScrollRect.content = spawnPoint.GetComponent<RectTransform>();
    }
    void SortPrefabsList(List<GameObject> prefabsList, GameObject spawnObject)
    {
        var sortedList = prefabsList.OrderBy(obj => ExtractNumber(obj.name)).ToList();

        for (int i = 0; i < sortedList.Count; i++)
        {
            sortedList[i].transform.SetSiblingIndex(i);
        }

        contentsScrollRect.content = spawnObject.GetComponent<RectTransform>();
    }
    #region Making ContentsPrefabs
    /// <summary>
    /// 컨텐츠 하나의 오브젝트 생성해주는 함수
    /// </summary>
    /// <param name="prefabsList">생성된 오브젝트 리스트</param>
    /// <param name="spawnObj">생성될 위치</param>
    /// <param name="count">n 번째</param>
    void CreateContents(List<GameObject> prefabsList, GameObject spawnObj, int count)
    {
        // Creates one card for listCommandPostShow[count] under the given spawn point and adds it
        // to the list.
        GameObject InstObj = Instantiate(contentsPrefabs, spawnObj.transform);
        // Names are zero-padded to three digits, e.g. count 7 gives "Content 007";
        // HandleFocusEntered and ExtractNumber depend on this pattern.
        InstObj.name = string.Format("Content {0:D3}", count);
        InstObj.GetComponent<PrefabsContent>().SetItem(ContentsManager.Instance.listCommandPostShow[count]);

        //ENK ScrollRect 높이에 따라 강제로 Up/Down
        ScrollRectHandler handler = InstObj.GetComponent<ScrollRectHandler>();
        // Each card's scroll handler gets the shared scroll rect, and its scroll event re-runs the
        // position check for the visible tab.
        handler.SetScrollRect(contentsScrollRect);
        handler.ScrollEvent += CommandPostPage_ScrollEvent;

        prefabsList.Add(InstObj);
    }
    /// <summary>
    /// 컨텐츠 상세보기 정보 저장
    /// </summary>
    /// <param name="selectedContentsPrefab"></param>
    private void SetContentDetail(GameObject selectedContentsPrefab)
    {
        Global.Instance.passContentInfo = null;
        Global.Instance.passContentInfo = contentsInfo;
        Global.Instance.lastSelectName = selectedContentsPrefab.name;

        switch (tabSelect)
        {
            case TabSelect.All:
                Global.Instance.contentPosition = spawnPoints[0].transform.position;
                break;
            case TabSelect.Install:
                Global.Instance.contentPosition = spawnPoints[1].transform.position;
                break;
            case TabSelect.NotInstall:
                Global.Instance.contentPosition = spawnPoints[2].transform.position;
                break;
        }


    }
    /// <summary>
    /// 상세보기 팝업 버튼 클릭 이벤트
    /// </summary>
    /// <param name="info"></param>
    public void OnShowDetailButton(ContentsDataManager.ContentsInfo info)
    {
        // Shows the spinner and asks the coroutine helper to open the detail view for this info.
        StartCoroutine(LoadDetailWithSpinner(info));
    }

    /// <summary>
    /// 로딩 스피너 표시 후 상세보기 로드
    /// </summary>
    private IEnumerator LoadDetailWithSpinner(ContentsDataManager.ContentsInfo info)
    {
        // The spinner is not hidden here; the coroutine only waits 1.5 seconds after starting the
        // load.
        StartLoading();
        CommandPostCoroutineHelper.Instance.LoadContentDetail(info);
        yield return new WaitForSeconds(1.5f);
    }

    /// <summary>
    /// Shows the spinner. Its animation starts only when it is active in the hierarchy, because
    /// SetActive(true) still leaves it hidden under an inactive parent.
    /// </summary>
    public void StartLoading()
    {
        if (loadingSpinner == null)
        {
            Debug.LogWarning("[CommandPostPage] loadingSpinner가 null입니다.");
            return;
        }

        loadingSpinner.gameObject.SetActive(true);
        if (loadingSpinner.gameObject.activeInHierarchy)
        {
            loadingSpinner.StartLoading();
        }
        else
        {
            Debug.LogWarning("[CommandPostPage] CommandPostPage 또는 부모 오브젝트가 비활성화 상태입니다.");
        }
    }

    /// <summary>
    /// Hides the spinner unless the boot sequence owns the UI; the boot flow therefore calls
    /// CompleteBootUpdateCheck before StopLoading, and ForceStopLoading bypasses this rule.
    /// </summary>
    public void StopLoading()
    {
        if (_isBootUpdateChecking)
        {
            Debug.Log("[StopLoading] Skipped - BootUpdateCheck in progress");
            return;
        }

        if (loadingSpinner != null && loadingSpinner.gameObject.activeInHierarchy)
        {
            loadingSpinner.StopLoading();
        }

        if (loadingSpinner != null)
            loadingSpinner.gameObject.SetActive(false);
    }

    /// <summary>
    /// 설치된 유무 체크 / 실행체크
    /// </summary>
    /// <param name="targetObj"></param>
    private void ContentCheckAndRun(GameObject targetObj, bool isArcade = false, bool infoSelect = true)
    {
        // Runs or opens one card. The cursor moves to it first; then it either opens the detail
        // view or, for a run request, goes through install, online, registration and offline
        // permission checks to start the content or show a notice.
        PrefabsContent selectedPrefabsItem = null;
        // A click can hit a child of the card, so the PrefabsContent is also searched on the
        // parents.
        if (!isArcade)
        {
            selectedPrefabsItem = targetObj.GetComponent<PrefabsContent>();
            if (selectedPrefabsItem == null)
                selectedPrefabsItem = targetObj.GetComponentInParent<PrefabsContent>();
        }
        else
        {
            selectedPrefabsItem = targetObj.GetComponent<PrefabsContent>();
        }

        contentsInfo = selectedPrefabsItem.ReturnContentsInfo();
        arcadeSelect = ArcadeSelect.Contents;
        AllFocusOff();
        // The index is looked up in the visible tab's list; if the card is not there, FindIndex
        // gives -1 and ContentFocus draws nothing.
        if (tabSelect == TabSelect.All)
        {
            contentsSelectIndex = allContentsPrefabsList.FindIndex(obj => obj.GetComponent<PrefabsContent>() == selectedPrefabsItem);
            StartCoroutine(CheckPosition(spawnPoints[0], allContentsPrefabsList));
            ContentFocus(allContentsPrefabsList);
        }
        else if (tabSelect == TabSelect.Install)
        {
            contentsSelectIndex = installContentsPrefabsList.FindIndex(obj => obj.GetComponent<PrefabsContent>() == selectedPrefabsItem);
            StartCoroutine(CheckPosition(spawnPoints[1], installContentsPrefabsList));
            ContentFocus(installContentsPrefabsList);
        }
        else if (tabSelect == TabSelect.NotInstall)
        {
            contentsSelectIndex = notInstallContentsPrefabsList.FindIndex(obj => obj.GetComponent<PrefabsContent>() == selectedPrefabsItem);
            StartCoroutine(CheckPosition(spawnPoints[2], notInstallContentsPrefabsList));
            ContentFocus(notInstallContentsPrefabsList);
        }


        // Info requests always open the detail view, whatever the state.
        if (infoSelect)// 타겟 버튼 체크
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            OnShowDetailButton(contentsInfo);
        }
        else//실행
        {
            // Items that are not installed open the detail view online and show the need-internet
            // notice offline.
            if (contentsInfo.needInstall == true) // 설치 필요
            {
                if (Global.Instance.isInternet)
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    OnShowDetailButton(contentsInfo);
                }
                else
                {
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                    NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
                }

                return;
            }

            if (Global.Instance.isInternet == true) // 온라인 상태
            {
                // ContentsManager can require the detail view before running, e.g. for items it
                // flags for review.
                if (ContentsManager.Instance.ShouldOpenDetails(contentsInfo))
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    OnShowDetailButton(contentsInfo);
                    return;
                }
                if (contentsInfo.needUpdate == true)
                {
                    if (Global.Instance.CheckRegistration != "Success")
                    {
                        ContentsManager.Instance.ContentsStart(contentsInfo);
                    }
                    else
                    {
                        NoticePanel.Instance.gameObject.SetActive(true);
                        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.UpdateNotice);
                        NoticePanel.Instance.UpdateNoticeContentNameInput(contentsInfo);
                    }

                    return;
                }

                // Items that still need purchase open the detail view.
                if (contentsInfo.needBuy == true)
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    OnShowDetailButton(contentsInfo);
                    return;
                }

                // Master items on a registered device go through the master/slave install check;
                // otherwise they need a USB-installed or locally listed copy.
                if (contentsInfo.isMaster) // 마스터/슬레이브
                {
                    if (Global.Instance.CheckRegistration == "Success")
                    {
                        RunMasterOrOpenInstall(contentsInfo);
                        return;
                    }

                    // An item counts as USB-installed when its code, or its code with a package
                    // prefix, appears in usbInstalledCodes.
                    bool usbOk =
                                Global.Instance.usbInstalledCodes.Contains(contentsInfo.contentCode) ||
                                Global.Instance.usbInstalledCodes.Contains("com.fentador." + contentsInfo.contentCode);

                    // Local presence is a case-insensitive text search of defaultGame for the
                    // fragment 'name': '<contentName>'; e.g. a name "Puzzle" matches "'name':
                    // 'Puzzle'".
                    string pkg4 = "'name': '" + contentsInfo.contentName + "'";
                    bool localOk = Global.Instance.defaultGame.IndexOf(pkg4, System.StringComparison.OrdinalIgnoreCase) >= 0;

                    if (usbOk || localOk)
                    {
                        RunMasterOrOpenInstall(contentsInfo);
                        return;
                    }

                    OnShowDetailButton(contentsInfo);
                    return;
                }
                // 실행조건.
                if (Global.Instance.CheckRegistration == "Success")
                {
                    // A registered device starts the content directly.
                    ContentsManager.Instance.ContentsStart(contentsInfo);
                    return;
                }
                else
                {
                    // An unregistered device may start only USB-installed or locally listed items;
                    // anything else opens the detail view.
                    bool usbOk =
                                Global.Instance.usbInstalledCodes.Contains(contentsInfo.contentCode) ||
                                Global.Instance.usbInstalledCodes.Contains("com.fentador." + contentsInfo.contentCode);

                    string pkg4 = "'name': '" + contentsInfo.contentName + "'";
                    bool localOk = Global.Instance.defaultGame.IndexOf(pkg4, System.StringComparison.OrdinalIgnoreCase) >= 0;

                    if (usbOk || localOk)
                    {
                        ContentsManager.Instance.ContentsStart(contentsInfo);
                        return;
                    }

                    OnShowDetailButton(contentsInfo);
                    return;
                }
            }
            else //오프라인 실행
            {
                // Offline, a registered device may run only items listed in the stored offline
                // content set.
                if (ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration) == "Success")
                {
                    var ats = ConfigManager.Instance.atsJObject;

                    // Codes are compared case-insensitively after NormalizeCode strips everything
                    // up to the last dot.
                    var offlineSet = GetOfflineContentSet(ats); // HashSet<string>

                    string code = NormalizeCode(contentsInfo.contentCode);

                    if (offlineSet.Contains(code))
                    {
                        // Master items open the master/slave chooser instead of starting directly.
                        if (contentsInfo.isMaster)
                        {
                            masterslaveView.SetActive(true);
                            masterslave.SetImage(contentsInfo);
                        }
                        else
                        {
                            ContentsManager.Instance.ContentsStart(contentsInfo);
                        }

                        return;
                    }
                    // Items missing from the set show the offline run-failure notice.
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                    NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.OfflineContentRunFail);
                    return;
                }
                else if (!string.IsNullOrEmpty(ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.OfflineContent)))
                {
                    // An unregistered device with a stored offline content value uses the same set
                    // check.
                    var ats = ConfigManager.Instance.atsJObject;

                    var offlineSet = GetOfflineContentSet(ats); // HashSet<string>

                    string code = NormalizeCode(contentsInfo.contentCode);

                    if (offlineSet.Contains(code))
                    {
                        if (contentsInfo.isMaster)
                        {
                            masterslaveView.SetActive(true);
                            masterslave.SetImage(contentsInfo);
                        }
                        else
                        {
                            ContentsManager.Instance.ContentsStart(contentsInfo);
                        }

                        return;
                    }
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                    NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.OfflineContentRunFail);
                    return;
                }
                else
                {
                    // Without registration or an offline list, nothing can run offline.
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                    NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.OfflineContentRunFail);
                }
            }
        }
    }
    /// <summary>
    /// Reads the offline content codes from the config JSON into a case-insensitive set. The key is
    /// matched case-insensitively, only a JSON array is read, and blank entries are dropped, so a
    /// missing key, a non-array value or a null object gives an empty set.
    /// </summary>
    private HashSet<string> GetOfflineContentSet(Newtonsoft.Json.Linq.JObject ats)
    {
        var set = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        if (ats == null) return set;


        if (ats.TryGetValue("OfflineContent", System.StringComparison.OrdinalIgnoreCase, out var token))
        {
            // 케이스 1) 서버가 배열로 준 경우: ["technology.test1", ...]
            if (token is Newtonsoft.Json.Linq.JArray arr)
            {
                // Entries are trimmed but not shortened to their last segment, unlike the content
                // code they are compared with.
                foreach (var s in arr.Values<string>())
                    if (!string.IsNullOrWhiteSpace(s)) set.Add(s.Trim());
            }
        }

        return set;
    }
    /// <summary>
    /// 필요시 사용.
    /// - 소분류 단위 Value 필요 시(ex com.fentador.a.b.code) 코드 마지막 부분만 추출하여 contentCode로 변환 
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    private string NormalizeCode(string code)
    {
        // Trims the code and keeps only the part after the last dot, e.g. "a.b.code" gives "code".
        // A code without a dot, or ending in a dot such as "abc.", is returned only trimmed; null
        // and empty are returned unchanged.
        if (string.IsNullOrEmpty(code)) return code;

        // 1) 양쪽 공백 제거
        code = code.Trim();

        // 2) '.' 기준으로 마지막 토큰만 추출
        int lastDot = code.LastIndexOf('.');
        // A trailing dot would leave an empty remainder, so that case keeps the whole code.
        if (lastDot >= 0 && lastDot + 1 < code.Length)
        {
            code = code.Substring(lastDot + 1);
        }

        return code;
    }
    /// <summary>
    /// Sets the cursor index to the card named like the focused button; the " (ButtonEvent)" suffix
    /// is stripped before comparing, and the index is left unchanged when no card matches.
    /// </summary>
    void ButtonHoverContentsEvent(ButtonEvent focusedButton, List<GameObject> prefabsList)
    {
        for (int i = 0; i < prefabsList.Count; i++)
        {
            if (prefabsList[i].name == focusedButton.name.Replace(" (ButtonEvent)", ""))
            {
                contentsSelectIndex = i;
                return;
            }
        }
    }
    /// <summary>
    /// Turns every top-icon highlight off.
    /// </summary>
    void TopIconInit()
    {
        for (int i = 0; i < topIconFocus.Length; i++)
        {
            topIconFocus[i].SetActive(false);
        }
    }
    /// <summary>
    /// Highlights one top icon: 0 Setting, 1 Notice, 2 Reg.
    /// </summary>
    void TopIconFrameFocus(int value)
    {
        TopIconInit();
        topIconFocus[value].SetActive(true);
    }
    /// <summary>
    /// Hides the register icon and frame (index 2) once registered. Arcade L/R navigation reads
    /// topFrame[2].activeSelf to decide whether Reg can be reached.
    /// </summary>
    void CheckRegi()
    {
        if (Global.Instance.CheckRegistration == "Success")
        {
            topIcon[2].gameObject.SetActive(false);
            topFrame[2].gameObject.SetActive(false);
        }
        else
        {
            topIcon[2].gameObject.SetActive(true);
            topFrame[2].gameObject.SetActive(true);
        }
    }

    #region Tabs Controll
    /// <summary>
    /// TabOn Focus
    /// </summary>
    /// <param name="value"></param>
    void TabObjectFocus(int value)
    {
        // Applies the tab selection to text color, image alpha and the visible spawn point.
        TabTextFocus(value);
        TabImageColorFoucs(value);
        SpawnObjectSelect(value);
    }
    /// <summary>
    /// tab Text Color Set
    /// </summary>
    /// <param name="value"></param>
    void TabTextFocus(int value)
    {
        // The selected tab's text is black and the others are white.
        for (int i = 0; i < tabTexts.Length; i++)
        {
            tabTexts[i].color = Color.white;
        }
        tabTexts[value].color = Color.black;
    }
    /// <summary>
    /// The selected tab image is opaque; the others use the 30% alpha color.
    /// </summary>
    void TabImageColorFoucs(int value)
    {
        for (int i = 0; i < tabImages.Length; i++)
        {
            tabImages[i].color = unfocusTabColor;
        }
        tabImages[value].color = focusTabColor;
    }
    /// <summary>
    /// Tab select에 맞게 Spawn Object Active 설정
    /// </summary>
    /// <param name="value"></param>
    void SpawnObjectSelect(int value)
    {
        // Only the selected spawn point stays active, so the other tabs' cards drop out of the
        // hierarchy.
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            spawnPoints[i].SetActive(false);
        }
        spawnPoints[value].SetActive(true);
    }
    #endregion

    void ArrowClick(TabSelect tab, bool isUp)
    {
        List<GameObject> list = null;
        GameObject spawnObj = null;

        switch (tab)
        {
            case TabSelect.All:
                list = allContentsPrefabsList;
                spawnObj = spawnPoints[0];
                break;
            case TabSelect.Install:
                list = installContentsPrefabsList;
                spawnObj = spawnPoints[1];
                break;
            case TabSelect.NotInstall:
                list = notInstallContentsPrefabsList;
                spawnObj = spawnPoints[2];
                break;
        }

        if (list == null || list.Count == 0) return;

        // 마우스 우측 End 버튼 : 위, 아래 화살표 버튼 Contents Select Index 변경
        if (isUp)
        {
            contentsSelectIndex = Mathf.Max(contentsSelectIndex - 1, 0);
        }
        else
        {
            contentsSelectIndex = Mathf.Min(contentsSelectIndex + 1, list.Count - 1);
        }

        AllFocusOff();
        ContentFocus(list);
        StartCoroutine(CheckPosition(spawnObj, list));

        // ENK ScrollView Up/Down 강제 적용
        if (isUp)
            PageUpCheck(spawnObj);
        else
            PageDownCheck(spawnObj);
    }


 
    // TopIcon Button Click 컨트롤
    void RegClick()
    {
        // Runs a product check that also reports completion in dataDisplay on success.
        startProductRegi = true;
        SafeStartProductCheck();
    }
   
    void LocalizedUpdateComplete(string result)
    {
        Init();
        DataDisplayInput();
    }

    /// <summary>
    /// Moves messages queued in Global into the message log and scrolls it to the top. Clearing the
    /// queue keeps a second call from OnEnable or OnLocalizationLoaded from adding them twice.
    /// </summary>
    void DataDisplayInput()
    {
        foreach (var _data in Global.Instance.dataDisplayInput)
        {
            dataDisplay.AddData(_data);
        }
        dataDisplayRect.verticalNormalizedPosition = 1;
        Global.Instance.dataDisplayInput.Clear();
    }
    #endregion

    /// <summary>
    /// Subscribes to localization, content load, install and delete events and to scroll events;
    /// UnbindEvents removes each of these.
    /// </summary>
    protected override void BindEvents()
    {
        // OnLocalizationLoaded removes itself after the first call.
        LocalizationManager.Instance.LoadCompleteEvent += OnLocalizationLoaded;
        ContentEvents.LoadCompleteEvent += OnContentLoadComplete;
        ContentEvents.InstallCompleted += CommandPostUpdateEvent;
        ContentEvents.DeleteCompleted += DeleteCompleted;

        // [ENK Scroll bind]
        ScrollRectOutsideScroll outsideScroll = contentsScrollRect.GetComponent<ScrollRectOutsideScroll>();
        // The scroll rect must carry a ScrollRectOutsideScroll component, since it is used without
        // a null check.
        outsideScroll.OutsideScroll += CommandPostPage_ScrollEvent;

        // Every scroll movement re-runs the scroll event for the visible tab.
        contentsScrollRect.onValueChanged.AddListener(OnScrollValueChanged);

    }
    /// <summary>
    /// Handles ContentEvents.DeleteCompleted: clears all highlights and moves the item from the
    /// Install list to NotInstall.
    /// </summary>
    void DeleteCompleted(ContentsDataManager.ContentsInfo info)
    {
        AllFocusOff();
        DeleteUpdate(info);
    }

    /// <summary>
    /// install -> notInstall 재설치 전환용 UI 갱신
    /// - 1) installContentsPrefabsList에서 해당 contentCode 제거
    /// - 2) notInstallContentsPrefabsList에 contentCode 카드 추가/갱신
    /// </summary>
    /// <param name="contentInfo"></param>
    public void DeleteUpdate(ContentsDataManager.ContentsInfo contentInfo)
    {

        // Moves a deleted item out of the Install list and, unless it is a "(SLAVE)" item, into
        // NotInstall with refreshed flags. The All card is synced, the NotInstall order is rebuilt
        // and focus is restored. The passed info object itself is modified.
        if (contentInfo == null) return;

        // 현재 상태 기록
        var beforeList = GetCurrentList();
        // Focus is restored at the end from the index and name captured here, not from the
        // intermediate focus set below.
        var beforeSpawn = GetCurrentSpawnPoint();

        int oldIndex = contentsSelectIndex;
        string oldName = Global.Instance.lastSelectName;

        // 기본 방어
        contentInfo.needInstall = true;
        // A deleted item is marked as needing install and not needing an update, on the shared
        // info object.
        contentInfo.needUpdate = false;

        // 설치리스트에서 제거
        // (삭제 시점에는 대개 설치 리스트에 있음)
        int deletedInstalledIndex = -1; // 설치 리스트에서 삭제된 항목의 original 위치
        // The removed card's info is kept so its loaded thumbnail can be reused on the NotInstall
        // card.
        ContentsDataManager.ContentsInfo deletedInfo = null;

        // Only the first matching Install card is removed.
        for (int i = installContentsPrefabsList.Count - 1; i >= 0; i--)
        {
            var obj = installContentsPrefabsList[i];
            var pc = obj.GetComponent<PrefabsContent>();
            if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
            {
                deletedInstalledIndex = i;
                deletedInfo = pc.ReturnContentsInfo();
                Destroy(obj);
                installContentsPrefabsList.RemoveAt(i);
                break;
            }
        }

        // 슬레이브인지 확인
        bool isSlaveTarget = !string.IsNullOrEmpty(contentInfo.contentName) &&
                             contentInfo.contentName.Contains("(SLAVE)");

        // On the visible Install tab, focus moves to the card that now occupies the removed slot.
        if (spawnPoints[1].activeSelf && deletedInstalledIndex >= 0)
        {
            FocusInstallAfterRemoval(deletedInstalledIndex);
        }

        // 설치 리스트 sibling index 갱신
        for (int i = 0; i < installContentsPrefabsList.Count; i++)
            installContentsPrefabsList[i].transform.SetSiblingIndex(i);

        // 슬레이브면 미설치 리스트에서 제거 후 종료
        if (isSlaveTarget)
        {
            // 미설치에 같은 code가 있으면 삭제하고
            for (int i = notInstallContentsPrefabsList.Count - 1; i >= 0; i--)
            {
                // For "(SLAVE)" items, every NotInstall card with that code is removed (no break),
                // since such items never get their own card.
                var pc = notInstallContentsPrefabsList[i].GetComponent<PrefabsContent>();
                if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
                {
                    Destroy(notInstallContentsPrefabsList[i]);
                    notInstallContentsPrefabsList.RemoveAt(i);
                }
            }

            // 현재 focus 복구
            RestoreFocusNearIndex(beforeList, beforeSpawn, oldIndex, oldName);
            // Pagination is recomputed because a card count has changed.
            UpdatePagination(GetCurrentList());
            return;
        }

        // 미설치 리스트에 추가/갱신
        bool foundInNotInstall = false;
        // An existing NotInstall card for the code is refreshed instead of creating a duplicate.
        for (int i = 0; i < notInstallContentsPrefabsList.Count; i++)
        {
            var pc = notInstallContentsPrefabsList[i].GetComponent<PrefabsContent>();
            if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
            {
                foundInNotInstall = true;
                // Copies the thumbnail from the removed Install card into the info before it is
                // applied.
                if (deletedInfo != null)
                    contentInfo.SetThumbnail(deletedInfo);
                pc.SetItem(contentInfo);
                break;
            }
        }

        // A new card is named "Content_" plus the code, like cards created in InstallUpdate.
        if (!foundInNotInstall)
        {
            // The new card is placed under the NotInstall spawn point.
            GameObject instObj = Instantiate(contentsPrefabs, spawnPoints[2].transform);
            instObj.name = "Content_" + contentInfo.contentCode;

            if (deletedInfo != null)
                contentInfo.SetThumbnail(deletedInfo);

            notInstallContentsPrefabsList.Add(instObj);
            instObj.GetComponent<PrefabsContent>().SetItem(contentInfo);
        }

        // 전체 리스트의 해당 항목 상태 동기화
        for (int i = 0; i < allContentsPrefabsList.Count; i++)
        {
            // The All card gets the bookmark, install and purchase flags and then the whole info.
            var pc = allContentsPrefabsList[i].GetComponent<PrefabsContent>();
            if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
            {
                // The flags are also copied onto the card's current info object before SetItem
                // replaces it.
                pc.ReturnContentsInfo().bookMark = contentInfo.bookMark;
                pc.ReturnContentsInfo().needInstall = contentInfo.needInstall;
                pc.ReturnContentsInfo().needBuy = contentInfo.needBuy;
                pc.SetItem(contentInfo);
                break;
            }
        }

        // 미설치 리스트 정렬
        notInstallContentsPrefabsList = notInstallContentsPrefabsList
            .OrderByDescending(go =>
            {
                // NotInstall order here is "game111" first, then names by ordinal comparison;
                // TabClick re-sorts with bookmarks when the tab is opened.
                var pc = go.GetComponent<PrefabsContent>();
                return pc != null && pc.ReturnContentsInfo().contentCode == "game111";
            })
            .ThenBy(go =>
            {
                var pc = go.GetComponent<PrefabsContent>();
                return pc != null ? pc.ReturnContentsInfo().contentName : "";
            }, System.StringComparer.Ordinal)
            .ToList();

        // sibling index 갱신 + 해당 항목 인덱스 찾기
        int notInstallFocusIndex = -1;
        // Sibling order follows the new list order, and the moved card's new index is noted.
        for (int i = 0; i < notInstallContentsPrefabsList.Count; i++)
        {
            var obj = notInstallContentsPrefabsList[i];
            obj.transform.SetSiblingIndex(i);

            var pc = obj.GetComponent<PrefabsContent>();
            if (pc != null && pc.ReturnContentsInfo().contentCode == contentInfo.contentCode)
                notInstallFocusIndex = i;
        }

        // 미설치 탭을 보고 있을 때만 포커스 보정
        if (spawnPoints[2].activeSelf && notInstallFocusIndex >= 0)
        {
            // On the visible NotInstall tab, the moved card receives focus.
            var focusObj = notInstallContentsPrefabsList[notInstallFocusIndex];
            Global.Instance.lastSelectName = focusObj.name;
            contentsSelectIndex = notInstallFocusIndex;

            ButtonEvent btn = focusObj.GetComponent<ButtonEvent>();
            if (btn != null) btn.OnFocusEnter();
        }

        // All 탭에도 반영(설치 여부 표시 갱신)
        if (spawnPoints[0].activeSelf)
        {
            // While the All tab is visible, its cards are matched by content name rather than by
            // code, so every card with the same name is updated.
            for (int i = 0; i < allContentsPrefabsList.Count; i++)
            {
                var pc = allContentsPrefabsList[i].GetComponent<PrefabsContent>();
                // Compares content names here, unlike the code comparison used elsewhere.
                if (contentInfo.contentName == pc.ReturnContentsInfo().contentName)
                {
                    pc.SetItem(contentInfo);
                }

            }
        }

        //마지막에 현재 리스트로 다시 포커스 복구 + 페이지 갱신
        RestoreFocusNearIndex(GetCurrentList(), beforeSpawn, oldIndex, oldName);
        // Pagination follows the final focus restore.
        UpdatePagination(GetCurrentList());
    }

    /// <summary>
    /// Focuses the Install card that slid into a removed slot, clamped to the list; e.g. removing
    /// index 5 from a 6-card list leaves 5 cards and focuses index 4. An empty list is left alone.
    /// </summary>
    void FocusInstallAfterRemoval(int removedIndex)
    {
        if (installContentsPrefabsList.Count == 0)
        {
            return;
        }

        // The clamp keeps the focus inside the shortened list.
        int focusIndex = Mathf.Clamp(removedIndex, 0, installContentsPrefabsList.Count - 1);
        GameObject target = installContentsPrefabsList[focusIndex];
        Global.Instance.lastSelectName = target.name;
        contentsSelectIndex = focusIndex;

        ButtonEvent btn = target.GetComponent<ButtonEvent>();
        if (btn != null)
        {
            btn.OnFocusEnter();
        }
    }

    /// <summary>
    /// Mirrors BindEvents and also removes the NoticePanel handlers added in Start.
    /// </summary>
    protected override void UnbindEvents()
    {
        LocalizationManager.Instance.LoadCompleteEvent -= OnLocalizationLoaded;
        ContentEvents.LoadCompleteEvent -= OnContentLoadComplete;
        ContentEvents.InstallCompleted -= CommandPostUpdateEvent;
        ContentEvents.DeleteCompleted -= DeleteCompleted;

        ScrollRectOutsideScroll outsideScroll = contentsScrollRect.GetComponent<ScrollRectOutsideScroll>();
        outsideScroll.OutsideScroll -= CommandPostPage_ScrollEvent;

        // The notice panel may already be gone during teardown, so it is checked first.
        if (NoticePanel.Instance != null)
        {
            NoticePanel.Instance.OnPanelClosed -= OnNoticePanelClosed;
            NoticePanel.Instance.OnRegistrationSuccess -= OnRegistrationSuccessAtCommandPost;
        }

        contentsScrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);

    }

    /// <summary>
    /// Handles a registration completed from the notice panel. It records the baseline as
    /// registered, so the next poll returning "Success" is not seen as a change and does not queue
    /// a second refresh.
    /// </summary>
    private void OnRegistrationSuccessAtCommandPost()
    {
        Debug.Log("[CommandPostPage] OnRegistrationSuccessAtCommandPost: refreshing UI.");

        // Marks the registration baseline as set and registered.
        _hasRegistrationBaseline = true;
        lastRegistrationStatus = true;
        CheckRegi();

        // When a refresh is queued or running, the direct rebuild is skipped.
        if (_isRegistrationRefreshRunning || _pendingRefreshInstall || _pendingOnlineUpdate)
        {
            Debug.Log("[CommandPostPage] Registration refresh is pending/running. Skip direct UI rebuild.");
            return;
        }

        // Otherwise the cards are rebuilt at once from the current show list.
        StartPrefabsSetting();
    }

    /// <summary>
    /// Continues the boot flow after a boot notice closes by running the attendance check; notices
    /// not raised by the boot are ignored.
    /// </summary>
    private void OnNoticePanelClosed()
    {
        // Only notices that the boot flow raised continue into the attendance check.
        if (!_bootNoticeShown)
        {
            Debug.Log("[OnNoticePanelClosed] Not from boot notice, skip attendance check");
            return;
        }

        // Offline, BootUpdateCheck waits on the panel and runs attendance itself, so only the flag
        // is cleared.
        if (!Global.Instance.isInternet)
        {
            Debug.Log("[OnNoticePanelClosed] Offline mode - BootUpdateCheck will handle attendance");
            _bootNoticeShown = false;
            return;
        }

        _bootNoticeShown = false;

        // Attendance is shown at most once per day.
        if (_attendanceShown) return;
        StartCoroutine(CheckEventAndShowPopup());
    }

    /// <summary>
    /// Detects a local date rollover and then allows attendance and boot notices again. It is
    /// skipped during the boot, when organCheck is set and while offline.
    /// </summary>
    void CheckDateChange()
    {
        // No date check runs until the boot has finished.
        if (!_bootUpdateCompleted || _isBootUpdateChecking)
        {
            Debug.Log("[DateChange] Skip until BootUpdateCheck completes");
            return;
        }

        //서버에서 날북일 경우 날짜 체크 패스
        if (Global.Instance.organCheck) return;
        // Offline devices never check for a date change here.
        if (!Global.Instance.isInternet) return;

        // The date string has the same yyyy-MM-dd format as the one stored in Start.
        string currentDate = System.DateTime.Now.ToString("yyyy-MM-dd");

        // Only a new calendar day resets the once-per-day flags.
        if (_lastCheckedDate != currentDate)
        {
            Debug.Log($"[DateChange] Date changed: {_lastCheckedDate} -> {currentDate}");
            _lastCheckedDate = currentDate;

            // Both flags reset so the new day can show attendance and boot-notice follow-ups
            // again.
            _attendanceShown = false;
            _bootNoticeShown = false;

            // The popup is started only when no notice or attendance popup is open.
            if (!NoticePanel.Instance.gameObject.activeSelf &&
                !dailyCheckManager.gameObject.activeSelf)
            {
                StartCoroutine(CheckEventAndShowPopup());
            }
        }
    }
    // [ENK Scroll]
    void OnScrollValueChanged(Vector2 scrollPosition)
    {
        // Forwards every scroll-rect movement to the scroll-position check.
        CommandPostPage_ScrollEvent();
    }


    /// <summary>
    /// Feeds the three filtered content lists to ContentListView, split by the needInstall flag.
    /// </summary>
    protected override void OnPageContentLoaded(string result)
    {
        var contents = ContentsManager.Instance.listCommandPostShow;

        // Installed and not-installed subsets are filtered from the same show list.
        var installed = contents.Where(info => !info.needInstall).ToList();
        var notInstalled = contents.Where(info => info.needInstall).ToList();

        // The full list goes to the All tab and the subsets to their tabs.
        contentListView.Refresh(ContentListView.Tab.All, contents);
        contentListView.Refresh(ContentListView.Tab.Install, installed);
        contentListView.Refresh(ContentListView.Tab.NotInstall, notInstalled);
    }

    void OnContentsRefresh(string reason)
    {
    }

    protected override void OnPageLocaleChanged(UnityEngine.Localization.Locale newLocale)
    {
    }

    /// <summary>
    /// Restores the cursor after a "Refresh" load. A "Tab_" name restores tab focus; a card name
    /// refocuses the card with that name in the current list, or the first card when no name
    /// matches.
    /// </summary>
    void RestoreLastFocus()
    {
        var lastName = Global.Instance.lastSelectName;
        if (string.IsNullOrEmpty(lastName)) return;

        // Start stores "Tab_Install", so a refresh right after boot returns the cursor to the
        // Install tab.
        if (lastName.StartsWith("Tab_"))
        {
            AllFocusOff();
            if (lastName == "Tab_All") { arcadeSelect = ArcadeSelect.Tab_All; tabSelect = TabSelect.All; }
            else if (lastName == "Tab_Install") { arcadeSelect = ArcadeSelect.Tab_Install; tabSelect = TabSelect.Install; }
            else if (lastName == "Tab_NotInstall") { arcadeSelect = ArcadeSelect.Tab_NotInstall; tabSelect = TabSelect.NotInstall; }
            TabFocusOn(tabSelect);
            Debug.Log($"[RestoreLastFocus] Tab focus restored: {lastName}");
            return;
        }

        // An empty current list leaves focus as it is.
        var list = GetCurrentList();
        if (list == null || list.Count == 0) return;

        AllFocusOff();

        // Card names come from the source index, so after a rebuild the same name may refer to a
        // different item.
        GameObject target = list.FirstOrDefault(x => x != null && x.name == lastName);
        if (target != null)
        {
            arcadeSelect = ArcadeSelect.Contents;
            contentsSelectIndex = list.IndexOf(target);

            var btn = target.GetComponent<ButtonEvent>();
            if (btn != null) btn.OnFocusEnter();
            var content = target.GetComponent<PrefabsContent>();
            if (content != null) content.OnFocusEnter();

            Debug.Log($"[RestoreLastFocus] Content focus restored: {lastName}");
            return;
        }

        // When the name is gone, the first card is focused and its name stored.
        arcadeSelect = ArcadeSelect.Contents;
        contentsSelectIndex = 0;
        GameObject first = list[0];
        Global.Instance.lastSelectName = first.name;

        var btn2 = first.GetComponent<ButtonEvent>();
        if (btn2 != null) btn2.OnFocusEnter();
        var content2 = first.GetComponent<PrefabsContent>();
        if (content2 != null) content2.OnFocusEnter();

        Debug.Log("[RestoreLastFocus] Fallback to first");
    }

    /// <summary>
    /// Treats a null info as not installed, so a missing slave counts as uninstalled.
    /// </summary>
    static bool IsInstalled(ContentsDataManager.ContentsInfo c)
    {
        return c != null && c.needInstall == false;
    }
    /// <summary>
    /// Finds the slave entry for a master. "(MASTER)" is stripped from the name and the rest
    /// trimmed, then "&lt;base&gt;(SLAVE)" and "&lt;base&gt; (SLAVE)" are tried case-insensitively,
    /// e.g. "Soccer (MASTER)" tries "Soccer(SLAVE)" and "Soccer (SLAVE)". MergeContents is searched
    /// before listCommandPostShow; null is returned when nothing matches.
    /// </summary>
    ContentsDataManager.ContentsInfo ResolveSlave(ContentsDataManager.ContentsInfo master)
    {
        if (master == null || string.IsNullOrEmpty(master.contentName)) return null;

        // 이름 규칙: "(MASTER)" -> "(SLAVE)"
        var baseName = master.contentName.Replace("(MASTER)", "").Trim();
        // Both spellings, with and without a space before "(SLAVE)", are tried in this order.
        string[] cands = new[] { baseName + "(SLAVE)", baseName + " (SLAVE)" };

        // 1) MergeContents에서 contentName으로 먼저 탐색
        var pool = ContentsManager.Instance?.DataManager?.MergeContents;
        // MergeContents is searched first; a missing ContentsManager or data manager leaves the
        // pool null and skips this step.
        if (pool != null)
        {
            foreach (var cand in cands)
            {
                var hit = pool.FirstOrDefault(c =>
                    string.Equals(c.contentName, cand, System.StringComparison.OrdinalIgnoreCase));
                if (hit != null) return hit;
            }
        }

        // 2) listCommandPostShow에서도 fallback 탐색
        var post = ContentsManager.Instance?.listCommandPostShow;
        // listCommandPostShow is the fallback source searched second.
        if (post != null)
        {
            foreach (var cand in cands)
            {
                var hit = post.FirstOrDefault(c =>
                    string.Equals(c.contentName, cand, System.StringComparison.OrdinalIgnoreCase));
                if (hit != null) return hit;
            }
        }

        return null;
    }
    /// <summary>
    /// Opens the master/slave chooser when both parts are installed. Otherwise it asks for internet
    /// when offline or opens the master's detail view; a master whose slave cannot be found opens
    /// the chooser anyway.
    /// </summary>
    void RunMasterOrOpenInstall(ContentsDataManager.ContentsInfo master)
    {
        // Resolved by name, so the slave may be null.
        var slave = ResolveSlave(master);

        bool masterInstalled = IsInstalled(master);
        // A null slave counts as not installed here.
        bool slaveInstalled = IsInstalled(slave);

        // Offline with a missing part shows the need-internet notice.
        if (!masterInstalled || !slaveInstalled)
        {
            // 설치 안된 쪽이 있으면 설치 안내
            if (Global.Instance.isInternet == false)
            {
                NoticePanel.Instance.gameObject.SetActive(true);
                NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
                return;
            }

            // 설치되지 않은 쪽을 대상으로 선택
            var target = (!masterInstalled ? master : slave);

            // The detail view opened is the master's, even when only the slave is missing.
            if (target != null)
            {
                OnShowDetailButton(master);
            }
            else
            {
                // 슬레이브가 목록에 없는 경우
                masterslaveView.SetActive(true);
                // Reached when the master is installed and no slave entry exists.
                masterslave.SetImage(master);
            }
            return;
        }

        // 둘 다 설치되어 있으면: MasterSlave(Master/Slave 선택) UI 오픈
        masterslaveView.SetActive(true);
        // With both parts installed, the chooser opens with the master's image.
        masterslave.SetImage(master);
    }

    /// <summary>
    /// 페이지네이션 업데이트
    /// </summary>
    /// <param name="contentsList"></param>
    private void UpdatePagination(List<GameObject> contentsList)
    {
        // Recomputes the page count for a list, clamps the current page and shows only that page's
        // cards.
        int totalItems = contentsList.Count;
        // Pages = ceil(items / 7), e.g. 15 cards give 3 pages and 0 cards give 0.
        totalPages = Mathf.CeilToInt((float)totalItems / itemsPerPage);

        // 페이지네이션 표시/숨기기
        if (totalPages <= 1)
        {
            // With one page or none, the bar and bottom focus are hidden, the page resets to 1 and
            // the first page's cards are shown.
            paginationPanel.SetActive(false);
            if (bottomFocus != null)
            {
                bottomFocus.SetActive(false);
            }
            // With a single page, the page number is forced back to 1.
            currentPage = 1;
            // 모든 아이템 표시
            ShowPageItems(contentsList);
            return;
        }

        // The bottom highlight starts hidden; only navigation turns it on.
        paginationPanel.SetActive(true);
        // 하단 포커스는 숨김 (탭 선택 시가 아닌 경우)
        if (bottomFocus != null)
        {
            bottomFocus.SetActive(false);
        }

        // 현재 페이지 번호 제한
        if (currentPage > totalPages)
            currentPage = totalPages;
        // Keeps the page within 1..totalPages after the list shrinks or grows.
        if (currentPage < 1)
            currentPage = 1;

        // 페이지 번호 표시 업데이트
        UpdatePageNumbersDisplay();
        UpdateArrowButtons();

        // 현재 페이지의 아이템만 표시
        ShowPageItems(contentsList);
    }

    /// <summary>
    /// 페이지 번호 표시 업데이트 (텍스트 버전)
    /// </summary>
    private void UpdatePageNumbersDisplay()
    {
        // 현재 페이지와 전체 페이지를 직접 설정
        if (currentPageText != null)
        {
            // The current page number is written into its text.
            currentPageText.text = currentPage.ToString();
            currentPageText.color = activePageColor;
        }

        if (totalPageText != null)
        {
            // The total page count is written into its text.
            totalPageText.text = totalPages.ToString();
            totalPageText.color = inactivePageColor;
        }
    }

    /// <summary>
    /// 페이지에 해당하는 아이템만 표시
    /// </summary>
    /// <param name="contentsList"></param>
    private void ShowPageItems(List<GameObject> contentsList)
    {
        // Cards with an index in [start, end) stay active and the rest are deactivated; e.g. page
        // 2 shows indexes 7 to 13.
        int startIndex = (currentPage - 1) * itemsPerPage;
        // The end is clamped to the list length, so a short last page shows only its remaining
        // cards.
        int endIndex = Mathf.Min(startIndex + itemsPerPage, contentsList.Count);

        for (int i = 0; i < contentsList.Count; i++)
        {
            if (contentsList[i] != null)
            {
                // Null entries are skipped when setting visibility.
                bool shouldShow = (i >= startIndex && i < endIndex);
                contentsList[i].SetActive(shouldShow);
            }
        }
    }

    /// <summary>
    /// 페이지 번호 색상만 업데이트
    /// </summary>
    private void UpdatePageNumberColors()
    {
        // Updates the current-page text after a page turn; the total is left as it was.
        if (currentPageText != null)
        {
            currentPageText.text = currentPage.ToString();
            currentPageText.color = activePageColor;
        }
    }

    /// <summary>
    /// 화살표 버튼 활성화 상태 업데이트
    /// </summary>
    private void UpdateArrowButtons()
    {
        // The left arrow works only above page 1; the right arrow only below the last page.
        if (leftArrowBtn != null)
            leftArrowBtn.interactable = (currentPage > 1);

        if (rightArrowBtn != null)
            rightArrowBtn.interactable = (currentPage < totalPages);
    }

    /// <summary>
    /// 이전 페이지로 이동
    /// </summary>
    public void OnPrevPageClick()
    {
        // Turns one page back when possible; contentsSelectIndex is not changed.
        if (currentPage > 1)
        {
            currentPage--;
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            UpdatePageNumberColors();
            UpdateArrowButtons();

            var currentList = GetCurrentList();
            ShowPageItems(currentList);
        }
    }

    /// <summary>
    /// 다음 페이지로 이동
    /// </summary>
    public void OnNextPageClick()
    {
        // Turns one page forward when possible; contentsSelectIndex is not changed.
        if (currentPage < totalPages)
        {
            currentPage++;
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            UpdatePageNumberColors();
            UpdateArrowButtons();

            var currentList = GetCurrentList();
            ShowPageItems(currentList);
        }
    }

    /// <summary>
    /// 특정 페이지 번호 클릭
    /// </summary>
    /// <param name="pageNum"></param>
    public void OnPageNumberClick(int pageNum)
    {
        // Jumps to a page only if it differs from the current one and lies within 1..totalPages.
        if (pageNum != currentPage && pageNum >= 1 && pageNum <= totalPages)
        {
            currentPage = pageNum;
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            UpdatePageNumberColors();
            UpdateArrowButtons();

            var currentList = GetCurrentList();
            ShowPageItems(currentList);
        }
    }

    void CopyOld()
    {
    }


    /// <summary>
    /// device 폴더 하위 항목을 재귀적으로 dest에 복사
    /// </summary>
    static void CopyDirectoryRecursively(string srcDir, string dstDir, bool overwrite)
    {
        // Copies a folder tree into dstDir. A failing file is logged and skipped, and a failure
        // listing a folder is logged and ends the copy of that folder only.
        try
        {
            // The destination folder is created first.
            Directory.CreateDirectory(dstDir);

            // 파일 복사
            foreach (var file in Directory.GetFiles(srcDir))
            {
                // Files keep their names under the destination folder.
                var dstFile = Path.Combine(dstDir, Path.GetFileName(file));
                // Each file is copied in its own try block so one failure does not stop the rest.
                try
                {
                    // 대상 폴더 보장
                    Directory.CreateDirectory(Path.GetDirectoryName(dstFile));
                    File.Copy(file, dstFile, overwrite);
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"[CopyAllToFolderOutput] 파일 복사 실패: {file} -> {dstFile} / {ex.Message}");
                }
            }

            // 하위 폴더들 재귀 복사
            foreach (var subDir in Directory.GetDirectories(srcDir))
            {
                // Sub-folders are copied recursively with the same overwrite flag.
                var dstSub = Path.Combine(dstDir, Path.GetFileName(subDir));
                CopyDirectoryRecursively(subDir, dstSub, overwrite);
            }
        }
        catch (System.Exception ex)
        {
            // A failure at the folder level is logged and the remaining work for that folder is
            // dropped.
            Debug.LogError($"[CopyAllToFolderOutput] 디렉터리 복사 실패: {srcDir} -> {dstDir} / {ex.Message}");
        }
    }

    /// <summary>
    /// Copies a folder tree into PathManager's output folder, one file per frame, reporting
    /// progress from 0 to 1. It refuses an invalid source, an empty destination, identical paths
    /// and a destination inside the source. File failures are logged, skipped and still counted in
    /// the progress.
    /// </summary>
    public static IEnumerator CopyAllToFolderOutputAsync(string sourceFolder, bool overwrite, System.Action<float> onProgress = null)
    {
        // An invalid source folder ends the coroutine before any copy.
        if (string.IsNullOrEmpty(sourceFolder) || !Directory.Exists(sourceFolder))
        { Debug.LogError("[CopyAllToFolderOutputAsync] 유효하지 않은 sourceFolder"); yield break; }

        // The destination comes from PathManager and must not be empty.
        var dest = PathManager.Instance.folderOutput;
        if (string.IsNullOrEmpty(dest))
        { Debug.LogError("[CopyAllToFolderOutputAsync] folderOutput 비어있음"); yield break; }

        // Full paths without trailing separators make the equality and "inside" checks below
        // reliable.
        var srcFull = Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar);
        var dstFull = Path.GetFullPath(dest).TrimEnd(Path.DirectorySeparatorChar);

        // The separator appended to srcFull makes "C:\a" not count as containing "C:\ab".
        if (string.Equals(srcFull, dstFull, System.StringComparison.OrdinalIgnoreCase) ||
            dstFull.StartsWith(srcFull + Path.DirectorySeparatorChar, System.StringComparison.OrdinalIgnoreCase))
        { Debug.LogError("[CopyAllToFolderOutputAsync] 원본=대상 또는 대상이 원본 하위 경로"); yield break; }

        // The destination root is created before the walk.
        Directory.CreateDirectory(dstFull);

        // === [1단계] 수집 — 완전 재귀 ===
        var files = new List<string>();
        // Folders are walked with an explicit stack instead of recursion; a folder that cannot be
        // opened is logged and skipped.
        var stack = new System.Collections.Generic.Stack<string>();
        stack.Push(srcFull);

        // Every file path is collected before any copy starts.
        while (stack.Count > 0)
        {
            var dir = stack.Pop();
            // Files and sub-folders of each folder are read together, so a failure skips both.
            try { foreach (var f in Directory.GetFiles(dir)) files.Add(f); foreach (var d in Directory.GetDirectories(dir)) stack.Push(d); }
            catch (System.Exception e) { Debug.LogWarning($"[CopyAllToFolderOutputAsync] 열기 실패: {dir} / {e.Message}"); continue; }
        }

        // === [2단계] 복사 ===
        int copied = 0, total = files.Count;
        // Copying starts only after the whole tree has been listed.
        foreach (var file in files)
        {
            // Relative path = full path minus the source prefix; e.g. source "C:\a" and file
            // "C:\a\b\c.txt" give "b\c.txt".
            var rel = file.Substring(srcFull.Length).TrimStart(Path.DirectorySeparatorChar);
            var dst = Path.Combine(dstFull, rel);
            // The parent folder is created for each file before copying.
            try { Directory.CreateDirectory(Path.GetDirectoryName(dst)); File.Copy(file, dst, overwrite); }
            catch (System.Exception ex) { Debug.LogError($"[CopyAllToFolderOutputAsync] 파일 복사 실패: {file} -> {dst} / {ex.Message}"); }
            copied++;
            // With no files the loop never runs, so onProgress is never called.
            onProgress?.Invoke(total > 0 ? (float)copied / total : 1f);
            // Yields after every file so a large copy is spread across frames.
            yield return null; // 파일 하나 복사 후 한 프레임 양보
        }
        Debug.Log($"[CopyAllToFolderOutputAsync] 완료: {srcFull} → {dstFull} (총 {total}개)");
    }
    /// <summary>
    /// Checks PathManager's output folder with the rules of IsDirectoryEmpty.
    /// </summary>
    public static bool IsOutputEmpty(bool recursive = false)
    {
        return IsDirectoryEmpty(PathManager.Instance.folderOutput, recursive);
    }

    // 폴더가 비어있는지(파일/서브폴더 모두 없을 때) 확인
    public static bool IsDirectoryEmpty(string path, bool recursive = false)
    {
        // A missing path or folder counts as empty.
        if (string.IsNullOrEmpty(path) || !Directory.Exists(path)) return true;
        // Non-recursive mode looks only at the folder's direct entries; an empty sub-folder makes
        // it non-empty.
        if (!recursive) return !Directory.EnumerateFileSystemEntries(path).Any();

        // Recursive mode counts any file or folder at any depth, so an empty sub-folder also makes
        // it non-empty.
        bool hasFiles = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Any();
        bool hasDirs = Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories).Any();
        return !(hasFiles || hasDirs);
    }
    /// <summary>
    /// device 폴더 아래의 모든 폴더와 파일을 PathManager.Instance.folderOutput에 "덮어쓰기" 복사
    /// </summary>
    public static void CopyAllToFolderOutput(string sourceFolder, bool overwrite = true)
    {
        // Synchronous version of the copy: validates the source and destination, refuses identical
        // paths or a destination inside the source, then copies the whole tree.
        if (string.IsNullOrEmpty(sourceFolder))
        {
            Debug.LogError("[CopyAllToFolderOutput] sourceFolder가 비어있습니다.");
            return;
        }

        if (!Directory.Exists(sourceFolder))
        {
            Debug.LogWarning($"[CopyAllToFolderOutput] 원본 폴더가 없습니다: {sourceFolder}");
            return;
        }

        // The destination comes from PathManager.
        string dest = PathManager.Instance.folderOutput;
        if (string.IsNullOrEmpty(dest))
        {
            Debug.LogError("[CopyAllToFolderOutput] PathManager.Instance.folderOutput 이 비어있습니다.");
            return;
        }

        // 대상 폴더 보장
        Directory.CreateDirectory(dest);

        // 원본과 대상 경로가 같은 경우 (복사 불필요)
        var srcFull = Path.GetFullPath(sourceFolder).TrimEnd(Path.DirectorySeparatorChar);
        // The destination folder is created before the same-path check runs.
        var dstFull = Path.GetFullPath(dest).TrimEnd(Path.DirectorySeparatorChar);
        // Identical paths are a warning and stop the copy.
        if (string.Equals(srcFull, dstFull, System.StringComparison.OrdinalIgnoreCase))
        {
            Debug.LogWarning("[CopyAllToFolderOutput] 원본과 대상 폴더가 같습니다. 작업을 중단합니다.");
            return;
        }

        // 대상이 원본 하위 폴더인지 체크(무한 재귀 방지)
        if (dstFull.StartsWith(srcFull + Path.DirectorySeparatorChar, System.StringComparison.OrdinalIgnoreCase))
        {
            // A destination inside the source is refused before copying.
            Debug.LogError("[CopyAllToFolderOutput] 대상 폴더가 원본 폴더의 하위 경로입니다. 복사할 수 없습니다.");
            return;
        }

        // The full, trimmed paths are passed so relative names resolve under the destination.
        CopyDirectoryRecursively(srcFull, dstFull, overwrite);

        Debug.Log($"[CopyAllToFolderOutput] 완료: {srcFull} → {dstFull}");
    }

    // 클릭/드래그(Input.touchCount>0 또는 마우스) 감지 & 넘기기
    void DetectSwipe()
    {
        // CommandPost 상태에서만 동작
        if (Global.Instance.gameState != Global.GAMESTATE.CommandPost)
            return;

        // [1] 터치 입력
        if (Input.touchCount > 0)
        {
            // Only the first touch is tracked; while any touch exists, mouse input is ignored for
            // that frame.
            Touch t = Input.GetTouch(0);

            // 손가락이 화면에 닿았을 때
            if (t.phase == TouchPhase.Began)
            {
                // A new touch records the start and allows one page turn.
                swipeStartPos = t.position;
                isSwiping = true;
                swipeProcessed = false;
            }
            // 손가락이 터치 디바이스 상에서 움직일 때
            else if (t.phase == TouchPhase.Moved && isSwiping && !swipeProcessed)
            {
                // A page turns when the horizontal movement exceeds 100 px and is larger than the
                // vertical one; e.g. a drag from x 500 to 380 with 30 px vertical is a left drag
                // and turns to the next page.
                Vector2 deltaMove = t.position - swipeStartPos;

                // 세로 방향보다 가로 방향 변화가 크고, threshold 초과
                if (Mathf.Abs(deltaMove.x) > swipeThreshold &&
                    Mathf.Abs(deltaMove.x) > Mathf.Abs(deltaMove.y))
                {
                    // 오른쪽 드래그 → 이전 페이지
                    if (deltaMove.x > 0)
                    {
                        // Dragging right goes to the previous page, if there is one.
                        if (currentPage > 1)
                        {
                            OnPrevPageClick();
                            Debug.Log("[Swipe] Previous page");
                        }
                    }
                    // 왼쪽 드래그 → 다음 페이지
                    else
                    {
                        // Dragging left goes to the next page, if there is one.
                        if (currentPage < totalPages)
                        {
                            OnNextPageClick();
                            Debug.Log("[Swipe] Next page");
                        }
                    }

                    // 한 번 페이지 넘기고 나면, 손가락이 뗄 때까지 더 이상 처리 안 함
                    swipeProcessed = true;
                }
            }
            // 손가락이 화면에서 떼어졌을 때
            else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
            {
                // Lifting or cancelling the touch resets the swipe state.
                isSwiping = false;
                swipeProcessed = false;
            }

            // Touch input takes precedence over mouse input in the same frame.
            return; // 터치 입력을 처리했으면 종료
        }

        // [2] 마우스 입력
        if (Input.GetMouseButtonDown(0))
        {
            // A mouse press behaves like a touch start.
            swipeStartPos = Input.mousePosition;
            isSwiping = true;
            swipeProcessed = false;
        }
        else if (Input.GetMouseButton(0) && isSwiping && !swipeProcessed)
        {
            // The drag distance is measured from the press position.
            Vector2 deltaMove = (Vector2)Input.mousePosition - swipeStartPos;

            // The same horizontal threshold and dominance rule as for touch apply.
            if (Mathf.Abs(deltaMove.x) > swipeThreshold &&
                Mathf.Abs(deltaMove.x) > Mathf.Abs(deltaMove.y))
            {
                if (deltaMove.x > 0)
                {
                    if (currentPage > 1)
                    {
                        OnPrevPageClick();
                        Debug.Log("[Swipe] Previous page");
                    }
                }
                else
                {
                    if (currentPage < totalPages)
                    {
                        OnNextPageClick();
                        Debug.Log("[Swipe] Next page");
                    }
                }

                // One page turn per press, even if the drag keeps going.
                swipeProcessed = true;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // Releasing the button resets the swipe state.
            isSwiping = false;
            swipeProcessed = false;
        }
    }

    /// <summary>
    /// 월 1회 쿠폰 지급 이벤트가 진행 중이고 오늘 출석하지 않았으면 출석체크 팝업을 표시
    /// </summary>
    private IEnumerator CheckEventAndShowPopup() // 월간 쿠폰
    {
        // BootUpdateCheck 코루틴이 완료되기 전에는 동작하지 않음
        if (!_bootUpdateCompleted || _isBootUpdateChecking)
        {
            // The attendance check runs only after BootUpdateCheck has completed.
            Debug.Log("[DailyCheck] Skip until BootUpdateCheck completes");
            yield break;
        }

        // When online and registered, it waits up to 30 seconds of frame time for the content load
        // before deciding.
        if (Global.Instance.isInternet && Global.Instance.CheckRegistration == "Success")
        {
            float contentLoadTimeout = 30f;
            float contentLoadElapsed = 0f;
            while (!_contentLoadComplete && contentLoadElapsed < contentLoadTimeout)
            {
                contentLoadElapsed += Time.deltaTime;
                yield return null;
            }
            if (!_contentLoadComplete)
                Debug.LogWarning("[CheckEventAndShowPopup] Content load wait timed out after 30s, proceeding.");
        }
        // The local rule from DailyCheckManager is checked before any network call.
        Debug.Log("[DailyCheck] Loading complete - proceeding with attendance check");

        // The local "already checked or hidden for today" rule is tested first.
        if (!DailyCheckManager.ShouldShowPopup())
        {
            Debug.Log("[DailyCheck] Skip popup (already checked or do not view today)");
            yield break;
        }

        // Offline, only the local check-in record decides, and the popup opens without asking the
        // server.
        if (!Global.Instance.isInternet)
        {
            // The local record suppresses a second popup on the same day.
            if (DailyCheckManager.HasCheckedToday())
            {
                Debug.Log("[DailyCheck] Already checked today (local). Skip popup.");
                yield break;
            }

            // The popup is shown and the spinner stopped so it is visible.
            if (dailyCheckManager != null)
            {
                _attendanceShown = true;
                dailyCheckManager.gameObject.SetActive(true);
                StopLoading();
                Debug.Log("[DailyCheck] Showing attendance popup (offline mode).");
            }
            yield break;
        }

        // EventManage
        string eventManageUrl = "https://device-api.example/callemex/device/CALLEMEX.EventManage.php";
        // The server's event flag decides whether the popup can appear at all.
        bool isEventActive = false;

        // A request error ends the check without a popup.
        using (UnityWebRequest request = UnityWebRequest.Get(eventManageUrl))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                // The response counts as active only when, after trimming and removing double
                // quotes, it equals "Y".
                string eventResponse = request.downloadHandler.text.Trim().Replace("\"", "");
                Debug.Log($"[DailyCheck] Event Active: {eventResponse}");
                // Any other response keeps the event inactive.
                isEventActive = eventResponse == "Y";
            }
            else
            {
                // The event request failed, so no popup is shown.
                Debug.LogError($"[DailyCheck] EventManage Error: {request.error}");
                yield break;
            }
        }

        // No active event means no popup.
        if (!isEventActive)
        {
            Debug.Log("[DailyCheck] Event not active. Skip popup.");
            yield break;
        }

       
        // EventCheck (serial -> eventCnt + check today)
        string eventCheckUrl = "https://device-api.example/callemex/device/CALLEMEX.EventCheck.php";

        // The server check needs the short serial fetched during boot; without it there is no
        // popup.
        var pcbSerialKey = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
        if (string.IsNullOrEmpty(pcbSerialKey))
        {
            Debug.LogWarning("[DailyCheck] ShortSerial empty. Skip attendance server request.");
            yield break;
        }

        // The form sends the request type and the short serial.
        var dailyForm = new System.Collections.Generic.List<IMultipartFormSection>();
        dailyForm.Add(new MultipartFormDataSection("type", "dailyCount"));
        dailyForm.Add(new MultipartFormDataSection("serial", pcbSerialKey));

        // The request is disposed when the block ends.
        using (UnityWebRequest eventCheckRequest = UnityWebRequest.Post(eventCheckUrl, dailyForm))
        {
            yield return eventCheckRequest.SendWebRequest();

            // A failed request ends the check without a popup.
            if (eventCheckRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[DailyCheck] DailyCount Error: {eventCheckRequest.error}");
                yield break;
            }

            string eventCheckResponse = eventCheckRequest.downloadHandler.text;
            Debug.Log($"[DailyCheck] DailyCount response: {eventCheckResponse}");

            try
            {
                // The JSON maps onto DailyCountResponse; a parse failure is logged and shows no
                // popup.
                DailyCountResponse response = JsonConvert.DeserializeObject<DailyCountResponse>(eventCheckResponse);

                // Seven or more check-ins mean the event is finished for this device.
                if (response.count >= 7)
                {
                    Debug.Log("[DailyCheck] Event completed (7 days). Skip popup.");
                    yield break;
                }

                // A server-side check-in for today is also recorded locally, so later local checks
                // skip without a request.
                if (response.checkedToday)
                {
                    Debug.Log("[DailyCheck] Already checked today (server). Skip popup.");
                    // Records today as checked on this device.
                    DailyCheckManager.MarkTodayAsChecked();
                    yield break;
                }
            }
            catch (System.Exception ex)
            {
                // A response that cannot be parsed is logged and shows no popup.
                Debug.LogError($"[DailyCheck] Parse error: {ex.Message}");
                yield break;
            }
        }

   
        // Shows the popup and waits until it closes, so a caller that yields on this coroutine
        // also waits for the user.
        if (dailyCheckManager != null)
        {
            _attendanceShown = true;
            dailyCheckManager.gameObject.SetActive(true);
            StopLoading();
            Debug.Log("[DailyCheck] Showing attendance popup.");
            // Resumes only after the popup has been closed.
            yield return new WaitUntil(() => !dailyCheckManager.gameObject.activeSelf);
            Debug.Log("[DailyCheck] Attendance popup closed.");
        }
    }

    /// <summary>
    /// Shape of the daily-count JSON: status, count (check-ins so far) and checkedToday.
    /// </summary>
    [System.Serializable]
    public class DailyCountResponse
    {
        /// <summary>
        /// Status is read from the JSON but not used.
        /// </summary>
        public string status;
        public int count;
        public bool checkedToday;
    }

    /// <summary>
    /// NewMath.zip 잔존 파일 정리
    /// </summary>
    void CleanupLeftoverZipFiles()
    {
        // Deletes a leftover zip file in the sensor DLL folder; failures are logged as warnings so
        // Start continues.
        try
        {
            // The path is built from PathManager's sensor DLL folder.
            string leftoverZip = Path.Combine(PathManager.Instance.sensorDllPath, "NewMath.zip");
            if (File.Exists(leftoverZip))
            {
                File.Delete(leftoverZip);
                Debug.Log("[CommandPostPage] Leftover NewMath.zip deleted");
                LogManager.WriteLog("[CommandPostPage] Leftover NewMath.zip deleted");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning("[CommandPostPage] Failed to delete NewMath.zip: " + ex.Message);
        }
    }

    /// <summary>
    /// 최근 설치 목록 초기화 (디바이스 연결 전환 시 호출)
    /// </summary>
    public void ClearLastInstalledCodes()
    {
        // Afterwards the Install tab sorts by "game111", bookmark, play count and name only.
        _lastInstalledCodes.Clear();
    }

    /// <summary>
    /// 로딩 스피너 강제 종료 — BootUpdateCheck 등 외부에서 호출
    /// </summary>
    public void ForceStopLoading()
    {
        // Clears boot ownership first so the spinner can be hidden even in the middle of the boot
        // sequence; note that this also lets ProductCheck and the other boot-gated checks run.
        _isBootUpdateChecking = false;

        if (loadingSpinner != null && loadingSpinner.gameObject.activeInHierarchy)
        {
            loadingSpinner.StopLoading();
        }

        if (loadingSpinner != null)
            loadingSpinner.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only logs a message.
    /// </summary>
    public void LaunchDevCheck()
    {
       
        Debug.Log("[GameManager] LaunchDevCheck (Editor)");
    }

    /// <summary>
    /// BootUpdateCheck에서 RegistrationRefresh 호출 전 WEB 1차 개별 검증
    /// </summary>
    IEnumerator VerifyRegistrationStatus()
    {
        // Asks the registration endpoint about this board during boot; the callbacks only update
        // the stored state and never queue refreshes.
        string url = "https://device-api.example/callemex/device/3.0_Test/CALLEMEX.GetProductConnect_ID.php";
        // The board SerialNumber is sent as-is.
        string serial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);
        var form = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerialkey", serial)
        };

        // BootUpdateCheck waits for this request before setting the registration baseline.
        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(url, form, OnRegVerifySuccess, OnRegVerifyError));
    }

    /// <summary>
    /// Same parsing as ProductCheckSuccess: "Success" stores the ID after "ID : " and marks the
    /// device registered, and "Fail" clears both.
    /// </summary>
    void OnRegVerifySuccess(string value)
    {
        if (value.Contains("Success"))
        {
            // The ID is the trimmed text after "ID : ", or empty when the marker is missing.
            string[] resultSplit = value.Split(new string[] { "ID : " }, System.StringSplitOptions.None);
            string extractedValue = resultSplit.Length > 1 ? resultSplit[1].Trim() : "";

            Global.Instance.isRegistrationCheck = true;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, extractedValue);
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "Success");
        }
        else if (value.Contains("Fail"))
        {
            // A "Fail" clears the stored ID and registration.
            Global.Instance.isRegistrationCheck = false;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, "");
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "");
        }

        // Re-read in every case, so a response with neither word keeps the previously stored
        // value.
        Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);
    }

    /// <summary>
    /// A failed verification is only logged; the stored registration stays as it was.
    /// </summary>
    void OnRegVerifyError(string value)
    {
        LogManager.WriteLog($"[BootUpdateCheck] Registration verify failed: {value}");
    }
}
