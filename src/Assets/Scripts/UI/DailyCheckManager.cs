/*
 * Drives a daily attendance popup: it shows one of two language layouts, fetches the player's
 * progress from an event server, records attendance for the current day and, after seven
 * check-ins, reveals an issued coupon; it also offers coupon status and coupon use requests to
 * other screens. Enabling the object resets the UI, fades it in and, through SetLanguageSprite,
 * starts the dailyCount request whose answer lights the earned check images. A button click or
 * arcade key then either sends the dailyEvent request, whose status picks the completion view that
 * plays before the popup fades out and deactivates itself, or stores a per-day "do not view"
 * choice in PlayerPrefs. The static ShouldShowPopup reads the same PlayerPrefs dates so callers
 * can skip the popup. Every server request first makes sure a short serial exists, and the
 * attendance, coupon check and coupon use paths each pair a bool flag with a stored Coroutine so
 * only one run of each kind is in flight.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;
using UnityEngine.UI;

public class DailyCheckManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the first instance; any later instance destroys its own GameObject.
    /// </summary>
    public static DailyCheckManager Instance;

    [Header("Popup Settings")]
    [SerializeField] Image popupImage;
    /// <summary>
    /// Loaded from Resources in Awake and assigned to popupImage by SetLanguageSprite according to
    /// IsKoreanLanguage.
    /// </summary>
    private Sprite dailyEventEn;
    private Sprite dailyEventKr;

    [Header("UI Control Objects")]
    [SerializeField] RectTransform focusImage;
    /// <summary>
    /// Highlight for the "do not view" option, shown only while that option is selected; its y
    /// position is moved for the Korean layout.
    /// </summary>
    [SerializeField] RectTransform donotviewImage;

    [Header("Check Image Collections")]
    [Tooltip("Korean check images (parent objects containing Animator + actual images)")]
    [SerializeField] GameObject krCollection;           // KR
    [Tooltip("English check images (parent objects containing Animator + actual images)")]
    [SerializeField] GameObject enCollection;           // EN
    /// <summary>
    /// Indexed by day minus one: element 0 is the first check-in, so a count of 3 lights elements 0
    /// to 2.
    /// </summary>
    [SerializeField] GameObject[] krCheckImagesCollection;
    [SerializeField] GameObject[] enCheckImagesCollection;

    [Header("Completion Objects")]
    [Tooltip("Korean attendance complete display (with Animator)")]
    [SerializeField] GameObject krAttendanceComplete;    // KR
    [Tooltip("English attendance complete display (with Animator)")]
    [SerializeField] GameObject enAttendanceComplete;    // EN

    [Header("Coupon Issued Objects")]
    [SerializeField] GameObject krCouponIssued;           // KR
    [SerializeField] GameObject enCouponIssued;           // EN

    [Header("Background Objects")]
    [SerializeField] GameObject krBg;                    // KR
    [SerializeField] GameObject enBg;                    // EN

    [Header("Fade Settings")]
    [SerializeField] float fadeDuration = 0.3f;
    /// <summary>
    /// Fades the whole popup; if left empty in the Inspector, Awake takes or adds one on this
    /// GameObject.
    /// </summary>
    [SerializeField] CanvasGroup canvasGroup;
    Coroutine fadeCoroutine;

    // Guard flags to prevent duplicate coroutines on rapid button clicks
    private bool _isAttendanceChecking;
    private bool _isCouponChecking;
    private bool _isCouponUsing;
    /// <summary>
    /// Handle of the running attendance wrapper, cleared in the wrapper's finally block together
    /// with its guard flag.
    /// </summary>
    private Coroutine _attendanceCo;
    private Coroutine _couponCheckCo;
    private Coroutine _couponUseCo;

    // PlayerPrefs key
    private const string LAST_ATTENDANCE_DATE_KEY = "LastAttendanceDate";

    // Server URL
    private const string EVENT_CHECK_URL = "https://eventserver.example/callemex/device/CALLEMEX.EventCheck.php";

    // Coupon request timeouts (seconds)
    private const float COUPON_CHECK_TIMEOUT = 5f;
    /// <summary>
    /// Longer than the check timeout; on expiry the request is aborted, but the server may still
    /// have applied it.
    /// </summary>
    private const float COUPON_USE_TIMEOUT = 15f;

    /// <summary>
    /// The two choices that the arcade keys move between; since there are only two, up and down
    /// both flip the selection.
    /// </summary>
    private enum ArcadeSelect
    {
        Attend,
        Do_Not_View_Again,
    }
    /// <summary>
    /// Current arcade selection, reset to Attend in Awake and on each enable.
    /// </summary>
    ArcadeSelect arcadeSelect;

    // "Do not view again for today" key (DateTime format: yyyy-MM-dd)
    private const string DO_NOT_VIEW_DATE_KEY = "DailyCheck_DoNotViewDate";

    // "Do not view again" network state key (1=online, 0=offline)
    private const string DO_NOT_VIEW_ONLINE_KEY = "DailyCheck_DoNotViewOnline";

    /// <summary>
    /// Keeps the first instance as the singleton, makes sure a CanvasGroup exists for the fades,
    /// and loads both popup sprites, logging an error for each that fails to load.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(gameObject);

        // Auto-assign CanvasGroup if not set in Inspector
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }

        arcadeSelect = ArcadeSelect.Attend;
        dailyEventEn = Resources.Load<Sprite>("Image/WelcomeChallenge/Daily Event(en)");
        dailyEventKr = Resources.Load<Sprite>("Image/WelcomeChallenge/Daily Event(kr)");

        if (dailyEventEn == null)
            Debug.LogError("[DailyCheckManager] Failed to load Daily Event(en)");
        if (dailyEventKr == null)
            Debug.LogError("[DailyCheckManager] Failed to load Daily Event(kr)");
    }

    /// <summary>
    /// Runs each time the popup is shown: everything is hidden first so that no check image or
    /// completion view from an earlier showing stays visible before the new count arrives.
    /// </summary>
    void OnEnable()
    {
        ResetUI();
        arcadeSelect = ArcadeSelect.Attend;
        UpdateFocusUI();

        // Clears the guard flags so every showing starts with no request marked as running.
        _isAttendanceChecking = false;
        _isCouponChecking = false;
        _isCouponUsing = false;

        // Fade-in animation: start from alpha 0
        canvasGroup.alpha = 0;

        // Chooses the language sprite and starts the daily count request; the fade-in then runs
        // alongside that request.
        SetLanguageSprite();
        StartCoroutine(FadeIn());
    }

    /// <summary>
    /// Deactivates every check image, completion view, coupon view and background in both
    /// languages; null entries are skipped.
    /// </summary>
    void ResetUI()
    {
        // Hide all check images
        foreach (GameObject obj in krCheckImagesCollection)
            if (obj != null) obj.SetActive(false);
        foreach (GameObject obj in enCheckImagesCollection)
            if (obj != null) obj.SetActive(false);

        // Hide completion objects
        if (krAttendanceComplete != null) krAttendanceComplete.SetActive(false);
        if (enAttendanceComplete != null) enAttendanceComplete.SetActive(false);
        if (krCouponIssued != null) krCouponIssued.SetActive(false);
        if (enCouponIssued != null) enCouponIssued.SetActive(false);

        // Hide backgrounds
        if (krBg != null) krBg.SetActive(false);
        if (enBg != null) enBg.SetActive(false);
    }

    /// <summary>
    /// Routes a UI click by the clicked object's name: a name containing "Attend" starts the
    /// attendance check, a name containing "Do not view" stores the skip choice, and any other name
    /// is ignored. "Attend" is tested first, so a name holding both goes to attendance.
    /// </summary>
    public void PassOnClickEvent(GameObject targetObj)
    {
        if (targetObj.name.Contains("Attend"))
        {
            SafeStartAttendanceCheck();
        }
        else if (targetObj.name.Contains("Do not view"))
        {
            DoNotViewAgain();
        }
    }

    /// <summary>
    /// The keys string can carry several keys at once. U or D flips the selection once even if both
    /// are present; S then runs the selection, so "DS" flips first and runs the newly selected
    /// option.
    /// </summary>
    public void PassOnArcadeEvent(string keys)
    {
        if (keys.Contains("U") || keys.Contains("D"))
        {
            ToggleFocus();
        }
        if (keys.Contains("S"))
        {
            ExecuteCurrentSelection();
        }
    }

    void ToggleFocus()
    {
        arcadeSelect = (arcadeSelect == ArcadeSelect.Attend) ? ArcadeSelect.Do_Not_View_Again : ArcadeSelect.Attend;
        UpdateFocusUI();
    }

    /// <summary>
    /// Shows exactly one of the two highlights. For Korean the "do not view" highlight moves to y =
    /// -768; for any other language its y is written back unchanged.
    /// </summary>
    void UpdateFocusUI()
    {
        bool isAttend = (arcadeSelect == ArcadeSelect.Attend);
        bool isKorean = IsKoreanLanguage();

        if (focusImage != null)
        {
            focusImage.gameObject.SetActive(isAttend);
        }

        if (donotviewImage != null)
        {
            donotviewImage.gameObject.SetActive(!isAttend);

            if (!isAttend)
            {
                Vector2 newPos = donotviewImage.anchoredPosition;
                newPos.y = isKorean ? -768f : donotviewImage.anchoredPosition.y;
                donotviewImage.anchoredPosition = newPos;
            }
        }
    }

    /// <summary>
    /// Runs the same actions that the matching buttons reach through PassOnClickEvent.
    /// </summary>
    void ExecuteCurrentSelection()
    {
        if (arcadeSelect == ArcadeSelect.Attend)
        {
            SafeStartAttendanceCheck();
        }
        else
        {
            DoNotViewAgain();
        }
    }

    /// <summary>
    /// Stores today's local date and whether the device was online at that moment, writes
    /// PlayerPrefs to disk, then closes the popup at once without the 2.5 second wait.
    /// </summary>
    void DoNotViewAgain()
    {
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        PlayerPrefs.SetString(DO_NOT_VIEW_DATE_KEY, today);
        PlayerPrefs.SetInt(DO_NOT_VIEW_ONLINE_KEY, Global.Instance.isInternet ? 1 : 0);
        PlayerPrefs.Save();

        Debug.Log($"[DailyCheckManager] Do not view again for today: {today}, Online: {Global.Instance.isInternet}");
        CloseNow();
    }

    /// <summary>
    /// The skip choice holds only for the stored date. A choice made offline is dropped once the
    /// device is online, so a saved 0 with isInternet now true returns false; a choice made online
    /// holds whether or not the device is online now.
    /// </summary>
    public static bool IsDoNotViewToday()
    {
        string savedDate = PlayerPrefs.GetString(DO_NOT_VIEW_DATE_KEY, "");
        string today = DateTime.Now.ToString("yyyy-MM-dd");

        // An empty or older stored date never equals today's string, so the choice expires at
        // local midnight.
        if (savedDate != today) return false;

        bool wasOnline = PlayerPrefs.GetInt(DO_NOT_VIEW_ONLINE_KEY, 0) == 1;
        bool isOnlineNow = Global.Instance.isInternet;

        if (!wasOnline && isOnlineNow)
        {
            Debug.Log($"[DailyCheckManager] DoNotView invalid - WasOnline: {wasOnline}, IsOnlineNow: {isOnlineNow}");
            return false;
        }

        Debug.Log($"[DailyCheckManager] DoNotView valid - WasOnline: {wasOnline}, IsOnlineNow: {isOnlineNow}");
        return true;
    }

    /// <summary>
    /// Attendance is checked first, so when today is already recorded the do-not-view keys and
    /// Global.Instance are never read.
    /// </summary>
    public static bool ShouldShowPopup()
    {
        if (HasCheckedToday()) return false;
        if (IsDoNotViewToday()) return false;
        return true;
    }

    /// <summary>
    /// Both fades yield on FadeCoroutine, so the caller resumes only after the alpha reaches its
    /// target.
    /// </summary>
    public IEnumerator FadeIn()
    {
        yield return StartCoroutine(FadeCoroutine(0, 1));
    }

    public IEnumerator FadeOut()
    {
        yield return StartCoroutine(FadeCoroutine(1, 0));
    }

    /// <summary>
    /// Waits 2.5 seconds of scaled time so a completion or coupon view stays readable, then fades
    /// out and deactivates the popup, which also stops every coroutine running on this component.
    /// </summary>
    public IEnumerator FadeOutAndClose()
    {
        yield return new WaitForSeconds(2.5f);
        yield return StartCoroutine(FadeOut());
        gameObject.SetActive(false);
    }

    public IEnumerator FadeOutAndCloseNow()
    {
        yield return StartCoroutine(FadeOut());
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Despite its name this starts FadeOutAndClose, so the close still waits 2.5 seconds; CloseNow
    /// is the path without the wait.
    /// </summary>
    public void FadeOutAndCloseImmediate()
    {
        StartCoroutine(FadeOutAndClose());
    }

    public void CloseNow()
    {
        StartCoroutine(FadeOutAndCloseNow());
    }

    /// <summary>
    /// Interaction stays off for the whole fade and is turned back on only when fading up to 1, so
    /// after a fade-out the popup takes no clicks or raycasts.
    /// </summary>
    IEnumerator FadeCoroutine(float from, float to)
    {
        float elapsed = 0;
        canvasGroup.alpha = from;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / fadeDuration);
            // Quadratic ease-out: with fadeDuration 0.3 and 0.15 seconds elapsed, t is 0.5 and
            // becomes 1 - 0.25 = 0.75, so a 0 to 1 fade is already at alpha 0.75 halfway through.
            t = 1f - (1f - t) * (1f - t);
            canvasGroup.alpha = Mathf.Lerp(from, to, t);
            yield return null;
        }

        // Sets the exact target, because the last frame can overshoot in time; if fadeDuration is
        // 0 or less, the loop is skipped and only this line sets the alpha.
        canvasGroup.alpha = to;

        // Enable interaction after fade-in completes
        if (to >= 1)
        {
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
        }
    }

    #region PlayerPrefs Date Management

    /// <summary>
    /// Check if attendance was already completed today
    /// </summary>
    public static bool HasCheckedToday()
    {
        // Compares the stored local date string with today's; the empty default never matches, so
        // a device with no record reports false.
        string lastDate = PlayerPrefs.GetString(LAST_ATTENDANCE_DATE_KEY, "");
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        bool hasChecked = (lastDate == today);

        Debug.Log($"[DailyCheckManager] LastDate: {lastDate}, Today: {today}, HasChecked: {hasChecked}");
        return hasChecked;
    }

    /// <summary>
    /// Save today's date as attendance complete
    /// </summary>
    public static void MarkTodayAsChecked()
    {
        // Stored as local yyyy-MM-dd, the same format that HasCheckedToday compares against; Save
        // writes it to disk straight away.
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        PlayerPrefs.SetString(LAST_ATTENDANCE_DATE_KEY, today);
        PlayerPrefs.Save();
        Debug.Log($"[DailyCheckManager] Marked attendance for: {today}");
    }

    /// <summary>
    /// Reset attendance date (for testing)
    /// </summary>
    public static void ClearAttendanceRecord()
    {
        // Removes only the attendance date; the do-not-view keys are left in place.
        PlayerPrefs.DeleteKey(LAST_ATTENDANCE_DATE_KEY);
        PlayerPrefs.Save();
        Debug.Log("[DailyCheckManager] Attendance record cleared.");
    }

    #endregion

    #region ShortSerial Management

    /// <summary>
    /// Get ShortSerial value from ConfigManager
    /// </summary>
    string GetSerial()
    {
        return ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
    }

    /// <summary>
    /// Check ShortSerial, fetch and save if empty.
    /// </summary>
    IEnumerator EnsureShortSerial()
    {
        // Returns at once when a serial already exists. Otherwise it tries a fetch only when
        // online, so callers must read the serial again afterwards, because it can still be empty.
        string serial = GetSerial();

        if (!string.IsNullOrEmpty(serial))
            yield break;

        if (!Global.Instance.isInternet)
        {
            Debug.LogWarning("[DailyCheckManager] ShortSerial empty and internet unavailable.");
            yield break;
        }

        Debug.Log("[DailyCheckManager] ShortSerial empty - fetching");
        // Waits for the startup fetch to finish before reading the serial again.
        yield return StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));

        serial = GetSerial();
        Debug.Log($"[DailyCheckManager] ShortSerial after fetch: {(string.IsNullOrEmpty(serial) ? "<EMPTY>" : "OK")}");
    }

    #endregion

    #region Language Management

    /// <summary>
    /// Does nothing, not even the daily count request, when popupImage is not assigned.
    /// SetNativeSize resizes the image to the sprite's own size, since the two sprites can differ.
    /// </summary>
    void SetLanguageSprite()
    {
        if (popupImage == null) return;

        bool isKorean = IsKoreanLanguage();
        popupImage.sprite = isKorean ? dailyEventKr : dailyEventEn;
        popupImage.SetNativeSize();

        SetFocusImagePosition(isKorean);
        StartCoroutine(GetDailyCount());
    }

    /// <summary>
    /// Places the attend highlight at y = -612 for the Korean layout and -659.5 otherwise, keeping
    /// its x.
    /// </summary>
    void SetFocusImagePosition(bool isKorean)
    {
        if (focusImage == null) return;

        RectTransform rt = focusImage.GetComponent<RectTransform>();
        if (rt == null) return;

        Vector2 pos = rt.anchoredPosition;
        pos.y = isKorean ? -612f : -659.5f;
        rt.anchoredPosition = pos;
    }

    /// <summary>
    /// A selected locale wins, and only the codes "ko" and "ko-KR" count as Korean, so another
    /// Korean region code returns false; with no locale selected the device's system language
    /// decides.
    /// </summary>
    bool IsKoreanLanguage()
    {
        if (LocalizationSettings.SelectedLocale != null)
        {
            string code = LocalizationSettings.SelectedLocale.Identifier.Code;
            return code == "ko" || code == "ko-KR";
        }
        return Application.systemLanguage == SystemLanguage.Korean;
    }

    #endregion

    #region Get Daily Check Count

    /// <summary>
    /// Posts type=dailyCount with the serial; the reply goes to OnGetDailyCountSuccess or
    /// OnGetDailyCountFail, and an empty serial skips the request so no check images appear.
    /// </summary>
    IEnumerator GetDailyCount()
    {
        yield return StartCoroutine(EnsureShortSerial());

        string serial = GetSerial();
        if (string.IsNullOrEmpty(serial))
        {
            Debug.LogWarning("[DailyCheckManager] ShortSerial empty. Skip daily count request.");
            yield break;
        }

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("type", "dailyCount"),
            new MultipartFormDataSection("serial", serial)
        };

        yield return StartCoroutine(
            UnityWebRequestManager.Instance.PostRequest(EVENT_CHECK_URL, formData, OnGetDailyCountSuccess, OnGetDailyCountFail)
        );
    }

    /// <summary>
    /// Turns on only the current language's collection, then lights one static check image per
    /// completed day.
    /// </summary>
    void OnGetDailyCountSuccess(string value)
    {
        Debug.Log($"[DailyCheckManager] DailyCount response: {value}");

        bool isKorean = IsKoreanLanguage();

        // Switch between KR/EN
        if (isKorean)
        {
            krCollection.SetActive(true);
            enCollection.SetActive(false);
        }
        else
        {
            krCollection.SetActive(false);
            enCollection.SetActive(true);
        }

        // Parse current count
        int count = 0;
        // Accepts either a JSON object with a count field or a bare number: "{\"count\":3}" parses
        // on the first try, while "3" fails as an object and then parses as an int. Anything else
        // leaves count at 0.
        try
        {
            var response = JsonConvert.DeserializeObject<DailyCountResponse>(value);
            count = response.count;
        }
        catch
        {
            try
            {
                count = JsonConvert.DeserializeObject<int>(value);
            }
            catch
            {
                Debug.LogWarning($"[DailyCheckManager] Failed to parse count: {value}");
            }
        }

        // If 7+ days completed, close popup without showing check images
        if (count >= 7)
        {
            Debug.Log($"[DailyCheckManager] Event already completed (7 days). Closing popup.");
            FadeOutAndCloseImmediate();
            return;
        }

        // Activate check images based on count (no animator - static images)
        for (int i = 0; i < count; i++)
        {
            if (isKorean && i < krCheckImagesCollection.Length)
            {
                krCheckImagesCollection[i].SetActive(true);
            }
            else if (!isKorean && i < enCheckImagesCollection.Length)
            {
                enCheckImagesCollection[i].SetActive(true);
            }
        }

        Debug.Log($"[DailyCheckManager] Daily count: {count}");
    }

    /// <summary>
    /// Only logs; the popup stays open with no check images lit.
    /// </summary>
    void OnGetDailyCountFail(string value)
    {
        Debug.LogError($"[DailyCheckManager] GetDailyCount failed: {value}");
    }

    #endregion

    #region Attendance Check (dailyEvent)

    /// <summary>
    /// Called by button
    /// </summary>
    public void OnAttendanceButtonClick()
    {
        // Goes through the same guard as the click and arcade paths.
        SafeStartAttendanceCheck();
    }

    /// <summary>
    /// A second request while one is running is dropped, not queued; any leftover handle is stopped
    /// before a new wrapper starts.
    /// </summary>
    void SafeStartAttendanceCheck()
    {
        if (_isAttendanceChecking)
        {
            Debug.Log("[DailyCheckManager] Attendance check already running, skip");
            return;
        }

        if (_attendanceCo != null)
        {
            StopCoroutine(_attendanceCo);
            _attendanceCo = null;
        }

        _attendanceCo = StartCoroutine(AttendanceCheckWrapper());
    }

    /// <summary>
    /// The finally block clears the flag and handle when the inner coroutine ends or throws, which
    /// reopens the guard.
    /// </summary>
    IEnumerator AttendanceCheckWrapper()
    {
        _isAttendanceChecking = true;
        try
        {
            yield return StartCoroutine(DoAttendanceCheck());
        }
        finally
        {
            _isAttendanceChecking = false;
            _attendanceCo = null;
        }
    }

    /// <summary>
    /// The internet check comes first: offline, the notice panel shows the need-internet alarm and
    /// the popup closes at once without posting.
    /// </summary>
    IEnumerator DoAttendanceCheck()
    {
        // Check network first
        if (!Global.Instance.isInternet)
        {
            Debug.Log("[DailyCheckManager] No internet connection");
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
            CloseNow();
            yield break;
        }

        yield return StartCoroutine(EnsureShortSerial());

        string serial = GetSerial();
        if (string.IsNullOrEmpty(serial))
        {
            Debug.LogWarning("[DailyCheckManager] ShortSerial empty. Skip attendance request.");
            FadeOutAndCloseImmediate();
            yield break;
        }

        // Get user ID from ConfigManager (optional)
        string userID = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);
  
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("type", "dailyEvent"),
            new MultipartFormDataSection("serial", serial)
        };

        if (!string.IsNullOrEmpty(userID))
        {
            formData.Add(new MultipartFormDataSection("mb_id", userID));
        }

        yield return StartCoroutine(
            UnityWebRequestManager.Instance.PostRequest(EVENT_CHECK_URL, formData, OnAttendanceSuccess, OnAttendanceFail)
        );
    }

    /// <summary>
    /// Acts on the server status. DAILYCHECK records today, animates the check for the new count
    /// and shows the coupon view only when count is at least 7 and coupon is true, else the
    /// attendance-complete view; ALREADY also records today locally so ShouldShowPopup stops
    /// showing the popup; OVERFLOW shows the coupon view when coupon is true and otherwise closes;
    /// NOT_SERIAL and any other status close.
    /// </summary>
    void OnAttendanceSuccess(string value)
    {
        Debug.Log($"[DailyCheckManager] Attendance response: {value}");

        var response = JsonConvert.DeserializeObject<AttendanceResponse>(value);
        bool isKorean = IsKoreanLanguage();

        switch (response.status)
        {
            case "DAILYCHECK":
                MarkTodayAsChecked();
                ActivateCheckImage(response.count, isKorean);

                if (response.count >= 7 && response.coupon)
                {
                    Debug.Log("[DailyCheckManager] 7 days completed! Coupon issued.");
                    StartCoroutine(ShowCouponIssued(isKorean));
                }
                else
                {
                    StartCoroutine(ShowAttendanceComplete(isKorean));
                }
                break;

            case "ALREADY":
                Debug.Log("[DailyCheckManager] Already checked today (server)");
                MarkTodayAsChecked();
                FadeOutAndCloseImmediate();
                break;

            case "OVERFLOW":
                Debug.Log("[DailyCheckManager] Event completed (7 days)");
                if (response.coupon)
                {
                    StartCoroutine(ShowCouponIssued(isKorean));
                }
                else
                {
                    FadeOutAndCloseImmediate();
                }
                break;

            case "NOT_SERIAL":
                Debug.LogError("[DailyCheckManager] Serial not provided");
                FadeOutAndCloseImmediate();
                break;

            default:
                Debug.LogWarning($"[DailyCheckManager] Unknown status: {response.status}");
                FadeOutAndCloseImmediate();
                break;
        }
    }

    /// <summary>
    /// Lights the single image for the newest day: count 1 uses index 0, count 7 uses index 6; a
    /// count of 0 or less, or past the array end, changes nothing.
    /// </summary>
    void ActivateCheckImage(int count, bool isKorean)
    {
        int index = count - 1;
        if (index < 0) return;

        GameObject[] collection = isKorean ? krCheckImagesCollection : enCheckImagesCollection;

        if (index >= collection.Length)
        {
            Debug.LogWarning($"[DailyCheckManager] Index {index} out of range");
            return;
        }

        GameObject checkImageObj = collection[index];
        checkImageObj.SetActive(true);

        // Enabling the Animator lets the new check play its animation, unlike the static images
        // set from the daily count.
        Animator animator = checkImageObj.GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = true;
        }
    }

    /// <summary>
    /// Marks a coupon as held, adds one to the global coupon count and refreshes the command post
    /// icon when that page exists, before any visuals run.
    /// </summary>
    IEnumerator ShowCouponIssued(bool isKorean)
    {
        Global.Instance.hasEventCoupon = true;
        Global.Instance.couponCount++;
        if (CommandPostPage.Instance != null)
            CommandPostPage.Instance.UpdateCouponIcon();

        GameObject couponObj = isKorean ? krCouponIssued : enCouponIssued;
        GameObject oppositeCouponObj = isKorean ? enCouponIssued : krCouponIssued;

        // Bg: show selected language, hide the other
        GameObject bgObj = isKorean ? krBg : enBg;
        GameObject oppositeBgObj = isKorean ? enBg : krBg;

        if (oppositeCouponObj != null)
            oppositeCouponObj.SetActive(false);

        if (couponObj != null)
            couponObj.SetActive(true);

        if (oppositeBgObj != null)
            oppositeBgObj.SetActive(false);

        if (bgObj != null)
            bgObj.SetActive(true);

        CanvasGroup cg = couponObj.GetComponent<CanvasGroup>();
        if (cg == null)
            cg = couponObj.AddComponent<CanvasGroup>();

        // Linear one-second fade-in of the coupon view, then the 2.5 second wait and the popup
        // fade-out, so the whole sequence takes about 3.5 seconds plus fadeDuration.
        float duration = 1f;
        float elapsed = 0f;
        cg.alpha = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            cg.alpha = Mathf.Clamp01(elapsed / duration);
            yield return null;
        }

        cg.alpha = 1f;
        yield return StartCoroutine(FadeOutAndClose());
    }

    /// <summary>
    /// Same sequence as ShowCouponIssued without the coupon state changes: show this language's
    /// completion view and background, hide the other language's, fade in over one second, then
    /// close.
    /// </summary>
    IEnumerator ShowAttendanceComplete(bool isKorean)
    {
        GameObject completeObj = isKorean ? krAttendanceComplete : enAttendanceComplete;
        GameObject oppositeObj = isKorean ? enAttendanceComplete : krAttendanceComplete;

        // Bg: show selected language, hide the other
        GameObject bgObj = isKorean ? krBg : enBg;
        GameObject oppositeBgObj = isKorean ? enBg : krBg;

        if (oppositeObj != null)
            oppositeObj.SetActive(false);

        if (completeObj != null)
            completeObj.SetActive(true);

        if (oppositeBgObj != null)
            oppositeBgObj.SetActive(false);

        if (bgObj != null)
            bgObj.SetActive(true);

        CanvasGroup cg = completeObj.GetComponent<CanvasGroup>();
        if (cg == null)
            cg = completeObj.AddComponent<CanvasGroup>();

        float duration = 1f;
        float elapsed = 0f;
        cg.alpha = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            cg.alpha = Mathf.Clamp01(elapsed / duration);
            yield return null;
        }

        cg.alpha = 1f;
        yield return StartCoroutine(FadeOutAndClose());
    }

    /// <summary>
    /// Any failed attendance post closes the popup after the usual wait; nothing is recorded
    /// locally, so the popup can appear again today.
    /// </summary>
    void OnAttendanceFail(string value)
    {
        Debug.LogError($"[DailyCheckManager] Attendance failed: {value}");
        FadeOutAndCloseImmediate();
    }

    #endregion

    #region Coupon Management (EventShopPopup)

    /// <summary>
    /// Check coupon status (checkCoupon) - called when EventShopPopup opens
    /// </summary>
    public void CheckCouponStatus(Action<CouponStatusResponse> onSuccess, Action<string> onFail = null)
    {
        // When a check is already running this returns without calling either callback, so callers
        // waiting on one must handle that; CheckCouponStatusAsync waits for the flag to clear
        // first for this reason.
        if (_isCouponChecking)
        {
            Debug.Log("[DailyCheckManager] Coupon check already running, skip");
            return;
        }

        if (_couponCheckCo != null)
        {
            StopCoroutine(_couponCheckCo);
            _couponCheckCo = null;
        }

        _couponCheckCo = StartCoroutine(CheckCouponStatusWrapper(onSuccess, onFail));
    }

    IEnumerator CheckCouponStatusWrapper(Action<CouponStatusResponse> onSuccess, Action<string> onFail)
    {
        _isCouponChecking = true;
        try
        {
            yield return StartCoroutine(CheckCouponStatusCoroutine(onSuccess, onFail));
        }
        finally
        {
            _isCouponChecking = false;
            _couponCheckCo = null;
        }
    }

    /// <summary>
    /// Uses its own UnityWebRequest instead of the shared request manager so that it can apply a
    /// timeout. Every failure path, including the empty serial, sets hasEventCoupon to false before
    /// calling onFail.
    /// </summary>
    IEnumerator CheckCouponStatusCoroutine(Action<CouponStatusResponse> onSuccess, Action<string> onFail)
    {
        yield return StartCoroutine(EnsureShortSerial());

        string serial = GetSerial();
        if (string.IsNullOrEmpty(serial))
        {
            string errorMsg = "[DailyCheckManager] ShortSerial empty. Skip coupon status request.";
            Debug.LogWarning(errorMsg);
            Global.Instance.hasEventCoupon = false;
            onFail?.Invoke(errorMsg);
            yield break;
        }

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("type", "checkCoupon"),
            new MultipartFormDataSection("serial", serial)
        };

        using (UnityWebRequest request = UnityWebRequest.Post(EVENT_CHECK_URL, formData))
        {
            request.SendWebRequest();

            // The timer adds scaled frame time, so the 5 second limit is measured in game time,
            // not wall-clock time.
            float timer = 0f;
            while (!request.isDone && timer < COUPON_CHECK_TIMEOUT)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            if (!request.isDone)
            {
                request.Abort();
                Debug.LogWarning($"[DailyCheckManager] CheckCoupon timeout ({COUPON_CHECK_TIMEOUT}s)");
                Global.Instance.hasEventCoupon = false;
                onFail?.Invoke("timeout");
                yield break;
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                string responseText = request.downloadHandler.text;
                Debug.Log($"[DailyCheckManager] CheckCoupon response: {responseText}");

                try
                {
                    var response = JsonConvert.DeserializeObject<CouponStatusResponse>(responseText);
                    // A coupon counts as available only when the server reports one and it is not
                    // used: hasCoupon true with used true gives false.
                    Global.Instance.hasEventCoupon = response.hasCoupon && !response.used;
                    onSuccess?.Invoke(response);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[DailyCheckManager] CheckCoupon parse error: {e.Message}");
                    Global.Instance.hasEventCoupon = false;
                    onFail?.Invoke(e.Message);
                }
            }
            else
            {
                Debug.LogError($"[DailyCheckManager] CheckCoupon failed: {request.error}");
                Global.Instance.hasEventCoupon = false;
                onFail?.Invoke(request.error);
            }
        }
    }

    /// <summary>
    /// Use event coupon (useEventCoupon)
    /// - Pass contentCode from EventShopPopup buttons (bs_updateschedule_eventlist.ts_uid)
    /// </summary>
    public void UseEventCoupon(string contentCode, Action<UseCouponResponse> onSuccess, Action<string> onFail = null)
    {
        // Like CheckCouponStatus, a call made while a use is in progress is dropped without
        // invoking either callback.
        if (_isCouponUsing)
        {
            Debug.Log("[DailyCheckManager] Coupon use already in progress, skip");
            return;
        }

        if (_couponUseCo != null)
        {
            StopCoroutine(_couponUseCo);
            _couponUseCo = null;
        }

        _couponUseCo = StartCoroutine(UseEventCouponWrapper(contentCode, onSuccess, onFail));
    }

    IEnumerator UseEventCouponWrapper(string contentCode, Action<UseCouponResponse> onSuccess, Action<string> onFail)
    {
        _isCouponUsing = true;
        try
        {
            yield return StartCoroutine(UseEventCouponCoroutine(contentCode, onSuccess, onFail));
        }
        finally
        {
            _isCouponUsing = false;
            _couponUseCo = null;
        }
    }

    /// <summary>
    /// Both the serial and contentCode must be non-empty before anything is posted; each missing
    /// value reports its own message through onFail.
    /// </summary>
    IEnumerator UseEventCouponCoroutine(string contentCode, Action<UseCouponResponse> onSuccess, Action<string> onFail)
    {
        yield return StartCoroutine(EnsureShortSerial());

        string serial = GetSerial();
        if (string.IsNullOrEmpty(serial))
        {
            string errorMsg = "[DailyCheckManager] ShortSerial empty. Skip event coupon request.";
            Debug.LogWarning(errorMsg);
            onFail?.Invoke(errorMsg);
            yield break;
        }

        if (string.IsNullOrEmpty(contentCode))
        {
            string errorMsg = "[DailyCheckManager] contentCode empty. Skip event coupon request.";
            Debug.LogWarning(errorMsg);
            onFail?.Invoke(errorMsg);
            yield break;
        }

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("type", "useEventCoupon"),
            new MultipartFormDataSection("serial", serial),
            new MultipartFormDataSection("contentCode", contentCode)
        };

        using (UnityWebRequest request = UnityWebRequest.Post(EVENT_CHECK_URL, formData))
        {
            request.SendWebRequest();

            float timer = 0f;
            while (!request.isDone && timer < COUPON_USE_TIMEOUT)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            // On timeout hasEventCoupon is left unchanged, because the server may already have
            // consumed the coupon; the logged advice is to run CheckCouponStatus before retrying.
            if (!request.isDone)
            {
                request.Abort();
                Debug.LogWarning($"[DailyCheckManager] UseEventCoupon timeout ({COUPON_USE_TIMEOUT}s) - server may have used the coupon. Re-check with CheckCouponStatus before retrying.");
                onFail?.Invoke("timeout");
                yield break;
            }

            if (request.result == UnityWebRequest.Result.Success)
            {
                string responseText = request.downloadHandler.text;
                Debug.Log($"[DailyCheckManager] UseEventCoupon response: {responseText}");

                try
                {
                    var response = JsonConvert.DeserializeObject<UseCouponResponse>(responseText);
                    // Only the status SUCCESS clears the local coupon flag, yet onSuccess receives
                    // every parsed response, so callers must check status themselves.
                    if (response.status == "SUCCESS")
                    {
                        Global.Instance.hasEventCoupon = false;
                    }
                    onSuccess?.Invoke(response);
                }
                catch (Exception e)
                {
                    Debug.LogError($"[DailyCheckManager] UseEventCoupon parse error: {e.Message}");
                    onFail?.Invoke(e.Message);
                }
            }
            else
            {
                Debug.LogError($"[DailyCheckManager] UseEventCoupon failed: {request.error}");
                onFail?.Invoke(request.error);
            }
        }
    }

    /// <summary>
    /// Check if user has available coupon (simple wrapper for EventShopPopup)
    /// </summary>
    public void HasAvailableCoupon(Action<bool> callback)
    {
        // Reduces the status call to a bool: hasCoupon and not used gives true, any failure gives
        // false, and a call dropped by the guard never calls back.
        CheckCouponStatus(
            onSuccess: (response) =>
            {
                bool hasCoupon = response.hasCoupon && !response.used;
                callback?.Invoke(hasCoupon);
            },
            onFail: (error) =>
            {
                callback?.Invoke(false);
            }
        );
    }

    /// <summary>
    /// Waits for any running check to end so its own request is not dropped, then yields until
    /// either callback fires; results land in Global.Instance.hasEventCoupon, not in a return
    /// value.
    /// </summary>
    public IEnumerator CheckCouponStatusAsync()
    {
        while (_isCouponChecking) yield return null;
        bool done = false;
        CheckCouponStatus(
            _ => done = true,
            _ => done = true
        );
        while (!done) yield return null;
    }

    #endregion

    #region Response Classes

    /// <summary>
    /// Reply to dailyEvent; status picks the branch in OnAttendanceSuccess, count is the total days
    /// checked, and coupon says whether a coupon was issued.
    /// </summary>
    [Serializable]
    public class AttendanceResponse
    {
        public string status;
        public int count;
        public bool coupon;
    }

    /// <summary>
    /// Reply to checkCoupon; only hasCoupon and used are read here, while the whole object is
    /// passed on to the onSuccess caller.
    /// </summary>
    [Serializable]
    public class CouponStatusResponse
    {
        public string status;
        public int count;
        public bool hasCoupon;
        public bool used;
        public string useCoupon;
    }

    /// <summary>
    /// Reply to dailyCount; only count is read. A field absent from the JSON keeps its default, so
    /// a reply with no count leaves 0 and no check images are lit.
    /// </summary>
    [Serializable]
    public class DailyCountResponse
    {
        public string status;
        public int count;
        public bool checkedToday;
    }

    /// <summary>
    /// Reply to useEventCoupon; the status "SUCCESS" is the only value this class acts on.
    /// </summary>
    [Serializable]
    public class UseCouponResponse
    {
        public string status;
        public string useCoupon;
    }

    #endregion
}
