/*
 * Checks and installs helper programs for the calibration station (Updater, FactoryReset and the
 * Launcher) against a server description, keeping a local JSON record of what is installed. The
 * flow is: GetDataFromServer reads the server JSON, inspects the real Updater.exe and
 * FactoryReset.exe file versions, and fills listInstallCollection with the items to fetch.
 * UtilDownload then walks that list. For each item, DownloadUtilWithRetry fetches the file with
 * HTTP Range resume, stall detection and backoff. On success, the Updater and FactoryReset
 * archives are extracted on a background thread into their target folders. getUtilInfo is the
 * shared in-memory copy of the local record; it is saved back through FileManager after every
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

/// <summary>
/// MonoBehaviour kept as a single instance; other objects reach it through UtilManager.Instance.
/// </summary>
public class UtilManager : MonoBehaviour
{
    /// <summary>
    /// Total number of request attempts per file, counting the first one. Every failed, aborted,
    /// mismatched or invalid attempt uses one.
    /// </summary>
    private const int MaxResumeAttempts = 10;
    /// <summary>
    /// Seconds in real time that downloadProgress may stay flat, after the grace period, before the
    /// request is aborted as stalled.
    /// </summary>
    private const float StallTimeoutSeconds = 90f;
    /// <summary>
    /// Multiplied by 2^attempt in CalcUtilBackoffSeconds; MaxBackoffSeconds caps the result.
    /// </summary>
    private const float BaseBackoffSeconds = 1f;
    private const float MaxBackoffSeconds = 5f;
    /// <summary>
    /// Upper bound of the random extra delay added to each backoff wait.
    /// </summary>
    private const float JitterSeconds = 0.25f;
    /// <summary>
    /// Seconds, summed from Time.deltaTime, during which stall detection is skipped so that a slow
    /// start does not count as a stall.
    /// </summary>
    private const float InitialGracePeriod = 5f;

    /// <summary>
    /// Set by the first Awake. Any later copy destroys its own GameObject.
    /// </summary>
    public static UtilManager Instance;

    /// <summary>
    /// One pending download: a component name as used by GetUriForName and the server version it
    /// should reach.
    /// </summary>
    [Serializable]
    public class InstallInfo
    {
        public string name;
        public string ver;
    }

    // 다운로드 중복 방지용 셋
    // Thread 안전: object lock + HashSet
    private readonly HashSet<string> _downloadingFiles = new HashSet<string>();
    /// <summary>
    /// Guards _downloadingFiles. A file name already in the set makes a second
    /// DownloadUtilWithRetry for it exit at once.
    /// </summary>
    private readonly object _downloadLock = new object();

    /// <summary>
    /// Install queue that GetDataFromServer rebuilds and UtilDownload consumes. AddOrReplaceInstall
    /// keeps one entry per name, ignoring case.
    /// </summary>
    public List<InstallInfo> listInstallCollection = new List<InstallInfo>();

    [SerializeField] private TextMeshProUGUI downloadCount;
    [SerializeField] private TextMeshProUGUI downloadStatus;   // 상태 텍스트 표시
    [SerializeField] private TextMeshProUGUI downloadPercent;  // 퍼센트 표시
    [SerializeField] private Image downloadLoadingBar;
    [SerializeField] private UpdatePage updatePage;

    /// <summary>
    /// Local record of the form {"Updater":{"Ver","install"},"FactoryReset":{...}}, with an
    /// optional "Controller" entry that UtilDownload can add.
    /// </summary>
    public JObject getUtilInfo;
    /// <summary>
    /// Last server response. UtilDownload reads the installed versions from it, so
    /// GetDataFromServer must run first.
    /// </summary>
    private JObject getFromServer;

    private string updaterUrl;
    private string factoryResetUrl;
    private string launcherUrl;
    private string controllerUrl;

    /// <summary>
    /// Server launcher version, kept for the launcher status text in UtilDownload.
    /// </summary>
    private string launcherVer;

    /// <summary>
    /// Set when a download gives up after all retries; cleared at the start of each UtilDownload
    /// run.
    /// </summary>
    public bool LastError { get; private set; }
    public string LastErrorMessage { get; private set; }
    /// <summary>
    /// Raised by UtilDownload just before it stops on a failed download.
    /// </summary>
    public event Action UtilDownloadError;

    /// <summary>
    /// Background thread that extracts the last downloaded archive; each StartUnzip call replaces
    /// the reference.
    /// </summary>
    private Thread unzipThread;
    /// <summary>
    /// Set to true by the extraction thread when it reaches its end without an exception.
    /// </summary>
    private bool isThreadFinished;

    /// <summary>
    /// Keeps the first instance; a duplicate destroys its GameObject so Instance keeps pointing at
    /// the earlier one.
    /// </summary>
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
    }

    /// <summary>
    /// Clears the error state so a new run is not reported as failed because of an earlier one.
    /// </summary>
    public void ResetError()
    {
        LastError = false;
        LastErrorMessage = null;
    }

    /// <summary>
    /// Updates the version if an entry with the same name (any case) exists, otherwise appends. Two
    /// requests for "Updater" therefore leave one entry with the later version.
    /// </summary>
    private void AddOrReplaceInstall(string name, string ver)
    {
        int idx = listInstallCollection.FindIndex(x =>
            string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));

        if (idx >= 0)
        {
            listInstallCollection[idx].ver = ver;
        }
        else
        {
            listInstallCollection.Add(new InstallInfo { name = name, ver = ver });
        }
    }

    /// <summary>
    /// Maps a component name, ignoring case, to the URL GetDataFromServer stored. An unknown name,
    /// or one with no URL, gives null, and UtilDownload skips that item.
    /// </summary>
    private string GetUriForName(string name)
    {
        if (string.Equals(name, "Updater", StringComparison.OrdinalIgnoreCase)) return updaterUrl;
        if (string.Equals(name, "FactoryReset", StringComparison.OrdinalIgnoreCase)) return factoryResetUrl;
        if (string.Equals(name, "Launcher", StringComparison.OrdinalIgnoreCase)) return launcherUrl;
        if (string.Equals(name, "Controller", StringComparison.OrdinalIgnoreCase)) return controllerUrl;
        return null;
    }

    /// <summary>
    /// Strips the text after the last underscore of the base name but keeps the extension. For
    /// example, "Updater_1.2.3.zip" has base "Updater_1.2.3", which cuts to "Updater", giving
    /// "Updater.zip". A name with no underscore comes back unchanged.
    /// </summary>
    private string RemoveVersionFromFileName(string fileName)
    {
        string extension = Path.GetExtension(fileName);
        string nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);

        int lastUnderscoreIndex = nameWithoutExtension.LastIndexOf('_');
        if (lastUnderscoreIndex >= 0)
        {
            nameWithoutExtension = nameWithoutExtension.Substring(0, lastUnderscoreIndex);
        }

        return nameWithoutExtension + extension;
    }

    // =======================
    // 로컬 Util bin 로드 (없으면 새로 생성)
    // =======================
    public void GetUtilBin()
    {
        // Loads the local record into getUtilInfo. If the file is missing, writes a default record
        // first and reads it back from the same path.
        string bin;
        if (File.Exists(PathManager.Instance.utilBinPath))
        {
            // The record is read through LibAES256 and must parse as a JSON object; JObject.Parse
            // throws otherwise.
            bin = LibAES256.Instance.Read(PathManager.Instance.utilBinPath);
            getUtilInfo = JObject.Parse(bin);
        }
        else
        {
            // Default record with both utilities marked not installed and an empty version.
            JObject newUtil = NewUtilJObject();
            FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.Util, newUtil.ToString());

            // Reads the file back after saving, so getUtilInfo holds what was actually stored at
            // utilBinPath.
            bin = LibAES256.Instance.Read(PathManager.Instance.utilBinPath);
            getUtilInfo = JObject.Parse(bin);
        }
    }

    /// <summary>
    /// Builds the default record shape that GetUtilBin writes when no local record exists.
    /// </summary>
    private JObject NewUtilJObject()
    {
        return new JObject(
            new JProperty("Updater", new JObject(
                new JProperty("Ver", ""),
                new JProperty("install", false)
            )),
            new JProperty("FactoryReset", new JObject(
                new JProperty("Ver", ""),
                new JProperty("install", false)
            ))
        );
    }

    // =======================
    // PC 실제 exe 버전 기반 로컬 상태 보정
    // - updater / factoryreset 폴더의 exe 버전을 기준으로 installed/ver를 갱신
    // =======================
    public void RefreshLocalUtilStatus()
    {
        // Reloads the record, then overwrites its install flags and versions with what is actually
        // on disk and saves it. It does not contact the server.
        GetUtilBin();

        bool updaterExeExist = false;
        string updaterVer = "";

        bool factoryExeExist = false;
        string factoryVer = "";

        string updaterExe = Path.Combine(PathManager.Instance.folderUpdatePath, "Updater.exe");
        if (File.Exists(updaterExe))
        {
            updaterExeExist = true;
            try
            {
                // FileVersionInfo reads the version resource of the exe. ExtractVersion keeps only
                // its leading numeric part, and any exception leaves the version empty.
                var fi = FileVersionInfo.GetVersionInfo(updaterExe);
                updaterVer = ExtractVersion(fi.FileVersion);
            }
            catch
            {
                updaterVer = "";
            }
        }

        string factoryExe = Path.Combine(PathManager.Instance.folderFactoryReset, "FactoryReset.exe");
        if (File.Exists(factoryExe))
        {
            factoryExeExist = true;
            try
            {
                var fi = FileVersionInfo.GetVersionInfo(factoryExe);
                factoryVer = ExtractVersion(fi.FileVersion);
            }
            catch
            {
                factoryVer = "";
            }
        }

        UnityEngine.Debug.Log($"[UtilManager] RefreshLocalUtilStatus (PC) - Updater: {updaterExeExist} v{updaterVer}, FactoryReset: {factoryExeExist} v{factoryVer}");

        // install mirrors whether the exe exists. Ver is replaced only when the exe exists, so a
        // removed exe keeps its last recorded version with install false.
        getUtilInfo["Updater"]["install"] = updaterExeExist;
        if (updaterExeExist)
        {
            getUtilInfo["Updater"]["Ver"] = updaterVer;
        }

        getUtilInfo["FactoryReset"]["install"] = factoryExeExist;
        if (factoryExeExist)
        {
            getUtilInfo["FactoryReset"]["Ver"] = factoryVer;
        }

        FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.Util, getUtilInfo.ToString());
    }

    // =======================
    // 서버 정보 기반 차이 계산
    // =======================
    public void GetDataFromServer(JObject jobject)
    {
        // Rebuilds the install queue and the Global need-install flags from the server response,
        // after correcting the local record with the real exe versions.
        UnityEngine.Debug.Log($"[UtilManager] Server Response: {jobject.ToString()}");

        GetUtilBin();

        // Clearing the queue and URLs first keeps entries or addresses from an earlier response
        // out of this run.
        listInstallCollection.Clear();

        updaterUrl = null;
        factoryResetUrl = null;
        launcherUrl = null;
        controllerUrl = null;
        getFromServer = jobject;

        JObject getFromServerUpdater = (JObject)getFromServer["Updater"];
        JObject getFromServerFactoryReset = (JObject)getFromServer["FactoryReset"];
        // The server keys "launcher" and "controller" are lowercase, while "Updater" and
        // "FactoryReset" are capitalised; lookups must match that.
        JObject launcher = (JObject)getFromServer["launcher"];

        JToken controllerToken = null;
        JObject controller = null;
        if (jobject.TryGetValue("controller", out controllerToken))
        {
            controller = controllerToken as JObject;
        }

        // Every flag starts false and is set true only by the checks below.
        Global.Instance.updaterNeedInstall = false;
        Global.Instance.factoryResetNeedInstall = false;
        Global.Instance.launcherNeedInstall = false;
        Global.Instance.controllerNeedInstall = false;

        // ====== PC 로컬 exe 기반 버전 체크 ======
        bool updaterExeExist = false;
        string updaterVer = "";

        bool factoryExeExist = false;
        string factoryVer = "";

        // Updater.exe
        string updaterExe = Path.Combine(PathManager.Instance.folderUpdatePath, "Updater.exe");
        // Same exe inspection as RefreshLocalUtilStatus, repeated here so the comparison uses
        // current disk state.
        if (File.Exists(updaterExe))
        {
            updaterExeExist = true;
            try
            {
                var fi = FileVersionInfo.GetVersionInfo(updaterExe);
                updaterVer = ExtractVersion(fi.FileVersion);
            }
            catch
            {
                updaterVer = "";
            }
        }

        // FactoryReset.exe
        string factoryExe = Path.Combine(PathManager.Instance.folderFactoryReset, "FactoryReset.exe");
        if (File.Exists(factoryExe))
        {
            factoryExeExist = true;
            try
            {
                var fi = FileVersionInfo.GetVersionInfo(factoryExe);
                factoryVer = ExtractVersion(fi.FileVersion);
            }
            catch
            {
                factoryVer = "";
            }
        }

        UnityEngine.Debug.Log($"[UtilManager] PC exe status - Updater: {updaterExeExist} v{updaterVer}, FactoryReset: {factoryExeExist} v{factoryVer}");

        // 로컬 bin도 실제 exe 버전으로 갱신
        getUtilInfo["Updater"]["install"] = updaterExeExist;
        if (updaterExeExist)
        {
            getUtilInfo["Updater"]["Ver"] = updaterVer;
        }

        getUtilInfo["FactoryReset"]["install"] = factoryExeExist;
        if (factoryExeExist)
        {
            getUtilInfo["FactoryReset"]["Ver"] = factoryVer;
        }
        // ====== </PC EXE 기반 버전 체크> ======

        // ====== Updater ======
        updaterUrl = getFromServer["Updater"]?["File"]?.ToString();
        string updaterServerVer = getFromServerUpdater?["Ver"]?.ToString() ?? "";

        // exe가 없으면 설치 대상
        if (!updaterExeExist)
        {
            // A missing exe always raises the flag. It is queued only when the server gives both a
            // version and a URL, so the flag can be true with nothing queued.
            Global.Instance.updaterNeedInstall = true;

            // Queues the version the server offers, not the local one.
            if (!string.IsNullOrEmpty(updaterServerVer) && !string.IsNullOrEmpty(updaterUrl))
            {
                AddOrReplaceInstall("Updater", updaterServerVer);
            }
        }
        else if (!string.IsNullOrEmpty(updaterVer) && !string.IsNullOrEmpty(updaterServerVer))
        {
            // Version compares component by component, so "1.2" < "1.10" is true where a plain
            // string comparison would say false. If either version string is empty the comparison
            // is skipped and nothing is queued.
            bool tMis =
                new Version(updaterVer) <
                new Version(updaterServerVer);

            if (tMis)
            {
                Global.Instance.updaterNeedInstall = true;

                // An outdated exe with no server URL raises the flag but is not queued.
                if (!string.IsNullOrEmpty(updaterUrl))
                {
                    AddOrReplaceInstall("Updater", updaterServerVer);
                }
            }
        }

        // ====== FactoryReset ======
        factoryResetUrl = getFromServer["FactoryReset"]?["File"]?.ToString();
        string factoryServerVer = getFromServerFactoryReset?["Ver"]?.ToString() ?? "";

        if (!factoryExeExist)
        {
            Global.Instance.factoryResetNeedInstall = true;

            if (!string.IsNullOrEmpty(factoryServerVer) && !string.IsNullOrEmpty(factoryResetUrl))
            {
                AddOrReplaceInstall("FactoryReset", factoryServerVer);
            }
        }
        else if (!string.IsNullOrEmpty(factoryVer) && !string.IsNullOrEmpty(factoryServerVer))
        {
            bool fMis =
                new Version(factoryVer) <
                new Version(factoryServerVer);

            if (fMis)
            {
                Global.Instance.factoryResetNeedInstall = true;

                if (!string.IsNullOrEmpty(factoryResetUrl))
                {
                    AddOrReplaceInstall("FactoryReset", factoryServerVer);
                }
            }
        }

        // ====== Launcher ======
        launcherUrl = getFromServer["launcher"]?["File"]?.ToString();
        string launcherServerVer = launcher?["Ver"]?.ToString() ?? "";
        // Stored even when empty, so the status text in UtilDownload shows whatever the server
        // sent.
        launcherVer = launcherServerVer;

        // Needs both a version and a URL. The flag and the queue entry are set together here,
        // unlike the utility branches.
        if (!string.IsNullOrEmpty(launcherServerVer) && !string.IsNullOrEmpty(launcherUrl))
        {
            Version n = new Version(launcherServerVer);

            // Example: running "1.0.5" with server "1.1.0" queues the launcher; with equal
            // versions nothing is queued.
            if (new Version(Application.version) < n)
            {
                Global.Instance.launcherNeedInstall = true;
                AddOrReplaceInstall("Launcher", launcherServerVer);
            }
        }

        // ====== Controller (선택) ======
        if (IsControllerSupported() && controller != null)
        {
            // Stays null unless IsControllerSupported returns true.
            controllerUrl = controller["File"]?.ToString();
        }

        // Saves the record corrected from the real exes, whether or not anything was queued.
        FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.Util, getUtilInfo.ToString());
    }

    // =======================
    // 다운로드 코루틴
    // =======================
    public IEnumerator UtilDownload(
        TextMeshProUGUI downloadCount,
        Image downloadLoadingBar,
        TextMeshProUGUI downloadStatus,
        TextMeshProUGUI downloadPercent)
    {
        // Runs listInstallCollection in order: download each item, install utilities, update the
        // record. It stops at the first download that gives up.
        ResetError();

        UnityEngine.Debug.Log($"[UtilDownload] START - Total items: {listInstallCollection.Count}");
        for (int t = 0; t < listInstallCollection.Count; t++)
        {
            UnityEngine.Debug.Log($"[UtilDownload] Item[{t}]: {listInstallCollection[t].name} v{listInstallCollection[t].ver}");
        }

        // The loop reads Count on every pass, so the queue must not change while this coroutine
        // runs.
        for (int i = 0; i < listInstallCollection.Count; i++)
        {
            var item = listInstallCollection[i];
            UnityEngine.Debug.Log($"[UtilDownload] Processing: {item.name}");

            // Passed-in labels replace the serialized fields, because FileDownloadSuccess writes
            // to the fields.
            this.downloadCount = downloadCount;
            this.downloadLoadingBar = downloadLoadingBar;
            this.downloadStatus = downloadStatus;
            this.downloadPercent = downloadPercent;

            // 전체 진행도 UI
            this.downloadCount.text = $"{Global.Instance.nowInstallCount} / {Global.Instance.totalInstallCount}";
            
            // 초기화
            this.downloadLoadingBar.fillAmount = 0f;
            // Each item restarts the bar at zero; the 1 / N text above uses counters kept in
            // Global.
            this.downloadPercent.text = "0%";

            // A missing URL logs a warning and skips the item without raising nowInstallCount.
            string uri = GetUriForName(item.name);
            UnityEngine.Debug.Log($"[UtilDownload] URI for {item.name}: {uri}");
            if (string.IsNullOrEmpty(uri))
            {
                UnityEngine.Debug.LogWarning($"[UtilDownload] URI missing for {item.name}");
                continue;
            }

            // Saved under the name without its version suffix, so a resumed attempt finds the same
            // partial file in foldertemp.
            string fileName = RemoveVersionFromFileName(Path.GetFileName(uri));
            UnityEngine.Debug.Log($"[UtilDownload] FileName: {fileName}");

            string savePath = Path.Combine(PathManager.Instance.foldertemp, fileName);
            UnityEngine.Debug.Log($"[UtilDownload] Save path: {savePath}");

            // Launcher를 제외한 항목은 설치 후 Util bin 정보를 갱신한다.
            bool isUtility = !string.Equals(item.name, "Launcher", StringComparison.OrdinalIgnoreCase);
            // Launcher items are only downloaded here; they do not change getUtilInfo.
            UnityEngine.Debug.Log($"[UtilDownload] isUtility: {isUtility}");

            // These name checks are case-sensitive, unlike GetUriForName and isUtility. An item
            // whose case differs falls to the generic Download_File text.
            if (item.name == "Updater")
            {
                this.downloadStatus.text = string.Format(
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                        "UpdatePage", "Download_Updater"), item.ver);
            }
            else if (item.name == "FactoryReset")
            {
                this.downloadStatus.text = string.Format(
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                        "UpdatePage", "Download_FactoryReset"), item.ver);
            }
            else if (item.name == "Launcher")
            {
                this.downloadStatus.text = string.Format(
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                        "UpdatePage", "Download_Launcher"), launcherVer);
            }
            else if (item.name == "Controller")
            {
                this.downloadStatus.text = string.Format(
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                        "UpdatePage", "Download_Controller"), item.ver);
            }
            else
            {
                this.downloadStatus.text = string.Format(
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                        "UpdatePage", "Download_File"), fileName);
            }

            // The error callback sets this local, and the code after the yield reads it.
            bool downloadFailed = false;
            UnityEngine.Debug.Log($"[UtilDownload] Starting download: {uri}");
            // Waits for the whole retry sequence, including backoff waits, before moving on.
            yield return StartCoroutine(DownloadUtilWithRetry(
                uri,
                savePath,
                fileName,
                (p) =>
                {
                    // Download fills only 0–90% of the bar. For example, a reported 0.7 shows as
                    // 63%; the last 10% is set after install.
                    float progress01 = Mathf.Clamp01(p) * 0.9f; // 다운로드 진행도
                    this.downloadLoadingBar.fillAmount = progress01;
                    this.downloadPercent.text = $"{Mathf.RoundToInt(progress01 * 100f)}%";
                },
                (err) =>
                {
                    UnityEngine.Debug.LogError($"[UtilDownload] Download FAILED: {err}");
                    // 실패 시 처리
                    FileDownloadFail(err);
                    downloadFailed = true;
                    LastError = true;
                    LastErrorMessage = err;
                    this.downloadStatus.text = string.Format(
                        UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                            "UpdatePage", "Download_Failed"), fileName, err);
                },
                (localPath, uwr, fn) =>
                {
                    UnityEngine.Debug.Log($"[UtilDownload] Download SUCCESS: {localPath}");
                    FileDownloadSuccess(localPath, uwr, fn);
                }
            ));

            // On failure the whole run stops. Remaining items are not tried, utilUpdateCompleted
            // stays unset, and UtilDownloadError lets listeners react.
            if (downloadFailed)
            {
                UnityEngine.Debug.LogError($"[UtilDownload] Aborting due to download failure");
                UtilDownloadError?.Invoke();
                yield break;
            }

            // =======================
            // 설치 정보를 Util bin에 저장
            // =======================
            if (isUtility)
            {
                UnityEngine.Debug.Log($"[UtilDownload] Starting install: {item.name}");

                this.downloadStatus.text = string.Format(
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                        "UpdatePage", "Install_File"), GetLocalizedItemName(item.name));

                // The download callback has already started extraction on its own thread, and this
                // coroutine does not wait for it. The bar and success text are set right after the
                // download finishes.
                this.downloadLoadingBar.fillAmount = 1f;
                this.downloadPercent.text = "100%";

                this.downloadStatus.text = string.Format(
                    UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                        "UpdatePage", "Install_Success"), GetLocalizedItemName(item.name));

                UnityEngine.Debug.Log($"[UtilDownload] Install SUCCESS: {item.name}");

                // The recorded version is copied from the server response kept by
                // GetDataFromServer, not read from the extracted exe.
                if (item.name == "Updater")
                {
                    UnityEngine.Debug.Log($"[UtilDownload] Updating bin for Updater");
                    getUtilInfo["Updater"]["Ver"] = getFromServer["Updater"]["Ver"];
                    getUtilInfo["Updater"]["install"] = true;
                }
                else if (item.name == "FactoryReset")
                {
                    UnityEngine.Debug.Log($"[UtilDownload] Updating bin for FactoryReset");
                    getUtilInfo["FactoryReset"]["Ver"] = getFromServer["FactoryReset"]["Ver"];
                    getUtilInfo["FactoryReset"]["install"] = true;
                }
                else if (item.name == "Controller")
                {
                    UnityEngine.Debug.Log($"[UtilDownload] Updating bin for Controller");
                    // The default record has no Controller entry, so one is created before it is
                    // written to.
                    if (getUtilInfo["Controller"] == null)
                    {
                        UnityEngine.Debug.Log($"[UtilDownload] Creating Controller bin entry");
                        getUtilInfo["Controller"] = new JObject(
                            new JProperty("Ver", ""),
                            new JProperty("install", false)
                        );
                    }

                    // Reads the lowercase "controller" key of the server response but writes the
                    // capitalised "Controller" key locally.
                    getUtilInfo["Controller"]["Ver"] = getFromServer["controller"]["Ver"];
                    getUtilInfo["Controller"]["install"] = true;
                }

                // Saved after each utility, so a later failure does not lose earlier installs from
                // the record.
                FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.Util, getUtilInfo.ToString());
                UnityEngine.Debug.Log($"[UtilDownload] Bin saved");
            }
            else
            {
                // The launcher gets a full bar without any record change.
                this.downloadLoadingBar.fillAmount = 1f;
                this.downloadPercent.text = "100%";
            }

            // Sent for every finished item, the launcher included, with the queued version.
            CALLEMEXLog.Instance.SendToLogDB($"{item.name} Install. Ver : {item.ver}");
            yield return new WaitForSeconds(1f);

            // Raised only for items that got this far; skipped items and a failed item do not
            // count.
            Global.Instance.nowInstallCount++;
            UnityEngine.Debug.Log($"[UtilDownload] Completed: {item.name}, nowInstallCount: {Global.Instance.nowInstallCount}");
        }

        UnityEngine.Debug.Log($"[UtilDownload] ALL DONE");
        // Found in the scene if it was not assigned, then flagged so the update page knows every
        // item ran without a failed download.
        if (updatePage == null)
        {
            updatePage = FindObjectOfType<UpdatePage>();
        }
        updatePage.utilUpdateCompleted = true;
    }

    /// <summary>
    /// Download-success callback. It sets the install text for utilities and starts extraction; a
    /// launcher file returns before InstallFiles.
    /// </summary>
    private void FileDownloadSuccess(string path, UnityWebRequest webRequest, string fileName)
    {
        // Matching is on the saved file name and is case-sensitive; "launcher" is checked in
        // lowercase.
        if (fileName.Contains("Updater"))
        {
            downloadStatus.text =
                UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                    "UpdatePage", "Install_Updater");
        }
        else if (fileName.Contains("FactoryReset"))
        {
            downloadStatus.text =
                UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
                    "UpdatePage", "Install_FactoryReset");
        }
        else if (fileName.Contains("launcher"))
        {
            // The launcher file stays in the temp folder as downloaded.
            return;
        }

        // Any other name, including one matching none of the checks, goes to extraction.
        InstallFiles(path);
    }

    /// <summary>
    /// Error callback hook; it only logs. The caller sets the error state and status text itself.
    /// </summary>
    private void FileDownloadFail(string value)
    {
        UnityEngine.Debug.Log("Load error");
    }

    /// <summary>
    /// Extraction is the only install step for a utility.
    /// </summary>
    private void InstallFiles(string filePath)
    {
        StartUnzip(filePath);
    }

    /// <summary>
    /// Runs the extraction on a new thread so the main thread is not blocked. The method returns at
    /// once, and the result of UnzipFileInBackground is not collected.
    /// </summary>
    public void StartUnzip(string file)
    {
        // The lambda captures file, so each thread extracts the path it was started with.
        unzipThread = new Thread(() => UnzipFileInBackground(file));
        unzipThread.Start();
    }

    /// <summary>
    /// Extracts a zip next to itself, replaces the target folder with the result and deletes the
    /// zip. Returns false and logs on any exception.
    /// </summary>
    public bool UnzipFileInBackground(string file)
    {
        try
        {
            string filePath = file;
            // Every ".zip" in the path is removed, not only a trailing one. For example,
            // "temp/Updater.zip" extracts to "temp/Updater".
            string outputPath = file.Replace(".zip", "");

            // launcher 파일은 압축 해제하지 않는다
            if (!file.Contains("launcher"))
            {
                // CreateEmptyDirectories keeps empty folders from the archive, and
                // RestoreDateTimeOnExtract keeps the archive timestamps.
                FastZip fz = new FastZip();
                fz.CreateEmptyDirectories = true;
                fz.RestoreDateTimeOnExtract = true;
                fz.ExtractZip(filePath, outputPath, null);

                // Any file whose base name does not contain "Updater" goes to the FactoryReset
                // folder.
                string tOut = Path.GetFileNameWithoutExtension(filePath).Contains("Updater")
                    ? PathManager.Instance.folderUpdatePath
                    : PathManager.Instance.folderFactoryReset;

                // Directory.Move fails if the target exists, so the old install is deleted first,
                // recursively.
                if (Directory.Exists(tOut))
                {
                    Directory.Delete(tOut, true);
                }

                // The move happens after the delete. An exception in between leaves the target
                // folder missing and is caught below.
                Directory.Move(outputPath, tOut);
                File.Delete(filePath);
            }

            // Reached only when no step threw; a launcher file reaches it without extracting
            // anything.
            isThreadFinished = true;
            return true;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(e.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns false, so GetDataFromServer never sets controllerUrl.
    /// </summary>
    private bool IsControllerSupported()
    {
        // 항상 false로 두어 별도의 Controller 다운로드/설치 로직은 사용하지 않는다.
        return false;
    }

    // =======================
    // 안전한 버전 문자열 파서
    // =======================
    private string ExtractVersion(string raw)
    {
        // Null or empty input gives "", which GetDataFromServer treats as "version unknown" and
        // does not compare.
        if (string.IsNullOrEmpty(raw))
        {
            return "";
        }

        var sb = new System.Text.StringBuilder();
        foreach (var ch in raw)
        {
            if (char.IsDigit(ch) || ch == '.')
            {
                sb.Append(ch);
            }
            else
            {
                // Stops at the first other character, so digits after a space or letter are
                // dropped.
                break;
            }
        }
        // A trailing dot is cut, so "1.2." gives "1.2", which new Version can parse.
        return sb.ToString().TrimEnd('.');
    }

    // 항목 이름(Updater/FactoryReset/Launcher/Controller)을 현재 언어에 맞춰 표시하기 위한 헬퍼
    private string GetLocalizedItemName(string itemName)
    {
        // Looks up the key "Name_" plus the raw item name in the UpdatePage table, so each queued
        // name needs a matching entry.
        return UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString(
            "UpdatePage", "Name_" + itemName);
    }

    // ============ 다운로드 재시도 ============
    // UnityWebRequest + DownloadHandlerFile(append=true) + HTTP Range를 사용하여
    // 다운로드 실패 시 기존 파일에서 이어받기.
    private IEnumerator DownloadUtilWithRetry(
        string uri,
        string localPath,
        string fileName,
        Action<float> onProgress,
        Action<string> onError,
        Action<string, UnityWebRequest, string> onComplete)
    {
        // Claims fileName before any network work. A second call for the same name returns without
        // calling onError or onComplete.
        lock (_downloadLock)
        {
            if (_downloadingFiles.Contains(fileName))
            {
                UnityEngine.Debug.LogWarning($"[UtilManager] Already downloading: {fileName}");
                yield break;
            }
            _downloadingFiles.Add(fileName);
        }

        // resumeAttempt counts every attempt that did not end in success; when it reaches
        // MaxResumeAttempts the loop ends.
        bool success = false;
        int resumeAttempt = 0;

        // A partial file left from an earlier run is resumed from its current length on the first
        // attempt.
        long downloadedBytes = 0;
        if (File.Exists(localPath))
        {
            downloadedBytes = new FileInfo(localPath).Length;
        }

        while (!success && resumeAttempt < MaxResumeAttempts)
        {
            // Each attempt appends only when bytes are already on disk; after a delete,
            // downloadedBytes is 0 and the file is rewritten from the start.
            bool appendMode = downloadedBytes > 0;
            var req = UnityWebRequest.Get(uri);

            if (appendMode)
            {
                // Asks for the rest of the file, for example "bytes=2096-" when 2096 bytes are
                // already saved.
                req.SetRequestHeader("Range", $"bytes={downloadedBytes}-");
                UnityEngine.Debug.Log($"[UtilManager] Resume from byte {downloadedBytes}: {fileName}");
            }

            // removeFileOnAbort false keeps partial data after an abort or error, so the next
            // attempt can resume from it.
            req.downloadHandler = new DownloadHandlerFile(localPath, appendMode) { removeFileOnAbort = false };
            req.SendWebRequest();

            // Per-attempt state: stall timer, last seen progress, the total size from the headers
            // and the reason this attempt ended.
            float stallStartTime = -1f;
            float lastProgress = -1f;
            long totalBytes = 0;
            bool stalled = false;
            bool headerParsed = false;
            bool resumeInvalid = false;

            // Grace time is summed from frame deltas, while the stall window below uses real time.
            float elapsedTime = 0f;
            while (!req.isDone)
            {
                elapsedTime += Time.deltaTime;

                float p = req.downloadProgress;

                // Grace Period: 초기 5초 동안은 stall 체크 무시
                if (elapsedTime > InitialGracePeriod)
                {
                    // stall 감지
                    if (p <= lastProgress && lastProgress >= 0f)
                    {
                        // The first flat frame starts the timer. Only 90 s without any rise in
                        // progress aborts the attempt.
                        if (stallStartTime < 0f) stallStartTime = Time.realtimeSinceStartup;
                        else if (Time.realtimeSinceStartup - stallStartTime > StallTimeoutSeconds)
                        {
                            UnityEngine.Debug.LogWarning($"[UtilManager] Download stalled: {fileName}");
                            stalled = true;
                            req.Abort();
                            break;
                        }
                    }
                    else
                    {
                        // Any rise in progress resets the stall timer.
                        stallStartTime = -1f;
                        lastProgress = p;
                    }
                }
                else
                {
                    // During grace, progress is only tracked, so checks start from the last grace
                    // value.
                    lastProgress = p;
                }

                // 헤더 파싱 (총 파일 크기)
                if (!headerParsed && req.GetResponseHeaders() != null)
                {
                    // Resume 요청(appendMode)인데 서버가 200 OK (전체 파일) 를 보낸 경우
                    // -> 기존 파일에 이어붙이면 파일이 깨짐. 따라서 중단하고 처음부터 다시 시작해야 함.
                    if (appendMode && req.responseCode == 200)
                    {
                        // A 200 reply to a Range request means the whole file is coming. Appending
                        // it to the partial file would corrupt it, so this attempt is dropped.
                        UnityEngine.Debug.LogWarning($"[UtilManager] Resume requested but server returned 200 (Range not supported): {fileName}. Restarting from scratch.");
                        resumeInvalid = true;
                        req.Abort();
                        break;
                    }

                    // Content-Range: bytes 2096-3455/3456 -> 3456
                    string cr = req.GetResponseHeader("Content-Range");
                    // Content-Range gives the full size after the slash. For example, "bytes
                    // 2096-3455/3456" gives 3456.
                    if (!string.IsNullOrEmpty(cr))
                    {
                        // A missing slash or a non-numeric total, such as "*", leaves totalBytes
                        // at 0, which turns off the size check.
                        int slash = cr.LastIndexOf('/');
                        if (slash > 0 && long.TryParse(cr.Substring(slash + 1), out long parsed))
                        {
                            totalBytes = parsed;
                        }
                    }
                    else
                    {
                        // Without Content-Range, Content-Length is the body size. On a resume that
                        // is only the rest of the file, so already-saved bytes are added: 2096 +
                        // 1360 = 3456.
                        string cl = req.GetResponseHeader("Content-Length");
                        if (!string.IsNullOrEmpty(cl) && long.TryParse(cl, out long clParsed))
                        {
                            // Parsed once per attempt; headerParsed stops repeated parsing on
                            // later frames.
                            totalBytes = appendMode ? downloadedBytes + clParsed : clParsed;
                        }
                    }
                    headerParsed = true;
                }

                // downloadProgress covers only this request's body, so on a resume it is mapped
                // onto the whole file. For example, 400 saved of 1000 with p = 0.5 gives (400 +
                // 300) / 1000 = 0.7.
                float communicatedProgress = totalBytes > 0 && downloadedBytes > 0
                    ? (float)(downloadedBytes + (long)(p * (totalBytes - downloadedBytes))) / totalBytes
                    : p;

                onProgress?.Invoke(communicatedProgress);
                yield return null;
            }

            // Deletes the partial file and counts one attempt; the next request asks for the whole
            // file without Range.
            if (resumeInvalid)
            {
                // 서버가 Range를 무시함. 불완전한 파일(기존 로컬 데이터 포함) 삭제 후 0 byte부터 재시도
                try { if (File.Exists(localPath)) File.Delete(localPath); } catch { }
                // Zero bytes also switches the next DownloadHandlerFile to overwrite instead of
                // append.
                downloadedBytes = 0;
                totalBytes = 0;
                // 루프 횟수는 1 소모하지만, downloadedBytes=0 이므로 다음은 전체 다운로드로 진행됨.
                resumeAttempt++;
                UnityEngine.Debug.Log($"[UtilManager] Deleted partial file, restarting download: {fileName}");
                
                // No wait after the last attempt; the loop ends and reports failure.
                if (resumeAttempt < MaxResumeAttempts)
                {
                    yield return new WaitForSeconds(CalcUtilBackoffSeconds(resumeAttempt));
                }
            }
            else if (!stalled && req.result == UnityWebRequest.Result.Success)
            {
                // [CHECK 4] 총 파일 크기와 실제 파일 크기 일치 검증
                if (totalBytes > 0)
                {
                    // A missing file counts as 0 bytes, which never matches a positive expected
                    // size.
                    long actualFileSize = File.Exists(localPath) ? new FileInfo(localPath).Length : 0;
                    // Any difference means a broken append or a cut-off body. The file is deleted
                    // and the next attempt starts from zero rather than resuming.
                    if (actualFileSize != totalBytes)
                    {
                        UnityEngine.Debug.LogWarning($"[UtilManager] File size mismatch for {fileName}: expected {totalBytes}, actual {actualFileSize}. Deleting and retrying...");
                        try { File.Delete(localPath); } catch { }
                        downloadedBytes = 0;
                        totalBytes = 0;
                        resumeAttempt++;
                        if (resumeAttempt < MaxResumeAttempts)
                        {
                            yield return new WaitForSeconds(CalcUtilBackoffSeconds(resumeAttempt));
                        }
                        continue;
                    }
                }

                // [CHECK 3] ZIP 파일 내부 무결성 검증
                string validationError;
                // The check is done by FileUtils.ValidateDownloadedFile. When it reports failure,
                // the file is deleted and fetched again in full, using one attempt.
                if (!FileUtils.ValidateDownloadedFile(localPath, out validationError))
                {
                    UnityEngine.Debug.LogWarning($"[UtilManager] ZIP validation failed for {fileName}: {validationError}. Deleting and retrying...");
                    try { File.Delete(localPath); } catch { }
                    downloadedBytes = 0;
                    totalBytes = 0;
                    resumeAttempt++;
                    if (resumeAttempt < MaxResumeAttempts)
                    {
                        yield return new WaitForSeconds(CalcUtilBackoffSeconds(resumeAttempt));
                    }
                    continue;
                }

                // 모든 검증 통과
                success = true;
                UnityEngine.Debug.Log($"[UtilManager] Download complete (size OK, ZIP OK): {fileName}");
                // Called only after the size and validation checks pass; it starts the install
                // through FileDownloadSuccess.
                onComplete?.Invoke(localPath, req, fileName);
            }
            else
            {
                // 이어받기 오프셋 업데이트 (재시도를 위해)
                if (File.Exists(localPath))
                {
                    // Network errors and stalls keep the partial data, so the next attempt resumes
                    // from the file's current length.
                    downloadedBytes = new FileInfo(localPath).Length;
                }

                resumeAttempt++;
                // A stall is reported as "stalled" because the aborted request's own error text
                // would not say why it stopped.
                string reason = stalled ? "stalled" : req.error;
                UnityEngine.Debug.LogWarning($"[UtilManager] Attempt {resumeAttempt}/{MaxResumeAttempts} failed ({reason}), downloaded so far: {downloadedBytes} bytes");

                if (resumeAttempt < MaxResumeAttempts)
                {
                    float backoff = CalcUtilBackoffSeconds(resumeAttempt);
                    UnityEngine.Debug.Log($"[UtilManager] Waiting {backoff:F1}s before retry...");
                    yield return new WaitForSeconds(backoff);
                }
            }
        }

        // Reached after MaxResumeAttempts failed attempts. It logs locally and remotely, then
        // hands the message to onError.
        if (!success)
        {
            string err = $"Download failed after {MaxResumeAttempts} attempts: {fileName}";
            UnityEngine.Debug.LogError($"[UtilManager] {err}");
            CALLEMEXLog.Instance.SendToLogDB($"Util Download Failed. File : {fileName}");
            onError?.Invoke(err);
        }

        // Always releases the name at the end, so a later call for the same file can start again.
        lock (_downloadLock)
        {
            _downloadingFiles.Remove(fileName);
        }
    }

    // [Backoff] 2s → 4s → 5s(max), 0~250ms jitter 포함
    private float CalcUtilBackoffSeconds(int attempt)
    {
        // Grows with the attempt number: attempt 1 gives 2 s, attempt 2 gives 4 s, attempt 3 gives
        // 8 s.
        float progressive = Mathf.Pow(2f, attempt);
        // Random extra delay between 0 and 0.25 s, so several clients do not retry at the same
        // moment.
        float jitter = UnityEngine.Random.Range(0f, JitterSeconds);
        // The cap applies after the jitter, so from attempt 3 on every wait is exactly 5 s;
        // attempt 1 waits between 2 and 2.25 s.
        return Mathf.Min(BaseBackoffSeconds * progressive + jitter, MaxBackoffSeconds);
    }
}
