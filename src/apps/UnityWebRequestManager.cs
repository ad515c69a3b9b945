/*
 * Wraps UnityWebRequest calls as coroutines on one manager component: text GETs, an abortable GET,
 * a multipart POST, downloads written to disk, and texture fetches. Each method sends a request
 * and waits, either by yielding the send operation or by polling isDone once per frame. It then
 * classifies the result, mostly through IsRequestError, and reports through caller-supplied
 * callbacks. Nothing runs until the returned IEnumerator is started with StartCoroutine. Time
 * limits come from req.timeout, from per-frame Time.deltaTime counting, or are absent, depending
 * on the method.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class UnityWebRequestManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until some instance has awakened.
    /// </summary>
    public static UnityWebRequestManager Instance;
    /// <summary>
    /// Applied only in the fileName overload of PostRequestFile, where 0..1 progress becomes 0..90;
    /// for example, 0.5 is reported as 45.
    /// </summary>
    private const float ProgressScale_File = 90f;
    private const float ProgressScale_Contents = 100f;
    /// <summary>
    /// Serves as GetRequest's req.timeout (cast to int, 3 seconds) and as PostRequest's
    /// frame-counted limit.
    /// </summary>
    private const float POST_REQUEST_TIMEOUT = 3f;
    private const float TEXTURE_STALL_TIMEOUT = 3f;   // 진행 없는 채 정체되면 포기
    /// <summary>
    /// Also set as req.timeout, so Unity's own timeout and the frame loop share this 20-second
    /// ceiling.
    /// </summary>
    private const float TEXTURE_TOTAL_TIMEOUT = 20f;  // 전체 천장 시간

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // Destroys the whole GameObject of the duplicate, not just this component, and leaves
            // Instance pointing at the first one.
            Destroy(gameObject);
        }
    }

    // ============================================================
    // 에러 판정 단일 진입점
    // - result 기준: ConnectionError 또는 ProtocolError면 에러
    // ============================================================
    private static bool IsRequestError(UnityWebRequest req)
    {
        // Other results such as DataProcessingError are not counted as errors, so callers using
        // this check take the success path for them.
        return req.result == UnityWebRequest.Result.ConnectionError
            || req.result == UnityWebRequest.Result.ProtocolError;
    }

    public IEnumerator GetRequest(string uri, System.Action<string> onSuccess, System.Action<string> onError)
    {
        using (UnityWebRequest req = UnityWebRequest.Get(uri))
        {
            // Unity ends the request once 3 whole seconds pass, and the error surfaces through
            // IsRequestError.
            req.timeout = (int)POST_REQUEST_TIMEOUT;
            yield return req.SendWebRequest();

            if (IsRequestError(req))
            {
                onError?.Invoke(req.error);
                req.Dispose();
                yield break;
            }

            onSuccess?.Invoke(req.downloadHandler.text);
            req.Dispose();
        }
    }

    // ============================================================
    // 사용자 Cancel을 위한 abort-가능 버전
    //
    // abortFlag[0]이 true가 되면 yield 사이마다 폴링하다가 Abort() 호출 후 멈춤.
    // ============================================================
    public IEnumerator GetRequestAbortable(string uri, bool[] abortFlag, System.Action<string> onSuccess, System.Action<string> onError)
    {
        // No timeout is set, so only completion or the caller's flag ends the loop.
        using (UnityWebRequest req = UnityWebRequest.Get(uri))
        {
            req.SendWebRequest();
            while (!req.isDone)
            {
                // The caller shares a one-element array so it can flip the flag between frames; a
                // non-null array must have at least one element. The flag is read once per frame,
                // so a request that finishes first still delivers its result.
                if (abortFlag != null && abortFlag[0])
                {
                    req.Abort();
                    // Reports the fixed text "Aborted" instead of req.error, which lets callers
                    // tell a cancel from a network failure.
                    onError?.Invoke("Aborted");
                    yield break;
                }
                yield return null;
            }

            if (IsRequestError(req))
            {
                onError?.Invoke(req.error);
            }
            else
            {
                onSuccess?.Invoke(req.downloadHandler.text);
            }
        }
    }

    //--Request 함수들을-data type( Get, Post 등 )과 delegate data type을 기준으로 만들었습니다.--
    //Get type Request, delegate(string, byte[])
    public IEnumerator GetRequest(string uri, string path, System.Action<string, byte[]> onSuccess, System.Action<string> onError)
    {
        using (UnityWebRequest req = UnityWebRequest.Get(uri))
        {
            yield return req.SendWebRequest();  // Timeout 없음 - 서버 응답 대기 (대용량 파일 지원)

            if (IsRequestError(req))
            {
                onError?.Invoke(req.error);
                req.Dispose();
                yield break;
            }

            // Only the bytes and the caller's path are handed on; nothing is written to disk here.
            onSuccess?.Invoke(path, req.downloadHandler.data);
            req.Dispose();
        }
    }
    //Post type
    public IEnumerator PostRequest(string uri, List<IMultipartFormSection> form, System.Action<string> onSuccess, System.Action<string> onError)
    {
        using (UnityWebRequest req = UnityWebRequest.Post(uri, form))
        {
            req.SendWebRequest();

            float elapsed = 0f;
            // Time.deltaTime follows Time.timeScale, so the 3-second limit is game time; with
            // timeScale at 0 it never expires.
            while (!req.isDone && elapsed < POST_REQUEST_TIMEOUT)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            // The loop exits either on completion or on the limit; still not done means the limit
            // was reached.
            if (!req.isDone)
            {
                req.Abort();
                onError?.Invoke("Request timeout");
                yield break;
            }

            if (IsRequestError(req))
            {
                onError?.Invoke(req.error);
            }
            else
            {
                onSuccess?.Invoke(req.downloadHandler.text);
            }
        }
    }
    public IEnumerator PostRequestFile(string uri, string path, ContentsDataManager.ContentsInfo contentsInfo, System.Action<string> onError, System.Action<string, UnityWebRequest, ContentsDataManager.ContentsInfo> onDownloadComplete, System.Action<float, ContentsDataManager.ContentsInfo> onProgress)
    {
        using (var req = UnityWebRequest.Get(uri))
        {
            // The true argument appends to any existing file at path instead of replacing it.
            req.downloadHandler = new DownloadHandlerFile(path, true);

            // async operation으로 진행률 감시
            var asyncOp = req.SendWebRequest();

            // 네트워크 타임아웃이 아니면 종료되지 않음
            while (!asyncOp.isDone)
            {
                // 다운로드 진행률 체크 (0~1 범위, 진행률 계산용으로 사용)
                onProgress?.Invoke(req.downloadProgress, contentsInfo);

                // Raw 0..1 progress is sent once per frame before yielding, so the final value of
                // 1 may never be reported.
                yield return null;
            }

            if (IsRequestError(req))
            {
                onError?.Invoke(req.error);
                req.Dispose();
            }
            else
            {
                // The request is disposed right after this call, so the callback must read what it
                // needs synchronously.
                onDownloadComplete?.Invoke(path, req, contentsInfo);
                req.Dispose();
            }
        }
    }
    public IEnumerator PostRequestFile(string uri, string path, string fileName, System.Action<string> onError, System.Action<string, UnityWebRequest, string> onDownloadComplete, System.Action<float> onProgress)
    {
        using (var req = UnityWebRequest.Get(uri))
        {
            // Without the append flag, an existing file at path is overwritten.
            req.downloadHandler = new DownloadHandlerFile(path);
            req.SendWebRequest();

            while (!req.isDone)
            {
                onProgress?.Invoke(req.downloadProgress * ProgressScale_File);
                yield return null;
            }

            if (IsRequestError(req))
            {
                onError?.Invoke(req.error);
                req.Dispose();
            }
            else
            {
                onDownloadComplete?.Invoke(path, req, fileName);
                req.Dispose();
            }
        }
    }
    //Script파일을 다운로드하는 Request용 Post Type
    public IEnumerator PostRequestFile(string uri, string path, System.Action<string> onSuccess, System.Action<string> onError)
    {
        using (var req = UnityWebRequest.Get(uri))
        {
            req.downloadHandler = new DownloadHandlerFile(path);
            yield return req.SendWebRequest(); // Timeout 없음 - 대용량 파일 다운로드 완료 대기

            if (IsRequestError(req))
            {
                onError?.Invoke(req.error);
                req.Dispose();
            }
            else
            {
                // The file just written is read back whole as text and passed to onSuccess.
                onSuccess?.Invoke(System.IO.File.ReadAllText(path));
                req.Dispose();
            }
        }
    }
    /// <summary>
    /// Texture2D를 Request하는 함수, 데이터 저장은 별도로 해야함 - abort: 정체 3초/총 20초.
    /// 정체로 중단된 경우 timedOut[0]에 true를 기록(optional 인자).
    /// </summary>
    public static IEnumerator PostRequestTexture2D(string uri, string path, string gameName, System.Action<string, string, UnityWebRequest> onDownloadComplete, System.Action<string, string> onError, bool[] timedOut = null)
    {
        // Resets the caller's flag first so a reused array does not carry an earlier stall signal.
        if (timedOut != null && timedOut.Length > 0) timedOut[0] = false;

        using (var req = UnityWebRequestTexture.GetTexture(uri))
        {
            // 전체 타임아웃 유지 — 신호가 와도 총 대기시간은 늘리지 않음
            req.timeout = (int)TEXTURE_TOTAL_TIMEOUT;
            req.SendWebRequest();

            float elapsed = 0f;   // 총 경과 시간
            float stalled = 0f;   // 진행(downloadedBytes 증가) 없이 흐른 시간
            ulong lastBytes = 0;
            bool stallAbort = false;

            while (!req.isDone)
            {
                ulong cur = req.downloadedBytes;
                // Any growth in downloadedBytes resets the stall timer. For example, if 1000 bytes
                // arrive by t=1 s and none more follow, stalled reaches 3 at about t=4 s and the
                // request is aborted.
                if (cur > lastBytes)
                {
                    lastBytes = cur;
                    stalled = 0f;          // 진행이 있으면 정체 타이머 리셋(느린 연결 보호)
                }
                else
                {
                    stalled += Time.deltaTime;
                }
                elapsed += Time.deltaTime;

                // 정체: 다운로드가 실제로 막힌 상태가 지속될 때만 abort
                if (stalled >= TEXTURE_STALL_TIMEOUT)
                {
                    stallAbort = true;
                    break;
                }
                // 안전망: 정체는 아니어도 총 시간이 오래되면 종료
                if (elapsed >= TEXTURE_TOTAL_TIMEOUT)
                {
                    // Leaves stallAbort false, so reaching the total limit never sets timedOut.
                    break;
                }
                yield return null;
            }

            // If Unity's own 20-second timeout fires first, isDone is already true and the request
            // goes through the IsRequestError branch, leaving timedOut false.
            if (!req.isDone)
            {
                req.Abort();
                if (stallAbort && timedOut != null && timedOut.Length > 0) timedOut[0] = true; // 신호 확인된 정체만
                onError?.Invoke(path, gameName);
                yield break;
            }

            if (IsRequestError(req))
            {
                onError?.Invoke(path, gameName);
            }
            else
            {
                // The using block disposes req once this returns, so the texture must be taken
                // inside the callback.
                onDownloadComplete?.Invoke(path, gameName, req);
            }
        }
    }
    /// <summary>
    /// Texture2D를 Request하는 함수, 데이터 저장은 별도로 해야함 (isTitle 버전 - isTitle 전달)
    /// </summary>
    public IEnumerator PostRequestTexture2D(string uri, string path, string gameName, bool isTitle, System.Action<string, string, bool, UnityWebRequest> onDownloadComplete, System.Action<string, string, bool> onError)
    {
        using (var req = UnityWebRequestTexture.GetTexture(uri))
        {
            yield return req.SendWebRequest();

            if (IsRequestError(req))
            {
                // The error callback gets gameName first and then path, while the success callback
                // gets path first.
                onError?.Invoke(gameName, path, isTitle);
                req.Dispose();
            }
            else
            {
                onDownloadComplete?.Invoke(path, gameName, isTitle, req);
                req.Dispose();
            }
        }
    }
    public IEnumerator Get(string url, System.Action<string> onComplete)
    {
        using (var uwr = UnityWebRequest.Get(url))
        {
            yield return uwr.SendWebRequest();

            // Compares against Success directly, so any other result counts as failure and
            // onComplete receives null.
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError($"[UWR] GET failed: {uwr.error}");
                onComplete?.Invoke(null);
                uwr.Dispose();
            }
            else
            {
                onComplete?.Invoke(uwr.downloadHandler.text);
                uwr.Dispose();
            }
        }
    }
}
