/*
 * Boots the app as one scene-level manager: Awake builds the service objects, and Start waits for
 * time sync before launching network monitoring, the beta check and product registration as
 * parallel coroutines. Public coroutines chain those services in fixed orders, for example
 * registration, util, notice and DLL checks before the CALLEMEX check. Content refresh and online
 * update requests go through one queue guarded by shared flags, so only one pass runs at a time.
 * Registration status changes use the same pattern and feed that queue.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;
using ManagedNativeWifi;
using System.Net.Http;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;
using File = System.IO.File;
using ContentsUpdate;
using static ContentsUpdate.ContentService;

public class StartUpManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; later instances destroy their GameObject.
    /// </summary>
    public static StartUpManager Instance;
    private BootAnimationService bootAnimationService;
    public ProductService productService;
    private NetworkChecker networkChecker;
    private ContentService contentService;
    /// <summary>
    /// A second ContentService created in Awake, separate from the private contentService field
    /// that the refresh and update methods below use.
    /// </summary>
    public ContentService ContentService { get; private set; }
    private DllUpdateService dllUpdateService;
    public bool bootNetworkCheck;
    public event Action<int, string> OnProductRegistrationCompleted; // int state, string message

    public event Action<string> OnCallemexLoadCompleted; // CALLEMEX 콘텐츠 로드 완료 시 호출됨
    /// <summary>
    /// Null when productService is null.
    /// </summary>
    public string PcbSerialKey => productService?.PcbSerialKey;
    private bool _surfaceFlingerApplied = false;
    private void Awake()
    {
        // A duplicate returns before the cleanup and service creation, so only the first instance
        // builds services.
        if (Instance == null) Instance = this;
        else { Destroy(gameObject); return; }
        
        CleanupBetaFolder_PC();
        bootAnimationService = new BootAnimationService();
        productService = new ProductService(this);
        networkChecker = new NetworkChecker();
        contentService = new ContentService();
        dllUpdateService = new DllUpdateService();
        ContentService = new ContentService();
    }

    /// <summary>
    /// Deletes a fixed folder on the C: drive recursively; any failure is logged as a warning and
    /// boot continues.
    /// </summary>
    private void CleanupBetaFolder_PC()
    {
        try
        {
            string betaPath = @"C:\Fentador_3";
            if (Directory.Exists(betaPath))
            {
                Debug.Log($"[StartUpManager] Beta folder found, deleting: {betaPath}");
                Directory.Delete(betaPath, true);
                Debug.Log($"[StartUpManager] Beta folder deleted successfully");
            }
            else
            {
                Debug.Log($"[StartUpManager] Beta folder not found, skip cleanup");
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning($"[StartUpManager] Failed to delete beta folder: {ex.Message}");
        }
    }
    void Start()
    {
        StartCoroutine(ApplySurfaceFlingerWorkaround(2f, false));

        StartCoroutine(InitializeAndStart());
    }


    /// <summary>
    /// Time sync is awaited first, and only when a TimeSyncManager exists. The three coroutines
    /// after it are started but not awaited, so they run side by side and this method ends right
    /// away.
    /// </summary>
    IEnumerator InitializeAndStart()
    {
        // ⭐ 시간 동기화 완료까지 대기
        if (TimeSyncManager.Instance != null)
        {
            yield return TimeSyncManager.Instance.InitializeTimeSync();
            Debug.Log("[StartUpManager] TimeSyncManager complete, proceeding with normal boot");
        }

        StartCoroutine(networkChecker.StartNetworkMonitoring());
        StartCoroutine(OpenBetaCheck());
        StartCoroutine(productService.StartProductRegistrationFlow());

    }

    // CALLEMEX 체크 코루틴
    public IEnumerator StartCALLEMEXCheck()
    {
        // Blocks until the product service reports ready, since the steps below need PcbSerialKey.
        yield return productService.WaitUntilReady();
        yield return bootAnimationService.CheckAndUpdateBootAnimation(PcbSerialKey);
        yield return contentService.StartOnlineUpdateCheck(PcbSerialKey, OnCallemexLoadCompleted, true);

        // Requires SerialManager.Instance to exist; its serialKey, not PcbSerialKey, is used for
        // the last two steps.
        yield return StartCoroutine(GetShortSerialKey(SerialManager.Instance.serialKey));

        yield return StartCoroutine(productService.GetBetaCheck(SerialManager.Instance.serialKey));
    }
    public IEnumerator RefreshInstall()
    {
        yield return StartCoroutine(RunContentRefreshQueue(true, false, PcbSerialKey, null));
    }
    public IEnumerator ProductRegistrationStart()
    {
        yield return productService.RegisterProduct(OnProductRegistrationCompleted);
    }
    public IEnumerator GetShortSerialKey(string serialKey)
    {
        yield return productService.GetShortSerialKey(serialKey);
    }
    public Version GetVersionFromTxt(string path)
    {
        return dllUpdateService.GetVersionFromTxt(path);
    }

    private bool _isContentRefreshRunning = false;
    private bool _pendingRefreshInstall = false;
    private bool _pendingOnlineUpdate = false;

    public IEnumerator RunOnlineUpdateCheck(string pcbSerialKey, Action<string> onCompleted = null)
    {
        yield return StartCoroutine(RunContentRefreshQueue(false, true, pcbSerialKey, onCompleted));
    }

    /// <summary>
    /// 설치 콘텐츠 갱신 / 온라인 업데이트 체크 요청을 순차 처리
    /// </summary>
    public IEnumerator RunContentRefreshQueue(bool refreshInstall, bool onlineUpdate, string pcbSerialKey = null, Action<string> onCompleted = null)
    {
        // With both flags false there is nothing to queue.
        if (!refreshInstall && !onlineUpdate)
            yield break;

        // Requests are OR-ed into the shared pending flags, so repeated requests collapse into one
        // pass.
        _pendingRefreshInstall |= refreshInstall;
        _pendingOnlineUpdate |= onlineUpdate;

        // A second caller only waits for the running loop to drain its flags, and its pcbSerialKey
        // and onCompleted are not used. Example: a refresh-only call is running when an
        // online-only call arrives. The running loop's next pass does the online check with the
        // first caller's key and callback, and the second call returns when the loop ends.
        if (_isContentRefreshRunning)
        {
            Debug.Log("[StartUpManager] Content refresh already running. Marked as pending.");

            while (_isContentRefreshRunning)
            {
                yield return null;
            }

            yield break;
        }

        _isContentRefreshRunning = true;

        try
        {
            while (_pendingRefreshInstall || _pendingOnlineUpdate)
            {
                // Flags are copied and cleared before yielding, so requests arriving during this
                // pass trigger another loop iteration.
                bool doRefreshInstall = _pendingRefreshInstall;
                bool doOnlineUpdate = _pendingOnlineUpdate;
                _pendingRefreshInstall = false;
                _pendingOnlineUpdate = false;

                if (doRefreshInstall)
                {
                    // Uses the PcbSerialKey property whatever pcbSerialKey argument was given.
                    yield return contentService.RefreshInstalled(PcbSerialKey, null);
                }

                if (doOnlineUpdate)
                {
                    // A null or empty argument falls back to PcbSerialKey.
                    string targetKey = string.IsNullOrEmpty(pcbSerialKey) ? PcbSerialKey : pcbSerialKey;
                    yield return contentService.StartOnlineUpdateCheck(targetKey, onCompleted, false);
                }
            }
        }
        finally
        {
            // Cleared in finally so an exception thrown during a pass still releases the running
            // flag.
            _isContentRefreshRunning = false;
        }
    }

    public IEnumerator RunFullUpdateFlow()
    {
        // Each step finishes before the next one starts.
        yield return ProductRegistrationStart();
        yield return UtilVerCheck();
        yield return NoticeVerCheck();
        yield return NewMathDllSearch();
        yield return StartCALLEMEXCheck();
    }

    public IEnumerator UtilVerCheck()
    {
        // Returns the service's enumerator directly, so it runs inside the caller's coroutine
        // rather than as a separate one.
        return contentService.CheckUtilVersion();
    }
    public IEnumerator NoticeVerCheck()
    {
        return contentService.NoticeVersionCheck(PcbSerialKey);
    }
    public IEnumerator NewMathDllSearch()
    {
        return dllUpdateService.SearchAndUpdateDll();
    }

    private bool _isRegistrationStatusChanging = false;
    private bool _pendingRegistrationStatusChange = false;
    /// <summary>
    /// 외부에서 레지스트리션 상태 전환 호출하는 함수
    /// </summary>
    public void HandleRegistrationStatusChange()
    {
        StartCoroutine(HandleRegistrationStatusChangeCor());
    }

    /// <summary>
    /// 레지스트레이션 상태 처리 및 전역변수 변경 코루틴 처리
    /// </summary>
    /// <returns></returns>

    public IEnumerator HandleRegistrationStatusChangeCor()
    {
        // Set before the running check, so a call arriving mid-run causes one more full refresh
        // pass.
        _pendingRegistrationStatusChange = true;

        if (_isRegistrationStatusChanging)
        {
            Debug.Log("[StartUpManager] Registration status change already running. Marked as pending.");

            // 현재 실행 중인 코루틴이 끝날 때까지 대기
            while (_isRegistrationStatusChanging)
            {
                yield return null;
            }

            yield break;
        }

        _isRegistrationStatusChanging = true;

        try
        {
            while (_pendingRegistrationStatusChange)
            {
                _pendingRegistrationStatusChange = false;

                // Each pass requests both install refresh and online update with SerialManager's
                // key and waits for the queue to finish.
                yield return StartCoroutine(RunContentRefreshQueue(true, true, SerialManager.Instance.serialKey, null));
            }
        }
        finally
        {
            _isRegistrationStatusChanging = false;
        }
    }

    public IEnumerator OpenBetaCheck()
    {
        yield return StartCoroutine(productService.GetBetaEnd());        
    }

    // 부팅 시점 네트워크 1회 체크 (타임아웃 초 단위 지정)
    public IEnumerator RunNetworkCheckOnce(int timeout = 5)
    {
        if (networkChecker == null)
            yield break;

        yield return networkChecker.WebConnectCheck(timeout);
    }


    private bool IsAndroid44()
    {
        return false;
    }

    public IEnumerator ApplySurfaceFlingerWorkaround(float delay = 2f, bool force = false)
    {
        yield break;
    }

    private void RunSuCommand(string cmd)
    {
        return;
    }
}
