/*
 * Runs the update screen's progress display and its installs from USB media. While the page is
 * active it copies ContentsManager download events into a counter, a status label, a percentage
 * label and a fill bar. StartUpdate first downloads the utility packages through UtilManager when
 * any of them is flagged as needing install, then passes the selected list to ContentsManager.
 * StartUsbInstall (APK files) and StartUsbInstallPC (ZIP files) map archive file names to game
 * keys and copy each selected item into a temp folder through CopyApkWithProgress, then install it
 * and record its code and version in Global and ConfigManager. Failures are reported through
 * UsbInstallError and UsbInstallErrorMessage, which callers check after each yield, and a run
 * stops at the first failure.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Linq;
using System.IO;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class UpdatePage : MonoBehaviour
{
    #region
    /// <summary>
    /// Start runs once, before the first frame update, and moves the page to the world origin.
    /// </summary>
    void Start()
    {
        gameObject.transform.position = Vector2.zero;
    }

    [SerializeField] CommandPostPage commandPostPage;

    /// <summary>
    /// The four progress widgets below are written by the ContentsManager event handlers, by the
    /// USB coroutines and by CopyApkWithProgress, so whichever of them ran last decides what is
    /// shown.
    /// </summary>
    [SerializeField]
    TextMeshProUGUI downloadCount;

    [SerializeField]
    TextMeshProUGUI downloadInfo;

    [SerializeField]
    TextMeshProUGUI downloadPercent;

    [SerializeField]
    Image downloadLoadingBar;

    [SerializeField]
    GameObject softwareUpdatePage;
    
    [SerializeField]
    GameObject softwareUpdatePageBg;

    /// <summary>
    /// Both flags are cleared when StartUpdate begins. StartUpdate sets utilUpdateCompleted back to
    /// true once the utility step succeeds or is skipped, and it leaves contentsUpdateCompleted
    /// false.
    /// </summary>
    public bool contentsUpdateCompleted = false;
    public bool utilUpdateCompleted = false;
    #endregion

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable keeps the handlers attached only while
        // the page is active. ContentsManager.Instance is used without a null check, unlike
        // UtilManager below.
        ContentsManager.Instance.ContentDownloadCount += Instance_ContentDownloadCount;
        ContentsManager.Instance.ContentDownloadPercent += Instance_ContentDownloadPercent;
        ContentsManager.Instance.ContentDownloadPercentText += Instance_ContentDownloadPercentText;
        ContentsManager.Instance.ContentDownloadStatus += Instance_ContentDownloadStatus;

        // UtilManager may not exist, so its error event is hooked only when an instance is
        // present. OnDisable checks again before unhooking.
        if (UtilManager.Instance != null)
        {
            UtilManager.Instance.UtilDownloadError += Instance_UtilDownloadError;
        }
    }

    private void OnDisable()
    {
        ContentsManager.Instance.ContentDownloadCount -= Instance_ContentDownloadCount;
        ContentsManager.Instance.ContentDownloadPercent -= Instance_ContentDownloadPercent;
        ContentsManager.Instance.ContentDownloadPercentText -= Instance_ContentDownloadPercentText;
        ContentsManager.Instance.ContentDownloadStatus -= Instance_ContentDownloadStatus;

        if (UtilManager.Instance != null)
        {
            UtilManager.Instance.UtilDownloadError -= Instance_UtilDownloadError;
        }
    }

    /// <summary>
    /// A utility download error hides this page and both software-update objects, then opens the
    /// notice panel in alarm mode with the update-error alarm code.
    /// </summary>
    private void Instance_UtilDownloadError()
    {
        Debug.LogError("[UpdatePage] UtilDownloadError received");
        gameObject.SetActive(false);
        softwareUpdatePage.SetActive(false);
        softwareUpdatePageBg.SetActive(false);
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
        NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UpdateError);
    }
    /// <summary>
    /// Each of these handlers writes its event payload straight into one widget. The percent
    /// handler sets Image.fillAmount, which Unity clamps to the range 0 to 1, so it expects a
    /// fraction rather than a percentage.
    /// </summary>
    private void Instance_ContentDownloadStatus(string obj)
    {
        downloadInfo.text = obj;
    }

    private void Instance_ContentDownloadPercentText(string obj)
    {
        downloadPercent.text = obj;
    }

    private void Instance_ContentDownloadPercent(float obj)
    {
        downloadLoadingBar.fillAmount = obj;
    }

    private void Instance_ContentDownloadCount(string obj)
    {
        downloadCount.text = obj;
    }

    private void Instance_ContentDownload(ContentsDataManager.ContentsInfo obj)
    {
    }

    // USB 설치 실패 추적
    public bool UsbInstallError { get; private set; } = false;
    /// <summary>
    /// This is null after ResetUsbInstallError, but StartUsbInstallPC clears it to an empty string,
    /// so test UsbInstallError rather than the message to detect a failure.
    /// </summary>
    public string UsbInstallErrorMessage { get; private set; } = null;

    // USB 설치 메서드 (APK 복사 → 설치, 전체 설치 현황 표시)
    public IEnumerator StartUsbInstall(List<GameObject> updateList, List<string> usbApkPaths)
    {
        Debug.Log("[StartUsbInstall] Started");
        // Clearing the error state comes first because CopyApkWithProgress only ever sets the
        // flag. A true value left over from an earlier run would make the check after the first
        // copy abort at once.
        ResetUsbInstallError();

        // APK 파일명에서 게임키 추출 후 맵핑 (예: factoryreset_1.2.apk → factoryreset)
        Dictionary<string, string> apkMap = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        // Only names that contain an underscore are mapped. For example "lobby_2.1.apk" gives the
        // key "lobby", while "lobby.apk" is skipped. If two files give the same key, the later one
        // in usbApkPaths replaces the earlier one.
        foreach (string apkPath in usbApkPaths)
        {
            string fileName = Path.GetFileNameWithoutExtension(apkPath);
            string[] parts = fileName.Split('_');
            if (parts.Length >= 2)
            {
                string gameKey = parts[0].ToLower();
                apkMap[gameKey] = apkPath;
            }
        }

        // Temp 폴더 경로 (temp 폴더에만 복사)
        string tempPath = "/storage/emulated/0/ATS/Temp";
        // CreateDirectory also creates any missing parent folders on the path.
        if (!Directory.Exists(tempPath))
        {
            Directory.CreateDirectory(tempPath);
        }

        int installCount = 0;
        // The total counts only rows flagged isInstall, so with three of five rows selected the
        // counter reads "1 / 3", "2 / 3", "3 / 3". Every element must carry a
        // PrefabsContentsUpdate component.
        int totalCount = updateList.Count(item => item.GetComponent<PrefabsContentsUpdate>().isInstall);

        for (int i = 0; i < updateList.Count; i++)
        {
            PrefabsContentsUpdate item = updateList[i].GetComponent<PrefabsContentsUpdate>();

            if (!item.isInstall) continue;

            installCount++;
            // The running index is also published in Global.Instance.nowInstallCount, so other
            // code can read which item is being processed.
            Global.Instance.nowInstallCount = installCount;

            string displayName = item.GetDisplayName();
            // An explicit usbGameKey on the row takes priority. Otherwise the key is derived from
            // the display name, and it must then equal a file-name key from apkMap.
            string gameKey = !string.IsNullOrEmpty(item.usbGameKey)
                ? item.usbGameKey
                : GetGameKeyFromDisplayName(displayName);

            // UI 업데이트 - 현황 표시
            downloadCount.text = $"{installCount} / {totalCount}";
            downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Extracting"), displayName);
            downloadPercent.text = "0%";
            downloadLoadingBar.fillAmount = 0f;

            // APK 파일 찾기
            string srcApkPath;
            // A missing APK ends the whole run. Items processed earlier stay installed and later
            // items are not attempted.
            if (!apkMap.TryGetValue(gameKey, out srcApkPath))
            {
                Debug.LogError($"[StartUsbInstall] APK not found for: {displayName} (key: {gameKey})");
                UsbInstallError = true;
                UsbInstallErrorMessage = $"APK not found: {displayName}";
                downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_DownloadFailed"), displayName, "APK not found");
                yield break;
            }

            // Launcher는 temp 폴더에만 복사
            if (gameKey.Equals("launcher", System.StringComparison.OrdinalIgnoreCase))
            {
                // The launcher is only staged as launcher.apk in Temp; it is not installed or
                // recorded. Any earlier copy is deleted first, so an open failure in
                // CopyApkWithProgress cannot leave an old launcher.apk looking current.
                string launcherDst = Path.Combine(tempPath, "launcher.apk");
                if (File.Exists(launcherDst)) File.Delete(launcherDst);

                yield return StartCoroutine(CopyApkWithProgress(srcApkPath, launcherDst));
                // The copy coroutine reports failure only through UsbInstallError, so the flag has
                // to be checked right after the yield.
                if (UsbInstallError)
                {
                    Debug.LogError("[StartUsbInstall] Launcher copy failed - USB disconnected");
                    downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_DownloadFailed"), "Launcher", "Copy failed");
                    yield break;
                }

                Debug.Log($"[StartUsbInstall] Launcher copied: {launcherDst}");
                downloadInfo.text = LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "LauncherPrepared");
                downloadPercent.text = "100%";
                downloadLoadingBar.fillAmount = 1f;
                // The launcher still counts toward installCount but skips the install, recording
                // and notification steps below.
                continue;
            }

            // USB에서 Temp 폴더로 APK 복사 (설치 전까지 여기에 보관)
            string destApkPath = Path.Combine(tempPath, gameKey + ".apk");
            Debug.Log($"[StartUsbInstall] Copying: {srcApkPath} -> {destApkPath}");
            yield return StartCoroutine(CopyApkWithProgress(srcApkPath, destApkPath));


            // 실패하면 작업 종료
            if (UsbInstallError || !File.Exists(destApkPath))
            {
                // File.Exists also catches a copy that set no error but left no file. The flag is
                // set again so the caller sees a failure in either case.
                Debug.LogError("[StartUsbInstall] Copy failed: " + destApkPath);
                UsbInstallError = true;
                UsbInstallErrorMessage = "Copy failed: " + displayName;
                downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_DownloadFailed"), displayName, "Copy failed");
                yield break;
            }

            // Temp 폴더에서 설치
            Debug.Log($"[StartUsbInstall] Installing: {destApkPath}");
             // "Installing" 문구 바인딩: "{0} 설치 중..."
            downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Installing"), displayName);
            // The coroutine does not wait for an install result here. The item is recorded as
            // installed right after this call.
            ContentsManager.Instance.AndroidPlugin.InstallApk(destApkPath);

            // Both the bare key and the prefixed package-style name are recorded, for example
            // "lobby" and the package name built from it.
            Global.Instance.usbInstalledCodes.Add(gameKey);
            string foldername = "com.fentador." + gameKey;
            Global.Instance.usbInstalledCodes.Add(foldername);

            // 버전 저장 (APK 파일명에서 추출: lobby_2.1.apk → 2.1)
            string usbVersion = "";
            // The version is the second underscore-separated part of the source file name:
            // "lobby_2.1.apk" gives "2.1" and "a_b_c.apk" gives "b". Without an underscore it
            // stays empty.
            string usbFileName = Path.GetFileNameWithoutExtension(srcApkPath);
            string[] usbVerParts = usbFileName.Split('_');
            if (usbVerParts.Length >= 2) usbVersion = usbVerParts[1];
            Global.Instance.usbInstalledVersions[gameKey] = usbVersion;

            // The key is registered as offline content and the ATS binary config is saved after
            // each item, so items installed before a later failure are already stored.
            ConfigManager.Instance.EnsureOfflineContent(new[] { gameKey });
            ConfigManager.Instance.SaveAtsBin();

            // Waiting for the end of the frame lets the "Installing" text render before the
            // completion text replaces it.
            yield return new WaitForEndOfFrame();

            // 설치 완료 - 100% 표시
            downloadPercent.text = "100%";
            downloadLoadingBar.fillAmount = 1f;
            downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Installed"), displayName);

            // APK 설치 ID 생성 및 전송
            string styleName = "com.fentador." + gameKey;  // 앱 패키지명
            // The id has the form "<package>|Success|<display name>". For key "lobby" and name
            // "Lobby" that is the prefixed lobby package name followed by "|Success|Lobby".
            string apkInstallId = styleName + "|Success|" + displayName;  // extraData = 콘텐츠 이름
            ContentsManager.Instance.ApkDownloadComplete(apkInstallId);

            // 3초 대기 (설치 과정 보여주기 - APK 복사 → 설치 현황)
            yield return new WaitForSeconds(3f);
        }

        // 완료 표시
        downloadInfo.text = LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Complete");
        // The final status is shown only when the loop finishes; every failure path leaves through
        // yield break before this point.
        downloadPercent.text = "100%";
        downloadLoadingBar.fillAmount = 1f;

        Debug.Log($"[StartUsbInstall] Completed: {installCount} installed");
    }

    // USB PC: ZIP 키 비교 후 해당 ZIP만 설치
    public IEnumerator StartUsbInstallPC(List<GameObject> updateList, List<string> usbZipPaths)
    {
        // The error state is reset inline here rather than through ResetUsbInstallError, so the
        // message becomes an empty string.
        UsbInstallError = false;
        UsbInstallErrorMessage = "";

        // Here the total counts every row, including rows that are not selected, so the counter's
        // denominator is the full list length.
        int totalCount = updateList.Count;
        int installCount = 0;

        // ZIP 파일명에서 게임키 추출: factoryreset_1.2.zip → factoryreset
        Dictionary<string, string> zipMap = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
        foreach (string zipPath in usbZipPaths)
        {
            // Unlike the APK mapping, every ZIP is mapped. A name without an underscore uses its
            // whole name, so "lobby.zip" gives "lobby".
            string key = Path.GetFileNameWithoutExtension(zipPath).Split('_')[0].ToLower();
            zipMap[key] = zipPath;
        }

        for (int i = 0; i < updateList.Count; i++)
        {
            PrefabsContentsUpdate item = updateList[i].GetComponent<PrefabsContentsUpdate>();
            if (!item.isInstall) continue;

            installCount++;
            Global.Instance.nowInstallCount = installCount;

            string displayName = item.GetDisplayName();
            string gameKey = !string.IsNullOrEmpty(item.usbGameKey) ? item.usbGameKey : GetGameKeyFromDisplayName(displayName);

            downloadCount.text = $"{installCount} / {totalCount}";
            downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Extracting"), displayName);
            downloadPercent.text = "0%";
            downloadLoadingBar.fillAmount = 0f;

            // gameKey로 zip 찾기
            string foundZipPath;
            if (!zipMap.TryGetValue(gameKey, out foundZipPath))
            {
                Debug.LogError($"[StartUsbInstallPC] ZIP not found for: {displayName} (key: {gameKey})");
                UsbInstallError = true;
                UsbInstallErrorMessage = $"ZIP not found: {displayName}";
                yield break;
            }

            // 버전 추출 (lobby_2.1.zip → 2.1)
            string[] zipParts = Path.GetFileNameWithoutExtension(foundZipPath).Split('_');
            // The version comes from the ZIP name, so "lobby_2.1.zip" gives "2.1". With no
            // underscore the version is empty.
            string usbVersion = zipParts.Length >= 2 ? zipParts[1] : "";

            // temp 폴더 준비
            string tempDir = PathManager.Instance.foldertemp;
            // The temp folder path comes from PathManager and is created if it is missing.
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            // Launcher는 temp 복사만.
            // 나머지 콘텐츠는 ContentsManager가 설치.
            bool isLauncher = gameKey.Equals("launcher", System.StringComparison.OrdinalIgnoreCase);
            // The launcher is copied to launcher.zip; any other key goes to "<key>.zip", for
            // example lobby.zip.
            string destZipPath = isLauncher
                ? Path.Combine(tempDir, "launcher.zip")
                : Path.Combine(tempDir, gameKey + ".zip");


            Debug.Log($"[StartUsbInstallPC] Copying: {foundZipPath} -> {destZipPath}");
            // The same copy coroutine handles ZIP files. It sets the shared error flag and the
            // progress widgets just as it does for APKs.
            yield return StartCoroutine(CopyApkWithProgress(foundZipPath, destZipPath));

            if (UsbInstallError || !File.Exists(destZipPath))
            {
                Debug.LogError($"[StartUsbInstallPC] Copy failed: {destZipPath}");
                UsbInstallError = true;
                UsbInstallErrorMessage = $"Copy failed: {displayName}";
                yield break;
            }

            // The launcher ZIP is only staged in temp. It is shown as installed, then a one-second
            // pause follows before the next item.
            if (isLauncher)
            {
                // Launcher는 temp에 ZIP만 둔다.
                Debug.Log($"[StartUsbInstallPC] Launcher copied to temp: {destZipPath}");
                downloadPercent.text = "100%";
                downloadLoadingBar.fillAmount = 1f;
                downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Installed"), displayName);
                yield return new WaitForSeconds(1f);
                continue;
            }

            // 설치 현황: 99%에서 멈춘 상태로 "Installing..." 표시
            downloadPercent.text = "99%";
            // The bar is held at 99% because the install step reports no progress. It reaches 100%
            // only after InstallAndWait finds the install folder.
            downloadLoadingBar.fillAmount = 0.99f;
            downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Installing"), displayName);

            // ===== ContentsManager.InstallCoroutine 방식 설치 =====
            ContentsDataManager.ContentsInfo installInfo = new ContentsDataManager.ContentsInfo
            {
                contentCode = gameKey,
                contentName = displayName,
                contentVer = usbVersion,          // USB 버전
                needInstall = false,
                needBuy = false,
                needUpdate = false
            };

            // These locals are captured by the callbacks. The install runs as a coroutine on
            // ContentsManager, so it keeps running even if this page's GameObject is deactivated,
            // which would stop coroutines started on this page.
            bool installDone = false;
            bool installError = false;
            // 백그라운드에서 설치 시작 (표시는 99% 유지)
            ContentsManager.Instance.StartCoroutine(
                InstallAndWait(installInfo, () => { installDone = true; }, () => { installError = true; })
            );

            // The loop polls once per frame. InstallAndWait invokes exactly one of the two
            // callbacks once InstallCoroutine finishes.
            while (!installDone && !installError)
            {
                yield return null;
            }

            if (installError)
            {
                Debug.LogError($"[StartUsbInstallPC] Install failed: {displayName}");
                UsbInstallError = true;
                UsbInstallErrorMessage = $"Install failed: {displayName}";
                yield break;
            }

            // Recording matches the APK path: the bare key, the prefixed package name, and the
            // version under the key.
            Global.Instance.usbInstalledCodes.Add(gameKey);
            Global.Instance.usbInstalledCodes.Add("com.fentador." + gameKey);
            Global.Instance.usbInstalledVersions[gameKey] = usbVersion;

            // Unlike the APK path, this path then also adds or updates the item's entry in
            // package.bin through BinManager.
            ConfigManager.Instance.EnsureOfflineContent(new[] { gameKey });
            ConfigManager.Instance.SaveAtsBin();

            // package.bin 에 설치 항목 등록
            ContentsManager.Instance.BinManager.UpsertEntry(installInfo, true);
            Debug.Log($"[StartUsbInstallPC] package.bin saved: {gameKey} / {displayName} / {usbVersion}");

            // 100%로 완료 표시
            downloadPercent.text = "100%";
            downloadLoadingBar.fillAmount = 1f;
            downloadInfo.text = string.Format(LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Installed"), displayName);

            yield return new WaitForSeconds(1f);
        }

        // The final status is reached only if no item hit a yield break.
        downloadInfo.text = LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Complete");
        downloadPercent.text = "100%";
        downloadLoadingBar.fillAmount = 1f;

        Debug.Log($"[StartUsbInstallPC] Completed: {installCount} installed");
    }




    // ContentsManager.Install 으로 설치 후 폴더 존재 여부로 성공 판정
    IEnumerator InstallAndWait(ContentsDataManager.ContentsInfo info, System.Action onDone, System.Action onError)
    {
        // Success is not taken from InstallCoroutine itself. It is judged afterwards by whether
        // the folder at the item's final install path exists.
        yield return ContentsManager.Instance.Installer.InstallCoroutine(info);

        string expectedInstallPath = ContentsInfoPathExtensions.GetFinalInstallPath(info);

        if (Directory.Exists(expectedInstallPath))
        {
            Debug.Log($"[InstallAndWait] Install success: {expectedInstallPath}");
            onDone?.Invoke();
        }
        else
        {
            Debug.LogError($"[InstallAndWait] Install failed: {expectedInstallPath}");
            onError?.Invoke();
        }
    }

    /// <summary>
    /// Copies a file in chunks while driving the progress widgets. It reports failure only by
    /// setting UsbInstallError and UsbInstallErrorMessage and never clears them, so callers reset
    /// the error state before calling it.
    /// </summary>
    IEnumerator CopyApkWithProgress(string srcPath, string destPath)
    {
        // The first yield lets the caller's 0% state be drawn before any file I/O begins.
        yield return null; // Force visible start

        long totalSize = 0;
        try
        {
            // The source size is needed up front to turn copied bytes into a fraction.
            totalSize = new FileInfo(srcPath).Length;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[CopyApkWithProgress] File info failed: {e.Message}");
            UsbInstallError = true;
            UsbInstallErrorMessage = e.Message;
            yield break;
        }

        FileStream input = null;
        FileStream output = null;

        try
        {
            // If OpenRead succeeds but Create fails, the catch below disposes the input stream
            // that was already opened.
            input = File.OpenRead(srcPath);
            output = File.Create(destPath);
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[CopyApkWithProgress] File open failed: {e.Message}");
            input?.Dispose();
            output?.Dispose();
            UsbInstallError = true;
            UsbInstallErrorMessage = e.Message;
            yield break;
        }

        // One 81920-byte chunk is copied per frame, so a 10,485,760-byte file takes 128 frames.
        byte[] buffer = new byte[81920];
        long copied = 0;

        bool copySuccess = true;
        string copyError = "";

        while (true)
        {
            int bytesRead = 0;

            try
            {
                // Exceptions are stored instead of rethrown because C# does not allow a yield
                // return inside a try block that has a catch clause. The yield is therefore kept
                // outside this try.
                bytesRead = input.Read(buffer, 0, buffer.Length);
                if (bytesRead > 0)
                {
                    output.Write(buffer, 0, bytesRead);
                }
            }
            catch (System.Exception e)
            {
                copyError = e.Message;
                copySuccess = false;
                break;
            }

            // Read returns 0 only at the end of the stream, which ends the loop normally.
            if (bytesRead == 0) break;

            copied += bytesRead;

            // The fraction is copied over total. For example 40,960,000 of 81,920,000 bytes gives
            // 0.5 and "50%". The int cast truncates, so 0.999 shows as "99%".
            float percent = (float)copied / totalSize;
            downloadLoadingBar.fillAmount = percent;
            downloadPercent.text = $"{(int)(percent * 100)}%";
            yield return null;
        }

        // Both the normal end and the break on error reach this point, so the streams are closed
        // on both paths before any cleanup.
        input.Dispose();
        output.Dispose();

        if (copySuccess)
        {
            downloadLoadingBar.fillAmount = 1f;
            downloadPercent.text = "100%";
        }
        else
        {
            Debug.LogError($"[CopyApkWithProgress] Copy failed: {copyError}");

            // 파일 정리
            try
            {
                // A partly written destination file is deleted, and any error during this cleanup
                // is ignored.
                if (File.Exists(destPath))
                {
                    File.Delete(destPath);
                }
            }
            catch
            { 
            }
            // UI 초기화
            UsbInstallError = true;
            UsbInstallErrorMessage = copyError;
            downloadLoadingBar.fillAmount = 0f;
            downloadPercent.text = "0%";
        }
    }

    #region
    private void SceneLoad(string sceneName)
    {
        // LoadScene switches scenes at the next frame, so the cursor and notice panel are reset
        // while the current scene is still loaded.
        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);

        CursorAndEventOff();

    }

    private void CursorAndEventOn()
    {
        // The cursor and notice panel are attached to the first Canvas that is found, and this
        // page is marked as the current page.
        CursorEvent.Instance.CursorInput(FindObjectOfType<Canvas>());
        NoticePanel.Instance.NoticeInput(FindObjectOfType<Canvas>());
        Global.Instance.nowPage = gameObject;
    }

    private void CursorAndEventOff()
    {
        CursorEvent.Instance.CursorParentInit();
        NoticePanel.Instance.NoticeParentInit();
    }

    public IEnumerator StartUpdate(List<GameObject> listContents)
    {
        utilUpdateCompleted = false;
        contentsUpdateCompleted = false;

        // The utility step runs only if at least one of the four utility packages is flagged as
        // needing install.
        if (Global.Instance.factoryResetNeedInstall || Global.Instance.updaterNeedInstall
         || Global.Instance.launcherNeedInstall    || Global.Instance.controllerNeedInstall)
        {
            LogManager.WriteLog("Util Download Start");

            yield return StartCoroutine(UtilManager.Instance.UtilDownload(downloadCount, downloadLoadingBar, downloadInfo, downloadPercent));

            LogManager.WriteLog("Util Download End");

            // On a utility failure utilUpdateCompleted stays false and the content download is
            // skipped.
            if (UtilManager.Instance.LastError)
            {
                Debug.LogError("[UpdatePage] Util download failed, aborting update");
                yield break;
            }

            utilUpdateCompleted = true;
        }
        else
        {
            utilUpdateCompleted = true;
        }

        // Content download and update for the given list is then handed over to ContentsManager
        // and awaited.
        yield return StartCoroutine(ContentsManager.Instance.SelectContentsDownloadAndUpdate(listContents));
    }
    #endregion

    public void NoticeButtonSelect(int value, Global.NOTICE_MESSAGE noticeMessage)
    {
        // The branch is chosen by Global.Instance.noticeMessage. Value 0 on the
        // launcher-update-complete notice runs the updater; other values and other messages do
        // nothing.
        switch (Global.Instance.noticeMessage)
        {
            case Global.NOTICE_MESSAGE.LauncherUpdateComplete:

                if (value == 0)
                {
                    ContentsManager.Instance.UpdaterRun();
                }

                break;
        }
    }

    // USB 설치 시작 전 오류 상태 초기화
    public void ResetUsbInstallError()
    {
        // Call this before starting a USB install, because CopyApkWithProgress only sets the flag.
        UsbInstallError = false;
        UsbInstallErrorMessage = null;
    }

    // 컨텐츠 이름(displayName)에서 gameKey 찾기 (정확 일치만 사용)
    private string GetGameKeyFromDisplayName(string displayName)
    {
        // "(Required)" 제거
        displayName = displayName.Replace(" (Required)", "");

        // 특별 케이스 먼저 체크
        if (displayName.Equals("Launcher", System.StringComparison.OrdinalIgnoreCase)) return "launcher";
        // After " (Required)" is removed, the four utility names are matched without regard to
        // case. For example "Updater (Required)" gives "updater".
        if (displayName.Equals("Updater", System.StringComparison.OrdinalIgnoreCase)) return "updater";
        if (displayName.Equals("FactoryReset", System.StringComparison.OrdinalIgnoreCase)) return "factoryreset";
        if (displayName.Equals("Controller", System.StringComparison.OrdinalIgnoreCase)) return "controller";

        // 서버 목록에서 정확 일치 검색
        ContentsDataManager.ContentsInfo matched = ContentsManager.Instance.DataManager.MergeContents
            .FirstOrDefault(c => c.contentName == displayName);

        // The server-list match is exact and case-sensitive on contentName, and the first match's
        // code is lowercased. With no match the display name is lowercased instead, so "My Game"
        // gives "my game", which must then equal a file-name key.
        if (matched != null && matched.contentCode != null) return matched.contentCode.ToLower();

        // fallback: displayName 소문자
        return displayName.ToLower();
    }
}
