/*
 * Replaces the contents of a launcher folder with the contents of a launcher.zip archive, keeping
 * a backup so a failed update can be rolled back. Start ends processes named "launcher" and then
 * runs two coroutines. One eases a progress bar toward 50%; the other finds the archive, moves the
 * current launcher files into a backup folder, checks that the archive opens with entries, and
 * extracts it on a worker thread. The worker and the coroutine share a progress fraction, a
 * finished flag and a failure flag, which the coroutine polls once per frame. Every exit of the
 * update coroutine reports its outcome through GameManager's failure flag and END state, then
 * deactivates this object. Separate helpers check that an APK holds a readable manifest and DEX
 * code and can match an expected SHA-256.
 */
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UpdateStartPage : MonoBehaviour
{
    /// <summary>
    /// These UI references are assigned in the Inspector. Log checks logtext for null, but the
    /// percentage text and the progress image are used without any check.
    /// </summary>
    [SerializeField] private Text logtext;
    [SerializeField] private Text downloadPercecntText;
    [SerializeField] private Image progressImg;

    [SerializeField] private string expectedApkSha256;

    /// <summary>
    /// These flags are written by the worker thread and read by the coroutine on the main thread.
    /// The worker sets isUnzipFailed before isThreadFinished, and the coroutine checks the failure
    /// flag again after its loop, so a failure that arrives in the same frame as completion is
    /// still handled.
    /// </summary>
    bool isThreadFinished = false;
    bool isUnzipFailed = false;
    /// <summary>
    /// Holds the fraction of entries extracted, from 0 to 1, and is reset to 0 when a new
    /// extraction starts. It is volatile so the main thread reads the worker's latest value.
    /// </summary>
    volatile float extractProgress = 0f;
    Thread unzipThread;

    private void Start()
    {
        // Runs before the coroutines start, so the processes are stopped before the backup step
        // moves files out of the launcher folder.
        KillLauncher();
        LauncherUpdateStart();
    }

    private void LauncherUpdateStart()
    {
        // Both coroutines write the same progress image. StartCoroutine runs UpdateStart_PC
        // synchronously up to its first yield, so the backup and the archive check happen in this
        // same frame.
        StartCoroutine(SmoothProgressUpdate(0.5f, 0.5f));
        StartCoroutine(UpdateStart_PC());
    }

    private IEnumerator UpdateStart_PC()
    {
        // launcher.zip 경로 확인: Beta 빌드 우선, 없으면 Release
        string betaLauncherZip = @"C:\Gunpower_3\Gunpower\Launcher\temp\launcher.zip";
        // The fixed path is checked first and this temp-folder path second. If neither exists, the
        // update ends as failed before anything in the launcher folder is touched.
        string releaseLauncherZip = Path.Combine(PathManager.Instance.foldertemp, "launcher.zip");

        string launcherZipTemp;
        if (File.Exists(betaLauncherZip))
        {
            launcherZipTemp = betaLauncherZip;
            Log($"[PC] launcher.zip found in beta path");
        }
        else if (File.Exists(releaseLauncherZip))
        {
            launcherZipTemp = releaseLauncherZip;
            Log($"[PC] launcher.zip found in release path");
        }
        else
        {
            Log($"[PC] launcher.zip not found");
            Log($"   Beta: {betaLauncherZip}");
            Log($"   Release: {releaseLauncherZip}");
            // Both deletions are attempted even though neither file exists; DeleteUpdateFile only
            // logs a skip for a missing file.
            DeleteUpdateFile(betaLauncherZip, "launcher.zip");
            DeleteUpdateFile(releaseLauncherZip, "launcher.zip");
            GameManager.instance.isUpdateFailed = true;
            GameManager.instance.updaterState = GameManager.UpdaterState.END;
            gameObject.SetActive(false);
            yield break;
        }

        // This is the backup target for the current launcher files. It is emptied and recreated on
        // each run, so only one backup generation is kept.
        string oldVersionLauncherPath = @"C:\GunPower\Gunpower\OldVersion\Launcher";

        // Launcher 폴더가 존재하는지 확인
        if (Directory.Exists(PathManager.Instance.launcherPath))
        {
            // Records whether any move may have happened, so the catch block moves files back only
            // when the backup folder could hold launcher files.
            bool backupMoveStarted = false;
            // 기존 launcher 파일 백업
            try
            {
                // OldVersion 폴더가 이미 있으면 삭제 (오래된 백업 덮어쓰기)
                if (Directory.Exists(oldVersionLauncherPath))
                {
                    Directory.Delete(oldVersionLauncherPath, true);
                }

                // OldVersion 폴더 다시 생성
                Directory.CreateDirectory(oldVersionLauncherPath);

                // Launcher 폴더의 모든 파일을 OldVersion으로 이동
                backupMoveStarted = true;
                // Files are moved rather than copied, which leaves the launcher folder empty for
                // the extraction step. Top-level files go first, then whole subfolders.
                foreach (string file in Directory.GetFiles(PathManager.Instance.launcherPath))
                {
                    string fileName = Path.GetFileName(file);
                    File.Move(file, Path.Combine(oldVersionLauncherPath, fileName));
                }

                // 하위 폴더도 이동
                foreach (string dir in Directory.GetDirectories(PathManager.Instance.launcherPath))
                {
                    string dirName = Path.GetFileName(dir);
                    Directory.Move(dir, Path.Combine(oldVersionLauncherPath, dirName));
                }

                // Backup 완료 검증: OldVersion에 파일이 있는지 확인
                var backupFiles = Directory.GetFiles(oldVersionLauncherPath, "*", SearchOption.AllDirectories);
                // If the launcher folder existed but the backup ends up with no files at any
                // depth, the update ends here as failed and the archive is deleted.
                if (backupFiles.Length == 0)
                {
                    Log($"[PC] Backup verification failed: OldVersion is empty");
                    DeleteUpdateFile(launcherZipTemp, "launcher.zip");
                    GameManager.instance.isUpdateFailed = true;
                    GameManager.instance.updaterState = GameManager.UpdaterState.END;
                    gameObject.SetActive(false);
                    yield break;
                }

                Log($"[PC] Launcher backed up to OldVersion - {backupFiles.Length} files");
            }
            catch (Exception ex)
            {
                Log($"[PC] Backup failed: {ex.Message}");
                // Moves top-level files and folders back. A failure while restoring is only
                // logged, and the update is still reported as failed.
                if (backupMoveStarted)
                {
                    try
                    {
                        foreach (string file in Directory.GetFiles(oldVersionLauncherPath))
                        {
                            File.Move(file, Path.Combine(PathManager.Instance.launcherPath, Path.GetFileName(file)));
                        }
                        foreach (string dir in Directory.GetDirectories(oldVersionLauncherPath))
                        {
                            Directory.Move(dir, Path.Combine(PathManager.Instance.launcherPath, Path.GetFileName(dir)));
                        }
                    }
                    catch (Exception restoreEx)
                    {
                        Log($"[PC] Restore failed: {restoreEx.Message}");
                    }
                }
                DeleteUpdateFile(launcherZipTemp, "launcher.zip");
                GameManager.instance.isUpdateFailed = true;
                GameManager.instance.updaterState = GameManager.UpdaterState.END;
                gameObject.SetActive(false);
                yield break;
            }
        }
        else
        {
            // Launcher 폴더가 없으면 생성
            Directory.CreateDirectory(PathManager.Instance.launcherPath);
            Log($"[PC] Created launcher folder: {PathManager.Instance.launcherPath}");
        }

        // Jumps the bar to 50% once the backup is done; extraction then fills the range from 50%
        // to 95%.
        UpdateProgress(0.5f);

        // launcher.zip 압축 해제 영역 - 유효성 검증
        if (!ValidateZipFile(launcherZipTemp))
        {
            // ValidateZipFile only confirms that the archive is non-empty and opens with at least
            // one entry. On failure, the backed-up files are moved back into the launcher folder.
            Log($"[PC] launcher.zip is corrupted or empty");
            DeleteUpdateFile(launcherZipTemp, "launcher.zip");
            RestoreLauncherFromOldVersion(oldVersionLauncherPath);
            GameManager.instance.isUpdateFailed = true;
            GameManager.instance.updaterState = GameManager.UpdaterState.END;
            gameObject.SetActive(false);
            yield break;
        }

        // Cleared before the worker starts, so the polling loop below reacts only to this run's
        // failure.
        isUnzipFailed = false;
        LauncherUpdateStart(launcherZipTemp);

        // Polls once per frame until the worker sets isThreadFinished; the coroutine never blocks
        // on the thread.
        while (!isThreadFinished)
        {
            if (isUnzipFailed)
            {
                Log($"[PC] Unzip failed, restoring from OldVersion...");
                DeleteUpdateFile(launcherZipTemp, "launcher.zip");
                RestoreLauncherFromOldVersion(oldVersionLauncherPath);
                GameManager.instance.isUpdateFailed = true;
                GameManager.instance.updaterState = GameManager.UpdaterState.END;
                gameObject.SetActive(false);
                yield break;
            }

            // Maps extraction onto 50% to 95% of the bar. For example, an extractProgress of 0.4
            // gives 0.5 + 0.18 = 0.68, shown as "68%".
            float actualProgress = 0.5f + (extractProgress * 0.45f);
            UpdateProgress(actualProgress);

            downloadPercecntText.text = string.Format("{0:0}%", actualProgress * 100);
            yield return null;
        }

        // Repeats the failure check because the worker can set both flags between two frames,
        // which ends the loop without entering its failure branch.
        if (isUnzipFailed)
        {
            Log($"[PC] Unzip failed, restoring from OldVersion...");
            DeleteUpdateFile(launcherZipTemp, "launcher.zip");
            RestoreLauncherFromOldVersion(oldVersionLauncherPath);
            GameManager.instance.isUpdateFailed = true;
            GameManager.instance.updaterState = GameManager.UpdaterState.END;
            gameObject.SetActive(false);
            yield break;
        }

        // Reached only after a successful extraction. The archive is deleted first, then the
        // backup; a failure to remove the backup is only logged and does not fail the update.
        DeleteUpdateFile(launcherZipTemp, "launcher.zip");

        // OldVersion 백업 폴더 삭제 (복구 완료 불필요)
        try
        {
            if (Directory.Exists(oldVersionLauncherPath))
            {
                Directory.Delete(oldVersionLauncherPath, true);
            }
            Log($"[PC] OldVersion backup deleted");
        }
        catch (Exception ex)
        {
            Log($"[PC] Failed to delete OldVersion backup: {ex.Message}");
        }

        UpdateProgress(1f);
        downloadPercecntText.text = string.Format("{0:0}%", 100f);

        // Holds the full bar on screen for one second before reporting success and hiding this
        // object.
        yield return new WaitForSeconds(1);

        GameManager.instance.isUpdateFailed = false;
        GameManager.instance.updaterState = GameManager.UpdaterState.END;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// ZIP 파일의 유효성을 검증
    /// </summary>
    private bool ValidateZipFile(string zipPath)
    {
        try
        {
            // Missing or zero-byte files fail before the archive is opened. Any exception from
            // reading the archive, such as one for a file that is not a zip, also returns false
            // rather than propagating.
            if (!File.Exists(zipPath) || new FileInfo(zipPath).Length == 0)
            {
                return false;
            }

            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                if (zip.Entries.Count == 0)
                {
                    return false;
                }
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// OldVersion 백업에서 Launcher 폴더 복구
    /// </summary>
    private void RestoreLauncherFromOldVersion(string oldVersionLauncherPath)
    {
        try
        {
            // If the backup folder is absent, nothing is changed and the launcher folder keeps its
            // current contents.
            if (!Directory.Exists(oldVersionLauncherPath))
            {
                Log($"[PC] OldVersion backup not found, cannot restore");
                return;
            }

            // Launcher 폴더 비우기
            if (Directory.Exists(PathManager.Instance.launcherPath))
            {
                // The launcher folder is emptied first so that files placed by the extraction step
                // can't mix with the restored ones.
                foreach (var file in Directory.GetFiles(PathManager.Instance.launcherPath))
                {
                    File.Delete(file);
                }
                foreach (var dir in Directory.GetDirectories(PathManager.Instance.launcherPath))
                {
                    Directory.Delete(dir, true);
                }
            }
            else
            {
                Directory.CreateDirectory(PathManager.Instance.launcherPath);
            }

            // OldVersion -> Launcher로 이동
            foreach (var file in Directory.GetFiles(oldVersionLauncherPath))
            {
                string fileName = Path.GetFileName(file);
                File.Move(file, Path.Combine(PathManager.Instance.launcherPath, fileName));
            }
            foreach (var dir in Directory.GetDirectories(oldVersionLauncherPath))
            {
                string dirName = Path.GetFileName(dir);
                Directory.Move(dir, Path.Combine(PathManager.Instance.launcherPath, dirName));
            }

            // The backup folder is removed after its contents move back. Any exception in these
            // steps is logged, and the restore stops where it failed.
            Directory.Delete(oldVersionLauncherPath, true);
            Log($"[PC] Launcher restored from OldVersion successfully");
        }
        catch (Exception ex)
        {
            Log($"[PC] Restore failed: {ex.Message}");
        }
    }

    private void LauncherUpdateStart(string path)
    {
        StartUnzip(path);
    }

    /// <summary>
    /// Resets progress and starts a new worker thread for the given archive. It returns at once,
    /// and the caller learns the outcome only through the shared flags.
    /// </summary>
    public void StartUnzip(string file)
    {
        extractProgress = 0f;
        unzipThread = new Thread(() => UnzipFileInBackground(file));
        unzipThread.Start();
    }

    /// <summary>
    /// Runs on the worker thread. Its outcome reaches the coroutine through isUnzipFailed and
    /// isThreadFinished.
    /// </summary>
    public bool UnzipFileInBackground(string filePath)
    {
        try
        {
            string zipFilePath = filePath;
            // The extraction folder is the archive path with ".zip" removed; for example,
            // temp\launcher.zip extracts into temp\launcher beside it.
            string filePathWithoutZip = filePath.Replace(".zip", "");

            using (ZipFile zip = ZipFile.Read(zipFilePath))
            {
                // Only events with a known entry total update progress, which avoids dividing by
                // zero. For example, 30 of 120 entries gives 0.25, which the coroutine shows as
                // 61%.
                zip.ExtractProgress += (sender, e) =>
                {
                    if (e.EntriesTotal > 0)
                    {
                        extractProgress = (float)e.EntriesExtracted / e.EntriesTotal;
                    }
                };

                // OverwriteSilently lets files left in the extraction folder by an earlier run be
                // replaced without an exception.
                zip.ExtractAll(filePathWithoutZip, ExtractExistingFileAction.OverwriteSilently);
            }

            string zipFolder = filePathWithoutZip;

            // Top-level files replace same-named files in the launcher folder. File.Move fails
            // when the destination exists, hence the delete first.
            foreach (string file in Directory.GetFiles(zipFolder))
            {
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(PathManager.Instance.launcherPath, fileName);

                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }

                File.Move(file, destFile);
            }

            // Subfolders replace same-named launcher subfolders wholesale, so files present only
            // in the old subfolder are removed.
            foreach (string dir in Directory.GetDirectories(zipFolder))
            {
                string dirName = Path.GetFileName(dir);
                string destDir = Path.Combine(PathManager.Instance.launcherPath, dirName);

                if (Directory.Exists(destDir))
                {
                    Directory.Delete(destDir, true);
                }

                Directory.Move(dir, destDir);
            }

            // zipFolder 내부의 모든 파일과 폴더가 이동된 후 폴더 삭제
            if (Directory.GetFiles(zipFolder).Length == 0 && Directory.GetDirectories(zipFolder).Length == 0)
            {
                // The extraction folder is removed only once it is empty; Directory.Delete without
                // recursion would throw otherwise.
                Directory.Delete(zipFolder);
            }

            // Set only after every move, so the coroutine leaves its loop only after all files are
            // placed.
            isThreadFinished = true;
            return true;
        }
        catch (Exception e)
        {
            // Any failure, whether in extraction or in moving, is logged and flagged. Files
            // already moved stay in the launcher folder until the coroutine's restore empties it.
            UnityEngine.Debug.LogError("Exception during unzipping: " + e.Message);
            if (e.InnerException != null)
            {
                UnityEngine.Debug.LogError("Inner exception: " + e.InnerException.Message);
            }
            isUnzipFailed = true;
            isThreadFinished = true;
            return false;
        }
    }

    private void MigrateBetaToRelease()
    {
    }

    /// <summary>
    /// Copies a folder recursively and overwrites existing files. A missing source returns
    /// silently, while other IO errors propagate to the caller.
    /// </summary>
    private void MigrateDirectory(string sourceDir, string destDir)
    {
        if (!Directory.Exists(sourceDir)) return;

        if (!Directory.Exists(destDir))
        {
            Directory.CreateDirectory(destDir);
        }

        foreach (string file in Directory.GetFiles(sourceDir))
        {
            string fileName = Path.GetFileName(file);
            string destFile = Path.Combine(destDir, fileName);
            File.Copy(file, destFile, true);
        }

        foreach (string subDir in Directory.GetDirectories(sourceDir))
        {
            string dirName = Path.GetFileName(subDir);
            string destSubDir = Path.Combine(destDir, dirName);
            MigrateDirectory(subDir, destSubDir);
        }
    }

    /// <summary>
    /// Also a recursive overwrite copy, but IOException is caught at each level. A failure skips
    /// the rest of that folder while the parent's loop goes on. A missing source also lands in the
    /// catch, since DirectoryNotFoundException is an IOException.
    /// </summary>
    private void CopyDirectory(string sourceDir, string destinationDir)
    {
        if (!Directory.Exists(destinationDir))
        {
            Directory.CreateDirectory(destinationDir);
        }

        try
        {
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(file);
                string destFile = Path.Combine(destinationDir, fileName);
                File.Copy(file, destFile, true);
            }

            foreach (string dir in Directory.GetDirectories(sourceDir))
            {
                string dirName = Path.GetFileName(dir);
                string destDir = Path.Combine(destinationDir, dirName);
                CopyDirectory(dir, destDir);
            }
        }
        catch (IOException e)
        {
            UnityEngine.Debug.LogWarning("CopyDirectory 오류: " + e.Message);
        }
    }

    public void UpdateProgress(float progress)
    {
        // Clamps to 0 to 1, so 1.2 fills the bar fully and a negative value empties it.
        progressImg.fillAmount = Mathf.Clamp01(progress);
    }

    /// <summary>
    /// speed is used as the duration in seconds. For example, from an empty bar with target 0.5 and
    /// duration 0.5, the fill is 0.25 after 0.25 s. The loop ends early once the fill reaches the
    /// target, and the final assignment snaps to the exact target when time runs out first.
    /// </summary>
    private IEnumerator SmoothProgressUpdate(float targetProgress, float speed = 0.5f)
    {
        float startProgress = progressImg.fillAmount;
        float elapsedTime = 0f;
        float duration = speed;

        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsedTime / duration);
            progressImg.fillAmount = Mathf.Lerp(startProgress, targetProgress, progress);

            downloadPercecntText.text = string.Format("{0:0}%", progressImg.fillAmount * 100);
            if (progressImg.fillAmount >= targetProgress)
            {
                yield break;
            }
            yield return null;
        }

        progressImg.fillAmount = targetProgress;
    }

    /// <summary>
    /// Eases the bar from startValue to endValue, but stops without the final snap as soon as the
    /// extraction thread reports that it is finished.
    /// </summary>
    private IEnumerator ChangeValueOverTime(float startValue, float endValue, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            if (isThreadFinished)
            {
                yield break;
            }
            elapsed += Time.deltaTime;
            float targetValue = Mathf.Clamp01(elapsed / duration);

            progressImg.fillAmount = Mathf.Lerp(startValue, endValue, targetValue);

            downloadPercecntText.text = string.Format("{0:0}%", progressImg.fillAmount * 100);
            yield return null;
        }

        progressImg.fillAmount = endValue;
    }

    /// <summary>
    /// 로그를 Console과 logText UI에 출력
    /// </summary>
    private void Log(string msg)
    {
        // Each message replaces the previous one in the UI text, so only the latest is shown,
        // while the console keeps them all.
        UnityEngine.Debug.Log(msg);
        if (logtext != null)
        {
            logtext.text = msg;
        }
    }

    // 무결성 검증 (ZIP 엔드)
    private bool ValidateApkByManifestAndDex(string apkPath, out string reason, string expectedSha256 = null)
    {
        // Checks run cheapest first: existence, file stability, required entries, full reads of
        // those entries, size thresholds, and then the optional whole-file hash. reason becomes
        // "ok" only when every check passes.
        reason = "unknown";

        if (string.IsNullOrEmpty(apkPath) || !File.Exists(apkPath))
        {
            // Existence, stability, entry and read failures also set GameManager's failure flag.
            // Size, hash and exception failures report only through reason.
            GameManager.instance.isUpdateFailed = true;
            reason = "파일 없음";

            return false;
        }
        // 쓰기 중/잠금 의심
        if (!IsFileStable(apkPath))
        {
            reason = "파일이 아직 복사 중이거나 잠겨 있음";
            GameManager.instance.isUpdateFailed = true;
            return false;
        }

        try
        {
            using (var zip = ZipFile.Read(apkPath))
            {
                // 필수 엔트리 존재
                var manifest = zip.Entries.FirstOrDefault(e => string.Equals(e.FileName, "AndroidManifest.xml", StringComparison.OrdinalIgnoreCase));
                // Entry names are compared case-insensitively and include their folder path, so
                // only a manifest at the archive root matches.
                if (manifest == null || manifest.UncompressedSize == 0)
                {
                    reason = "AndroidManifest.xml 없음/사이즈 0";
                    GameManager.instance.isUpdateFailed = true;
                    return false;
                }

                // Any entry ending in .dex counts, in any folder, and all of them are read fully
                // with their sizes summed.
                var dexEntries = zip.Entries.Where(e => e.FileName.EndsWith(".dex", StringComparison.OrdinalIgnoreCase)).ToList();
                if (dexEntries.Count == 0)
                {
                    reason = "classes.dex 없음";
                    GameManager.instance.isUpdateFailed = true;
                    return false;
                }

                // 모든 필수 엔트리 "통독" 시도 (CRC 포함)
                long manifestBytes;
                if (!ReadEntryCompletely(manifest, out manifestBytes))
                {
                    reason = "AndroidManifest.xml 손상(읽기 실패)";
                    GameManager.instance.isUpdateFailed = true;
                    return false;
                }

                long dexTotalBytes = 0;
                foreach (var dex in dexEntries)
                {
                    long b;
                    if (!ReadEntryCompletely(dex, out b))
                    {
                        reason = dex.FileName + " 손상(읽기 실패)";
                        GameManager.instance.isUpdateFailed = true;
                        return false;
                    }
                    dexTotalBytes += b;
                }

                // 간단한 크기 휴리스틱(THRESHOLD 조정 가능)
                if (manifestBytes < 512) { reason = "Manifest 크기 비정상"; return false; }
                // The manifest must decompress to at least 512 bytes, and all DEX entries together
                // to at least 51,200 bytes (50 × 1024).
                if (dexTotalBytes < 50 * 1024) { reason = "DEX 크기 비정상"; return false; }

                // 선택적 SHA-256 비교 (서버 값 있으면 활성화)
                if (!string.IsNullOrWhiteSpace(expectedSha256))
                {
                    // Hashes the whole APK file, not only the checked entries, and compares the
                    // result after normalisation by HashEquals.
                    string actual = ComputeSha256(apkPath);
                    if (!HashEquals(actual, expectedSha256))
                    {
                        reason = "SHA-256 불일치";
                        return false;
                    }
                }
            }

            reason = "ok";
            return true;
        }
        catch (BadReadException ex)
        {
            // BadReadException from the zip library is reported apart from other exceptions.
            reason = "ZIP 읽기 오류(손상 가능): " + ex.Message;
            return false;
        }
        catch (Exception ex)
        {
            reason = "예외: " + ex.Message;
            return false;
        }
    }

    // 쓰기 중/잠금 의심 체크: 길이 변동 없음 + 읽기 전용 오픈 성공(읽기 공유 허용)
    private bool IsFileStable(string path)
    {
        try
        {
            var fi = new FileInfo(path);
            // A zero-length file counts as unstable.
            if (!fi.Exists || fi.Length == 0) return false;

            // Opening with FileShare.Read fails when another handle has the file open for writing,
            // and the catch turns that failure into false.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // A length that differs from the one read a moment earlier means the file is still
                // changing.
                if (fs.Length != fi.Length) return false; // 그 사이 변경

                // 마지막 바이트 한 번 읽어보는 정도로 최소 확인
                if (fs.Length > 0)
                {
                    // Seeking to the last byte and reading it confirms the file's end is readable;
                    // ReadByte returns -1 when there is no data.
                    fs.Seek(-1, SeekOrigin.End);
                    int b = fs.ReadByte();
                    if (b < 0) return false;
                }
            }
            return true;
        }
        catch { return false; }
    }

    // 엔트리 완전 읽기(CRC까지 계산되어 손상 검출 가능)
    private bool ReadEntryCompletely(ZipEntry entry, out long uncompressedBytes)
    {
        // Reads the decompressed entry to its end in 64 KB chunks and counts the bytes. Any
        // exception raised while reading, such as one for damaged data, gives false, as does
        // reading zero bytes from an entry whose recorded size is above zero.
        uncompressedBytes = 0;
        try
        {
            using (var crcStream = entry.OpenReader()) // CrcCalculatorStream
            {
                var buffer = new byte[64 * 1024];
                int n;
                while ((n = crcStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    uncompressedBytes += n;
                }
            }
            // 예상 크기와도 비교 (>0일 때)
            if (entry.UncompressedSize > 0 && uncompressedBytes == 0)
                return false;

            return true;
        }
        catch
        {
            return false;
        }
    }

    // SHA-256
    private string ComputeSha256(string path)
    {
        using (var fs = File.OpenRead(path))
        using (var sha = SHA256.Create())
        {
            var hash = sha.ComputeHash(fs);
            // BitConverter produces pairs like "AB-CD"; removing the hyphens yields 64 uppercase
            // hex characters for a SHA-256 hash.
            return BitConverter.ToString(hash).Replace("-", ""); // 대문자 HEX
        }
    }
    private bool HashEquals(string a, string b)
    {
        // Null becomes empty, spaces and hyphens are removed, and case is ignored, so "ab-cd" and
        // "ABCD" compare equal; two null inputs are also equal.
        var na = (a ?? "").Trim().Replace(" ", "").Replace("-", "").ToUpperInvariant();
        var nb = (b ?? "").Trim().Replace(" ", "").Replace("-", "").ToUpperInvariant();
        return na == nb;
    }

    #region Update_Fix
    private void DeleteUpdateFile(string path, string fileType)
    {
        try
        {
            // Never throws: a missing path or an empty string is logged as skipped, and a delete
            // error is logged as failed.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
                Log($"[{fileType}] deleted successfully: {path}");
            }
            else
            {
                Log($"[{fileType}] not found, skip delete: {path}");
            }
        }
        catch (Exception e)
        {
            Log($"[{fileType}] Failed to delete: {e.Message}");
        }
    }

    private void KillLauncher()
    {
        try
        {
            // Matches processes by name without the extension, and each one gets up to 5 seconds
            // to exit after Kill. An exception skips any remaining processes and is logged as a
            // warning.
            var processes = Process.GetProcessesByName("launcher");
            foreach (var process in processes)
            {
                UnityEngine.Debug.Log($"[Updater] Killing launcher process: {process.Id}");
                process.Kill();
                process.WaitForExit(5000);
            }
            UnityEngine.Debug.Log("[Updater] Launcher processes terminated");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning($"[Updater] Failed to kill launcher: {e.Message}");
        }
    }
    #endregion
}
