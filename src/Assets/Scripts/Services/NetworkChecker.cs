using UnityEngine;
using System.Collections;

public class NetworkChecker
{
    /// <summary>
    /// One cached WaitForSeconds is reused on every loop pass.
    /// </summary>
    private WaitForSeconds checkDelay = new WaitForSeconds(0.5f);

    // === #193: 부팅 시 네트워크 체크 전용 상수 ===
    private const int BOOT_MAX_RETRIES = 3;
    private const float BOOT_RETRY_DELAY = 1f;
    private const float BOOT_REQUEST_TIMEOUT = 3f;      // #193-f: 단일 호출 3초 강제 abort
    // #193-f: net_check.php 실제 응답에 박힌 식별 문자열 — 캡티브포털은 이 텍스트 없이 다른 내용을 보내므로 응답 본문으로 검증
    private const string NET_CHECK_EXPECTED = "web check ok";
    // ==============================================

    public IEnumerator StartNetworkMonitoring()
    {
        yield return BootNetworkCheck();

        while (true)
        {
            // Polling pauses while contentsStart is set, but the 0.5 s loop keeps running.
            if (!Global.Instance.contentsStart)
            {
                yield return WebConnectCheck();
            }
            yield return checkDelay;
        }
    }

    private static bool IsRealResponse(string body) =>
        !string.IsNullOrEmpty(body) && body.Contains(NET_CHECK_EXPECTED);

    /// <summary>#193: 부팅 시 네트워크 체크 (최대 3회, 1초 간격)</summary>
    private IEnumerator BootNetworkCheck()
    {
        Debug.Log("[NetworkChecker] Boot network check started");

        for (int attempt = 1; attempt <= BOOT_MAX_RETRIES; attempt++)
        {
            Debug.Log($"[NetworkChecker] Boot attempt {attempt}/{BOOT_MAX_RETRIES}");

            // An unreachable attempt sends no request but still uses up one of the three tries.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("[NetworkChecker] Network not reachable, waiting...");
                yield return new WaitForSeconds(BOOT_RETRY_DELAY);
                continue;
            }

            bool done = false;
            bool success = false;
            // A one-element array lets the timeout branch below flip a value that the running
            // request coroutine still holds; a plain bool would be passed as a copy.
            bool[] abortFlag = new bool[1];  // #193-f: 타임아웃 시 코루틴 강제 abort 플래그
            string url = PathManager.Instance.netCheckPhpPath;
            // NetworkChecker is not a MonoBehaviour, so the request coroutine needs StartUpManager
            // as its host.
            StartUpManager.Instance.StartCoroutine(
                UnityWebRequestManager.Instance.GetRequestAbortable(
                    url,
                    abortFlag,
                    (body) =>
                    {
                        // done is set even when the body fails the marker check, so that attempt
                        // ends at once with success false and the loop retries.
                        done = true;
                        // #193-f: 캡티브포털 거짓말 차단 — 네트워크 도달 ≠ 우리 서버 도달
                        if (IsRealResponse(body))
                        {
                            success = true;
                            Global.Instance.isInternet = true;
                            Debug.Log("[NetworkChecker] Boot network check SUCCESS");
                        }
                        else
                        {
                            Global.Instance.isInternet = false;
                            Debug.LogWarning("[NetworkChecker] Boot check reached something, but it is not our server (captive portal?)");
                        }
                    },
                    (error) =>
                    {
                        // A failed request leaves isInternet unchanged; it becomes false only
                        // after the last attempt.
                        done = true;
                        Debug.Log("[NetworkChecker] Boot network check failed: " + error);
                    }
                )
            );

            // #193-f: 3초 강제 타임아웃 — UnityWebRequest 무응답 교착 방지
            float elapsed = 0f;
            // The timeout adds up scaled frame time, so it follows Time.timeScale.
            while (!done && elapsed < BOOT_REQUEST_TIMEOUT)
            {
                elapsed += Time.deltaTime;
                yield return null;
            }
            if (!done)
            {
                abortFlag[0] = true;
                Debug.LogWarning($"[NetworkChecker] Boot network check aborted (DNS timeout {BOOT_REQUEST_TIMEOUT}s)");
            }

            if (success)
            {
                // bootNetworkCheck means the boot check has finished, not that it passed; the
                // failure path sets it too.
                StartUpManager.Instance.bootNetworkCheck = true;
                yield break;
            }

            // There is no delay after the final attempt. The worst case is 3 × 3 s timeouts + 2 ×
            // 1 s delays, about 11 s.
            if (attempt < BOOT_MAX_RETRIES)
            {
                yield return new WaitForSeconds(BOOT_RETRY_DELAY);
            }
        }

        Debug.LogWarning("[NetworkChecker] Boot network check failed after all retries");
        Global.Instance.isInternet = false;
        StartUpManager.Instance.bootNetworkCheck = true;
    }

    /// <summary>
    /// #193-f: 응답 본문 검증 + 명시적 abort.
    /// 본문에 NET_CHECK_EXPECTED 식별 문자열이 있어야만 성공으로 처리한다.
    /// 타임아웃 시 코루틴을 abort flag로 강제 종료해 교착 해소.
    /// </summary>
    public IEnumerator WebConnectCheck(int timeout=5)
    {
        string url = PathManager.Instance.netCheckPhpPath;
        // #193-f: 0 이하의 타임아웃은 3초로 대체
        float limit = timeout > 0 ? timeout : BOOT_REQUEST_TIMEOUT;
        bool done = false;
        bool[] abortFlag = new bool[1];  // #193-f: 타임아웃 시 강제 abort 플래그
        StartUpManager.Instance.StartCoroutine(
            UnityWebRequestManager.Instance.GetRequestAbortable(
                url,
                abortFlag,
                (body) =>
                {
                    done = true;
                    // #193-f: 캡티브포털 거짓말 차단 — 본문에 NET_CHECK_EXPECTED가 있어야 진짜
                    Global.Instance.isInternet = IsRealResponse(body);
                },
                (err) =>
                {
                    done = true;
                    Global.Instance.isInternet = false;
                }
            )
        );

        float elapsed = 0f;
        while (!done && elapsed < limit)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }
        if (!done)
        {
            abortFlag[0] = true;
            Global.Instance.isInternet = false;
            Debug.LogWarning($"[NetworkChecker] WebConnectCheck aborted (timeout {limit}s)");
        }

        // Every periodic check also sets bootNetworkCheck, whatever the result.
        StartUpManager.Instance.bootNetworkCheck = true;
    }
}
