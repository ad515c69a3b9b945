/*
 * Runs the launcher's content lifecycle as a singleton Unity component: finding what needs buying,
 * installing or updating, downloading, installing, launching, deleting, and building the
 * CommandPost list. Downloads come back from Downloader, then go to Installer's queue and, on
 * success, into BinManager's record. Install results arrive either as ContentEvents or as the
 * Android result string handled in HandleAndroidInstallResult, which also updates the content
 * flags. Shared state is DataManager.MergeContents, the ordered pending set of content codes, and
 * the selected detail content with its master/slave pair, which gates every detail-page progress
 * message. Updater and FactoryReset start an external executable and then kill this process.
 */
using Ionic.Zip;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>
/// Inherits EnqueueJob from JobQueueRunner. DownloadContent and DownloadMasterSlave use it to hand
/// their download coroutines to that queue instead of starting them directly.
/// </summary>
public class ContentsManager : JobQueueRunner
{
    /// <summary>
    /// Set by the first instance's Awake; a later instance destroys its own GameObject and leaves
    /// this unchanged.
    /// </summary>
    public static ContentsManager Instance { get; private set; }

    public ContentsDataManager DataManager { get; private set; }
    public ContentsThumbnailLoader ThumbnailLoader { get; private set; }
    public ContentsInstaller Installer { get; private set; }
    public ContentsDownloader Downloader { get; private set; }
    public PackageBinManager BinManager { get; private set; }
    public ContentsMerger Merger { get; private set; }
    public ContentsUploader Uploader { get; private set; }
    /// <summary>
    /// Unlike the other helpers, this has a public setter, so code outside this class may replace
    /// the plugin component that Awake adds.
    /// </summary>
    public AndroidPluginManager AndroidPlugin { get; set; }

    // Display list for the CommandPost: slave contents are hidden behind their
    // master, so the CommandPost shows one entry per content.
    public List<ContentsDataManager.ContentsInfo> listCommandPostShow { get; private set; }

    // Event/Action declarations
    public event System.Action OnPendingListChanged;
    // Contents-install error state. Set before a failure exit;
    // ResetError() starts a fresh run.
    public bool LastError { get; private set; }
    /// <summary>
    /// Holds a short "Download failed / Install timeout / Install failed: &lt;name&gt;" text naming
    /// the content that stopped the batch run.
    /// </summary>
    public string LastErrorMessage { get; private set; }
    /// <summary>
    /// Called at the top of SelectContentsDownloadAndUpdate, so LastError only ever reflects the
    /// most recent batch run.
    /// </summary>
    public void ResetError()
    {
        LastError = false;
        LastErrorMessage = null;
    }
    /// <summary>
    /// Carries either the "now / total" counter text (batch run) or a bare content name
    /// (ContentsDownload), so listeners receive both formats.
    /// </summary>
    public event Action<string> ContentDownloadCount;
    public event Action<string> ContentDownloadStatus;
    public event Action<float> ContentDownloadPercent;
    public event Action<string> ContentDownloadPercentText;
    public event Action ContentDownloadDonwloadError;
    public event System.Action<string> ContentsDetailsEvent;
    public event System.Action ThumnbnailLoadEvent;
    public event System.Action<ContentsDataManager.ContentsInfo> CommandPostUpdateEvent;

    /// <summary>
    /// pendingList keeps codes in the order MarkPending added them, and pendingNodes maps each code
    /// to its node for direct removal and membership checks; the two must always be changed
    /// together.
    /// </summary>
    readonly LinkedList<string> pendingList = new();
    readonly Dictionary<string, LinkedListNode<string>> pendingNodes = new();
    /// <summary>
    /// Content shown on the detail page; every ContentsDetailsEvent progress, error or START
    /// message is sent only when its content code matches this selection.
    /// </summary>
    public ContentsDataManager.ContentsInfo contentsDetailSelect;
    public ContentsDataManager.ContentsInfo currentMaster;
    public ContentsDataManager.ContentsInfo currentSlave;
    /// <summary>
    /// Set by UpdaterRun or FactoryReset and never cleared, so at most one of them starts per
    /// process lifetime.
    /// </summary>
    bool _isExiting;
    /// <summary>
    /// Becomes true only when AllContentsThumbnailLoad has drained its queue and every started load
    /// has called back.
    /// </summary>
    public bool isLoadingComplete;

    // Utility packages (Updater / FactoryReset / controller) are not CommandPost
    // contents. The Android install callback must NOT treat them as a failure nor
    // look them up in MergeContents.
    static readonly HashSet<string> UtilityBaseNames =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "Updater", "FactoryReset", "controller" };

    /// <summary>
    /// Creates the plain helpers with new and adds the Installer and AndroidPluginManager as
    /// components on this GameObject, so those two share its lifetime.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DataManager = new ContentsDataManager();
            ThumbnailLoader = new ContentsThumbnailLoader();
            Installer = gameObject.AddComponent<ContentsInstaller>();
            Downloader = new ContentsDownloader();
            BinManager = new PackageBinManager();
            Merger = new ContentsMerger();
            Uploader = new ContentsUploader();
            AndroidPlugin = gameObject.AddComponent<AndroidPluginManager>();
        }
        else
        {
            // A duplicate manager removes itself; its own Instance-related fields stay unset.
            Destroy(gameObject);
        }

        // Runs on every instance, including a duplicate being destroyed, so listCommandPostShow is
        // never null on a live manager.
        listCommandPostShow = new List<ContentsDataManager.ContentsInfo>();
    }

    // Android 설치 결과 수신용
    public void ApkDownloadComplete(string msg)
    {
        Debug.Log("ContentsManager Success : " + msg);

        // 구 버전 감지용 패키지 설치 여부 체크
        if (msg.Contains("com.fentador.launcher_old"))
        {
            return;
        }

        // Everything not filtered above, including empty strings, goes to
        // HandleAndroidInstallResult, which does its own format checks.
        HandleAndroidInstallResult(msg);
    }

    /// <summary>
    /// Rebuilds the CommandPost list from a merge result. A null list is ignored, and an empty list
    /// is ignored while a previous list exists. Names containing "(MASTER)" get isMaster set, and
    /// every "(SLAVE)" entry is left out, even one without a master. Example: [A (MASTER), A
    /// (SLAVE), B] shows A (MASTER) and B.
    /// </summary>
    public void OnContentsMerged(List<ContentsDataManager.ContentsInfo> merged)
    {
        if (merged == null)
        {
            Debug.LogWarning("[ContentsManager] OnContentsMerged skipped - merged list is null.");
            return;
        }

        // Keep previous UI list when merge result is empty (avoid wiping CommandPost).
        if (merged.Count == 0 && listCommandPostShow != null && listCommandPostShow.Count > 0)
        {
            Debug.LogWarning("[ContentsManager] OnContentsMerged skipped - empty merged list. Keep previous CommandPost list.");
            return;
        }

        for (int i = 0; i < merged.Count; i++)
        {
            var c = merged[i];
            if (c != null && !string.IsNullOrEmpty(c.contentName) && c.contentName.Contains("(MASTER)"))
            {
                c.isMaster = true;
            }
        }

        // Cleared only after both skip checks, so a rejected merge leaves the old list on screen.
        listCommandPostShow.Clear();
        for (int i = 0; i < merged.Count; i++)
        {
            var c = merged[i];
            if (c == null)
                continue;

            string name = c.contentName;
            if (string.IsNullOrEmpty(name))
                continue;

            if (name.Contains("(SLAVE)"))
                continue;

            listCommandPostShow.Add(c);
        }

        // Raises the update with null instead of a single content, since the whole list changed.
        ContentEvents.RaiseContentUpdated(null);
    }

    /// <summary>
    /// Builds the list of contents to fetch. Registered devices get every purchased content that
    /// needs an update or an install. Unregistered devices get only free or freeService contents
    /// that need install, and update needs are ignored.
    /// </summary>
    public List<ContentsDataManager.ContentsInfo> CheckInfoDownloadContents()
    {
        var checkInfos = new List<ContentsDataManager.ContentsInfo>();

        if (Global.Instance.CheckRegistration == "Success")
        {
            foreach (var allContentInfo in DataManager.MergeContents)
            {
                //구매하지 않은 콘텐츠는 업데이트 목록에서 제외
                if (allContentInfo.needBuy)
                    continue;

                //업데이트가 필요한 콘텐츠는 설치 정보를 갱신
                if (allContentInfo.needUpdate)
                {
                    // Looks up the server entry by contentCode and copies its version onto the
                    // MergeContents entry itself, so the shared object's contentVer changes as a
                    // side effect; if there is no match or no version, the old one stays.
                    var fullContentInfo = DataManager.AllContents.FirstOrDefault(x => x.contentCode == allContentInfo.contentCode);

                    if (fullContentInfo != null)
                    {
                        if (!string.IsNullOrEmpty(fullContentInfo.contentVer))
                            allContentInfo.contentVer = fullContentInfo.contentVer;
                    }

                    checkInfos.Add(allContentInfo);
                }
                else if (allContentInfo.needInstall)
                {
                    checkInfos.Add(allContentInfo);
                }
            }

        }
        else
        {
            checkInfos.AddRange(DataManager.MergeContents
                .Where(x => !x.needBuy && x.needInstall && (x.contentType == ContentsDataManager.ContentType.free || x.contentType == ContentsDataManager.ContentType.freeService)));
        }

        return checkInfos;
    }

    public bool CheckDownload(ContentsDataManager.ContentsInfo info)
    {
        return Downloader.IsDownloading(info);
    }

    // 큐(Pending) 관리 메서드
    public void MarkPending(string contentCode)
    {
        // A code already pending is ignored, and OnPendingListChanged fires only when the set
        // really changes.
        if (!pendingNodes.ContainsKey(contentCode))
        {
            var node = pendingList.AddLast(contentCode);
            pendingNodes[contentCode] = node;
            OnPendingListChanged?.Invoke(); // Grid 갱신 이벤트
        }
    }

    /// <summary>
    /// Unknown codes are a no-op and raise no event.
    /// </summary>
    public void UnmarkPending(string contentCode)
    {
        if (pendingNodes.TryGetValue(contentCode, out var node))
        {
            pendingList.Remove(node);
            pendingNodes.Remove(contentCode);
            OnPendingListChanged?.Invoke();
        }
    }

    public bool IsPending(string contentCode)
    {
        return pendingNodes.ContainsKey(contentCode);
    }

    /// <summary>
    /// Returns the 0-based position in the queue order, or -1 when the code is not pending.
    /// Example: with pending [A, B, C], C returns 2 and D returns -1. The walk is linear in the
    /// number of pending codes.
    /// </summary>
    public int GetRemainingCount(string contentCode)
    {
        if (!pendingNodes.ContainsKey(contentCode)) return -1;
        int index = 0;
        var node = pendingList.First;
        while (node != null)
        {
            if (node.Value == contentCode) return index;
            index++;
            node = node.Next;
        }
        return -1;
    }

    /// <summary>
    /// Matches by contentName rather than code and clears needBuy on every MergeContents entry with
    /// that name.
    /// </summary>
    public void UpdateBuyContents(ContentsDataManager.ContentsInfo contentInfo)
    {
        for (int i = 0; i < DataManager.MergeContents.Count; i++)
        {
            if (contentInfo.contentName == DataManager.MergeContents[i].contentName)
            {
                DataManager.MergeContents[i].needBuy = false;
            }
        }
    }

    /// <summary>
    /// Downloads one content and, only if no error was reported and a local path came back,
    /// enqueues it for install. It then records it in the bin and notifies the CommandPost, both
    /// before the install itself has finished.
    /// </summary>
    public IEnumerator ContentsDownload(ContentsDataManager.ContentsInfo info)
    {
        bool hasError = false;
        string downloadedPath = null;

        // 다운로드 실행
        yield return StartCoroutine(
            Downloader.Download(
                info,
                onProgress: (progress, inf) =>
                {
                    ContentDownloadPercent?.Invoke(progress);
                    // Progress arrives as 0..1 and is shown truncated: 0.678 gives "67%".
                    ContentDownloadPercentText?.Invoke($"{(int)(progress * 100)}%");
                },
                onError: (err) =>
                {
                    hasError = true;
                    ContentDownloadStatus?.Invoke(err);
                },
                onComplete: (localPath, uwr, inf) =>
                {
                    downloadedPath = localPath;
                    ContentDownloadCount?.Invoke(info.contentName);
                }
            )
        );
        // 오류가 있거나 경로가 없으면 중단
        if (hasError || string.IsNullOrEmpty(downloadedPath))
            yield break;

        // 설치 큐에 넣기
        Installer.Enqueue(info);

        // The bin entry is written right after the install is queued, not on install success as in
        // the batch routine.
        BinManager.UpsertEntry(info);
        CommandPostUpdateEvent?.Invoke(info);

    }

    // contents already offine model present. but not in merged contents.So we need to update bin info.
    public void ModifiedPackageBinInfo(ContentsDataManager.ContentsInfo info)
    {
        BinManager.ModifiedOfflineBinInfo(info);
    }

    /// <summary>
    /// Recomputes flags from the installed record: a content needs install when its code is absent,
    /// and needs buying only when it is paid and absent. Example: paid P not installed gives
    /// needInstall and needBuy true; free F not installed gives needInstall true and needBuy false.
    /// It finishes within its first step.
    /// </summary>
    public IEnumerator ContentsInstallSearch()
    {
        var installedContents = BinManager.LoadInstalledContents();
        var installedCodes = new HashSet<string>(
            installedContents.Select(i => i.contentCode)
        );

        foreach (var content in DataManager.MergeContents)
        {
            // Matching is by contentCode, via a set built from LoadInstalledContents, so
            // duplicates in that record make no difference.
            content.needInstall = !installedCodes.Contains(content.contentCode);
            if (content.contentType == ContentsDataManager.ContentType.paid)
            {
                content.needBuy = !installedCodes.Contains(content.contentCode);
            }
            else
            {
                content.needBuy = false;
            }
        }
        yield break;
    }

    /// <summary>
    /// Narrows MergeContents to the names listed in the config's OfflinePackage array. It matches
    /// on contentName, not code, and also removes the bin entry of each dropped content. With no
    /// such array, nothing changes.
    /// </summary>
    public IEnumerator ContentsInstallSearchOffline()
    {
        JArray listOffline = ConfigManager.Instance.atsJObject?["OfflinePackage"] as JArray;
        if (listOffline == null)
            yield break;

        // Array items that are not objects, or have no "name", are skipped, so they cannot keep
        // any content.
        var offlineNames = new HashSet<string>(
            listOffline.OfType<JObject>()
                       .Select(o => o["name"]?.ToString())
                       .Where(n => !string.IsNullOrEmpty(n))
        );

        // This is the same list object as DataManager.MergeContents, so removals below change the
        // shared list directly.
        var mergeContents = DataManager.MergeContents;

        // 뒤에서부터 돌며 오프라인 명단에 없는 항목만 제거
        for (int i = mergeContents.Count - 1; i >= 0; i--)
        {
            var content = mergeContents[i];
            if (!offlineNames.Contains(content.contentName))
            {
                // Iterating from the end means RemoveAt never shifts an index not yet visited.
                BinManager.RemoveEntry(content.contentName);
                mergeContents.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Builds the CommandPost list from MergeContents. It marks "(MASTER)" entries, collects their
    /// base names, and keeps every entry except a slave whose base name has a master. Example: "X
    /// (MASTER)", "X (SLAVE)", "Y (SLAVE)" gives X (MASTER) and Y (SLAVE). Unlike OnContentsMerged,
    /// it keeps a slave that has no master.
    /// </summary>
    public IEnumerator SetCommandPostContents()
    {
        listCommandPostShow.Clear();

        // Step 1: Master content Check
        for (int i = 0; i < DataManager.MergeContents.Count; i++)
        {
            if (DataManager.MergeContents[i].contentName.Contains("(MASTER)"))
            {
                DataManager.MergeContents[i].isMaster = true;
            }
        }

        // Step 2: Master name extraction
        var masterNames = new HashSet<string>(
            DataManager.MergeContents
                .Where(info => info.contentName.Contains("(MASTER)"))
                .Select(info => info.contentName.Replace("(MASTER)", "").Trim())
        );

        // Step 3: extract master only and not in Master name List remove.
        listCommandPostShow = DataManager.MergeContents
            .Where(info =>
            {
                // The base name is the slave name with "(SLAVE)" removed and trimmed, and it must
                // equal the master name trimmed the same way.
                if (info.contentName.Contains("(SLAVE)"))
                {
                    var baseName = info.contentName.Replace("(SLAVE)", "").Trim();
                    return !masterNames.Contains(baseName);  // Master 없을때만 슬레이브 허용
                }
                return true; // 일반 콘텐츠는 모두 포함
            })
            .ToList();

        yield break;
    }

    /// <summary>
    /// Loads thumbnails with at most three running at once, checking every frame. Example: seven
    /// items start three, and each callback frees a slot for the next. An empty list completes at
    /// once. Completion, and so isLoadingComplete and ThumnbnailLoadEvent, depends on every load
    /// invoking its callback.
    /// </summary>
    public IEnumerator AllContentsThumbnailLoad(List<ContentsDataManager.ContentsInfo> list = null)
    {
        // List selection If there is no input, MergeContents uses it as it is.
        var targets = list ?? Instance.DataManager.MergeContents;
        int maxConcurrent = 3;
        int running = 0;

        var queue = new Queue<ContentsDataManager.ContentsInfo>(targets);

        while (queue.Count > 0 || running > 0)
        {
            while (running < maxConcurrent && queue.Count > 0)
            {
                var info = queue.Dequeue();
                // The counter is raised before starting the load and lowered only inside its
                // callback, so it counts loads that have not called back yet.
                running++;

                // Started on Instance, and the closure captures this iteration's info, so each
                // callback notifies the CommandPost for its own content.
                Instance.StartCoroutine(ThumbnailLoader.LoadThumbnail(info, (sprite) =>
                {
                    CommandPostUpdateEvent?.Invoke(info);
                    running--;
                }));
            }
            yield return null; // 다음 프레임까지 대기
        }

        isLoadingComplete = true;
        ThumnbnailLoadEvent?.Invoke();
    }

    /// <summary>
    /// Disconnects the serial link and records history before the launch routine starts, so both
    /// happen even if the launch then fails.
    /// </summary>
    public void ContentsStart(ContentsDataManager.ContentsInfo info)
    {
        SerialManager.Instance.Disconnect();
        LogManager.WriteLog("Content Start : " + info.contentName);
        ContentHistory.Record(info.contentCode, info.contentName); // 최근 실행 콘텐츠
        StartCoroutine(ContentsStartRoutine(info));
    }

    // Timeout until the content window is open. Covers both a launch failure
    // (Installer.LaunchFailed) and a window that never opens.
    const float LaunchTimeout = 60f;
    /// <summary>
    /// After an exit is first seen, the loading screen stays up this much longer before the wait
    /// ends.
    /// </summary>
    const float ExitGrace = 0.5f;
    /// <summary>
    /// Window and exit checks run at most once per 0.2 s, even if the loading predicate is called
    /// every frame.
    /// </summary>
    const float PollInterval = 0.2f;
    const float AndroidLaunchLoading = 5f;

    /// <summary>
    /// Launch happens in two phases. First it waits up to LaunchTimeout for the content window or a
    /// LaunchFailed flag. If the window appeared, it then waits with no limit until the content
    /// exits, plus ExitGrace. ready is written inside the first predicate, so it is read only after
    /// that wait has finished.
    /// </summary>
    IEnumerator ContentsStartRoutine(ContentsDataManager.ContentsInfo info)
    {
        // Cleared before the delayed launch starts, so both predicates below see only this
        // launch's state.
        Installer.ResetLaunchState();

        // 콘텐츠 창 감지 — 창이 뜨면 즉시 로딩을 끈다.
        StartCoroutine(Installer.LaunchAfterDelay(info, 0.5f));

        bool ready = false;
        float startedAt = Time.realtimeSinceStartup;
        float nextPoll = 0f;
        var loadingRoutine = StartCoroutine(Global.Instance.ShowLoadingUntil(() =>
        {
            // Between polls the predicate returns false without checking, which spaces Installer
            // queries PollInterval apart.
            if (Time.realtimeSinceStartup < nextPoll) return false;
            nextPoll = Time.realtimeSinceStartup + PollInterval;
            ready = Installer.IsContentWindowReady();
            return ready || Installer.LaunchFailed;
        }, LaunchTimeout));
        yield return loadingRoutine;

        // ready stays false both for an explicit launch failure and for a timeout; the message
        // below tells them apart.
        if (!ready)
        {
            // Window never appeared. Distinguish an explicit launch failure
            // from a plain timeout.
            string reason = Installer.LaunchFailed
                ? "실행 실패(파일 없음 / 즉시 종료)"
                : $"{LaunchTimeout}초 내 창이 뜨지 않음";
            LogManager.WriteLog("Content Launch Fail : " + info.contentName + " - " + reason);
            Debug.LogError("콘텐츠 실행 확인 실패: " + info.contentName + " - " + reason);
        }
        else
        {
            // Window confirmed open → contents are running. Wait for the user to close it.
            LogManager.WriteLog("Content Launch OK : " + info.contentName
                + " (" + (Time.realtimeSinceStartup - startedAt).ToString("F1") + "s)");
            // -1 means no exit has been seen yet; once set, later calls only measure the grace
            // time. Example: exit seen at 100.0 s, wait ends from 100.5 s.
            float exitedAt = -1f;
            nextPoll = 0f;
            loadingRoutine = StartCoroutine(Global.Instance.ShowLoadingUntil(() =>
            {
                if (exitedAt < 0)
                {
                    if (Time.realtimeSinceStartup < nextPoll) return false;
                    nextPoll = Time.realtimeSinceStartup + PollInterval;
                    if (!Installer.IsContentExited()) return false;
                    exitedAt = Time.realtimeSinceStartup;
                }
                return Time.realtimeSinceStartup - exitedAt >= ExitGrace;
            }, float.MaxValue));
            yield return loadingRoutine;
            LogManager.WriteLog("Content Exit : " + info.contentName);
        }
    }

    /// <summary>
    /// Processes selected UI rows in order, and only rows whose isInstall is set. Each content is
    /// downloaded, queued for install, and awaited through ContentEvents before the next starts.
    /// The first download error, install failure or 180 s timeout stops the whole run with
    /// LastError set, leaving later rows untouched. A success writes the bin entry and increments
    /// the install counter.
    /// </summary>
    public IEnumerator SelectContentsDownloadAndUpdate(List<GameObject> listContentsObj)
    {

        ResetError();  // start each install run with a clean error slate
        foreach (var obj in listContentsObj)
        {
            var info = obj.GetComponent<PrefabsContentsUpdate>();

            if (info == null)
                continue;

            var contentinfo = info.ReturnContentsInfo();
            if (contentinfo == null)
                continue;

            if (info.isInstall)
            {
                Debug.Log(contentinfo.contentName);

                // UI 업데이트
                ContentDownloadCount?.Invoke(
                    $"{Global.Instance.nowInstallCount} / {Global.Instance.totalInstallCount}");
                ContentDownloadStatus?.Invoke(
                    string.Format(
                        LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_Download"),
                        contentinfo.contentName?.Replace("(SLAVE)", "").Replace("(MASTER)", "").Trim()));
                ContentDownloadPercentText?.Invoke("0 %");
                ContentDownloadPercent?.Invoke(0);
                LogManager.WriteLog(contentinfo.contentName + " download start");

                // ── 다운로드 직후 설치까지 순차 처리 ──────────────────────

                // 이 반복에서 설치 완료/실패를 추적하기 위한 플래그
                bool installDone = false;
                bool installFailed = false;
                bool downloadError = false;
                string installFailReason = null;

                // Handlers match on contentCode, so install events for other contents running at
                // the same time are ignored.
                void OnInstallCompleted(ContentsDataManager.ContentsInfo instInfo)
                {
                    if (instInfo?.contentCode == contentinfo.contentCode)
                        installDone = true;
                }
                // A failure also sets installDone so the wait loop below ends right away;
                // installFailed then decides the outcome.
                void OnInstallFailed(ContentsDataManager.ContentsInfo instInfo, string reason)
                {
                    if (instInfo?.contentCode == contentinfo.contentCode)
                    {
                        installFailed = true;
                        installFailReason = reason;
                        installDone = true;
                    }
                }

                // Subscribed before the download and enqueue, so an install that finishes quickly
                // is not missed; every exit path below unsubscribes.
                ContentEvents.InstallCompleted += OnInstallCompleted;
                ContentEvents.InstallFailed += OnInstallFailed;

                // 1) 다운로드
                string downloadedLocalPath = null;
                yield return StartCoroutine(
                    Downloader.Download(
                        contentinfo,
                        onProgress: (progress, inf) =>
                        {
                            // Download progress is capped at 99 so 100 % appears only after
                            // install succeeds. Example: progress 0.5 gives 49.5, bar 0.495, text
                            // "49 %".
                            float new_per = Mathf.Min(progress * 99, 99f);
                            ContentDownloadPercent?.Invoke(new_per / 100);
                            ContentDownloadPercentText?.Invoke($"{(int)(new_per)} %");
                        },
                        onError: (err) =>
                        {
                            Debug.LogError("Download error: " + err);
                            ContentDownloadDonwloadError?.Invoke();
                            downloadError = true; // 플래그만 설정
                        },
                        onComplete: (localPath, uwr, inf) =>
                        {
                            downloadedLocalPath = localPath;
                        }
                    )
                );

                // Unsubscribes before leaving, since these handlers capture this iteration's
                // locals.
                if (downloadError)
                {
                    ContentEvents.InstallCompleted -= OnInstallCompleted;
                    ContentEvents.InstallFailed -= OnInstallFailed;
                    this.LastError = true;
                    this.LastErrorMessage = "Download failed: " + contentinfo.contentName;
                    yield break;
                }


                // 2) 설치 큐에 넣고 UI 업데이트
                Installer.Enqueue(contentinfo);


                // 3) 설치 완료까지 대기 (타임아웃 180초)
                float waited = 0f;
                // The wait adds Time.deltaTime, so this limit follows Unity's scaled game time,
                // not wall-clock time.
                float timeout = 180f;
                while (!installDone && waited < timeout)
                {
                    waited += Time.deltaTime;
                    yield return null;
                }

                ContentEvents.InstallCompleted -= OnInstallCompleted;
                ContentEvents.InstallFailed -= OnInstallFailed;

                // Timeout is checked first; a failure event sets installDone, so reaching the next
                // check means the event arrived.
                if (!installDone)
                {
                    Debug.LogError($"[ContentsManager] Install timeout for {contentinfo.contentName}");
                    CALLEMEXLog.Instance.SendToLogDB("Content Install Timeout. Name : " + contentinfo.contentName);
                    ContentDownloadStatus?.Invoke(
                        string.Format(
                            LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_DownloadFailed"),
                            contentinfo.contentName?.Replace("(SLAVE)", "").Replace("(MASTER)", "").Trim()));
                    this.LastError = true;
                    this.LastErrorMessage = "Install timeout: " + contentinfo.contentName;
                    yield break;
                }

                if (installFailed)
                {
                    Debug.LogError($"[ContentsManager] Install failed for {contentinfo.contentName}: {installFailReason}");
                    CALLEMEXLog.Instance.SendToLogDB("Content Install Failed. Name : " + contentinfo.contentName + ", Reason : " + installFailReason);
                    ContentDownloadDonwloadError?.Invoke();
                    this.LastError = true;
                    this.LastErrorMessage = "Install failed: " + contentinfo.contentName;
                    yield break;
                }

                // 설치 성공 → 객체와 bin 동시 갱신
                BinManager.UpsertEntry(contentinfo);
                // The bin is updated just before this event, so listeners refreshing from it see
                // the installed entry.
                ContentEvents.RaiseContentUpdated(contentinfo);

                ContentDownloadStatus?.Invoke(
                   string.Format(
                       LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_InstallSuccess"),
                       contentinfo.contentName?.Replace("(SLAVE)", "").Replace("(MASTER)", "").Trim()));
                // Counted only on success; this shared counter feeds the "now / total" text at the
                // top of the next iteration.
                Global.Instance.nowInstallCount++;
                LogManager.WriteLog(contentinfo.contentName + " download+install complete");
                ContentDownloadPercent?.Invoke(1);
                ContentDownloadPercentText?.Invoke($"{100} %");
                // Holds the 100 % state for a second before the next row starts.
                yield return new WaitForSeconds(1f);

            }
        }

        // 모든 작업 끝
        ContentDownloadStatus?.Invoke(
            LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_AllDone"));
    }


    /// <summary>
    /// Refuses a second call, or a call after FactoryReset, so the exit sequence runs once.
    /// </summary>
    public void UpdaterRun()
    {
        if (_isExiting) { Debug.Log("[ContentsManager] Already exiting (UpdaterRun/FactoryReset), skip"); return; }
        _isExiting = true;
        StartCoroutine(UpdaterRunCor());
    }

    /// <summary>
    /// Disconnects serial, waits for the start log to be sent, launches Updater.exe from the update
    /// folder, then kills this process without going through Application.Quit.
    /// </summary>
    IEnumerator UpdaterRunCor()
    {
        SerialManager.Instance.Disconnect();
        yield return StartCoroutine(CALLEMEXLog.Instance.SendToLogDBCor("Updater Run Start"));

        string updater = Path.Combine(PathManager.Instance.folderUpdatePath, "Updater.exe");
        var psi = new ProcessStartInfo { FileName = updater };
        new Process { StartInfo = psi }.Start();
        // Exit the launcher so the Updater can take over.
        Process.GetCurrentProcess().Kill();
    }
    public void FactoryReset()
    {
        if (_isExiting) { Debug.Log("[ContentsManager] Already exiting (UpdaterRun/FactoryReset), skip"); return; }
        _isExiting = true;
        StartCoroutine(FactoryResetCor());
    }

    /// <summary>
    /// Same exit sequence as UpdaterRunCor, but with FactoryReset.exe from its own folder.
    /// </summary>
    IEnumerator FactoryResetCor()
    {
        SerialManager.Instance.Disconnect();
        yield return StartCoroutine(CALLEMEXLog.Instance.SendToLogDBCor("FactoryReset Run Start"));

        //  FactoryReset exe 경로 구성
        string updater = Path.Combine(PathManager.Instance.folderFactoryReset, "FactoryReset.exe");
        var psi = new ProcessStartInfo
        {
            FileName = updater
        };
        new Process { StartInfo = psi }.Start();
        Process.GetCurrentProcess().Kill();
    }
    public void Reboot()
    {
        LogManager.WriteLog("Reboot");
        // Runs the Windows shutdown command: /r restarts and /t 0 removes the delay.
        Process.Start("shutdown", "/r /t 0");
    }

    public void ExitProgram()
    {
        LogManager.WriteLog("ExitProgram");
        // Application.Quit does nothing in the editor and closes only a built player.
        Application.Quit();
    }

    /// <summary>
    /// Contents needing neither install nor update are skipped without being marked pending;
    /// otherwise the code is marked first so the UI shows it queued before the job runs.
    /// </summary>
    public void DownloadContent(ContentsDataManager.ContentsInfo info)
    {
        if (!info.needInstall && !info.needUpdate)
            return;

        MarkPending(info.contentCode); // UI 반영
        EnqueueJob(WrappedContentDownload(info));
    }

    /// <summary>
    /// Sends detail-page progress only while this content is selected, and queues the install when
    /// the download completes. The pending mark is cleared once the download ends, whether it
    /// succeeded or failed, not when the install finishes.
    /// </summary>
    IEnumerator WrappedContentDownload(ContentsDataManager.ContentsInfo info)
    {
        if (contentsDetailSelect != null && contentsDetailSelect.contentCode == info.contentCode)
        {
            ContentsDetailsEvent?.Invoke("0 %");
        }

        yield return Downloader.Download(
            info,
            onProgress: (progress, returnedInfo) =>
            {
                if (contentsDetailSelect != null && contentsDetailSelect.contentCode == returnedInfo.contentCode)
                {
                    ContentsDetailsEvent?.Invoke($"{(int)(progress * 100)} %");
                }
            },
            onError: (err) =>
            {
                if (contentsDetailSelect != null && contentsDetailSelect.contentCode == info.contentCode)
                {
                    ContentsDetailsEvent?.Invoke($"ERROR: {err}");
                }
            },
            onComplete: (localPath, uwr, returnedInfo) =>
            {
                Installer.Enqueue(returnedInfo);
            }
        );

        UnmarkPending(info.contentCode); // 완료/오류 공통
    }

    /// <summary>
    /// Only parts that need install are marked pending, and needUpdate is not considered here.
    /// </summary>
    public void DownloadMasterSlave(ContentsDataManager.ContentsInfo master, ContentsDataManager.ContentsInfo slave)
    {
        if (master.needInstall) MarkPending(master.contentCode);
        if (slave.needInstall) MarkPending(slave.contentCode);

        EnqueueJob(WrappedMasterSlave(master, slave));
    }

    /// <summary>
    /// Downloads the master, then the slave, each only when it needs install, and queues each for
    /// install on its own completion. Detail progress is split: master 0–50, slave 50–99. Example:
    /// master at 0.5 shows 25 %; slave at 0.5 shows (int)24.5 + 50 = 74 %.
    /// </summary>
    IEnumerator WrappedMasterSlave(ContentsDataManager.ContentsInfo master, ContentsDataManager.ContentsInfo slave)
    {

        if (master.needInstall)
        {

            if (contentsDetailSelect?.contentCode == master.contentCode)
            {
                ContentsDetailsEvent?.Invoke($"0 %");
            }

            yield return Downloader.Download(
                master,
                onProgress: (progress, returnedInfo) =>
                {
                    if (contentsDetailSelect?.contentCode == master.contentCode)
                        ContentsDetailsEvent?.Invoke($"{(int)(progress * 50)} %");
                },
                onError: (err) =>
                {
                    if (contentsDetailSelect?.contentCode == master.contentCode)
                        ContentsDetailsEvent?.Invoke($"ERROR (Master): {err}");
                },
                (path, uwr, returnedInfo) =>
                {
                    Installer.Enqueue(returnedInfo);
                }
            );
            UnmarkPending(master.contentCode);
        }

        if (slave.needInstall)
        {
            if (contentsDetailSelect?.contentCode == slave.contentCode)
            {
                ContentsDetailsEvent?.Invoke($"50 %");
            }

            yield return Downloader.Download(
                slave,
                onProgress: (progress, returnedInfo) =>
                {
                    if (contentsDetailSelect?.contentCode == master.contentCode)
                        ContentsDetailsEvent?.Invoke($"{(int)(progress * 49) + 50} %");
                },
                onError: (err) =>
                {
                    if (contentsDetailSelect?.contentCode == slave.contentCode)
                        ContentsDetailsEvent?.Invoke($"ERROR (Slave): {err}");
                },
                (path, uwr, returnedInfo) =>
                {
                    Installer.Enqueue(returnedInfo);
                }
            );
            UnmarkPending(slave.contentCode);
        }
    }

    // active contents 중 설치/업데이트 완료시 콘텐츠 상세정보 자동 업데이트
    private void OnEnable()
    {
        // Subscribed only while the component is enabled and removed in OnDisable, so a disabled
        // manager makes no detail-page updates.
        ContentEvents.InstallCompleted += OnInstallCompleted;
    }
    private void OnDisable()
    {
        ContentEvents.InstallCompleted -= OnInstallCompleted;
    }

    /// <summary>
    /// On the master/slave page it shows START only when both halves are installed and the
    /// selection is one of them, whatever content the event was for. Elsewhere it refreshes details
    /// only when the installed content is the selected one.
    /// </summary>
    private void OnInstallCompleted(ContentsDataManager.ContentsInfo info)
    {
        // 만약 사용자가 masterSlave 콘텐츠의 마스터/슬레이브를 클릭한 상태라면
        if (ContentsDetails.Instance != null)
        {
            if (ContentsDetails.Instance.isMasterSlavePage)
            {
                // 마스터/슬레이브가 모두 설치되었으면 START 표시
                var cm = currentMaster;
                var cs = currentSlave;
                var selected = contentsDetailSelect;
                if (cm != null && cs != null &&
                    !cm.needInstall && !cs.needInstall &&
                    selected != null &&
                    (selected.contentCode == cm.contentCode ||
                     selected.contentCode == cs.contentCode))
                {
                    ContentsDetailsEvent?.Invoke("START");
                }
                // Returns even when the pair is incomplete, so the single-content refresh below
                // never runs on the master/slave page.
                return;
            }
            if (contentsDetailSelect != null && contentsDetailSelect.contentCode == info.contentCode)
            {
                ContentsDetails.Instance.SetContentsDetail(info);
                ContentsDetailsEvent?.Invoke("START");
            }
        }
    }

    // 상세 화면: 현재 선택된 콘텐츠일 때만 이벤트 발행/표시 정책 공통화
    public void NotifyDetailsEvent(string message, ContentsDataManager.ContentsInfo info)
    {
        // Same selection gate as the download routines, available to other callers.
        if (contentsDetailSelect != null && contentsDetailSelect.contentCode == info.contentCode)
            ContentsDetailsEvent?.Invoke(message);
    }

    // 다운로드나 설치가 진행 중일 때 상세 페이지로 들어가게 하는 코드
    public bool ShouldOpenDetails(ContentsDataManager.ContentsInfo info)
    {
        // A null info passes a null code to both checks below.
        string code = info != null ? info.contentCode : null;

        bool dl = Downloader != null && Downloader.IsDownloadingFor(code);
        bool inst = Installer != null && Installer.IsInstallingFor(code);

        return dl || inst;
    }

    public bool IsDownloadingFor(string contentCode)
    {
        return Downloader != null && Downloader.IsDownloadingFor(contentCode);
    }

    public bool IsInstallingFor(string contentCode)
    {
        return Installer != null && Installer.IsInstallingFor(contentCode);
    }
    /// <summary>
    /// Expects "&lt;package&gt;|&lt;result&gt;" with an optional third "|&lt;display name&gt;";
    /// fewer than two parts are ignored. Duplicates within the dedupe window are dropped. Then it
    /// clears the installer's check and the pending mark, skips utility packages, and ends failures
    /// with a log. For successes it updates the matching content or records a USB-installed package
    /// in package.bin.
    /// </summary>
    void HandleAndroidInstallResult(string msg)
{
    if (string.IsNullOrEmpty(msg))
        return;

    // Java 예:
    // "com.fentador.CR4|Success" 또는 "com.fentador.CR4|Fail|표시용 이름"
    // 혹은 이미 prefix가 붙은 문자열일 수도 있으니 양쪽 다 처리

    var parts = msg.Split('|');
    if (parts.Length < 2)
    {
        return;
    }

    string rawPackageOrCode = parts[0];
    string result = parts[1];
    // Only the third part is trimmed here; the first part is used as received, and the result has
    // carriage returns and spaces removed next.
    string apkDisplayName = parts.Length > 2 ? parts[2].Trim() : null;
    var resultConvert = result.Replace("\r", "").Trim();

    // 1) Java에서 온 값 정리: com.fentador.XXX -> XXX
    string baseName = rawPackageOrCode.Replace("com.fentador.", "");

    // 2) 전체 패키지명/코드 (content 객체와 매칭할 때 사용)
    string fullCode = rawPackageOrCode.StartsWith("com.fentador.", StringComparison.OrdinalIgnoreCase)
        ? rawPackageOrCode
        : "com.fentador." + baseName;

    // 3) 같은 패키지의 같은 결과 메시지가 짧은 간격으로 중복해서 오면 버린다.
    if (!ShouldProcessInstall(fullCode, resultConvert))
    {
        // Dropped before any state changes, so a repeated message neither clears pending twice nor
        // raises events twice.
        Debug.Log("[AndroidInstallResult] duplicate dropped: " + fullCode + " | " + resultConvert);
        return;
    }
    // 4) 결과 판별
    bool isSuccess = resultConvert.IndexOf("success", StringComparison.OrdinalIgnoreCase) >= 0;
    bool isFail = resultConvert.IndexOf("fail", StringComparison.OrdinalIgnoreCase) >= 0;

    // 5) I/O 검증 큐에 등록돼 있었다면 검증 단계 종료
    Installer?.MarkInstallEnd(fullCode);

    // 6) 공통적으로 pending에서 제거 (성공/실패 상관없이 "처리 끝"으로 간주)
    UnmarkPending(fullCode);

    // 7) Utility package (Updater/FactoryReset/controller) install result — never a
    //    CommandPost content card. So it is neither a failure to report nor part of
    //    MergeContents; just log and finish.
    if (UtilityBaseNames.Contains(baseName))
    {
        // Pending and installer checks are already cleared above, so a utility result still ends
        // its queued state.
        Debug.Log($"[AndroidInstallResult] utility '{baseName}' {(isSuccess ? "installed" : "failed")} ({resultConvert})");
        return;
    }

    // 8) 콘텐츠 찾기 (정상 콘텐츠만 여기까지 옴)
    var info = DataManager?.MergeContents?.FirstOrDefault(i =>
        i != null &&
        (
            string.Equals(i.contentCode, fullCode, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(i.contentCode, baseName, StringComparison.OrdinalIgnoreCase) ||
            string.Equals(i.contentCode.Replace("com.fentador.", ""), baseName, StringComparison.OrdinalIgnoreCase)
        )
    );

    // 9) 정상 콘텐츠의 설치 실패 처리 (항상 에러 로그를 남김)
    if (!isSuccess || isFail)
    {
        // On failure the content lookup above goes unused, and flags and bin are left unchanged.
        Debug.LogError($"[AndroidInstallResult] 설치 실패: {fullCode} / {resultConvert}");
        return;
    }

    // 10) 설치 성공 -> USB 설치분은 content 객체가 MergeContents에 없을 수 있음.
    //     usbInstalledCodes로 그 경우를 판별한다.
    bool fromUsb = Global.Instance.usbInstalledCodes.Contains(fullCode)
                   || Global.Instance.usbInstalledCodes.Contains(baseName);

    // The lookup accepts the prefixed code, the bare base name, or a stored code that becomes the
    // base name once the prefix is stripped.
    if (info == null)
    {
        if (fromUsb)
        {
            // USB로 방금 설치된 콘텐츠: package.bin 이력에 직접 남긴다.
            string displayName = !string.IsNullOrEmpty(apkDisplayName)
                ? apkDisplayName
                : baseName;
            // Stays empty when the USB scan recorded no version for this base name.
            string displayVer = "";
            if (Global.Instance.usbInstalledVersions.TryGetValue(baseName, out string ver))
            {
                displayVer = ver;
            }

            // The new entry uses the bare base name as its code, not fullCode, and is marked as
            // needing nothing.
            var usbInfo = new ContentsDataManager.ContentsInfo
            {
                contentCode = baseName,
                contentName = displayName,
                contentVer = displayVer,
                needInstall = false,
                needBuy = false,
                needUpdate = false
            };
            // Passing true records this as a local USB install in the bin.
            BinManager.UpsertEntry(usbInfo, true);   // USB 로컬 설치분으로 기록
            Debug.Log($"[AndroidInstallResult] USB content saved to package.bin: {baseName} / {displayName} / {displayVer}");
            return;
        }

        // info도 없고 USB 설치분도 아니면 상태 갱신을 생략하고 끝낸다.
        Debug.LogWarning($"[AndroidInstallResult] info를 찾을 수 없어 상태 갱신 생략: {fullCode}");
        return;
    }

    // 이미 info가 있으면 설치 상태를 완료로 변경
    info.needInstall = false;
    // Both flags are cleared before the bin write, so the record saved below shows the content as
    // current.
    info.needUpdate = false;
    if (fromUsb && Global.Instance.usbInstalledVersions.TryGetValue(baseName, out string manifestVer))
    {
        // USB로 들어온 콘텐츠는 감지된 manifest 버전으로 표시
        info.contentVer = manifestVer;
    }
    // fromUsb decides whether the bin marks this entry as a local USB install.
    BinManager.UpsertEntry(info, fromUsb);   // USB면 로컬 설치분으로 기록

    // 설치 이력 전송
    CALLEMEXLog.Instance.SendToLogDB(
        string.Format("Content Install Completed. Name : {0}, Ver : {1}", info.contentName, info.contentVer)
    );

    // 설치된 콘텐츠 목록 업로드
    StartCoroutine(Uploader.UploadInstalledContents());

    // 콘텐츠 업데이트/완료 이벤트 발행
    ContentEvents.RaiseContentUpdated(info);
    // Reaches this class's OnInstallCompleted and any batch-run handlers waiting on this
    // contentCode.
    ContentEvents.RaiseInstallCompleted(info);

    Debug.Log($"[AndroidInstallResult] 설치 완료 처리: {fullCode} (usb={fromUsb})");
}

    /// <summary>
    /// Reduces the result to success, fail or other, and drops a message whose code and category
    /// were accepted less than DuplicateWindowSec ago. Example: success at 10.0 s is accepted, at
    /// 10.3 s dropped, at 10.6 s accepted, because dropped messages do not move the timestamp. A
    /// success and a fail are never treated as duplicates of each other.
    /// </summary>
    bool ShouldProcessInstall(string fullCode, string result)
    {
        string normalized =
            result.IndexOf("success", StringComparison.OrdinalIgnoreCase) >= 0
                ? "success"
                : result.IndexOf("fail", StringComparison.OrdinalIgnoreCase) >= 0
                    ? "fail"
                    : "other";

        string key = fullCode + "|" + normalized;
        float now = Time.realtimeSinceStartup;
        if (_lastInstallMsgAt.TryGetValue(key, out float at) && now - at < DuplicateWindowSec)
        {
            return false;
        }
        _lastInstallMsgAt[key] = now;
        return true;
    }

    /// <summary>
    /// Holds one entry per code and category ever seen, in realtimeSinceStartup seconds.
    /// </summary>
    readonly Dictionary<string, float> _lastInstallMsgAt = new Dictionary<string, float>();
    const float DuplicateWindowSec = 0.5f;

    public void CommandPostUpdateEventPass(ContentsDataManager.ContentsInfo contentinfo)
    {
        CommandPostUpdateEvent?.Invoke(contentinfo);
    }

    /// <summary>
    /// Resolves a master content's paired slave from MergeContents.
    /// Returns null if info is not a master or no slave exists.
    /// </summary>
    public ContentsDataManager.ContentsInfo FindSlaveForUpdate(ContentsDataManager.ContentsInfo master)
    {
        return FindSlaveOf(master);
    }

    // Returns the MergeContents entry whose name pairs with the master (MASTER-> SLAVE).
    ContentsDataManager.ContentsInfo FindSlaveOf(ContentsDataManager.ContentsInfo master)
    {
        // isMaster is set only by SetCommandPostContents or OnContentsMerged, so before either
        // runs no content counts as a master.
        if (master == null || !master.isMaster) return null;
        // Every "MASTER" in the name becomes "SLAVE", e.g. "Racing (MASTER)" becomes "Racing
        // (SLAVE)". The first MergeContents name containing that text is returned, so a longer
        // name that merely contains it can match.
        string slaveName = master.contentName?.Replace("MASTER", "SLAVE");
        if (string.IsNullOrEmpty(slaveName)) return null;
        var list = DataManager.MergeContents;
        for (int i = 0; i < list.Count; i++)
        {
            var t = list[i];
            if (!string.IsNullOrEmpty(t.contentName) && t.contentName.Contains(slaveName))
                return t;
        }
        return null;
    }

    // Deletes one content's files + bin meta. Returns false on failure with a reason.
    bool DeleteOneContentFilesAndMeta(ContentsDataManager.ContentsInfo info, out string reason)
    {
        // Deletes the final install root, <gamesPath>/<code>, the nested <code>/<code> folder, the
        // extract root and the zip. Any exception stops there, returns the reason, and leaves
        // flags and bin unchanged. On success it marks the content for install again and removes
        // its bin entry by name.
        reason = null;
        string gamesRootLocal = PathManager.Instance.gamesPath;
        string contentCodeRootLocal = info.contentCode;

        string finalInstallRoot = info.GetFinalInstallPath();
        string versionFolderPath = Path.Combine(gamesRootLocal, contentCodeRootLocal);
        string hmiDir = Path.Combine(versionFolderPath, contentCodeRootLocal); // "CR3/CR3/"

        string extractRoot = info.GetExtractRoot();
        string zipPath = info.GetZipPath();

        try
        {
            if (!string.IsNullOrEmpty(finalInstallRoot) && Directory.Exists(finalInstallRoot))
                ForceDeleteDir(finalInstallRoot);

            // The case-insensitive set collapses repeated paths, and the Exists check skips
            // folders already removed with their parent.
            var toDelete = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            toDelete.Add(versionFolderPath);
            toDelete.Add(hmiDir);
            toDelete.Add(extractRoot);
            foreach (var p in toDelete)
                if (!string.IsNullOrEmpty(p) && Directory.Exists(p)) ForceDeleteDir(p);

            if (!string.IsNullOrEmpty(zipPath) && File.Exists(zipPath))
            {
                // Clears a read-only attribute first, ignoring any error, so a read-only zip does
                // not stop File.Delete.
                try { File.SetAttributes(zipPath, FileAttributes.Normal); } catch { }
                File.Delete(zipPath);
            }
        }
        catch (Exception ex)
        {
            reason = "PC 삭제 실패: " + ex.Message;
            return false;
        }

        // The passed info and the MergeContents entry with the same code may be different objects,
        // so both are updated.
        info.needInstall = true;
        info.needUpdate = false;

        BinManager.RemoveEntry(info.contentName);
        var infoInMerge = DataManager.MergeContents.FirstOrDefault(x => x.contentCode == info.contentCode);
        if (infoInMerge != null)
        {
            infoInMerge.needInstall = true;
            infoInMerge.needUpdate = false;
        }
        return true;

        // 읽기 전용 속성을 해제한 뒤 폴더를 삭제 (잠겨 있으면 잠시 후 재시도)
        void ForceDeleteDir(string path)
        {
            // Clears attributes on every file and subfolder before deleting, so read-only items do
            // not stop the recursive delete.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;

            foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
            {
                try { File.SetAttributes(file, FileAttributes.Normal); } catch { }
            }
            foreach (var dir in Directory.EnumerateDirectories(path, "*", SearchOption.AllDirectories))
            {
                try { File.SetAttributes(dir, FileAttributes.Normal); } catch { }
            }

            // Up to three tries, 50 ms apart, which blocks the calling thread during the pauses.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    Directory.Delete(path, true);
                    return;
                }
                catch
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            // A fourth try with no catch, so a lasting lock raises to the outer catch and becomes
            // the returned reason.
            Directory.Delete(path, true);
        }
    }

    /// <summary>
    /// Deletes a content and, for a master, its paired slave. Nothing is deleted if any target is
    /// pending, downloading or installing. After a 3 s real-time pause, each target that was
    /// deleted raises delete and update events, while failures are only logged. The detail page is
    /// redrawn if it shows one of the targets.
    /// </summary>
    public IEnumerator DeleteContent(ContentsDataManager.ContentsInfo info)
    {
        if (info == null) yield break;

        // 마스터를 삭제하면 물려있는 슬레이브도 함께 삭제한다
        var targets = new List<ContentsDataManager.ContentsInfo> { info };
        if (info.isMaster)
        {
            var paired = FindSlaveOf(info);
            if (paired != null) targets.Add(paired);
        }

        // 작업 중(설치/다운로드 대기·진행)인 콘텐츠는 삭제하지 않는다
        foreach (var t in targets)
        {
            // All targets are checked before any deletion, so a busy slave also blocks its
            // master's deletion.
            if (IsPending(t.contentCode) || (Downloader != null && Downloader.IsDownloading(t)) || IsInstallingFor(t.contentCode))
            {
                Debug.LogWarning($"[DeleteContent] '{t.contentName}' 작업 중이므로 삭제 불가");
                yield break;
            }
        }

        NotifyDetailsEvent("DELETING...", info);

        // 파일/메타 정리 (삭제 실패 결과는 results에 모아 아래 루프에서 처리)
        var results = new List<(ContentsDataManager.ContentsInfo t, string reason)>();
        foreach (var t in targets)
        {
            if (!DeleteOneContentFilesAndMeta(t, out string reason))
                results.Add((t, reason));
        }

        // Real-time wait, unaffected by Time.timeScale, while the DELETING... message stays on the
        // detail page.
        yield return new WaitForSecondsRealtime(3f);

        foreach (var t in targets)
        {
            // A target appears in results only if its deletion threw, so every other target gets
            // the completion events.
            if (results.Any(f => f.t == t))
            {
                string reason = results.First(f => f.t == t).reason ?? "Unknown";
                Debug.LogError($"[DeleteContent] '{t.contentName}' 삭제 실패: " + reason);
                continue;
            }
            ContentEvents.RaiseDeleteCompleted(t);
            ContentEvents.RaiseContentUpdated(t);
            CommandPostUpdateEvent?.Invoke(t);
        }

        // 상세 페이지 갱신 (마스터/슬레이브 중 현재 보고 있는 쪽을 다시 그림)
        if (contentsDetailSelect != null && ContentsDetails.Instance != null
            && targets.Any(x => x.contentCode == contentsDetailSelect.contentCode))
        {
            // Prefers the current MergeContents entry for the selected code and falls back to the
            // deleted info when none is found.
            var refreshed = DataManager.MergeContents
                .FirstOrDefault(x => x.contentCode == contentsDetailSelect.contentCode)
                ?? info;
            ContentsDetails.Instance.SendContentInfo(refreshed);
            ContentsDetails.Instance.GetContentDetail(refreshed);
        }
    }
}
