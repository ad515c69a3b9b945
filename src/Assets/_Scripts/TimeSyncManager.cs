using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

/// <summary>
/// 부팅 시 네트워크 시간 동기화 관리자
/// </summary>
public class TimeSyncManager : MonoBehaviour
{
    #region 싱글톤
    public static TimeSyncManager Instance;
    #endregion

    #region 상수
    private const int MIN_VALID_YEAR = 2026;  // 이 연도 이전은 유효하지 않은 시간으로 판단

    // 서버 URL
    private const string SERVER_TIME_URL = "http://device-api.example/callemex/device/CALLEMEX.GetTime.php";
    
    // IP 기반 시간대 감지 API (ip-api.com)
    private const string IP_TIMEZONE_URL = "http://ip-api.com/json/?fields=status,offset,timezone";

    // 폴백 시간: 2026년 8월 12일 12:00:00
    private static readonly DateTime FALLBACK_TIME = new DateTime(2026, 8, 12, 12, 0, 0);
    private const float SYNC_INTERVAL = 3600f;                  // 1시간 = 3600초
    private const int MAX_RETRY = 3;                            // 최대 재시도 3회
    private const float RETRY_DELAY = 5f;                       // 재시도 간격 5초
    #endregion

    #region 필드
    private string timeBinPath;  // time.bin 파일 경로
    #endregion


    #region 프로퍼티
    /// <summary>
    /// 감지된 시간대 오프셋 (UTC 기준, 예: KST=9, EST=-5, PST=-8)
    /// </summary>
    public float DetectedUtcOffsetHours { get; private set; } = 9f; // 기본값: KST

    /// <summary>
    /// 감지된 타임존 이름 (예: "Asia/Seoul", "America/New_York")
    /// </summary>
    public string DetectedTimezoneName { get; private set; } = "";

    /// <summary>
    /// 시간대 감지 완료 여부
    /// </summary>
    public bool IsTimezoneDetected { get; private set; } = false;
    #endregion

    #region Unity 라이프사이클
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(this);
            return;
        }

        // time.bin 경로 설정
        timeBinPath = "/storage/emulated/0/ATS/time.bin";
        Debug.Log($"[TimeSyncManager] time.bin path: {timeBinPath}");
    }
    #endregion

    #region 초기화
    /// <summary>
    /// 시간 동기화 초기화 (StartUpManager에서 호출)
    /// </summary>
    public IEnumerator InitializeTimeSync()
    {
        Debug.Log("[TimeSyncManager] Not Android runtime, skipping time sync");
        isTimeSyncComplete = true;

        // ⭐ Android가 아닌 환경에서도 시간대 감지는 수행
        StartCoroutine(DetectTimezoneByIP());

        yield break;
    }

    /// <summary>
    /// IP 기반 시간대 자동 감지 (ip-api.com)
    /// </summary>
    private IEnumerator DetectTimezoneByIP()
    {
        Debug.Log("[TimeSyncManager] Detecting timezone via IP...");

        using (UnityWebRequest www = UnityWebRequest.Get(IP_TIMEZONE_URL))
        {
            www.timeout = 10;
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    string responseText = www.downloadHandler.text;
                    Debug.Log($"[TimeSyncManager] IP timezone response: {responseText}");

                    IPTimezoneResponse response = JsonUtility.FromJson<IPTimezoneResponse>(responseText);

                    if (response.status == "success")
                    {
                        // ⭐ offset는 초 단위이므로 시간(시간)으로 변환
                        DetectedUtcOffsetHours = response.offset / (60f * 60f);
                        DetectedTimezoneName = response.timezone;
                        IsTimezoneDetected = true;

                        string offsetSign = DetectedUtcOffsetHours >= 0 ? "+" : "";
                        Debug.Log($"[TimeSyncManager] Timezone detected: {DetectedTimezoneName} (UTC{offsetSign}{DetectedUtcOffsetHours})");
                    }
                    else
                    {
                        Debug.LogWarning($"[TimeSyncManager] IP timezone detection failed: {responseText}");
                        // 기본값(KST) 사용
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[TimeSyncManager] Failed to parse IP timezone: {e.Message}");
                }
            }
            else
            {
                Debug.LogWarning($"[TimeSyncManager] IP timezone request failed: {www.error}");
                // 기본값(KST) 사용
            }
        }

        if (!IsTimezoneDetected)
        {
            Debug.Log($"[TimeSyncManager] Using default timezone offset: UTC+{DetectedUtcOffsetHours}");
        }
    }
    
    /// <summary>
    /// 감지된 시간대 기반으로 추천 언어 반환
    /// </summary>
    public string GetLanguageFromTimezone()
    {
        if (!IsTimezoneDetected || string.IsNullOrEmpty(DetectedTimezoneName))
            return null;

        if (DetectedTimezoneName == "Asia/Seoul")
            return "ko";
        if (DetectedTimezoneName == "Asia/Taipei")
            return "zh-Hant";

        // 해외는 영어
        return "en";
    }
    #endregion

    #region 시간 처리
    /// <summary>
    /// time.bin 파일 읽기
    /// </summary>
    /// <param name="result">파싱된 DateTime (성공 시)</param>
    /// <returns>성공 여부</returns>
    private bool TryReadTimeBin(out DateTime result)
    {
        result = DateTime.MinValue;
        
        try
        {
            if (!File.Exists(timeBinPath))
            {
                return false;
            }
            
            string content = File.ReadAllText(timeBinPath).Trim();
            if (string.IsNullOrEmpty(content))
            {
                return false;
            }
            
            // "2026-03-29 08:32:43" 형식 파싱, 2026년 이후인 경우만 유효 (비정상 시간 필터링)
            DateTime parsed;
            if (DateTime.TryParse(content, out parsed) && parsed.Year >= MIN_VALID_YEAR)
            {
                result = parsed;
                return true;
            }
            
            Debug.LogWarning($"[TimeSyncManager] time.bin content invalid: {content}");
            return false;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[TimeSyncManager] Failed to read time.bin: {e.Message}");
            return false;
        }
    }
    
    /// <summary>
    /// time.bin 파일 저장 (서버에서 받은 KST 시간 저장)
    /// </summary>
    private void SaveTimeBin(DateTime time)
    {
        try
        {
            string dir = Path.GetDirectoryName(timeBinPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            
            File.WriteAllText(timeBinPath, time.ToString("yyyy-MM-dd HH:mm:ss"));
            Debug.Log($"[TimeSyncManager] Saved time.bin: {time:yyyy-MM-dd HH:mm:ss}");
        }
        catch (Exception e)
        {
            Debug.LogError($"[TimeSyncManager] Failed to save time.bin: {e.Message}");
        }
    }
    
    /// <summary>
    /// 시스템 시간 설정 (Android)
    /// </summary>
    private void SetSystemTime(DateTime time)
    {
        // SET TIME 명령어는 비활성화되어 사용하지 않음
        return;
    }
    
    /// <summary>
    /// 자동 시간 동기화 비활성화 (Android)
    /// </summary>
    private void DisableAutoTimeSync()
    {
        // SET TIME 명령어는 비활성화되어 사용하지 않음
        return;
    }
    
    /// <summary>
    /// KST 타임존 강제 설정 (Android)
    /// </summary>
    private void ForceKSTTimezone()
    {
        // SET TIME 명령어는 비활성화되어 사용하지 않음
        return;
    }

    /// <summary>
    /// 서버에서 시간 가져오기 (3회 재시도)
    /// </summary>
    private IEnumerator SyncFromServerWithRetry()
    {
        for (int attempt = 1; attempt <= MAX_RETRY; attempt++)
        {
            Debug.Log($"[TimeSyncManager] Server time sync attempt {attempt}/{MAX_RETRY}");
            
            bool success = false;
            
            // 코루틴 내부에서 콜백 사용을 위한 래퍼
            yield return SyncFromServer(result => { success = result; });
            
            if (success)
            {
                Debug.Log($"[TimeSyncManager] Server time sync successful");
                yield break; // 성공 시 즉시 종료
            }
            
            if (attempt < MAX_RETRY)
            {
                Debug.Log($"[TimeSyncManager] Retrying in {RETRY_DELAY} seconds...");
                yield return new WaitForSeconds(RETRY_DELAY);
            }
        }
        
        Debug.LogWarning($"[TimeSyncManager] Server time sync failed after {MAX_RETRY} attempts");
    }
    
    /// <summary>
    /// 서버에서 시간 가져오기 (콜백 버전)
    /// </summary>
    private IEnumerator SyncFromServer(Action<bool> onComplete = null)
    {
        using (UnityWebRequest www = UnityWebRequest.Get(SERVER_TIME_URL))
        {
            www.timeout = 10; // 10초 타임아웃
            
            yield return www.SendWebRequest();
            
            if (www.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    string responseText = www.downloadHandler.text;
                    Debug.Log($"[TimeSyncManager] Server response: {responseText}");
                    
                    ServerTimeResponse response = JsonUtility.FromJson<ServerTimeResponse>(responseText);
                    
                    if (response.result == "ok" && !string.IsNullOrEmpty(response.time))
                    {
                        DateTime kstTime = DateTime.Parse(response.time);
                        
                        // 시스템 시간 설정
                        SetSystemTime(kstTime);
                        
                        // time.bin 업데이트
                        SaveTimeBin(kstTime);
                        
                        Debug.Log($"[TimeSyncManager] Server time applied (KST): {kstTime:yyyy-MM-dd HH:mm:ss}");
                        onComplete?.Invoke(true);
                    }
                    else
                    {
                        Debug.LogWarning($"[TimeSyncManager] Server response invalid: {responseText}");
                        onComplete?.Invoke(false);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[TimeSyncManager] Failed to parse server time: {e.Message}");
                    onComplete?.Invoke(false);
                }
            }
            else
            {
                Debug.LogWarning($"[TimeSyncManager] Server time request failed: {www.error}");
                onComplete?.Invoke(false);
            }
        }
    }
    #endregion

    #region 주기적 갱신
    /// <summary>
    /// 1시간마다 서버 시간 동기화
    /// </summary>
    private IEnumerator PeriodicServerTimeSync()
    {
        // 초기 네트워크 상태 저장
        bool wasOnline = Global.Instance != null && Global.Instance.isInternet;
        float timeSinceLastSync = 0f;
        
        while (true)
        {
            yield return new WaitForSeconds(5f);
            timeSinceLastSync += 5f;

            // 네트워크 상태 확인
            bool isOnline = Global.Instance != null && Global.Instance.isInternet;
            
            // 재연결 시 즉시 시간 동기화 트리거
            if (isOnline && !wasOnline)
            {
                Debug.Log("[TimeSyncManager] Network reconnected - triggering time sync");
                yield return SyncFromServer();
                // ⭐ 재연결 시에도 시간대 재감지
                yield return DetectTimezoneByIP();
                timeSinceLastSync = 0f;  // 타이머 리셋
            }
            // 1시간 경과 시 동기화
            else if (timeSinceLastSync >= SYNC_INTERVAL)
            {
                Debug.Log($"[TimeSyncManager] Periodic time sync triggered");
                yield return SyncFromServer();
                // ⭐ 1시간마다 시간대 재감지 (시간대 변경 대응)
                yield return DetectTimezoneByIP();
                timeSinceLastSync = 0f;  // 타이머 리셋
            }
            
            wasOnline = isOnline;
        }
    }
    #endregion
    
    #region 응답 클래스
    [Serializable]
    private class ServerTimeResponse
    {
        public string result;
        public string time;
    }
    /// <summary>
    /// ip-api.com 응답 클래스
    /// </summary>
    [Serializable]
    private class IPTimezoneResponse
    {
        public string status;
        public int offset;      // UTC offset in seconds (e.g., 32400 = UTC+9)
        public string timezone; // e.g., "Asia/Seoul"
    }

    /// <summary>
    /// 초기화 완료 여부
    /// </summary>
    public bool isTimeSyncComplete = false;
    #endregion
}
