using Ionic.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// PC 콘텐츠 설치/실행 (ContentsManager 가 AddComponent 로 붙인다).
/// 설치: 다운로드된 foldertemp/{code}.zip 을 추출 폴더(foldertemp/{code})에 풀고
///       최종 설치 폴더 gamesPath/{code}/{code} 로 옮긴다 (기존 설치는 교체). 성공하면 zip 삭제.
///       Enqueue 된 설치는 코루틴 하나가 순서대로 처리한다.
///       결과 보고: 성공 → ContentsManager.ApkDownloadComplete("com.fentador.{code}|Success|{name}")
///                 (Android 설치 결과와 같은 경로로 bin 갱신 / 이벤트 발행), 실패 → ContentEvents.RaiseInstallFailed
/// 실행: gamesPath/{code}/{code}/{code}.exe 를 Process 로 실행하고 창/종료 상태를 알려준다 (Windows 전용).
/// </summary>
public class ContentsInstaller : MonoBehaviour
{
    const string PackagePrefix = "com.fentador.";

    // 설치 대기열
    private readonly Queue<ContentsDataManager.ContentsInfo> _installQueue = new Queue<ContentsDataManager.ContentsInfo>();
    // 설치 중(대기 포함)인 콘텐츠 코드 — MarkInstallEnd 로 해제
    private readonly HashSet<string> _installingCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    private bool _isProcessing;

    // 실행 상태
    private Process _contentProcess;
    public bool LaunchFailed { get; private set; }

    #region Install

    public void Enqueue(ContentsDataManager.ContentsInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.contentCode))
        {
            Debug.LogWarning("[ContentsInstaller] Enqueue skipped - invalid info/contentCode");
            return;
        }

        string code = ToBaseCode(info.contentCode);
        if (_installQueue.Any(q => string.Equals(ToBaseCode(q.contentCode), code, StringComparison.OrdinalIgnoreCase)))
        {
            Debug.Log($"[ContentsInstaller] Already queued: {info.contentCode}");
            return;
        }

        _installQueue.Enqueue(info);
        _installingCodes.Add(code);
        Debug.Log($"[ContentsInstaller] Enqueue: {info.contentName} ({info.contentCode}), queue={_installQueue.Count}");

        if (!_isProcessing)
        {
            StartCoroutine(ProcessQueue());
        }
    }

    private IEnumerator ProcessQueue()
    {
        _isProcessing = true;

        while (_installQueue.Count > 0)
        {
            var info = _installQueue.Dequeue();
            yield return StartCoroutine(InstallCoroutine(info));
        }

        _isProcessing = false;
    }

    public bool IsInstallingFor(string contentCode)
    {
        if (string.IsNullOrEmpty(contentCode))
            return false;

        string code = ToBaseCode(contentCode);
        return _installingCodes.Contains(code)
            || _installQueue.Any(q => string.Equals(ToBaseCode(q.contentCode), code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// 설치 처리 끝 (성공/실패 공통). "com.fentador.{code}" 또는 "{code}"
    /// </summary>
    public void MarkInstallEnd(string packageName)
    {
        if (string.IsNullOrEmpty(packageName))
            return;

        _installingCodes.Remove(ToBaseCode(packageName));
    }

    /// <summary>
    /// zip 추출 → 최종 설치 폴더로 이동 (기존 설치 교체) → zip 삭제.
    /// 성공 여부는 GetFinalInstallPath() 폴더 존재로도 판단된다 (UpdatePage.InstallAndWait).
    /// </summary>
    public IEnumerator InstallCoroutine(ContentsDataManager.ContentsInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.contentCode))
        {
            Debug.LogError("[ContentsInstaller] Install failed - invalid info/contentCode");
            ContentEvents.RaiseInstallFailed(info, "invalid info/contentCode");
            yield break;
        }

        string code = info.contentCode;
        string fullCode = ToPackageName(code);
        _installingCodes.Add(ToBaseCode(code));

        // 경로는 메인 스레드에서 계산 (PathManager)
        string zipPath = info.GetZipPath();
        string extractRoot = info.GetExtractRoot();
        string installRoot = info.GetInstallRoot();
        string finalPath = info.GetFinalInstallPath();

        Debug.Log($"[ContentsInstaller] Install start: {info.contentName} ({code}) {zipPath} -> {finalPath}");

        // 압축 해제/파일 이동은 백그라운드에서 (화면 멈춤 방지)
        var task = Task.Run(() => ExtractAndPlace(code, zipPath, extractRoot, installRoot, finalPath));
        while (!task.IsCompleted)
        {
            yield return null;
        }

        string error = task.IsFaulted
            ? task.Exception.GetBaseException().Message
            : task.Result;

        MarkInstallEnd(fullCode);

        if (error != null)
        {
            Debug.LogError($"[ContentsInstaller] Install failed: {info.contentName} ({code}) - {error}");
            LogManager.WriteLog("Content Install Fail : " + info.contentName + " - " + error);
            ContentEvents.RaiseInstallFailed(info, error);
            yield break;
        }

        Debug.Log($"[ContentsInstaller] Install complete: {info.contentName} ({code}) -> {finalPath}");
        LogManager.WriteLog("Content Install : " + info.contentName + " " + info.contentVer);

        // 설치 결과 처리 (needInstall/needUpdate, package.bin, 로그, InstallCompleted 이벤트)
        if (ContentsManager.Instance != null)
        {
            ContentsManager.Instance.ApkDownloadComplete($"{fullCode}|Success|{info.contentName}");
        }
    }

    // 백그라운드 스레드에서 실행. 성공 시 null, 실패 시 사유 반환.
    private static string ExtractAndPlace(string code, string zipPath, string extractRoot, string installRoot, string finalPath)
    {
        if (!File.Exists(zipPath))
        {
            return "zip not found: " + zipPath;
        }

        string backupPath = finalPath + ".old";
        bool hadOld = false;

        try
        {
            // 1) 추출 폴더에 압축 해제
            if (Directory.Exists(extractRoot))
                DeleteDirectory(extractRoot);
            Directory.CreateDirectory(extractRoot);

            using (ZipFile zip = ZipFile.Read(zipPath))
            {
                zip.ExtractAll(extractRoot, ExtractExistingFileAction.OverwriteSilently);
            }

            string sourceDir = FindContentRoot(extractRoot, code);
            if (!File.Exists(Path.Combine(sourceDir, code + ".exe")))
            {
                Debug.LogWarning($"[ContentsInstaller] {code}.exe not found in archive: {zipPath}");
            }

            // 2) 기존 설치는 백업 후 교체
            Directory.CreateDirectory(installRoot);
            if (Directory.Exists(backupPath))
                DeleteDirectory(backupPath);
            if (Directory.Exists(finalPath))
            {
                Directory.Move(finalPath, backupPath);
                hadOld = true;
            }

            MoveDirectory(sourceDir, finalPath);
        }
        catch (Exception e)
        {
            // 실패 → 기존 설치 복원, 추출 폴더 정리 (zip 은 남김)
            try
            {
                if (hadOld)
                {
                    if (Directory.Exists(finalPath))
                        DeleteDirectory(finalPath);
                    Directory.Move(backupPath, finalPath);
                }
                if (Directory.Exists(extractRoot))
                    DeleteDirectory(extractRoot);
            }
            catch (Exception restoreError)
            {
                Debug.LogWarning($"[ContentsInstaller] Restore after failure failed: {restoreError.Message}");
            }
            return e.Message;
        }

        // 3) 정리: 백업, 추출 폴더, zip 삭제
        try
        {
            if (hadOld && Directory.Exists(backupPath))
                DeleteDirectory(backupPath);
            if (Directory.Exists(extractRoot))
                DeleteDirectory(extractRoot);
            if (File.Exists(zipPath))
            {
                File.SetAttributes(zipPath, FileAttributes.Normal);
                File.Delete(zipPath);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[ContentsInstaller] Cleanup failed: {e.Message}");
        }

        return null;
    }

    // 압축 안에서 콘텐츠 폴더 찾기: {code}.exe 가 있는 가장 얕은 폴더,
    // 없으면 파일 없이 폴더 하나만 감싼 경우 그 안으로 내려간다.
    private static string FindContentRoot(string extractRoot, string code)
    {
        string exeName = code + ".exe";
        if (File.Exists(Path.Combine(extractRoot, exeName)))
            return extractRoot;

        string exe = Directory.GetFiles(extractRoot, exeName, SearchOption.AllDirectories)
            .OrderBy(p => p.Length)
            .FirstOrDefault();
        if (exe != null)
            return Path.GetDirectoryName(exe);

        string dir = extractRoot;
        while (Directory.GetFiles(dir).Length == 0)
        {
            var subDirs = Directory.GetDirectories(dir);
            if (subDirs.Length != 1)
                break;
            dir = subDirs[0];
        }
        return dir;
    }

    private static void MoveDirectory(string source, string dest)
    {
        try
        {
            Directory.Move(source, dest);
        }
        catch (IOException)
        {
            // 다른 드라이브 등 Move 불가 → 복사 후 삭제
            CopyDirectory(source, dest);
            DeleteDirectory(source);
        }
    }

    private static void CopyDirectory(string source, string dest)
    {
        Directory.CreateDirectory(dest);
        foreach (var file in Directory.GetFiles(source))
        {
            File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
        }
        foreach (var dir in Directory.GetDirectories(source))
        {
            CopyDirectory(dir, Path.Combine(dest, Path.GetFileName(dir)));
        }
    }

    // 읽기 전용 속성 해제 후 삭제
    private static void DeleteDirectory(string path)
    {
        foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
        {
            try { File.SetAttributes(file, FileAttributes.Normal); } catch { }
        }
        Directory.Delete(path, true);
    }

    private static string ToBaseCode(string code)
    {
        if (string.IsNullOrEmpty(code))
            return code;
        return code.StartsWith(PackagePrefix, StringComparison.OrdinalIgnoreCase)
            ? code.Substring(PackagePrefix.Length)
            : code;
    }

    private static string ToPackageName(string code)
    {
        return code.StartsWith(PackagePrefix, StringComparison.OrdinalIgnoreCase)
            ? code
            : PackagePrefix + code;
    }

    #endregion

    #region Launch

    public void ResetLaunchState()
    {
        if (_contentProcess != null)
        {
            _contentProcess.Dispose();
            _contentProcess = null;
        }
        LaunchFailed = false;
    }

    /// <summary>
    /// delay 후 gamesPath/{code}/{code}/{code}.exe 실행. 실패하면 LaunchFailed.
    /// </summary>
    public IEnumerator LaunchAfterDelay(ContentsDataManager.ContentsInfo info, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        if (info == null || string.IsNullOrEmpty(info.contentCode))
        {
            Debug.LogError("[ContentsInstaller] Launch failed - invalid info/contentCode");
            LaunchFailed = true;
            yield break;
        }

        string code = info.contentCode;
        string exePath = Path.Combine(PathManager.Instance.gamesPath, code, code, code + ".exe");

        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Debug.Log($"[ContentsInstaller] Launch skipped - .exe contents can only run on Windows: {exePath}");
            LaunchFailed = true;
            yield break;
        }

        if (!File.Exists(exePath))
        {
            Debug.LogError($"[ContentsInstaller] Launch failed - file not found: {exePath}");
            LaunchFailed = true;
            yield break;
        }

        try
        {
            var psi = new ProcessStartInfo
            {
                FileName = exePath,
                WorkingDirectory = Path.GetDirectoryName(exePath),
                UseShellExecute = false
            };
            _contentProcess = Process.Start(psi);
            if (_contentProcess == null)
            {
                Debug.LogError($"[ContentsInstaller] Launch failed - process not started: {exePath}");
                LaunchFailed = true;
            }
            else
            {
                Debug.Log($"[ContentsInstaller] Launched: {exePath} (pid {_contentProcess.Id})");
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[ContentsInstaller] Launch failed: {exePath} - {e.Message}");
            LaunchFailed = true;
        }
    }

    /// <summary>
    /// 콘텐츠 프로세스가 실행 중이고 메인 창이 떴는지. 창이 뜨기 전에 종료되면 LaunchFailed.
    /// </summary>
    public bool IsContentWindowReady()
    {
        if (_contentProcess == null)
            return false;

        try
        {
            if (_contentProcess.HasExited)
            {
                if (!LaunchFailed)
                {
                    Debug.LogError($"[ContentsInstaller] Content exited before its window opened (exit code {_contentProcess.ExitCode})");
                }
                LaunchFailed = true;
                return false;
            }

            _contentProcess.Refresh();
            return _contentProcess.MainWindowHandle != IntPtr.Zero;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[ContentsInstaller] IsContentWindowReady: {e.Message}");
            return false;
        }
    }

    public bool IsContentExited()
    {
        if (_contentProcess == null)
            return true;

        try
        {
            return _contentProcess.HasExited;
        }
        catch (Exception)
        {
            return true;
        }
    }

    #endregion
}
