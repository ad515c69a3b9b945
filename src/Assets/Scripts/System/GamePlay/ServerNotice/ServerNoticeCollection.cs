/*
 * Fetches a language-filtered notice list from a web API, or takes a list handed in, and builds
 * one prefab row per notice under a spawn point. It then shows the rows a page at a time, with
 * arcade-key and click navigation. Rows and their notice data sit in two parallel lists, so one
 * absolute index picks both the highlighted row and the notice opened in the ServerNoticeDetail
 * panel. Each way of filling the list clears the old rows and builds the new ones hidden. It then
 * activates the panel, resets selection to the first row of page one, and runs UpdatePagination
 * before UpdateSelection so only the current page's rows are visible and focusable. Opening a
 * notice first downloads its image when it has a URL but no cached texture, and Hide deactivates
 * the panel and raises OnPanelClosed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


/// <summary>
/// Top-level shape of the list API's JSON reply, filled by Newtonsoft.Json from fields of the same
/// names.
/// </summary>
[Serializable]
public class ServerNoticeResponse
{
    /// <summary>
    /// A false value, like a null or empty notices list, makes LoadAndShowNotices stop without
    /// touching the rows already shown.
    /// </summary>
    public bool success;
    public int count;
    public string lang;
    public List<NoticeItem> notices;
}

/// <summary>
/// One notice as it arrives in the JSON; ServerNoticeItem.SetData copies it, swapping null strings
/// for defaults and stripping HTML from content.
/// </summary>
[Serializable]
public class NoticeItem
{
    public int id;
    public string type;
    public string title;
    public string content;
    /// <summary>
    /// Kept as text: notices are ordered by plain string comparison of this value, so the order
    /// follows dates only when every value uses the same zero-padded, year-first format.
    /// </summary>
    public string startDate;
    public string endDate;
    public string skipOption;
    public int priority;
    public string imageUrl;
}

public class ServerNoticeCollection : MonoBehaviour
{
    [Header("API Settings")]
    [SerializeField] private string apiUrl = "https://notice-server.example/callemex/device/CALLEMEX.Notice.php";
    [SerializeField] private string apiUrlAll = "https://notice-server.example/callemex/device/CALLEMEX.NoticeAll.php";

    [Header("UI References")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Transform spawnPoint;
    [SerializeField] private GameObject backButton;

    [Header("Prefab")]
    [SerializeField] private GameObject serverNoticePrefab;

    [Header("Focus")]
    [SerializeField] private GameObject backButtonFocus;

    [Header("Detail Panel")]
    [SerializeField] private ServerNoticeDetail serverNoticeDetail;

    [Header("Pagination")]
    [SerializeField] private GameObject paginationPanel;
    [SerializeField] private Button leftArrowBtn;
    [SerializeField] private Button rightArrowBtn;
    [SerializeField] private TextMeshProUGUI currentPageText;
    [SerializeField] private TextMeshProUGUI totalPageText;

    /// <summary>
    /// Notice data in display order, kept parallel to _listItems so that entry i backs row i and
    /// one index serves both lists.
    /// </summary>
    private List<ServerNoticeItem> _notices = new List<ServerNoticeItem>();
    private List<NoticeListItem> _listItems = new List<NoticeListItem>();
    /// <summary>
    /// Absolute index across all pages, not relative to the current page; with 5 per page, index 7
    /// is the third row of page 2.
    /// </summary>
    private int _selectedIndex = 0;
    private bool _isOnBackButton = false;

    // Pagination
    [SerializeField] private int itemsPerPage = 5;
    /// <summary>
    /// One-based page number; its rows run from (_currentPage - 1) * itemsPerPage up to, but not
    /// including, the next page's start.
    /// </summary>
    private int _currentPage = 1;
    /// <summary>
    /// Held at 1 or more even with no rows, so the page text never shows 0 pages.
    /// </summary>
    private int _totalPages = 1;
    private Color _activePageColor = Color.yellow;
    private Color _inactivePageColor = Color.white;

    /// <summary>
    /// Which region the arcade keys act on: Contents means the highlighted row, Back means the back
    /// button.
    /// </summary>
    private enum ArcadeSelect
    {
        Contents,   // 공지 목록 아이템
        Pagination, // 페이지네이션 버튼 (사용 안 함, 호환성 유지)
        Back        // Back 버튼
    }

    private ArcadeSelect _arcadeSelect = ArcadeSelect.Contents;

    //For BaseUI
    public static ServerNoticeCollection Instance { get; private set; }
    /// <summary>
    /// Raised by Hide after the panel is deactivated, so subscribers already see it hidden.
    /// </summary>
    public event System.Action OnPanelClosed;

    /// <summary>
    /// Keeps the first instance as Instance and destroys later duplicates, then hides the panel so
    /// it only appears once a list is shown.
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

        // 시작 시 비활성화
        gameObject.SetActive(false);
        gameObject.transform.position = Vector2.zero;
    }

    /// <summary>
    /// 서버에서 공지사항 로드
    /// </summary>
    public IEnumerator LoadAndShowNotices()
    {
        // Posts the mapped language code to the all-notices endpoint. Awake leaves this object
        // inactive, and Unity cannot start a coroutine on an inactive object, so the caller has to
        // run this coroutine on an active MonoBehaviour.
        string currentLang = GetCurrentLanguageCode();
        Debug.Log($"[ServerNoticeCollection] Loading notices from DB API, lang: {currentLang}");

        WWWForm form = new WWWForm();
        form.AddField("lang", currentLang);

        using (UnityWebRequest request = UnityWebRequest.Post(apiUrlAll, form))
        {
            // Gives up after 10 seconds, which then arrives below as a failed result.
            request.timeout = 10;
            yield return request.SendWebRequest();

            // Every early exit leaves the panel state and any previous rows unchanged, because
            // clearing happens only after the reply has been validated.
            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[ServerNoticeCollection] API Error: {request.error}");
                yield break;
            }

            string jsonResponse = request.downloadHandler.text;
            Debug.Log($"[ServerNoticeCollection] Response: {jsonResponse}");

            // Malformed JSON throws inside DeserializeObject; the catch logs it and ends the
            // coroutine instead of letting the exception escape.
            ServerNoticeResponse response = null;
            try
            {
                response = JsonConvert.DeserializeObject<ServerNoticeResponse>(jsonResponse);
            }
            catch (Exception e)
            {
                Debug.LogError($"[ServerNoticeCollection] JSON parse error: {e.Message}");
                yield break;
            }

            // Treats a null body, success set to false, a missing list and an empty list alike.
            if (response == null || !response.success || response.notices == null || response.notices.Count == 0)
            {
                Debug.Log("[ServerNoticeCollection] No notices to display");
                yield break;
            }

            // 기존 항목 정리
            ClearListItems();

            // 날짜 내림차순 정렬 (최신이 위로)
            response.notices.Sort((a, b) => string.Compare(b.startDate, a.startDate));

            // UI 생성
            foreach (var notice in response.notices)
            {
                // Rows are built in sorted order, so row index, notice index and page position all
                // follow newest-first start dates; string.Compare places a null startDate after
                // every dated notice.
                CreateListItem(notice);
            }

            // UI 표시
            gameObject.SetActive(true);
            // Resets to the first row of page one with focus on the contents. UpdatePagination
            // runs first so the page count is computed, the page is clamped and only that page's
            // rows are active before UpdateSelection highlights one.
            _selectedIndex = 0;
            _isOnBackButton = false;
            _arcadeSelect = ArcadeSelect.Contents;
            _currentPage = 1;

            UpdatePagination();
            UpdateSelection();

            // 레이아웃 새로고침
            yield return null;
            // Waits one frame so the newly activated rows are in the layout, then forces the
            // scroll content to rebuild so the list is sized correctly at once.
            if (scrollRect != null && scrollRect.content != null)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
            }
        }
    }

    /// <summary>
    /// 공지사항 표시 (ServerNoticeManager에서 호출)
    /// </summary>
    public void ShowWithNotices(List<ServerNoticeItem> notices)
    {
        // Returns before anything is cleared, so the previous rows and the panel's visibility stay
        // as they were.
        if (notices == null || notices.Count == 0)
        {
            Debug.LogWarning("[ServerNoticeCollection] No notices to show");
            return;
        }

        // 기존 항목 정리
        ClearListItems();

        // ServerNoticeItem 리스트 복사
        _notices.Clear();
        // The caller's ServerNoticeItem objects are stored as given and rows are built from those
        // same instances, so a texture loaded for a detail view stays on them.
        _notices.AddRange(notices);

        // UI 생성
        foreach (var notice in notices)
        {
            CreateListItemFromNotice(notice);
        }

        // UI 표시
        gameObject.SetActive(true);
        _selectedIndex = 0;
        _isOnBackButton = false;
        _arcadeSelect = ArcadeSelect.Contents;
        _currentPage = 1;

        UpdatePagination();
        UpdateSelection();
    }

    public void Hide()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        // Deactivating the panel also stops LoadImageAndShowDetail coroutines started on it, so a
        // pending image download cannot open the detail afterwards.
        gameObject.SetActive(false);
        OnPanelClosed?.Invoke();
    }

    public List<ServerNoticeItem> GetAllNotices()
    {
        // Returns the live list, so a later load or clear changes what the caller holds.
        return _notices;
    }

    /// <summary>
    /// Used by the API path: wraps the raw JSON notice in a ServerNoticeItem on the row itself,
    /// adding the NoticeListItem and ServerNoticeItem components when the prefab lacks them.
    /// </summary>
    private void CreateListItem(NoticeItem notice)
    {
        if (serverNoticePrefab == null || spawnPoint == null)
        {
            Debug.LogError("[ServerNoticeCollection] serverNoticePrefab or spawnPoint is null");
            return;
        }

        GameObject itemObj = Instantiate(serverNoticePrefab, spawnPoint);
        NoticeListItem listItem = itemObj.GetComponent<NoticeListItem>();
        if (listItem == null)
        {
            listItem = itemObj.AddComponent<NoticeListItem>();
        }

        ServerNoticeItem noticeItem = itemObj.GetComponent<ServerNoticeItem>();
        if (noticeItem == null)
        {
            noticeItem = itemObj.AddComponent<ServerNoticeItem>();
        }

        noticeItem.SetData(notice);
        // The index passed is the row's future position in _listItems, because it is read before
        // the Add below; OnListItemClicked later receives it back.
        listItem.SetData(noticeItem, _listItems.Count);
        listItem.OnItemClicked += OnListItemClicked;

        // Both lists grow together here, keeping notice i paired with row i.
        _notices.Add(noticeItem);
        _listItems.Add(listItem);

        // 초기 상태는 비활성화 (페이지네이션에서 관리)
        itemObj.SetActive(false);

        Debug.Log($"[ServerNoticeCollection] Created item: {notice.title}");
    }

    /// <summary>
    /// Used by ShowWithNotices, whose notices are already in _notices, so only the row list grows
    /// here.
    /// </summary>
    private void CreateListItemFromNotice(ServerNoticeItem notice)
    {
        if (serverNoticePrefab == null || spawnPoint == null)
        {
            Debug.LogError("[ServerNoticeCollection] serverNoticePrefab or spawnPoint is null");
            return;
        }

        GameObject itemObj = Instantiate(serverNoticePrefab, spawnPoint);
        NoticeListItem listItem = itemObj.GetComponent<NoticeListItem>();
        if (listItem == null)
        {
            listItem = itemObj.AddComponent<NoticeListItem>();
        }

        listItem.SetData(notice, _listItems.Count);
        listItem.OnItemClicked += OnListItemClicked;

        _listItems.Add(listItem);

        // 초기 상태는 비활성화 (페이지네이션에서 관리)
        itemObj.SetActive(false);
    }

    /// <summary>
    /// Unsubscribes each row before destroying it; Unity removes the objects at the end of the
    /// frame, while both lists are emptied immediately.
    /// </summary>
    private void ClearListItems()
    {
        foreach (var item in _listItems)
        {
            if (item != null)
            {
                item.OnItemClicked -= OnListItemClicked;
                Destroy(item.gameObject);
            }
        }
        _listItems.Clear();
        _notices.Clear();
    }

    /// <summary>
    /// A pointer selection also moves the arcade focus onto that row, so key input continues from
    /// the clicked row.
    /// </summary>
    private void OnListItemClicked(int index)
    {
        _selectedIndex = index;
        _isOnBackButton = false;
        _arcadeSelect = ArcadeSelect.Contents;
        UpdateSelection();
        ShowNoticeDetail();
    }

    private void UpdateSelection()
    {
        // 현재 페이지 범위 계산
        int pageStartIndex = (_currentPage - 1) * itemsPerPage;
        // Exclusive end that stops at the row count on a short last page: with 12 rows, 5 per
        // page, page 3 covers indices 10 and 11.
        int pageEndIndex = Mathf.Min(pageStartIndex + itemsPerPage, _listItems.Count);

        // 각 아이템 포커스 상태 설정 (현재 페이지 아이템만)
        for (int i = 0; i < _listItems.Count; i++)
        {
            bool isCurrentPage = (i >= pageStartIndex && i < pageEndIndex);
            bool isSelected = (i == _selectedIndex && _arcadeSelect == ArcadeSelect.Contents);
            // When the selected index is on another page, no row is focused rather than a hidden
            // one.
            _listItems[i].SetFocus(isSelected && isCurrentPage);
        }

        // Back 버튼 포커스 설정
        if (backButtonFocus != null)
        {
            // The back highlight depends on the Back region alone, not on which row was last
            // selected.
            backButtonFocus.SetActive(_arcadeSelect == ArcadeSelect.Back);
        }
    }

    private void ShowNoticeDetail()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

        // The click sound above plays even when this bounds check then shows nothing.
        if (_selectedIndex < 0 || _selectedIndex >= _notices.Count)
            return;

        ServerNoticeItem notice = _notices[_selectedIndex];

        if (serverNoticeDetail != null)
        {
            // 이미지가 아직 로드되지 않았다면 로드 후 상세 표시
            if (notice.LoadedTexture == null && !string.IsNullOrEmpty(notice.ImageUrl))
            {
                // The image is fetched once and cached on the notice as LoadedTexture; an empty
                // URL or an existing texture opens the detail straight away.
                StartCoroutine(LoadImageAndShowDetail(notice));
            }
            else
            {
                serverNoticeDetail.Show(notice);
            }
        }
    }

    /// <summary>
    /// Opens the detail after the request whatever its result. On failure LoadedTexture stays null,
    /// so the detail hides its image and the next open tries the download again.
    /// </summary>
    private IEnumerator LoadImageAndShowDetail(ServerNoticeItem notice)
    {
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(notice.ImageUrl))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                notice.LoadedTexture = DownloadHandlerTexture.GetContent(request);
            }
        }

        if (serverNoticeDetail != null)
        {
            serverNoticeDetail.Show(notice);
        }
    }

    #region Pagination

    private void UpdatePagination()
    {
        int itemCount = _listItems.Count;
        // Float division rounds partial pages up: 12 rows at 5 per page is 2.4, which gives 3
        // pages, while zero rows gives 0, raised to 1 below.
        _totalPages = Mathf.CeilToInt((float)itemCount / itemsPerPage);
        if (_totalPages < 1) _totalPages = 1;

        // 페이지네이션 패널 표시/숨김
        if (_totalPages <= 1)
        {
            // With a single page the controls are hidden and the page text and arrows are left as
            // they were, since only row visibility needs updating.
            if (paginationPanel != null)
                paginationPanel.SetActive(false);
            _currentPage = 1;
            ShowPageItems();
            return;
        }

        // The page is then clamped into 1 to _totalPages, so a list that shrank from 4 pages to 3
        // while on page 4 lands on page 3.
        if (paginationPanel != null)
            paginationPanel.SetActive(true);

        // 현재 페이지 범위 체크
        if (_currentPage > _totalPages)
            _currentPage = _totalPages;
        if (_currentPage < 1)
            _currentPage = 1;

        UpdatePageNumbersDisplay();
        UpdateArrowButtons();
        ShowPageItems();
    }

    private void UpdatePageNumbersDisplay()
    {
        if (currentPageText != null)
        {
            currentPageText.text = _currentPage.ToString();
            // The current page number is drawn in the active colour and the total in the inactive
            // one.
            currentPageText.color = _activePageColor;
        }

        if (totalPageText != null)
        {
            totalPageText.text = _totalPages.ToString();
            totalPageText.color = _inactivePageColor;
        }
    }

    private void ShowPageItems()
    {
        // Activates exactly the current page's rows and deactivates the rest, so the layout only
        // arranges visible rows.
        int startIndex = (_currentPage - 1) * itemsPerPage;
        int endIndex = Mathf.Min(startIndex + itemsPerPage, _listItems.Count);

        for (int i = 0; i < _listItems.Count; i++)
        {
            if (_listItems[i] != null)
            {
                bool shouldShow = i >= startIndex && i < endIndex;
                _listItems[i].gameObject.SetActive(shouldShow);
            }
        }
    }

    private void UpdateArrowButtons()
    {
        if (leftArrowBtn != null)
        {
            // The arrows only lose interactivity at the ends; the page handlers check the same
            // bounds again, so key input cannot go past them either.
            leftArrowBtn.interactable = _currentPage > 1;
        }

        if (rightArrowBtn != null)
        {
            rightArrowBtn.interactable = _currentPage < _totalPages;
        }
    }

    /// <summary>
    /// Also reached from the left arcade key and from clicks; on page 1 it only plays the sound.
    /// </summary>
    public void OnPrevPageClick()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);

        if (_currentPage > 1)
        {
            // Going from page 3 to page 2 at 5 per page moves the selection to index 5, that
            // page's first row, and returns focus to the contents.
            _currentPage--;
            UpdatePageNumbersDisplay();
            UpdateArrowButtons();
            ShowPageItems();

            // 페이지 변경 시 선택 인덱스를 해당 페이지 첫 번째 아이템으로
            _selectedIndex = (_currentPage - 1) * itemsPerPage;
            _arcadeSelect = ArcadeSelect.Contents;
            UpdateSelection();
        }
    }

    public void OnNextPageClick()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);

        if (_currentPage < _totalPages)
        {
            // Going from page 1 to page 2 at 5 per page selects index 5; on the last page only the
            // sound plays.
            _currentPage++;
            UpdatePageNumbersDisplay();
            UpdateArrowButtons();
            ShowPageItems();

            // 페이지 변경 시 선택 인덱스를 해당 페이지 첫 번째 아이템으로
            _selectedIndex = (_currentPage - 1) * itemsPerPage;
            _arcadeSelect = ArcadeSelect.Contents;
            UpdateSelection();
        }
    }

    /// <summary>
    /// 인덱스에 해당하는 페이지 번호 반환
    /// </summary>
    private int GetPageForIndex(int idx)
    {
        // Integer division maps an absolute index to its one-based page: index 7 at 5 per page is
        // page 2.
        return (idx / itemsPerPage) + 1;
    }

    #endregion

    /// <summary>
    /// 현재 언어에 맞는 언어 코드 반환 (DB API용: kr, en, ch)
    /// </summary>
    private string GetCurrentLanguageCode()
    {
        // Maps the configured game language to the API's code: "en" stays "en", "zh-Hant" becomes
        // "ch", and every other value, null included, falls back to "kr".
        string langCode = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

        // 게임 언어 코드 -> DB 언어 코드 변환
        if (langCode == "en")
            return "en";           // 영어
        else if (langCode == "zh-Hant")
            return "ch";        // 번체 중국어 -> ch
        else
            return "kr";                    // 기본값: 한국어
    }

    #region Arcade Input

    public void OnArcadePush(string keys)
    {
        if (!gameObject.activeSelf) return;

        Debug.Log($"[ServerNoticeCollection] OnArcadePush: {keys}, Index: {_selectedIndex}, ArcadeSelect: {_arcadeSelect}");

        int pageStartIndex = (_currentPage - 1) * itemsPerPage;
        // Inclusive index of the current page's last row, unlike the exclusive end in
        // UpdateSelection: 12 rows at 5 per page on page 3 gives 11.
        int pageEndIndex = Mathf.Min(pageStartIndex + itemsPerPage, _listItems.Count) - 1;

        if (keys == "U")
        {
            // UP - Back에서 Contents로, Pagination에서 Contents로, Contents 내 위로 이동
            if (_arcadeSelect == ArcadeSelect.Back)
            {
                _arcadeSelect = ArcadeSelect.Contents;
                // Coming up from Back lands on the current page's last row, not on the row that
                // was selected before.
                _selectedIndex = pageEndIndex;  // 현재 페이지 마지막 아이템으로
            }
            else if (_arcadeSelect == ArcadeSelect.Pagination)
            {
                _arcadeSelect = ArcadeSelect.Contents;
                _selectedIndex = pageEndIndex;
            }
            else if (_arcadeSelect == ArcadeSelect.Contents)
            {
                // 현재 페이지 범위 내에서만 이동
                if (_selectedIndex > pageStartIndex)
                {
                    // Up stops at the page's first row; changing page is left to the left and
                    // right keys.
                    _selectedIndex--;
                }
            }
            UpdateSelection();
        }
        else if (keys == "D")
        {
            // DOWN - Contents 내 아래로 이동(페이지 마지막에서 Back으로), Pagination에서 Back으로
            if (_arcadeSelect == ArcadeSelect.Contents)
            {
                // Down walks through the page and hands focus to the Back button from the page's
                // last row; while Back is focused, down does nothing.
                if (_selectedIndex < pageEndIndex)
                {
                    _selectedIndex++;
                }
                else
                {
                    // 페이지 마지막 아이템에서 Back 버튼으로
                    _arcadeSelect = ArcadeSelect.Back;
                }
            }
            else if (_arcadeSelect == ArcadeSelect.Pagination)
            {
                // Pagination에서 Back으로
                _arcadeSelect = ArcadeSelect.Back;
            }
            UpdateSelection();
        }
        else if (keys == "L")
        {
            // LEFT - Contents 또는 Pagination에서 이전 페이지
            if (_arcadeSelect == ArcadeSelect.Contents || _arcadeSelect == ArcadeSelect.Pagination)
            {
                // Left and right are ignored while Back is focused.
                OnPrevPageClick();
            }
        }
        else if (keys == "R")
        {
            // RIGHT - Contents 또는 Pagination에서 다음 페이지
            if (_arcadeSelect == ArcadeSelect.Contents || _arcadeSelect == ArcadeSelect.Pagination)
            {
                OnNextPageClick();
            }
        }
        else if (keys == "S")
        {
            // SELECT - Back에서 나가기, Contents에서 상세 열기
            if (_arcadeSelect == ArcadeSelect.Back)
            {
                // On Back, select closes the panel; on a row, it opens that notice.
                Hide();
            }
            else if (_arcadeSelect == ArcadeSelect.Contents)
            {
                ShowNoticeDetail();
            }
        }
        else if (keys == "B")
        {
            // BACK - 뒤로 가기
            Hide();
        }
    }

    /// <summary>
    /// Matches the clicked object by reference or by a substring of its name, checking Back, then
    /// left, then right, then list rows, and stops at the first match.
    /// </summary>
    public void OnClickEvent(GameObject targetObj)
    {
        if (!gameObject.activeSelf) return;
        if (targetObj == null) return;

        string objName = targetObj.name;
        Debug.Log($"[ServerNoticeCollection] OnClickEvent: {objName}");

        // Any object whose name contains "Back" closes the panel, whichever object it is.
        if (targetObj == backButton || objName.Contains("Back"))
        {
            Hide();
            return;
        }

        // 페이지네이션 버튼
        if (leftArrowBtn != null && targetObj == leftArrowBtn.gameObject || objName.Contains("Left"))
        {
            // The name test sits outside the null check because && binds tighter than ||, so an
            // object whose name contains "Left" pages back even with no arrow button assigned; the
            // same holds for "Right" below.
            OnPrevPageClick();
            return;
        }

        if (rightArrowBtn != null && targetObj == rightArrowBtn.gameObject || objName.Contains("Right"))
        {
            OnNextPageClick();
            return;
        }

        // 클릭된 오브젝트가 어느 아이템인지 찾기
        if (objName.Contains("ServerNotice(Clone)"))
        {
            // Rows are prefab instances, which Unity names with a "(Clone)" suffix; the loop then
            // finds the row by reference to get its index.
            for (int i = 0; i < _listItems.Count; i++)
            {
                if (_listItems[i] != null && _listItems[i].gameObject == targetObj)
                {
                    _selectedIndex = i;
                    _arcadeSelect = ArcadeSelect.Contents;
                    UpdateSelection();
                    ShowNoticeDetail();
                    return;
                }
            }
        }
    }

    #endregion
}
