/*
 * Displays the current time and date through a localized string and refreshes it every second once
 * localization settings have initialized. The hour shift comes from the timezone detected by
 * TimeSyncManager when there is one, and otherwise from a fixed per-language fallback. It is
 * applied relative to the system clock's assumed +9 offset, and the selected language then picks
 * the time and date formats.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;

public class LocalizationTimeUpdater : MonoBehaviour
{
    [SerializeField] private LocalizeStringEvent timeEvent;
    
    // [Inference] 시스템 시계(Clock)는 한국 시간 기준으로 설정되어 있음 (+9)
    // 따라서 영어(미국)는 -5시간(-14시간 차이), 대만은 +8시간(-1시간 차이)을 적용해야 함
    private const float SYSTEM_CLOCK_UTC_OFFSET = 9f;

    void OnEnable()
    {
        timeEvent.StringReference.TableEntryReference = "Time_Key";
        StartCoroutine(InitializeAndStart());
    }

    IEnumerator InitializeAndStart()
    {
        yield return LocalizationSettings.InitializationOperation;
        UpdateTime();
        // The direct call fills the text at once, and the repeating call starts a second later.
        // StopAllCoroutines in OnDisable keeps this line from running if the object is disabled
        // while initialization is still pending.
        InvokeRepeating(nameof(UpdateTime), 1f, 1f);
    }

    void OnDisable()
    {
        CancelInvoke(nameof(UpdateTime));
        StopAllCoroutines();
    }

    private float GetTargetUtcOffsetHours(string lang)
    {
        // TimeSyncManager가 인터넷에서 감지한 Timezone을 단일 truth로 사용한다.
        if (TimeSyncManager.Instance != null && TimeSyncManager.Instance.IsTimezoneDetected)
        {
            // A detected timezone applies to every language, so all languages show the same clock
            // and differ only in format.
            return TimeSyncManager.Instance.DetectedUtcOffsetHours;
        }

        // 인터넷 감지 전까지만 임시 fallback (ko=KST, en=EST, zh-TW=CST)
        if (lang == "en") return -5f;
        if (lang == "zh-TW" || lang == "zh-Hant") return 8f;

        return 9f;
    }

    private void UpdateTime()
    {
        DateTime now = DateTime.Now; // 시스템 시간 (한국 기준 가정)
        string currentLang = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
        
        // Example: with a detected offset of 0 and a system time of 15:00, the shift is 0 - 9 = -9
        // hours, which gives 06:00.
        float targetTimezoneOffset = GetTargetUtcOffsetHours(currentLang);
        
        // 타겟 타임존 시간 = 시스템 시간(+9 기준) + (타겟 오프셋 - 9)
        DateTime localizedTime = now.AddHours(targetTimezoneOffset - SYSTEM_CLOCK_UTC_OFFSET);
        DateTimeOffset currentStamp = new DateTimeOffset(localizedTime);
        
        string displayTime;
        string displayDate;

        switch (currentLang)
        {
            case "ko":
                displayTime = currentStamp.ToString("tt hh:mm", new System.Globalization.CultureInfo("ko-KR")).ToUpper();
                displayDate = currentStamp.ToString("yyyy년 M월 d일", new System.Globalization.CultureInfo("ko-KR"));
                break;
                
            case "zh-Hant":
            case "zh-TW":
                displayTime = currentStamp.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                displayDate = currentStamp.ToString("yyyy年M月d日", new System.Globalization.CultureInfo("zh-TW"));
                break;
                
            default:
                displayTime = currentStamp.ToString("tt hh:mm", System.Globalization.CultureInfo.InvariantCulture).ToUpper();
                // 영문 날짜 형식도 대문자 변환하여 통일성 유지
                displayDate = currentStamp.ToString("MMM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture).ToUpper();
                break;
        }

        // Index 0 receives the time and index 1 the date, and RefreshString re-resolves the entry
        // with them.
        timeEvent.StringReference.Arguments = new object[] { displayTime, displayDate };
        timeEvent.RefreshString();
    }
}
