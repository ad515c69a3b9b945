/*
 * Fetches notices from a web API, drops those the user chose to skip according to dates and flags
 * in PlayerPrefs, and pages through the rest one image at a time. LoadAndShowNotices posts the
 * language code and parses the JSON reply. It then builds one hidden ServerNoticeItem per
 * remaining notice in priority order, creates the dot indicators, shows the panel and loads the
 * first image. Arcade input (OnArcadePush) and clicks (OnClickEvent) share _currentIndex and the
 * three-state _arcadeSelect focus, and every page change reloads the image and refreshes the UI.
 * Hide saves the skip choice, raises OnPanelClosed and then destroys the built items and
 * indicators.
 */
using TMPro;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ServerNoticePanel : MonoBehaviour
{
    #region Unity Inspector 설정
    
    [Header("UI References")]
    [SerializeField] private RawImage noticeImage;
    [SerializeField] private GameObject leftArrowButton;
    [SerializeField] private GameObject rightArrowButton;
    [SerializeField] private TextMeshProUGUI pageText;
    [SerializeField] private Toggle skipToggle;
    [SerializeField] private GameObject closeButton;
    
    [Header("Focus Images")]
    [SerializeField] private GameObject imageFocus;
    [SerializeField] private GameObject skipToggleFocus;
    [SerializeField] private GameObject closeButtonFocus;
    
    [Header("Skip Toggle Images")]
    [SerializeField] private GameObject checkImage;
    [SerializeField] private GameObject uncheckImage;

    [Header("Prefab")]
    [SerializeField] private GameObject noticeItemPrefab;  // 공지 아이템 프리팹
    [SerializeField] private Transform noticeItemContainer;  // 아이템들이 들어갈 부모
    
    [Header("Page Indicator")]
    [SerializeField] private Transform pageIndicatorContainer;
    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private Sprite unselectedSprite;
    
    [Header("API Settings")]
    [SerializeField] private string apiUrl = "https://notice-server.example/callemex/device/CALLEMEX.Notice.php";
    
    #endregion

    #region Private 변수

    /// <summary>
    /// Instantiated items in display order. Indexes here line up with _pageIndicators and
    /// _currentIndex. Emptied by ClearNoticeItems before each load and on Hide.
    /// </summary>
    private List<ServerNoticeItem> _notices = new List<ServerNoticeItem>();
    /// <summary>
    /// Stays empty when there is at most one notice, so UpdatePageIndicators then loops zero times.
    /// </summary>
    private List<Image> _pageIndicators = new List<Image>();
    /// <summary>
    /// Index into _notices of the page on screen; reset to 0 each time notices are loaded.
    /// </summary>
    private int _currentIndex = 0;
    
    // 건너뛰기 설정 저장 키
    private const string SKIP_PREFIX = "server_notice_skip_";
    /// <summary>
    /// Holds a yyyy-MM-dd date string. The whole panel is suppressed while it equals today's local
    /// date, so the skip lapses at midnight.
    /// </summary>
    private const string SKIP_ALL_TODAY_KEY = "server_notice_skip_all_today";

    #endregion
    
    #region enum Class

    /// <summary>
    /// Vertical focus order for the arcade stick. U moves toward Image and D toward CloseButton,
    /// stopping at either end without wrapping.
    /// </summary>
    private enum ArcadeSelect
    {
        Image = 0,           // 첫 번째 포커스 = 이미지
        SkipToggle = 1,      // 두 번째 포커스
        CloseButton = 2,     // 세 번째 포커스
    }

    #endregion
    
    #region 프로퍼티

    /// <summary>
    /// Set by the first Awake to run. Any later instance destroys its own GameObject.
    /// </summary>
    public static ServerNoticePanel Instance { get; private set; }
    private ArcadeSelect _arcadeSelect;
    
    public event System.Action OnPanelClosed;
    #endregion
    
    #region Unity Life Cycle
    /// <summary>
    /// Resources sprites are loaded only for fields left empty in the Inspector. The panel is
    /// hidden at the end so it appears only once LoadAndShowNotices has something to show.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        gameObject.transform.position = Vector2.zero;
        
        if (selectedSprite == null)
        {
            selectedSprite = Resources.Load<Sprite>("Image/Warning/Warning_Selected");
        }

        if (unselectedSprite == null)
        {
            unselectedSprite = Resources.Load<Sprite>("Image/Warning/Warning_UnSelected");  
        }
        
        // 시작 시 숨김
        gameObject.SetActive(false);
    }
    
    #endregion

    #region 초기화 및 로딩
    
    /// <summary>
    /// DB API에서 공지사항을 로드하고 표시
    /// idle 화면에서 호출
    /// </summary>
    public IEnumerator LoadAndShowNotices()
    {
        // "오늘 하루 모두 건너뛰기" 체크 확인
        if (IsSkipAllToday())
        {
            Debug.Log("[ServerNoticePanel] Skip all notices today (user preference)");
            yield break;
        }
        
        // 언어 코드 변환 (en, kr, ch만 지원)
        string langCode = GetCurrentLanguageCode();
        Debug.Log($"[ServerNoticePanel] Loading notices from DB API, lang: {langCode}");
        
        // API 호출
        WWWForm form = new WWWForm();
        // The server receives the mapped code from GetCurrentLanguageCode, so it only ever gets
        // "en", "kr" or "ch".
        form.AddField("lang", langCode);
        
        using (UnityWebRequest request = UnityWebRequest.Post(apiUrl, form))
        {
            // Timeout is in seconds. On a timeout or any network or HTTP failure the coroutine
            // ends and the panel stays hidden.
            request.timeout = 10;
            yield return request.SendWebRequest();

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[ServerNoticePanel] API Error: {request.error}");
                yield break;
            }

            string json = request.downloadHandler.text;
            Debug.Log($"[ServerNoticePanel] Response: {json}");

            // JSON 파싱
            ServerNoticeResponse response = null;
            // A malformed body makes DeserializeObject throw. Catching it ends the load without
            // showing anything.
            try
            {
                response = JsonConvert.DeserializeObject<ServerNoticeResponse>(json);
            }
            catch (Exception e)
            {
                Debug.LogError($"[ServerNoticePanel] JSON parse error: {e.Message}");
                yield break;
            }

            // A missing body, success set to false, or a null or empty notice list all end here
            // with the panel still hidden.
            if (response == null || !response.success || response.notices == null || response.notices.Count == 0)
            {
                Debug.Log("[ServerNoticePanel] No notices to display");
                yield break;
            }

            // 건너뛰기 설정 필터링 및 정렬
            List<NoticeItem> validNotices = FilterValidNotices(response.notices);

            // If every notice was filtered out by skip settings, nothing is shown.
            if (validNotices.Count == 0)
            {
                Debug.Log("[ServerNoticePanel] No valid notices after filtering");
                yield break;
            }

            // 공지사항 아이템 생성
            ClearNoticeItems();
            // ClearNoticeItems runs first so a repeated load replaces the previous pages rather
            // than appending to them. Items are added in validNotices order, so page order follows
            // priority.
            foreach (var notice in validNotices)
            {
                CreateNoticeItem(notice);
            }

            // 페이지 인디케이터 생성
            CreatePageIndicators();

            // The panel is activated before StartCoroutine, which Unity refuses on an inactive
            // object.
            gameObject.SetActive(true);
            _currentIndex = 0;
            // Focus always starts on the image after a load.
            _arcadeSelect = ArcadeSelect.Image;

            // 첫 번째 이미지 로드
            yield return StartCoroutine(LoadAndShowImage(_currentIndex));
            
            // Runs only after the first image has finished downloading or failed. Until then the
            // page text, arrows and toggle keep whatever state they had.
            UpdateUI();
            UpdateFocusVisual();
        }
    }
    
    /// <summary>
    /// 현재 언어 코드 변환 (en, kr, ch만 반환)
    /// </summary>
    private string GetCurrentLanguageCode()
    {
        // Maps the configured language to the server's codes. For example "en" gives "en" and
        // "zh-Hant" gives "ch"; anything else, including an unexpected value such as "ja", falls
        // back to "kr".
        string lang = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
        
        // 번들 언어: en, kr, zh-Hant
        // DB 언어: en, kr, ch
        if (lang == "en") return "en";
        else if (lang == "zh-Hant") return "ch";
        else return "kr";  // 기본값: 한국어
    }
    #endregion

    #region 닫기
    
    public void Hide()
    {
        // Runs before ClearNoticeItems so it can still read each item's IsSkipChecked.
        SaveSkipPreferences();

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        gameObject.SetActive(false);
        // Raised before the items are cleared, so handlers calling GetAllNotices still see the
        // notices just shown.
        OnPanelClosed?.Invoke();
        // 정리
        ClearNoticeItems();
        ClearPageIndicators();
    }
    
    #endregion
    
    #region 이미지 로딩 및 표시
    
    private IEnumerator LoadAndShowImage(int index)
    {
        // Out-of-range indexes, including any index when the list is empty, do nothing.
        if (index < 0 || index >= _notices.Count) yield break;

        var notice = _notices[index];
        
        // 이미 로드된 텍스처가 있으면 바로 표시
        if (notice.LoadedTexture != null)
        {
            // A texture cached on the item from an earlier visit is reused without another
            // request.
            noticeImage.texture = notice.LoadedTexture;
            yield break;
        }

        // 이미지 URL이 없으면 스킵
        if (string.IsNullOrEmpty(notice.ImageUrl))
        {
            Debug.Log($"[ServerNoticePanel] No image URL for notice {index}, showing null");
            // Clearing the texture keeps the previous page's image from staying on screen.
            noticeImage.texture = null;
            yield break;
        }

        // 이미지 다운로드
        Debug.Log($"[ServerNoticePanel] Loading image: {notice.ImageUrl}");
        
        // On success the texture is cached on the item. A failure leaves LoadedTexture null, so
        // the next visit to that page tries the download again.
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(notice.ImageUrl))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture = DownloadHandlerTexture.GetContent(request);
                notice.LoadedTexture = texture;
                noticeImage.texture = texture;
                Debug.Log($"[ServerNoticePanel] Image loaded: {notice.ImageUrl}");
            }
            else
            {
                Debug.LogWarning($"[ServerNoticePanel] Failed to load image: {request.error}");
                noticeImage.texture = null;
            }
        }
    }
    #endregion
    
    #region 공지사항 아이템 생성/삭제
    
    /// <summary>
    /// Instantiates the prefab under noticeItemContainer, or under the panel itself when none is
    /// set. Items stay inactive because the panel shows their image through noticeImage. If the
    /// prefab is missing, the notice is logged and skipped, leaving fewer pages than notices.
    /// </summary>
    private void CreateNoticeItem(NoticeItem notice)
    {
        if (noticeItemPrefab == null)
        {
            Debug.LogError("[ServerNoticePanel] noticeItemPrefab is null");
            return;
        }
        
        Transform parent = noticeItemContainer != null ? noticeItemContainer : transform;
        GameObject itemObj = Instantiate(noticeItemPrefab, parent);
        itemObj.SetActive(false);

        ServerNoticeItem item = itemObj.GetComponent<ServerNoticeItem>();
        if (item == null)
        {
            // A prefab without the component still works because the component is added here.
            item = itemObj.AddComponent<ServerNoticeItem>();
        }
        
        item.SetData(notice);
        _notices.Add(item);
        
        Debug.Log($"[ServerNoticePanel] Created notice: {notice.title}");
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame but the list is cleared at once. The Unity null
    /// check skips items already destroyed elsewhere.
    /// </summary>
    private void ClearNoticeItems()
    {
        foreach (var item in _notices)
        {
            if (item != null && item.gameObject != null)
            {
                Destroy(item.gameObject);
            }
        }
        _notices.Clear();
    }
    
    /// <summary>
    /// 페이지 인디케이터(●) 생성
    /// </summary>
    private void CreatePageIndicators()
    {
        ClearPageIndicators();
        
        // No dots are built for a single notice or without a container. With 3 notices this
        // creates Indicator_0 to Indicator_2, with only the first using selectedSprite.
        if (pageIndicatorContainer == null || _notices.Count <= 1) return;
        
        for (int i = 0; i < _notices.Count; i++)
        {
            // 동그라미 이미지 생성
            GameObject indicatorObj = new GameObject($"Indicator_{i}");
            // worldPositionStays false keeps the new object's local values, so the container's
            // layout controls placement.
            indicatorObj.transform.SetParent(pageIndicatorContainer, false);
            
            Image indicatorImage = indicatorObj.AddComponent<Image>();
            indicatorImage.sprite = (i == 0) ? selectedSprite : unselectedSprite;
            
            // Adding an Image gives the object a RectTransform, which is why this lookup finds
            // one.
            RectTransform rectTransform = indicatorObj.GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(20, 20);  // 20x20 크기
            
            _pageIndicators.Add(indicatorImage);
        }
    }
    
    private void ClearPageIndicators()
    {
        foreach (var indicator in _pageIndicators)
        {
            if (indicator != null)
            {
                Destroy(indicator.gameObject);
            }
        }
        _pageIndicators.Clear();
    }
    
    /// <summary>
    /// 페이지 인디케이터 스프라이트 업데이트
    /// </summary>
    private void UpdatePageIndicators()
    {
        for (int i = 0; i < _pageIndicators.Count; i++)
        {
            // Only the dot at _currentIndex gets selectedSprite. For example, on page 3 of 4, dot
            // 2 is selected and dots 0, 1 and 3 are not.
            _pageIndicators[i].sprite = (i == _currentIndex) ? selectedSprite : unselectedSprite;
        }
    }
    #endregion

    #region UI 상태 업데이트
    
    private void UpdateUI()
    {
        // 페이지 텍스트 (예: "1 / 4")
        if (pageText != null)
        {
            // The text is 1-based; _currentIndex 2 with 4 notices shows "3 / 4".
            pageText.text = $"{_currentIndex + 1} / {_notices.Count}";
        }

        // 화살표 버튼 표시 (첫 페이지면 왼쪽 숨김, 마지막이면 오른쪽 숨김)
        if (leftArrowButton != null)
        {
            // With a single notice both arrows are hidden.
            leftArrowButton.SetActive(_currentIndex > 0);
        }
        if (rightArrowButton != null)
        {
            rightArrowButton.SetActive(_currentIndex < _notices.Count - 1);
        }

        // 건너뛰기 토글 (현재 페이지에 따라 표시/숨김)
        if (_currentIndex >= 0 && _currentIndex < _notices.Count)
        {
            var currentNotice = _notices[_currentIndex];
            // The toggle appears only for notices whose skip option is neither empty nor "none".
            // Its checked state is restored from the item, so each page keeps its own check.
            bool showSkipToggle = !string.IsNullOrEmpty(currentNotice.SkipOption) && 
                                  currentNotice.SkipOption != "none";
            
            if (skipToggle != null)
            {
                skipToggle.gameObject.SetActive(showSkipToggle);
                skipToggle.isOn = currentNotice.IsSkipChecked;
            }
            
            // Check/UnCheck 이미지 업데이트
            UpdateCheckImages(currentNotice.IsSkipChecked);
        }

        // 페이지 인디케이터 업데이트
        UpdatePageIndicators();
    }
    
    /// <summary>
    /// Keeps the two images mutually exclusive, so when both are assigned exactly one is visible.
    /// </summary>
    private void UpdateCheckImages(bool isChecked)
    {
        if (checkImage != null)
        {
            checkImage.SetActive(isChecked);
        }
        if (uncheckImage != null)
        {
            uncheckImage.SetActive(!isChecked);
        }
    }
    
    /// <summary>
    /// 포커스에 따라 이미지와 버튼의 포커스 표시 업데이트
    /// </summary>
    private void UpdateFocusVisual()
    {
        // 이미지 포커스
        if (imageFocus != null)
        {
            // Only the marker for the current _arcadeSelect value is active.
            imageFocus.SetActive(_arcadeSelect == ArcadeSelect.Image);
        }
        
        // Skip Toggle 포커스
        if (skipToggleFocus != null)
        {
            skipToggleFocus.SetActive(_arcadeSelect == ArcadeSelect.SkipToggle);
        }
        
        // Close Button 포커스
        if (closeButtonFocus != null)
        {
            closeButtonFocus.SetActive(_arcadeSelect == ArcadeSelect.CloseButton);
        }
    }
    
    #endregion

    #region 페이지 전환
    
    private void ShowPreviousImage()
    {
        // Does nothing on the first page, not even the sound.
        if (_currentIndex > 0)
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
            _currentIndex--;
            // The image load is not awaited. The UI updates immediately while the old texture may
            // remain until the download finishes.
            StartCoroutine(LoadAndShowImage(_currentIndex));
            UpdateUI();
        }
    }

    private void ShowNextImage()
    {
        // Does nothing on the last page. With a single notice, neither direction moves.
        if (_currentIndex < _notices.Count - 1)
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
            _currentIndex++;
            StartCoroutine(LoadAndShowImage(_currentIndex));
            UpdateUI();
        }
    }
    #endregion

    #region 설정 저장/로드
    
    /// <summary>
    /// 건너뛰기 설정에 따라 필터링
    /// </summary>
    private List<NoticeItem> FilterValidNotices(List<NoticeItem> notices)
    {
        List<NoticeItem> valid = new List<NoticeItem>();
        
        // Notices whose skip setting matches are dropped, and the survivors keep their server
        // order until the sort below.
        foreach (var notice in notices)
        {
            // "오늘 하루 건너뛰기" 또는 "다시 보지 않기" 체크 확인
            if (ShouldSkipNotice(notice))
            {
                Debug.Log($"[ServerNoticePanel] Notice {notice.id} skipped");
                continue;
            }
            valid.Add(notice);
        }
        
        // priority로 정렬 (낮을수록 먼저)
        valid.Sort((a, b) => a.priority.CompareTo(b.priority));
        
        return valid;
    }
    
    /// <summary>
    /// 이 공지를 건너뛰어야 하는지 확인
    /// </summary>
    private bool ShouldSkipNotice(NoticeItem notice)
    {
        Debug.Log($"[ServerNoticePanel] ShouldSkipNotice - id: {notice.id}, skipOption: {notice.skipOption}");
        
        // Notices without a skip option, or with "none", are always shown.
        if (string.IsNullOrEmpty(notice.skipOption) || notice.skipOption == "none")
        {
            return false;
        }
        
        // Per-notice key, e.g. id 7 gives "server_notice_skip_7".
        string key = $"{SKIP_PREFIX}{notice.id}";
        
        if (notice.skipOption == "forever")
        {
            // "forever" skips only when the stored int is exactly 1. An absent key defaults to 0
            // and the notice is shown.
            int saved = PlayerPrefs.GetInt(key, 0);
            Debug.Log($"[ServerNoticePanel] forever check - key: {key}, saved: {saved}");
            return saved == 1;
        }
        else if (notice.skipOption == "today")
        {
            // "today" compares a date string stored under the key plus "_date" with today's date.
            // Any other skipOption value is shown.
            string savedDate = PlayerPrefs.GetString(key + "_date", "");
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            Debug.Log($"[ServerNoticePanel] today check - savedDate: {savedDate}, today: {today}");
            return savedDate == today;
        }
        
        return false;
    }
    
    /// <summary>
    /// 건너뛰기 설정 저장
    /// </summary>
    private void SaveSkipPreferences()
    {
        // If any item is checked, today's date goes under the skip-all key. That hides the whole
        // panel for the rest of the day, whichever notice was checked. With nothing checked, only
        // Save runs.
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        
        foreach (var item in _notices)
        {
            if (item.IsSkipChecked)
            {
                // "모두 건너뛰기"로 저장
                PlayerPrefs.SetString(SKIP_ALL_TODAY_KEY, today);
                Debug.Log("[ServerNoticePanel] Skip ALL notices today saved");
                break;
            }
        }
        
        // Flushes PlayerPrefs to storage, so the choice survives a restart.
        PlayerPrefs.Save();
        Debug.Log("[ServerNoticePanel] Skip preferences saved");
    }
    
    /// <summary>
    /// 오늘 모든 공지 건너뛰기 여부 확인
    /// </summary>
    private bool IsSkipAllToday()
    {
        // An absent key returns "", which never equals a formatted date, so the panel is shown.
        string savedDate = PlayerPrefs.GetString(SKIP_ALL_TODAY_KEY, "");
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        bool skip = savedDate == today;
        Debug.Log($"[ServerNoticePanel] IsSkipAllToday - savedDate: {savedDate}, today: {today}, skip: {skip}");
        return skip;
    }
    #endregion
    
    #region 입력 처리
    
    /// <summary>
    /// 현재 표시 중인 공지 정보 반환
    /// </summary>
    public ServerNoticeItem GetCurrentNotice()
    {
        // Returns null when no notices are loaded.
        if (_currentIndex >= 0 && _currentIndex < _notices.Count)
        {
            return _notices[_currentIndex];
        }
        return null;
    }
    
    /// <summary>
    /// 전체 공지 목록 반환
    /// </summary>
    public List<ServerNoticeItem> GetAllNotices()
    {
        // Returns the live list, not a copy. Changes made by callers alter the panel's pages.
        return _notices;
    }
    
    #region 건너뛰기 토글
    private void ToggleCurrentSkip()
    {
        // Out of range (for example, no notices loaded) returns without sound or change.
        if (_currentIndex < 0 || _currentIndex >= _notices.Count) return;
        
        var currentNotice = _notices[_currentIndex];
        // Only the in-memory flag changes here. It is written to PlayerPrefs when Hide calls
        // SaveSkipPreferences.
        currentNotice.IsSkipChecked = !currentNotice.IsSkipChecked;
        
        if (skipToggle != null)
        {
            skipToggle.isOn = currentNotice.IsSkipChecked;
        }
        
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        UpdateCheckImages(currentNotice.IsSkipChecked);
    }
    
    #endregion
    
    /// <summary>
    /// 아케이드 조이스틱 입력 처리
    /// </summary>
    public void OnArcadePush(string keys)
    {
        // Input is ignored while the panel is hidden.
        if (!gameObject.activeSelf) return;
        
        Debug.Log($"[ServerNoticePanel] OnArcadePush: {keys}, Select: {_arcadeSelect}");
        
        // 상하 이동
        if (keys == "U")
        {
            // U on Image and D on CloseButton fall through every branch and change nothing.
            if (_arcadeSelect == ArcadeSelect.SkipToggle)
            {
                _arcadeSelect = ArcadeSelect.Image;
                UpdateFocusVisual();
                return;
            }
            if (_arcadeSelect == ArcadeSelect.CloseButton)
            {
                _arcadeSelect = ArcadeSelect.SkipToggle;
                UpdateFocusVisual();
                return;
            }
        }
        else if (keys == "D")
        {
            if (_arcadeSelect == ArcadeSelect.Image)
            {
                _arcadeSelect = ArcadeSelect.SkipToggle;
                UpdateFocusVisual();
                return;
            }
            if (_arcadeSelect == ArcadeSelect.SkipToggle)
            {
                _arcadeSelect = ArcadeSelect.CloseButton;
                UpdateFocusVisual();
                return;
            }
        }
        
        // 좌우 버튼 - 포커스가 이미지일 때만 페이지 전환
        else if (keys == "L")
        {
            // L and R change pages only when the image has focus. Otherwise they are ignored.
            if (_arcadeSelect == ArcadeSelect.Image)
                ShowPreviousImage();
        }
        else if (keys == "R")
        {
            if (_arcadeSelect == ArcadeSelect.Image)
                ShowNextImage();
        }
        
        // Start 버튼 (OK 버튼)
        else if (keys == "S")
        {
            // S acts on whichever element has focus: it opens the detail view, flips the skip
            // check, or closes the panel.
            if (_arcadeSelect == ArcadeSelect.Image)
            {
                // 이미지에서 OK 버튼 → 공지 상세 화면 열기
                ShowNoticeDetail();
            }
            else if (_arcadeSelect == ArcadeSelect.SkipToggle)
            {
                ToggleCurrentSkip();
            }
            else if (_arcadeSelect == ArcadeSelect.CloseButton)
            {
                Hide();
            }
        }
    }
    
    /// <summary>
    /// UI 버튼 클릭 처리
    /// </summary>
    public void OnClickEvent(GameObject targetObj)
    {
        if (!gameObject.activeSelf) return;
        if (targetObj == null) return;

        // Matches either the referenced object or a substring of its name. Checks run in order
        // Left, Right, Close, Toggle/Check, Image/Notice, and the first match wins. For example,
        // an object named "CloseImage" closes the panel.
        string objName = targetObj.name;
        Debug.Log($"[ServerNoticePanel] OnClickEvent: {objName}");

        // 좌측 화살표 (LeftArrowButton, LeftArrow, Left 등)
        if (targetObj == leftArrowButton?.gameObject || objName.Contains("Left"))
        {
            // Clicks also move arcade focus, so stick input continues from the element just
            // clicked.
            _arcadeSelect = ArcadeSelect.Image;
            UpdateFocusVisual();
            ShowPreviousImage();
        }
        // 우측 화살표 (RightArrowButton, RightArrow, Right 등)
        else if (targetObj == rightArrowButton?.gameObject || objName.Contains("Right"))
        {
            _arcadeSelect = ArcadeSelect.Image;
            UpdateFocusVisual();
            ShowNextImage();
        }
        // 닫기 버튼 (CloseButton, CloseButtonHit, Close 등)
        else if (targetObj == closeButton?.gameObject || objName.Contains("Close"))
        {
            // Focus is set before Hide runs.
            _arcadeSelect = ArcadeSelect.CloseButton;
            UpdateFocusVisual();
            Hide();
        }
        // 스킵 토글 (SkipToggle, SkipToggleHit, CheckImage, UncheckImage, Toggle 등)
        else if (targetObj == skipToggle?.gameObject || 
                 targetObj == checkImage || 
                 targetObj == uncheckImage ||
                 objName.Contains("Toggle") || 
                 objName.Contains("Check"))
        {
            // Both the check and uncheck images count as the toggle, so a click on either flips
            // the current notice's skip flag.
            _arcadeSelect = ArcadeSelect.SkipToggle;
            UpdateFocusVisual();
            ToggleCurrentSkip();
        }
        // 이미지 클릭 (TextImageHit, NoticeImage, Image 등)
        else if (targetObj == noticeImage?.gameObject || objName.Contains("Image") || objName.Contains("Notice"))
        {
            // 이미지 클릭 시 공지 상세 화면 열기
            ShowNoticeDetail();
        }
    }
    
    /// <summary>
    /// 공지 상세 정보 화면 표시
    /// </summary>
    private void ShowNoticeDetail()
    {
        // Does nothing when no notice is loaded or no detail screen instance exists. This panel
        // stays active underneath the detail view.
        ServerNoticeItem currentNotice = GetCurrentNotice();
        if (currentNotice == null) return;
        
        if (ServerNoticeDetail.Instance != null)
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            ServerNoticeDetail.Instance.Show(currentNotice);
        }
    }
    #endregion
}
