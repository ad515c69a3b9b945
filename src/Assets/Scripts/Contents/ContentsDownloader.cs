/*
 * Downloads per-content archive files into a temporary folder, and fetches JSON, retrying with
 * capped exponential backoff. A lock-guarded set of content codes stops the same code from being
 * downloaded twice at once. Each download method adds its code and marks it pending with
 * ContentsManager before any request, then removes and unmarks it when it ends. Download drives
 * UnityWebRequest itself: it resumes partial files with Range requests, aborts stalled transfers
 * and checks size and archive validity before calling onComplete. DownloadSimple and GetJson hand
 * each attempt to UnityWebRequestManager, DownloadMasterSlave chains two Download runs, and all
 * results come back only through callbacks.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;   // HashSet
using System.Threading;            // Monitor
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The in-progress set belongs to one instance, so duplicate-download protection only covers
/// coroutines started on that same instance.
/// </summary>
public class ContentsDownloader
{
    /// <summary>
    /// Bounds the attempts of DownloadSimple and GetJson; Download counts its passes against
    /// MaxResumeAttempts instead.
    /// </summary>
    [Tooltip("다운로드/요청 실패 시 재시도 횟수(성공 시 중단)")]
    public int MaxRetries = 3;

    // ★ 이어받기 최대 시도 횟수
    [Tooltip("이어받기 최대 시도 횟수")]
    public int MaxResumeAttempts = 10;

    // ★ 정체 감지 타임아웃 (초, 90초)
    [Tooltip("다운로드 진행 정체 타임아웃(초)")]
    public float StallTimeoutSeconds = 90f;

    // ★ 지수 백오프 정책 (2s → 4s → 5s(max))
    [Tooltip("지수 백오프의 기본 대기(초). 실제 대기는 base * 2^(attempt) + jitter")]
    public float BaseBackoffSeconds = 1f;  // 기본 대기(초)
    /// <summary>
    /// Caps the whole wait, jitter included; with the defaults, attempt 3 computes 1*8 plus jitter,
    /// which is clamped to 5.
    /// </summary>
    [Tooltip("최대 백오프 대기 시간(초)")]
    public float MaxBackoffSeconds = 5f;   // 최대 대기(초)
    /// <summary>
    /// A zero or negative value turns jitter off in CalcBackoffSeconds.
    /// </summary>
    [Tooltip("대기 시간에 추가되는 지터(0 ~ JitterSeconds 무작위)")]
    public float JitterSeconds = 0.25f;    // 지터(0 ~ JitterSeconds 무작위 추가)

    // ★ 정체 감지 시작 전 유예 기간 (초)
    [Tooltip("정체 감지 시작 전 유예 기간(초)")]
    public float InitialGracePeriod = 5f;

    /// <summary>
    /// Content codes currently being downloaded; read and written only while holding _lock.
    /// </summary>
    private readonly HashSet<string> _downloadingCodes = new HashSet<string>();
    private readonly object _lock = new object();

    public bool IsDownloadingFor(string contentCode)
    {
        if (string.IsNullOrEmpty(contentCode)) return false;
        // Taking the lock keeps this check consistent with the add and remove done by the download
        // coroutines.
        lock (_lock) return _downloadingCodes.Contains(contentCode);
    }
    public bool IsDownloading(ContentsDataManager.ContentsInfo info)
        => IsDownloadingFor(info != null ? info.contentCode : null);

    // 원격에서 파일 받아오기 (PostRequestFile 없이 직접 다운로드)
    public IEnumerator Download(
        ContentsDataManager.ContentsInfo info,
        Action<float, ContentsDataManager.ContentsInfo> onProgress,
        Action<string> onError,
        Action<string, UnityWebRequest, ContentsDataManager.ContentsInfo> onComplete)
    {
        // Invalid input is reported through onError, but the duplicate case below ends without any
        // callback.
        if (info == null || string.IsNullOrEmpty(info.contentCode))
        {
            onError?.Invoke("[ContentsDownloader] invalid info/contentCode");
            yield break;
        }

        var code = info.contentCode;

        // 더블 다운로드 방지
        lock (_lock)
        {
            // A second request for a code already in progress ends at once with no onError,
            // onProgress or onComplete.
            if (_downloadingCodes.Contains(code))
                yield break; // 이미 받는 중
            _downloadingCodes.Add(code);
        }

        // ★ 다운로드 시작 → pending 등록
        ContentsManager.Instance?.MarkPending(code);

        // Android fetches an apk and every other platform a zip; the extension is used in the
        // remote folder, the remote file name and the local file name.
        var fileExt = (Application.platform == RuntimePlatform.Android) ? "apk" : "zip";
        // For example, code A1 at version 3 on a non-Android platform resolves to
        // {downloadGamePath}/zip/A1/A1_3.zip.
        var uri = $"{PathManager.Instance.downloadGamePath}/{fileExt}/{code}/{code}_{info.contentVer}.{fileExt}";
        // The local name is keyed by code alone, so any existing file at this path is treated as a
        // partial download of the current URI.
        var localPath = Path.Combine(PathManager.Instance.foldertemp, $"{code}.{fileExt}");

        bool success = false;
        int resumeAttempt = 0;
        // downloadedBytes is the resume offset and totalBytes the full expected size; both go back
        // to 0 whenever the local file is discarded.
        long downloadedBytes = 0;
        long totalBytes = 0;

        // ★ 부분 다운로드된 파일이 있으면 Range 요청으로 이어받기
        if (File.Exists(localPath))
        {
            // The length of the file on disk becomes the Range start: 400 bytes on disk leads to a
            // request for bytes=400-.
            downloadedBytes = new FileInfo(localPath).Length;
            Debug.Log($"[ContentsDownloader] Found partial file: {downloadedBytes} bytes for {code}");
        }

        // Every failed, stalled, mismatched or invalid-resume pass increments resumeAttempt, so at
        // most MaxResumeAttempts requests are sent.
        while (resumeAttempt < MaxResumeAttempts && !success)
        {
            // Append mode follows from having bytes on disk; with an offset of 0 the handler
            // writes the file from the start.
            bool appendMode = downloadedBytes > 0;

            using (var req = UnityWebRequest.Get(uri))
            {
                // ★ Range 헤더 설정 (부분 다운로드 파일이 있으면)
                if (appendMode)
                {
                    // An open-ended range asks the server for everything from the offset to the
                    // end of the file.
                    req.SetRequestHeader("Range", $"bytes={downloadedBytes}-");
                    Debug.Log($"[ContentsDownloader] Resume from byte {downloadedBytes} for {code}");
                }

                // ★ 이어받기 지원: append 모드로 DownloadHandlerFile 생성
                req.downloadHandler = new DownloadHandlerFile(localPath, appendMode);

                var op = req.SendWebRequest();

                // ★ 정체 감지 초기화
                float lastProgress = -1f;
                // stallStartTime is -1 while progress is moving, and otherwise holds the time the
                // current flat stretch began.
                float stallStartTime = -1f;
                float startTime = Time.realtimeSinceStartup;
                bool stalled = false;
                bool headerParsed = false;
                bool resumeInvalid = false;

                while (!op.isDone)
                {
                    float now = Time.realtimeSinceStartup;
                    float elapsed = now - startTime;
                    float prog = req.downloadProgress;

                    // ★ 초기 유예 기간이 지난 후에만 정체 감지 시작
                    if (elapsed > InitialGracePeriod)
                    {
                        // After the grace period, a sample within 0.0001 of the baseline starts or
                        // continues the stall timer; with the defaults, a transfer that stays flat
                        // for 90 s after its first 5 s is aborted.
                        if (Mathf.Abs(prog - lastProgress) < 0.0001f)
                        {
                            if (stallStartTime < 0f)
                            {
                                stallStartTime = now;
                            }
                            else if (now - stallStartTime >= StallTimeoutSeconds)
                            {
                                Debug.LogWarning($"[ContentsDownloader] Stall detected for {code}, aborting...");
                                stalled = true;
                                // After the abort, the loop breaks and the stalled flag sends this
                                // pass to the retry branch, keeping the bytes written so far.
                                req.Abort();
                                break;
                            }
                        }
                        else
                        {
                            // Any movement clears the timer and moves the baseline.
                            stallStartTime = -1f;
                            lastProgress = prog;
                        }
                    }
                    else
                    {
                        // During the grace period the baseline keeps following progress, so the
                        // first comparison afterwards is made against a recent value.
                        lastProgress = prog;
                    }

                    // ★ 응답 헤더에서 총 크기 파싱 (Content-Range 우선, 없으면 Content-Length)
                    if (!headerParsed && req.GetResponseHeaders() != null)
                    {
                        // Headers are handled once, on the first frame where response headers are
                        // present.
                        long responseCode = req.responseCode;

                        // ★ Resume 했는데 서버가 200 반환 (Range 미지원)
                        if (appendMode && responseCode == 200)
                        {
                            Debug.LogWarning($"[ContentsDownloader] Resume requested but server returned 200 (Range not supported) for {code}. Restarting from scratch.");
                            // A 200 answer to a Range request carries the whole file, and
                            // appending it would corrupt the partial file; so the request is
                            // aborted and the file is deleted below.
                            resumeInvalid = true;
                            req.Abort();
                            break;
                        }

                        // Content-Range 파싱 (예: "bytes 12345-99999/100000")
                        string contentRange = req.GetResponseHeader("Content-Range");
                        if (!string.IsNullOrEmpty(contentRange))
                        {
                            // The total is the text after the last slash: "bytes
                            // 12345-99999/100000" gives 100000. A non-numeric total fails TryParse
                            // and leaves totalBytes unchanged.
                            int slashIndex = contentRange.LastIndexOf('/');
                            if (slashIndex > 0)
                            {
                                string totalStr = contentRange.Substring(slashIndex + 1);
                                if (long.TryParse(totalStr, out long parsedTotal))
                                {
                                    totalBytes = parsedTotal;
                                }
                            }
                        }
                        else
                        {
                            // Content-Length 파싱 (일반 다운로드)
                            string contentLength = req.GetResponseHeader("Content-Length");
                            // Content-Length counts only this response's bytes, so when resuming
                            // it is added to the offset: 400 on disk plus 600 gives 1000.
                            if (!string.IsNullOrEmpty(contentLength) && long.TryParse(contentLength, out long parsedLength))
                            {
                                // Content-Length는 이번 요청에서 받을 바이트 수
                                totalBytes = appendMode ? (downloadedBytes + parsedLength) : parsedLength;
                            }
                        }

                        // This is set even when neither header yields a size; totalBytes then
                        // stays 0 and the size check after completion is skipped.
                        headerParsed = true;
                    }

                    // ★ 진행률 계산: (다운로드 완료분 + 현재 응답분) / 전체 크기
                    float progress = (totalBytes > 0 && downloadedBytes > 0)
                        ? (float)(downloadedBytes + (long)(prog * (totalBytes - downloadedBytes))) / totalBytes
                        : prog;

                    // Progress combines the bytes already on disk with this response's fraction:
                    // 400 of 1000 on disk and prog 0.5 give (400 + 0.5*600)/1000 = 0.7. Without
                    // both a total and an offset, the raw request progress is passed through.
                    onProgress?.Invoke(progress, info);
                    yield return null;
                }

                // ★ Resume 무효 → 파일 삭제 후 처음부터 재시도
                if (resumeInvalid)
                {
                    // Deletion errors are swallowed; the next pass uses an offset of 0 and opens
                    // the handler without append, so it writes from the start.
                    try
                    {
                        if (File.Exists(localPath))
                        {
                            File.Delete(localPath);
                        }
                    }
                    catch
                    {
                        // 파일 삭제 실패 시 무시
                    }

                    downloadedBytes = 0;
                    totalBytes = 0;
                    // An invalid resume counts as an attempt, and the wait is skipped when no
                    // attempts are left.
                    resumeAttempt++;
                    Debug.Log($"[ContentsDownloader] Deleted partial file, restarting download for {code}");

                    // 재시도 전 백오프 대기
                    if (resumeAttempt < MaxResumeAttempts)
                    {
                        yield return new WaitForSeconds(CalcBackoffSeconds(resumeAttempt));
                    }
                    continue; // while 루프 재시작 → downloadedBytes=0이므로 일반 다운로드
                }

                // Only a pass that did not stall and whose result is Success is checked and
                // accepted; anything else goes to the retry branch.
                if (!stalled && req.result == UnityWebRequest.Result.Success)
                {
                    // ★ 완료 검증: 기대 바이트와 실제 파일 크기 비교
                    if (totalBytes > 0)
                    {
                        // The size check runs only when a total was parsed; a missing file counts
                        // as 0 bytes and so fails the check.
                        long actualSize = File.Exists(localPath) ? new FileInfo(localPath).Length : 0;
                        if (actualSize != totalBytes)
                        {
                            Debug.LogWarning($"[ContentsDownloader] File size mismatch for {code}: expected {totalBytes}, actual {actualSize}. Deleting and retrying...");
                            try { File.Delete(localPath); } catch { }
                            downloadedBytes = 0;
                            totalBytes = 0;
                            resumeAttempt++;

                            // Once attempts run out, the loop exits with success still false,
                            // which leads to the failure report below.
                            if (resumeAttempt >= MaxResumeAttempts)
                            {
                                break;
                            }

                            yield return new WaitForSeconds(CalcBackoffSeconds(resumeAttempt));
                            continue;
                        }
                    }

                    // ★ ZIP/파일 검증
                    if (!FileUtils.ValidateDownloadedFile(localPath, out string validationError))
                    {
                        // The archive check is done by FileUtils.ValidateDownloadedFile; on
                        // failure the whole file is deleted rather than resumed, because none of
                        // its bytes can be reused.
                        Debug.LogWarning($"[ContentsDownloader] ZIP validation failed for {code}: {validationError}. Deleting and retrying...");
                        try { File.Delete(localPath); } catch { }
                        downloadedBytes = 0;
                        totalBytes = 0;
                        resumeAttempt++;

                        if (resumeAttempt >= MaxResumeAttempts)
                        {
                            break;
                        }

                        yield return new WaitForSeconds(CalcBackoffSeconds(resumeAttempt));
                        continue;
                    }

                    // ★ 다운로드 완료 및 검증 성공
                    success = true;
                    Debug.Log($"[ContentsDownloader] Download complete (size OK, ZIP OK): {code}");
                    // The request passed to onComplete is disposed when the using block ends,
                    // right after this call, so it is usable only inside the callback.
                    onComplete?.Invoke(localPath, req, info);
                }
                else
                {
                    // ★ 실패/정체 → 다운로드된 용량 갱신 후 백오프 대기
                    if (File.Exists(localPath))
                    {
                        // A 416 on a resume means the offset is at or past the end of the server's
                        // file, so the file is dropped and the next pass starts fresh.
                        if (appendMode && req.responseCode == 416)
                        {
                            // 요청 범위가 파일 끝을 넘음 → 기존 파일 삭제 후 처음부터
                            try { File.Delete(localPath); } catch { }
                            downloadedBytes = 0;
                            totalBytes = 0;
                        }
                        else
                        {
                            // For other failures the current file length becomes the new offset,
                            // so bytes written before the error or stall are kept.
                            downloadedBytes = new FileInfo(localPath).Length;
                        }
                    }

                    // The counter is incremented before the wait, so backoff grows with each
                    // failure: about 2, 4 and then 5 seconds with the defaults.
                    resumeAttempt++;

                    string error = stalled ? "stalled" : req.error;
                    Debug.LogWarning($"[ContentsDownloader] Attempt {resumeAttempt}/{MaxResumeAttempts} failed ({error}), downloaded so far: {downloadedBytes} bytes");

                    if (resumeAttempt < MaxResumeAttempts)
                    {
                        float wait = CalcBackoffSeconds(resumeAttempt);
                        Debug.Log($"[ContentsDownloader] Waiting {wait:F1}s before retry...");
                        yield return new WaitForSeconds(wait);
                    }
                }
            }
        }

        // This is reached after the last allowed pass or an early break; the message quotes the
        // configured limit, and a record is also sent to the log database.
        if (!success)
        {
            var failMsg = $"Download failed after {MaxResumeAttempts} attempts: {code}";
            Debug.LogError($"[ContentsDownloader] {failMsg}");
            CALLEMEXLog.Instance.SendToLogDB("Content Download Failed. Name : " + info?.contentName + ", Code : " + code);
            onError?.Invoke(failMsg);
        }

        // 해제
        lock (_lock)
        {
            // Removal and unmarking run on both the success and failure paths, so the code can be
            // requested again afterwards.
            _downloadingCodes.Remove(code);
        }

        // ★ 다운로드 종료 → pending 해제 (set에서 제거)
        ContentsManager.Instance?.UnmarkPending(code);
    }

    // ★ 단순 다운로드 (이어받기 없이 WebRequestManager만 사용)
    public IEnumerator DownloadSimple(
        ContentsDataManager.ContentsInfo info,
        Action<float, ContentsDataManager.ContentsInfo> onProgress,
        Action<string> onError,
        Action<string, UnityWebRequest, ContentsDataManager.ContentsInfo> onComplete)
    {
        if (info == null || string.IsNullOrEmpty(info.contentCode))
        {
            onError?.Invoke("[ContentsDownloader] invalid info/contentCode");
            yield break;
        }

        var code = info.contentCode;

        // 더블 다운로드 방지
        lock (_lock)
        {
            if (_downloadingCodes.Contains(code))
                yield break;
            _downloadingCodes.Add(code);
        }

        // ★ 다운로드 시작 → pending 등록
        ContentsManager.Instance?.MarkPending(code);


        var fileExt = (Application.platform == RuntimePlatform.Android) ? "apk" : "zip";
        var uri = $"{PathManager.Instance.downloadGamePath}/{fileExt}/{code}/{code}_{info.contentVer}.{fileExt}";
        var localPath = Path.Combine(PathManager.Instance.foldertemp, $"{code}.{fileExt}");

        bool success = false;
        int attempt = 0;

        // success is set only by the completion callback; after each PostRequestFile run the loop
        // reads it to decide whether to retry.
        while (attempt < MaxRetries && !success)
        {
            // WebRequestManager의 PostRequestFile을 사용
            yield return UnityWebRequestManager.Instance.PostRequestFile(
                uri,
                localPath,
                info,
                onError: (err) =>
                {
                    // The lambda captures attempt, so the log shows the 1-based number of the
                    // attempt that is running.
                    Debug.LogWarning($"[ContentsDownloader] Failed ({attempt + 1}/{MaxRetries}): {err}");
                },
                onDownloadComplete: (path, uwr, returnedInfo) =>
                {
                    success = true;
                    onComplete?.Invoke(path, uwr, returnedInfo);
                },
                onProgress: (progress, returnedInfo) =>
                {
                    onProgress?.Invoke(progress, returnedInfo);
                }
            );

            if (!success)
            {
                attempt++;
                if (attempt < MaxRetries)
                {
                    // Backoff starts from attempt 1, so the first wait with the defaults is about
                    // 2 s.
                    yield return new WaitForSeconds(CalcBackoffSeconds(attempt));
                }
            }
        }

        if (!success)
        {
            // Failure here is reported only through the error log and onError.
            var failMsg = $"Download retry failed ({MaxRetries} times): {code}";
            Debug.LogError($"[ContentsDownloader] {failMsg}");
            onError?.Invoke(failMsg);
        }

        // 해제
        lock (_lock)
        {
            _downloadingCodes.Remove(code);
        }

        // ★ 다운로드 종료 → pending 해제 (set에서 제거)
        ContentsManager.Instance?.UnmarkPending(code);
    }

    // JSON 받아오기 (재시도 및 백오프 적용)
    public IEnumerator GetJson(
        string uri,
        Action<string> onSuccess,
        Action<string> onError = null)
    {
        if (string.IsNullOrEmpty(uri))
        {
            onError?.Invoke("[ContentsDownloader:GetJson] invalid uri");
            yield break;
        }

        bool success = false;
        int attempt = 0;
        // Holds the most recent error text so the final message can include it.
        string lastErr = null;

        while (attempt < MaxRetries && !success)
        {
            yield return UnityWebRequestManager.Instance.GetRequest(
                uri,
                onSuccess: (json) =>
                {
                    success = true;
                    onSuccess?.Invoke(json);
                },
                onError: (err) =>
                {
                    lastErr = err;
                    Debug.LogWarning($"[ContentsDownloader:GetJson] Failed ({attempt + 1}/{MaxRetries}): {err}");
                }
            );

            // Retry is decided by the success flag alone; an attempt that calls neither callback
            // also counts as a failure.
            if (!success)
            {
                attempt++;
                if (attempt < MaxRetries)
                    yield return new WaitForSeconds(CalcBackoffSeconds(attempt));
            }
        }

        if (!success)
        {
            var msg = $"[ContentsDownloader:GetJson] Retry failed ({MaxRetries} times): {lastErr}";
            Debug.LogError(msg);
            onError?.Invoke(msg);
        }
    }

    // 마스터 → 슬레이브 순차 다운로드
    public IEnumerator DownloadMasterSlave(
        ContentsDataManager.ContentsInfo masterInfo,
        ContentsDataManager.ContentsInfo slaveInfo,
        Action<float> onOverallProgress,
        Action<string> onError,
        Action onComplete)
    {
        // masterOk is set only by the master's completion callback. If the master fails, or its
        // code is already downloading so Download returns without callbacks, the slave is never
        // started.
        bool masterOk = false;
        // Master progress fills the 0 to 0.5 half of the overall value.
        yield return Download(
            masterInfo,
            (p, _) => onOverallProgress?.Invoke(p * 0.5f),
            (err) => { onError?.Invoke($"Master download failed: {err}"); },
            (path, uwr, _) => { masterOk = true; }
        );
        if (!masterOk) yield break;

        // Slave progress maps onto 0.5 to 1, so a slave at 0.4 gives 0.7; onComplete fires only
        // when the slave completes, right after progress is forced to 1.
        yield return Download(
            slaveInfo,
            (p, _) => onOverallProgress?.Invoke(0.5f + p * 0.5f),
            (err) => { onError?.Invoke($"Slave download failed: {err}"); },
            (path, uwr, _) => { onOverallProgress?.Invoke(1f); onComplete?.Invoke(); }
        );
    }

    // 지수 백오프 + 지터 계산
    private float CalcBackoffSeconds(int attempt)
    {
        // 1 -> base*2^1, 2 -> base*2^2, ...
        float expo = Mathf.Pow(2f, attempt);
        // With base 1 and the defaults, attempt 1 gives 2 plus jitter, attempt 2 gives 4 plus
        // jitter and attempt 3 gives 8 plus jitter, clamped to 5. Jitter is added before the
        // clamp, so waits that reach the cap are exactly MaxBackoffSeconds.
        float jitter = JitterSeconds > 0 ? UnityEngine.Random.Range(0f, JitterSeconds) : 0f;
        // ★ base와 MaxBackoffSeconds 사용 (2s → 4s → 5s max)
        return Mathf.Min(BaseBackoffSeconds * expo + jitter, MaxBackoffSeconds);
    }
}
