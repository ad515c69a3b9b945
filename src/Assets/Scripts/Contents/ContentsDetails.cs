/*
 * Drives the content detail screen: it shows one content item's title, icon, description image,
 * price or install state and a YouTube preview, and turns one long action button into purchase,
 * install, update, start or a waiting label. GetContentDetail is the entry point; it resets the
 * media, requests item HTML (image and video id) and the buy list, then picks the button label
 * from needBuy, needInstall, the version comparison and the pending download queue. The
 * localization key on the long button is the state: ButtonArcadePush reads it later to decide what
 * a press does. Arcade keys and clicks move focus around a ring of back, long, delete and video
 * controls, but only after the delete overlay, notice panel and master/slave view have had the
 * chance to take the input. Coupons, registration and downloads run through server posts and
 * manager events that call back into the same SetButtonTo* and SetButtonSize helpers.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;
using static ContentsDataManager;

/// <summary>
/// A single scene instance reached through Instance; the public Set* methods let other pages push
/// data in, while the private handlers react to global input and manager events.
/// </summary>
public class ContentsDetails : MonoBehaviour
{
    /// <summary>
    /// Awake assigns this to the first instance, and any later copy destroys its own GameObject, so
    /// callers reach the first instance.
    /// </summary>
    public static ContentsDetails Instance;

    /// <summary>
    /// The Back action hides contentDeatilCollection and shows this object, which switches the
    /// screen from the detail page to the command post page.
    /// </summary>
    [SerializeField] private GameObject commandPostCollection;
    public GameObject contentDeatilCollection;

    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI longButtonText;
    [SerializeField] private ScrollRect contentsScrollRect;
    [Header("Update Current Time")]
    [SerializeField] private LocalizeStringEvent longButtonTextEvent;
    [SerializeField] private LocalizeStringEvent shortInfoTextEvent;
    [SerializeField] private Image pngImg;

    [SerializeField] private GameObject longBtn;
    [SerializeField] private GameObject backBtn;
    [SerializeField] private GameObject deleteBtn;

    /// <summary>
    /// The content on screen. Most handlers read it without a null check, so GetContentDetail,
    /// SetContentsDetail or SendContentInfo must set it before OnEnable runs or any input arrives.
    /// </summary>
    private ContentsInfo contentInfo;
    /// <summary>
    /// Filled by GetItemIDSuccess or SetYouTubeId and read by PlayYouTubeVideoCoroutine when that
    /// coroutine starts.
    /// </summary>
    public string youTubeVideoId = ""; // 추출된 YouTube ID

    [SerializeField] private GameObject masterslaveView;
    [SerializeField] private MasterSlave masterslave;
    /// <summary>
    /// The control that holds arcade focus. L/R navigation sets it and then calls OnFocusEnter on
    /// its ButtonEvent, and the notice openers set it to the long button.
    /// </summary>
    [SerializeField] private GameObject lastObject;
    /// <summary>
    /// True while the delete button is visible, which SetButtonSize(true) sets. L/R navigation
    /// includes Delete in the focus ring only then.
    /// </summary>
    private bool is3Button;
    /// <summary>
    /// An overlay shown while the video area lacks focus. AllFoucsOff and VideoFocusExited show it,
    /// and VideoFocusEvent hides it.
    /// </summary>
    [SerializeField] private GameObject videoNotFoucs;
    [SerializeField] private GameObject videoFoucs;
    [SerializeField] private LocalizeStringEvent priceTextEvent;
    /// <summary>
    /// The control that an S press or a name-matched click acts on. The navigation code keeps it in
    /// step with lastObject.
    /// </summary>
    private ArcadeSelect arcadeSelect;
    private bool _eventsRegistered;

    /// <summary>
    /// Localization entry keys. Purchase, Install, Start, Update and the two waiting keys go into
    /// the long button's string reference; the Update_* keys go into the short info reference or
    /// are looked up in the ContentDetail table.
    /// </summary>
    private const string PurchaseKey = "Purchase_Key";
    private const string InstallKey = "Install_Key";
    private const string StartKey = "Start_Key";
    private const string UpdateKey = "Update_Key";
    private const string NeedUpdateKey = "Update_NeedUpdate_key";
    private const string NeedInstallKey = "Update_NeedInstall_key";
    private const string CheckInstalledKey = "Update_CheckInstalled_key";
    private const string WaitingDownloadKey = "WaitingDownload_Key";
    private const string WaitingDownloadSimpleKey = "WaitingDownloadSimple_Key";

    private const string YOUTUBE_API_URL = "https://contents-server.example/callemex/device/CALLEMEX.YoutubeStream.php";

    /// <summary>
    /// Singleton setup. A duplicate destroys its whole GameObject, not only this component.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(this.gameObject);
        }

    }

    /// <summary>
    /// These subscriptions are made once per lifetime, unlike the OnEnable ones, so they stay
    /// attached while the panel is hidden. The video area's focus events drive the not-focused
    /// overlay.
    /// </summary>
    private void Start()
    {
        ButtonEvent buttonEvent = displayImage.GetComponent<ButtonEvent>();
        buttonEvent.OnFocusEntered += VideoFocusEvent;
        buttonEvent.OnFocusExited += VideoFocusExited;
        LocalizationManager.Instance.LoadCompleteEvent += OnLocalizationLoaded;
        LocalizationManager.Instance.ChangeLanguageEvent += OnLanguageChanged;
    }

    /// <summary>
    /// Shows the not-focused overlay again when focus leaves the video area, if it is not already
    /// showing.
    /// </summary>
    private void VideoFocusExited(ButtonEvent buttonEvent)
    {
        if (videoNotFoucs.gameObject.activeSelf == false)
            videoNotFoucs.SetActive(true);
    }

    /// <summary>
    /// AllFoucsOff turns the overlay back on, so the overlay must be hidden after that call, not
    /// before it.
    /// </summary>
    private void VideoFocusEvent(ButtonEvent buttonEvent)
    {
        AllFoucsOff();
        if (videoNotFoucs.gameObject.activeSelf == true)
            videoNotFoucs.SetActive(false);
    }

    /// <summary>
    /// Stores the content only. No label, icon or button is refreshed until GetContentDetail or
    /// UpdateButtonState runs.
    /// </summary>
    public void SetContentsDetail(ContentsInfo contentInfo)
    {
        this.contentInfo = contentInfo;
    }
    [SerializeField] private GameObject contentsView;
    /// <summary>
    /// Each handler is removed before it is added, so repeated enable cycles leave exactly one
    /// subscription per event. Marks this page as the current page and game state for the global
    /// input router.
    /// </summary>
    private void OnEnable()
    {
        Global.Instance.nowPage = this.gameObject;

        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;
        ContentsManager.Instance.ContentsDetailsEvent -= ContentsDetailsEvent;
        NoticePanel.Instance.ContentDownloadEvent -= Instance_ContentDownloadEvent;
        NoticePanel.Instance.ContentDownloadStartEvent -= Instance_ContentDownloadStartEvent;
        NoticePanel.Instance.ContentDownloadMasterSlaveStartEvent -= Instance_ContentDownloadStartEvent;
        ContentEvents.DeleteCompleted -= DeleteCompleted;
        ContentsManager.Instance.OnPendingListChanged -= RefreshWaitingInstallUI;
        Global.Instance.PassOnClickEvent += Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent += Global_PassOnArcadeEvent;
        ContentsManager.Instance.ContentsDetailsEvent += ContentsDetailsEvent;
        NoticePanel.Instance.ContentDownloadEvent += Instance_ContentDownloadEvent;
        NoticePanel.Instance.ContentDownloadStartEvent += Instance_ContentDownloadStartEvent;
        NoticePanel.Instance.ContentDownloadMasterSlaveStartEvent += Instance_ContentDownloadStartEvent;
        ContentEvents.DeleteCompleted += DeleteCompleted;

        ContentsManager.Instance.OnPendingListChanged += RefreshWaitingInstallUI;

        Global.Instance.gameState = Global.GAMESTATE.ContentDetail;
        // Needs contentInfo to be set already. If its code is queued for download, the long button
        // becomes a waiting label at once.
        RefreshWaitingInstallUI();

        // 콘텐츠 상세 창이 켜질 때 초기화
        if (contentsScrollRect != null)
        {
            contentsScrollRect.onValueChanged.AddListener(OnScrollChanged);
        }
        // Clears the coupon guard, so a coupon request that never answered on an earlier visit
        // cannot block UseCoupon now.
        _isUsingCoupon = false;
        
        // 첫 프레임에도 한 번 체크
        StartCoroutine(RefreshArrowsNextFrame());
    }

    /// <summary>
    /// Stops the delete dots animation and the loading overlay after any completed deletion. It
    /// moves this page to the not-installed state only when the deleted code matches the content on
    /// screen.
    /// </summary>
    private void DeleteCompleted(ContentsInfo obj)
    {
        if (deleteTextAnimCoroutine != null)
        {
            StopCoroutine(deleteTextAnimCoroutine);
            deleteTextAnimCoroutine = null;
        }

        if (deleteLoading != null)
        {
            deleteLoading.StopLoading();
            deleteLoading.gameObject.SetActive(false);
        }

        // 삭제된 콘텐츠가 현재 보고 있는 콘텐츠와 같은지 확인
        if (contentInfo != null && obj != null && contentInfo.contentCode == obj.contentCode)
        {
            // 컨텐츠 상태를 "설치 필요"로 변경
            contentInfo.needInstall = true;
       

            // 유료 콘텐츠는 GetItemPNG로 info text 설정
            if (contentInfo.needBuy)
            {
                // Paid content asks for the item data again. Because needInstall is now true,
                // GetItemIDSuccess writes the formatted price into infoText.
                GetItemPNG(contentInfo);
            }
            else
            {
                // 무료 콘텐츠인 경우 직접 설정
                if (infoText != null)
                {
                    infoText.text = LocalizationSettings.StringDatabase.GetLocalizedString("ContentDetail", NeedInstallKey);
                }
            }

            // 버튼 상태 업데이트
            UpdateButtonState();

        }
        CALLEMEXLog.Instance.SendToLogDB($"Content Delete : {obj.contentName} ");
    }

    /// <summary>
    /// Until this runs, OnLocalizedTextUpdated is not attached, so the long button's TextMeshPro
    /// text does not follow localization refreshes.
    /// </summary>
    private void OnLocalizationLoaded()
    {
        // 로컬라이제이션이 로드되면 이벤트 구독
        longButtonTextEvent.OnUpdateString.AddListener(OnLocalizedTextUpdated);
        // 초기 언어 텍스트 갱신
        RefreshButtonText();
    }
    private void OnLanguageChanged()
    {
        RefreshButtonText();
    }

    /// <summary>
    /// RefreshString makes the localization component look up its current key again and raise
    /// OnUpdateString, which reaches OnLocalizedTextUpdated.
    /// </summary>
    private void RefreshButtonText()
    {
        longButtonTextEvent.RefreshString();
    }

    /// <summary>
    /// Mirrors OnEnable and also drops a pending registration callback. It then clears the
    /// manager's selected content and the passed content, so no other page sees this selection
    /// after the panel closes.
    /// </summary>
    private void OnDisable()
    {
        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;
        ContentsManager.Instance.ContentsDetailsEvent -= ContentsDetailsEvent;
        NoticePanel.Instance.ContentDownloadEvent -= Instance_ContentDownloadEvent;
        NoticePanel.Instance.ContentDownloadStartEvent -= Instance_ContentDownloadStartEvent;
        NoticePanel.Instance.ContentDownloadMasterSlaveStartEvent -= Instance_ContentDownloadStartEvent;
        ContentsManager.Instance.OnPendingListChanged -= RefreshWaitingInstallUI;
        ContentEvents.DeleteCompleted -= DeleteCompleted;
        NoticePanel.Instance.OnRegistrationSuccess -= OnRegistrationSuccess;

        if (contentsScrollRect != null)
        {
            contentsScrollRect.onValueChanged.RemoveListener(OnScrollChanged);
        }

        ContentsManager.Instance.contentsDetailSelect = null;
        Global.Instance.passContentInfo = null;
        passContent = false;
    }

    private void OnScrollChanged(Vector2 a)
    {
        UpdateArrows();
    }

    /// <summary>
    /// Waits one frame so layout has sized the viewport and the content before UpdateArrows
    /// measures them.
    /// </summary>
    private IEnumerator RefreshArrowsNextFrame()
    {
        yield return null;
        UpdateArrows();
    }

    /// <summary>
    /// Uses the ScrollRect's own RectTransform when no viewport is assigned.
    /// </summary>
    private void UpdateArrows()
    {
        if (contentsScrollRect == null) return;

        RectTransform viewport = contentsScrollRect.viewport
            ? contentsScrollRect.viewport
            : contentsScrollRect.GetComponent<RectTransform>();
        RectTransform content = contentsScrollRect.content;

        if (viewport == null || content == null) return;

        float viewportHeight = viewport.rect.height;
        // The 1-unit margin keeps rounding from showing arrows: content 740.5 high in a 740
        // viewport counts as not scrollable, 745 does. Both arrows are hidden first and then shown
        // by position: at pos 1 only the down arrow shows, at 0.5 both, at 0.01 only the up arrow.
        float contentHeight = content.rect.height;

        // 콘텐츠가 스크롤 가능한지 여부
        bool canScroll = contentHeight > viewportHeight + 1f;
        // 기본은 전부 숨김
        if (upArrowImg) upArrowImg.SetActive(false);
        if (downArrowImg) downArrowImg.SetActive(false);

        // 1) 스크롤할 필요 없으면 아무 화살표도 안 뜸
        if (!canScroll)
            return;

        // 2) 스크롤 가능할 때 위치 기준 체크
        float pos = contentsScrollRect.verticalNormalizedPosition;

        // pos == 1   : 맨 위
        // pos == 0.5 : 중간쯤
        // pos == 0   : 맨 아래

        // 위로 올라갈 여지가 있으면 → 위 화살표
        if (upArrowImg)
            upArrowImg.SetActive(pos < 0.98f);

        // 아래로 내려갈 여지가 있으면 → 아래 화살표
        if (downArrowImg)
            downArrowImg.SetActive(pos > 0.02f);
    }

    /// <summary>
    /// Set when GetContentDetail loads media; OnDisable clears it.
    /// </summary>
    private bool passContent = false;
    /// <summary>
    /// Opens or refreshes the page for one content item. withMedia false skips the video reset,
    /// item HTML and icon requests; isUpdate true keeps the panel position and sprite. The long
    /// button's label comes from a fixed order of checks: master/slave state, then purchase,
    /// install, start or update. A pending download overrides all of them. The buy-list request can
    /// relabel the button again when its answer arrives.
    /// </summary>
    public void GetContentDetail(ContentsInfo contentInfo, bool isUpdate = false, bool withMedia = true)
    {
        if (withMedia)
        {
            InitializeVideoPlayer();
            passContent = true;
        }

        // The manager's list of downloaded content. A matching entry's version is compared with
        // contentInfo's below.
        List<ContentsInfo> temp = ContentsManager.Instance.CheckInfoDownloadContents();

        // isUpdate false clears the icon, moves the panel to the origin and activates it.
        // Activation runs OnEnable, so contentInfo must already be set.
        if (!isUpdate)
        {
            pngImg.sprite = null;
            this.gameObject.transform.position = Vector2.zero;
            this.gameObject.SetActive(true);

            if (withMedia)
                GetItemPNG(contentInfo);
        }

        // Runs as a coroutine. Its success handler can change the label after the decision below
        // has been made.
        GetBuyList();
        bool isUpdateContent = false;
        // Only the first entry with the same contentCode is compared. new Version compares each
        // dotted part as a number, so 1.10.0 is greater than 1.2.0. A string it cannot parse
        // throws out of this method.
        for (int index = 0; index < temp.Count; index++)
        {
            if (temp[index].contentCode == contentInfo.contentCode)
            {
                Version downloadVersion = new Version(temp[index].contentVer);
                Version selectVersion = new Version(contentInfo.contentVer);

                if (downloadVersion > selectVersion)
                {
                    isUpdateContent = true;
                    ContentsInfo targetInfo = temp[index];
                    break;
                }
                else
                {
                    break;
                }
            }
        }
        // Stored so UpdateButtonState and the ERROR path of ContentsDetailsEvent can choose Start
        // or Update without repeating the comparison.
        isNeedUpdate = isUpdateContent;
        bool needButton = !contentInfo.needInstall;
        // On a master/slave page, Start needs both the master and the slave installed. A paid
        // master shows Purchase, and the delete button appears only when both are installed.
        if (isMasterSlavePage)
        {
            var master = ContentsManager.Instance.currentMaster;
            var slave = ContentsManager.Instance.currentSlave;

            bool isStart = master != null && slave != null && master.needInstall == false && slave.needInstall == false;

            if (master != null && master.needBuy)
            {
                SetButtonToPurchase();
                SetButtonSize(isStart);
            }
            else if (isStart)
            {
                SetButtonToStart();
                SetButtonSize(true);
            }
            else
            {
                SetButtonToInstall();
                SetButtonSize(false);
            }
        }
        else if (contentInfo.needBuy)
        {
            SetButtonToPurchase();
            SetButtonSize(needButton);
        }
        else if (!contentInfo.needBuy && contentInfo.needInstall)
        {
            // When CheckDownload reports this content, the label is left as it is and only the
            // delete button is hidden.
            if (ContentsManager.Instance.CheckDownload(contentInfo))
            {
                SetButtonSize(false);
            }
            else
            {
                SetButtonToInstall();
                SetButtonSize(false);
            }
        }
        else if (!isUpdateContent)
        {
            SetButtonToStart();
            SetButtonSize(true);
        }
        else
        {
            SetButtonToUpdate();
            SetButtonSize(true);
        }

        // 대기 상태
        if (ContentsManager.Instance.IsPending(contentInfo.contentCode))
        {
            int remaining = ContentsManager.Instance.GetRemainingCount(contentInfo.contentCode);
            if (remaining > 0)
            {
                SetButtonWaiting(remaining);

            }
            else
            {
                SetButtonWaitingSimple();

            }
            SetButtonSize(false);
        }

        this.contentInfo = contentInfo;

        // For Racing(MASTER) the title becomes Racing. The same stripped name builds the icon URL
        // in GetIconRequest.
        string removeMaster = contentInfo.contentName.Replace("(MASTER)", "");
        titleText.text = removeMaster;
        if (withMedia)
            StartCoroutine(GetIconRequest(removeMaster));
        ContentsManager.Instance.contentsDetailSelect = this.contentInfo;
        ScrollToTop();
        // Focus is set one frame later because SetButtonSize may just have changed which buttons
        // are active.
        StartCoroutine(FocusPrimaryButtonNextFrame());
    }


    /// <summary>
    /// After the frame, SetButtonSize's activation of the delete button shows in activeInHierarchy.
    /// Focus then goes to the long button, the delete button or the back button, the first one
    /// active in that order, and arcadeSelect and lastObject are set to match.
    /// </summary>
    private IEnumerator FocusPrimaryButtonNextFrame()
    {
        yield return null; // 버튼 state 갱신, 숨김/표시 끝난 후

        AllFoucsOff();

        GameObject target = null;

        // 메인 버튼(롱 버튼) 우선
        if (longBtn != null && longBtn.activeInHierarchy)
        {
            target = longBtn;
        }
        // 그 다음 삭제 버튼
        else if (deleteBtn != null && deleteBtn.activeInHierarchy)
        {
            target = deleteBtn;
        }
        // 마지막으로 back
        else if (backBtn != null && backBtn.activeInHierarchy)
        {
            target = backBtn;
        }

        if (target != null)
        {
            // ArcadeSelect도 동기화
            if (target == longBtn)
                arcadeSelect = ArcadeSelect.LongBtn;
            else if (target == deleteBtn)
                arcadeSelect = ArcadeSelect.Delete;
            else
                arcadeSelect = ArcadeSelect.Back;

            lastObject = target;

            // 실제 포커스 이벤트 호출 (버튼 테두리/하이라이트 등)
            ButtonEvent btn = target.GetComponent<ButtonEvent>();
            if (btn != null)
            {
                btn.OnFocusEnter();
            }
        }
    }


    /// <summary>
    /// Uses the same decision tree as GetContentDetail but skips the version check, reusing
    /// isNeedUpdate, and does not apply the pending-queue override.
    /// </summary>
    public void UpdateButtonState()
    {
        if (isMasterSlavePage)
        {
            var master = ContentsManager.Instance.currentMaster;
            var slave = ContentsManager.Instance.currentSlave;

            bool isStart = master != null && slave != null && master.needInstall == false && slave.needInstall == false;

            if (master != null && master.needBuy)
            {
                SetButtonToPurchase();
                SetButtonSize(isStart);
            }
            else if (isStart)
            {
                SetButtonToStart();
                SetButtonSize(true);
            }
            else
            {
                SetButtonToInstall();
                SetButtonSize(false);
            }
            return;
        }

        bool needButton = !contentInfo.needInstall;

        if (contentInfo.needBuy)
        {
            SetButtonToPurchase();
            SetButtonSize(needButton);
        }
        else if (!contentInfo.needBuy && contentInfo.needInstall)
        {
            if (ContentsManager.Instance.CheckDownload(contentInfo))
            {
                SetButtonSize(false);
            }
            else
            {
                SetButtonToInstall();
                SetButtonSize(false);
            }
        }
        else
        {
            // Exactly one of these two blocks runs, because both test the same flag.
            if (!isNeedUpdate)
            {
                SetButtonToStart();
                SetButtonSize(true);
            }
            if (isNeedUpdate)
            {
                SetButtonToUpdate();
                SetButtonSize(true);
            }

        }
    }

    /// <summary>
    /// Posts the content name without (MASTER) and the selected language to the item endpoint.
    /// GetItemIDSuccess then fills the price or install text, loads the first description image and
    /// starts the YouTube preview. GetItemIDFail ends the global loading and hides the content
    /// view.
    /// </summary>
    public void GetItemPNG(ContentsInfo contentInfo)
    {
        string uri = "https://contents-server.example/callemex/device/3.0_Test/CALLEMEX.GetItem.php";

        string contentNamePost = contentInfo.contentName;
        if (contentInfo.contentName.Contains("MASTER"))
        {
            contentNamePost = contentInfo.contentName.Replace("(MASTER)", "");
        }
        List<IMultipartFormSection> dataList = new List<IMultipartFormSection>();
        dataList.Add(new MultipartFormDataSection("ContentsName", contentNamePost));
        dataList.Add(new MultipartFormDataSection("Language", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage)));

        StartCoroutine(UnityWebRequestManager.Instance.PostRequest(uri, dataList, GetItemIDSuccess, GetItemIDFail));
    }

    /// <summary>
    /// The response must be a JSON object with it_id and Price. WebView and YoutubeLink are
    /// optional and fall back to empty text.
    /// </summary>
    private void GetItemIDSuccess(string value)
    {
        JObject json = JObject.Parse(value);
        string itID = json["it_id"].ToString();
        string price = json["Price"].ToString();

        if (contentInfo.needBuy && contentInfo.needInstall == true)
        {
            infoText.gameObject.SetActive(true);

            string selectType = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

            string currency;
            if (selectType == "en")
            {
                currency = "$";
            }
            else if (selectType == "ko")
            {
                currency = "₩";
            }
            else
            {
                currency = "";
            }

            // Commas are removed before parsing. With language ko, 12,000 becomes 12000 and prints
            // as ₩ 12,000 through the N0 grouping of the current culture. A value that is not a
            // number, such as Free, prints as $ Free in English. Any other language gets no
            // symbol, which leaves a leading space.
            if (int.TryParse(price.Replace(",", ""), out int num))
            {
                price = string.Format("{0} {1:N0}", currency, num); // 콤마 포맷 적용
            }
            else
            {
                // 숫자 변환 실패 시 원본 문자열 사용
                price = currency + " " + price;
            }


            infoText.text = price;
        }
        else if (contentInfo.needBuy == false && contentInfo.needInstall == true)
        {
            infoText.gameObject.SetActive(true);
            infoText.text = LocalizationSettings.StringDatabase.GetLocalizedString("ContentsDetails", "NeedInstall");
        }
        else if (contentInfo.needBuy == false && contentInfo.needInstall == false)
        {
            // This branch does not activate infoText, so the text shows only if infoText is
            // already active. Paid content that is already installed leaves infoText unchanged.
            infoText.text = LocalizationSettings.StringDatabase.GetLocalizedString("ContentsDetails", "Installed");
        }

        // 이미지 src 추출
        string html = json["WebView"]?.ToString() ?? "";
        // Captures the src value of an img tag whether it is in single or double quotes. Only the
        // first match is used, after HtmlDecode, so &amp; in an image query string becomes &.
        string imgPattern = @"<img[^>]*\s+src\s*=\s*[""']([^""']+)[""'][^>]*>";
        MatchCollection imgMatches = Regex.Matches(html, imgPattern, RegexOptions.IgnoreCase);

        List<string> imgSrcList = new List<string>();

        foreach (Match match in imgMatches)
        {
            string rawValue = match.Groups[1].Value;
            string decodedValue = System.Net.WebUtility.HtmlDecode(rawValue);
            imgSrcList.Add(decodedValue);
        }

        if (imgSrcList.Count > 0)
        {
            StartCoroutine(InputItemPNG(imgSrcList[0]));
        }
        else
        {
            Debug.LogWarning("src 속성을 가진 <img> 태그를 찾지 못했습니다.");
        }

        //유튜브
        string ytPattern = @"embed\/([^""'?&]+)";
        // Takes the text after embed/ up to a quote, ? or &, so .../embed/abc123?rel=0 yields
        // abc123. The WebView HTML is searched first, and the YoutubeLink field only when that
        // finds nothing.
        Match ytMatch = Regex.Match(html, ytPattern, RegexOptions.IgnoreCase);

        // 예비로 YoutubeLink에서 한 번 더 찾기
        if (!ytMatch.Success)
            ytMatch = Regex.Match(json["YoutubeLink"]?.ToString() ?? "", ytPattern, RegexOptions.IgnoreCase);

        if (ytMatch.Success)
        {
            youTubeVideoId = ytMatch.Groups[1].Value;
            Debug.Log("추출된 YouTube ID: " + youTubeVideoId);
            // The video only starts once this id is known, and InitializeVideoPlayer has already
            // shown the loading spinner for it.
            StartCoroutine(PlayYouTubeVideoCoroutine());
        }
        else
        {
            Debug.LogWarning("YouTube embed ID를 찾지 못했습니다.");
        }
    }

    /// <summary>
    /// Caches each image in the temporary cache folder under its file name alone, so two URLs that
    /// end in the same name share one cached file. A download error ends the coroutine before
    /// contentsView is shown. On a cache hit or a good download, the image is read back from disk.
    /// </summary>
    public IEnumerator InputItemPNG(string imgPath)
    {
        string tempFilePath = Path.Combine(Application.temporaryCachePath, Path.GetFileName(imgPath));

        if (!File.Exists(tempFilePath))
        {
            UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(imgPath);
            yield return webRequest.SendWebRequest();

            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Failed to download image: " + webRequest.error);
                yield break;
            }

            Texture2D texture = DownloadHandlerTexture.GetContent(webRequest);
            // Stored re-encoded as PNG, whatever the source format.
            File.WriteAllBytes(tempFilePath, texture.EncodeToPNG());
        }

        byte[] data = File.ReadAllBytes(tempFilePath);
        // LoadImage resizes this 2x2 placeholder to the real image size.
        Texture2D texture2 = new Texture2D(2, 2);
        texture2.LoadImage(data);
        SetItemTexture(texture2);
        contentsView.SetActive(true);
        ScrollToTop();
    }

    /// <summary>
    /// Without item data the description area stays hidden, and the global loading screen is ended
    /// so the page stays usable.
    /// </summary>
    private void GetItemIDFail(string value)
    {
        StartCoroutine(Global.Instance.ContentsLoadingEnd());
        contentsView.SetActive(false);
    }

    /// <summary>
    /// Dispatches a click by object name. Because the test is Contains, any object whose name
    /// includes Back, Long Button or Delete triggers that action, checked in that order. Other
    /// objects, and null, play the miss sound.
    /// </summary>
    public void Global_PassOnClickEvent(GameObject targetObj)
    {
        // Clicks are dropped while a deletion is running. After that check, an open notice panel
        // or master/slave view gets the click instead of this page.
        if (deleteLoading.gameObject.activeSelf == true)
            return;

        if (NoticePanel.Instance.gameObject.activeSelf == true)
        {
            NoticePanel.Instance.OnClickEvent(targetObj);
            return;
        }

        if (masterslave.gameObject.activeSelf == true)
        {
            masterslave.PassOnClickEvent(targetObj);
            return;
        }

        if (targetObj == null)
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MissSound);
            return;
        }

        if (targetObj.name.Contains("Back"))
        {
            arcadeSelect = ArcadeSelect.Back;
            ButtonArcadePush();

            return;
        }

        if (targetObj.name.Contains("Long Button"))
        {
            arcadeSelect = ArcadeSelect.LongBtn;
            ButtonArcadePush();
            return;
        }

        if (targetObj.name.Contains("Delete"))
        {
            arcadeSelect = ArcadeSelect.Delete;
            ButtonArcadePush();
            return;
        }

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MissSound);
    }

    /// <summary>
    /// Focus targets in the arcade ring. Only Video is not a button; it maps to displayImage.
    /// </summary>
    public enum ArcadeSelect
    {
        Back,
        LongBtn,
        Delete,
        Video,
    }

    /// <summary>
    /// Arcade key handler. It uses the same input checks as clicks, plus a global loading check
    /// that drops keys while loading shows.
    /// </summary>
    public void Global_PassOnArcadeEvent(string keys)
    {
        if (deleteLoading.gameObject.activeSelf == true)
            return;

        if (NoticePanel.Instance.gameObject.activeSelf == true)
        {
            NoticePanel.Instance.OnArcadePush(keys);
            return;
        }

        if (masterslave.gameObject.activeSelf == true)
        {
            masterslave.PassOnArcadeEvent(keys);
            return;
        }

        if (Global.Instance.loading.gameObject.activeSelf == true)
        {
            return;
        }


        // Keys are tested with Contains in the order L, R, U, D, S, and only the first match acts,
        // so LS moves focus left without selecting.
        if (keys.Contains("L"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

            // back -> video -> delete -> longbtn -> back
            switch (arcadeSelect)
            {
                // Moving focus to the video area also scrolls the content to the top.
                case ArcadeSelect.Back:
                    arcadeSelect = ArcadeSelect.Video;
                    lastObject = displayImage.gameObject;
                    ScrollToTop();
                    AllFoucsOff();
                    break;
                case ArcadeSelect.LongBtn:
                    arcadeSelect = ArcadeSelect.Back;
                    lastObject = backBtn;
                    AllFoucsOff();
                    break;
                case ArcadeSelect.Delete:
                    arcadeSelect = ArcadeSelect.LongBtn;
                    lastObject = longBtn;
                    AllFoucsOff();
                    break;
                // From the video, left goes to Delete only when is3Button is true; otherwise the
                // ring skips Delete.
                case ArcadeSelect.Video:
                    if (is3Button == true)
                    {
                        arcadeSelect = ArcadeSelect.Delete;
                        lastObject = deleteBtn;
                    }
                    else
                    {
                        arcadeSelect = ArcadeSelect.LongBtn;
                        lastObject = longBtn;
                    }
                    AllFoucsOff();
                    break;
            }
            // Every case sets lastObject, and displayImage carries a ButtonEvent just as the
            // buttons do.
            lastObject.GetComponent<ButtonEvent>().OnFocusEnter();
            return;
        }

        if (keys.Contains("R"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

            //back -> longbtn -> video or delete -> back
            switch (arcadeSelect)
            {
                case ArcadeSelect.Back:
                    arcadeSelect = ArcadeSelect.LongBtn;
                    lastObject = longBtn;
                    AllFoucsOff();
                    break;
                case ArcadeSelect.LongBtn:
                    // With the delete button visible, right goes from the long button to Delete,
                    // otherwise straight to the video. This keeps the ring order Back, Long,
                    // Delete, Video.
                    if (is3Button == true)
                    {
                        arcadeSelect = ArcadeSelect.Delete;
                        lastObject = deleteBtn;
                    }
                    else
                    {
                        arcadeSelect = ArcadeSelect.Video;
                        lastObject = displayImage.gameObject;
                        ScrollToTop();
                    }
                    AllFoucsOff();
                    break;
                case ArcadeSelect.Delete:
                    arcadeSelect = ArcadeSelect.Video;
                    lastObject = displayImage.gameObject;
                    ScrollToTop();
                    AllFoucsOff();
                    break;
                case ArcadeSelect.Video:
                    arcadeSelect = ArcadeSelect.Back;
                    lastObject = backBtn;
                    AllFoucsOff();
                    break;
            }
            lastObject.GetComponent<ButtonEvent>().OnFocusEnter();
            return;
        }

        // Up and down scroll the description by step instead of moving focus.
        if (keys.Contains("U"))
        {
            ScrollUp();
            return;
        }
        else if (keys.Contains("D"))
        {
            ScrollDown();
            return;
        }

        if (keys.Contains("S"))
        {
            ButtonArcadePush();
        }
    }


    /// <summary>
    /// Reads the long button's current localization key to decide what a press does, so the last
    /// SetButtonTo* call decides the action. The waiting keys match no branch, so a press then only
    /// plays the button sound.
    /// </summary>
    private void ButtonArcadePush()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        string longText = (longButtonTextEvent.StringReference).TableEntryReference.Key;

        switch (arcadeSelect)
        {
            case ArcadeSelect.Back:
                contentDeatilCollection.SetActive(false);
                commandPostCollection.SetActive(true);
                Global.Instance.gameState = Global.GAMESTATE.CommandPost;
                break;
            case ArcadeSelect.LongBtn:
                // Purchase needs internet first, then a registration result of Success; otherwise
                // the matching notice opens.
                if (longText == PurchaseKey)
                {
                    if (Global.Instance.isInternet == false)
                    {
                        NeedInternet();
                        break;
                    }
                    if (Global.Instance.CheckRegistration == "Success")
                        BuyContent();
                    else
                        NeedRegistration();

                }
                else if (longText == InstallKey)
                {
                    if (Global.Instance.CheckRegistration == "Success")
                        TryInstall();
                    else
                        NeedRegistration();
                }
                else if (longText == UpdateKey)
                {
                    if (Global.Instance.isInternet == false)
                    {
                        NeedInternet();
                        break;
                    }
                    NoticePanel.Instance.gameObject.SetActive(true);
                    NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.UpdateNotice);
                    NoticePanel.Instance.UpdateNoticeContentNameInput(contentInfo);
                }
                else if (longText == StartKey)
                {
                    if (Global.Instance.CheckRegistration == "Success")
                    {
                        TryStart();
                    }
                    else
                    {

                        // An unregistered device may still start the default game. Both names lose
                        // (MASTER) and (SLAVE), and the content name is searched as 'name': 'X'
                        // inside defaultGame, ignoring case. For Racing(MASTER) the search text is
                        // 'name': 'Racing'.
                        string defaultGame = Global.Instance.defaultGame.Replace("(MASTER)", "").Replace("(SLAVE)", "");
                        string target = (contentInfo?.contentName ?? string.Empty)
                                        .Replace("(MASTER)", "")
                                        .Replace("(SLAVE)", "")
                                        .Trim();

                        if (defaultGame.IndexOf("'name': '" + target + "'", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            TryStart();
                            return;
                        }

                        NeedRegistration();
                    }
                }
                break;
            // Only opens the delete confirmation alarm; no deletion starts in this method.
            case ArcadeSelect.Delete:
                NoticePanel.Instance.gameObject.SetActive(true);
                NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.AskDelete);

                break;

            // Pressing select on the video area pauses or resumes the preview.
            case ArcadeSelect.Video:
                TogglePlayPause();
                break;
        }
    }

    /// <summary>
    /// Shows the delete loading overlay, which blocks every input handler. It restarts the dots
    /// animation, stopping any earlier one so two animations do not write the label, then starts
    /// the manager's delete coroutine. DeleteCompleted undoes the overlay and the animation.
    /// </summary>
    public void DeleteContent()
    {
        if (deleteLoading != null)
        {
            deleteLoading.gameObject.SetActive(true);
            deleteLoading.StartLoading();
        }

        if (deleteTextAnimCoroutine != null)
        {
            StopCoroutine(deleteTextAnimCoroutine);
        }
        deleteTextAnimCoroutine = StartCoroutine(DeleteTextAnimation());

        StartCoroutine(ContentsManager.Instance.DeleteContent(contentInfo));
    }

    public void OnClickEvent(string collider)
    {
        switch (collider)
        {
            //UI 클릭 시 빈 함수로 렉걸리는 현상을 해결하기위해 임시로 추가해놓은것.
            case "222":
                break;
        }
    }

    /// <summary>
    /// Runs after a coupon succeeds. UpdateBuyContents marks the content bought, then the page
    /// shows Start if it is already installed, or a download is queued. Master content finds its
    /// slave by swapping MASTER for SLAVE, so Game(MASTER) looks for names containing Game(SLAVE).
    /// This loop keeps the last match; TryInstall's loop stops at the first.
    /// </summary>
    public void InstallContents()
    {
        if (contentInfo.isMaster)
        {

            ContentsInfo slave = null;
            string seachName = contentInfo.contentName.Replace("MASTER", "SLAVE");
            for (int i = 0; i < ContentsManager.Instance.DataManager.MergeContents.Count; i++)
            {
                if (ContentsManager.Instance.DataManager.MergeContents[i].contentName.Contains(seachName))
                {
                    slave = ContentsManager.Instance.DataManager.MergeContents[i];
                }
            }
            ContentsManager.Instance.UpdateBuyContents(contentInfo);
            ContentsManager.Instance.UpdateBuyContents(slave);

            if (contentInfo.needInstall == false && slave.needInstall == false)
            {
                ContentsDetails.Instance.SetButtonToStart();
                ContentsDetails.Instance.SetButtonSize(true);
            }
            else
            {
                ContentsManager.Instance.DownloadMasterSlave(contentInfo, slave);
            }
        }
        else
        {
            ContentsManager.Instance.UpdateBuyContents(contentInfo);
            if (contentInfo.needInstall == false)
            {
                ContentsDetails.Instance.SetButtonToStart();
                ContentsDetails.Instance.SetButtonSize(true);
            }
            else
            {
                ContentsManager.Instance.DownloadContent(contentInfo);
            }
        }

        // If the new download had to queue, the button shows the waiting state instead of Start or
        // Install.
        if (ContentsManager.Instance.IsPending(contentInfo.contentCode))
        {
            int remaining = ContentsManager.Instance.GetRemainingCount(contentInfo.contentCode);
            if (remaining > 0)
            {
                SetButtonWaiting(remaining);

            }
            else
            {
                SetButtonWaitingSimple();
            }
            SetButtonSize(false);
        }
    }

    private bool _isUsingCoupon = false; // 중복 방지 플래그

    /// <summary>
    /// Spends one coupon of the first kind available: the beta count first, then the event coupon,
    /// then the shop count. The guard stays set until the chosen request's success or fail
    /// callback, or a skip path, clears it.
    /// </summary>
    public void UseCoupon()
    {
        if (_isUsingCoupon)
        {
            Debug.Log("[ContentsDetails] Coupon use already in progress, skip");
            return;
        }

        if (Global.Instance.couponCount > 0)
        {
            _isUsingCoupon = true;
            UseBetaCoupon();
        }
        else if (Global.Instance.hasEventCoupon)
        {
            _isUsingCoupon = true;
            UseEventCoupon();
        }
        else if (Global.Instance.shopCouponCount > 0)
        {
            _isUsingCoupon = true;
            UseShopCoupon();
        }
        else
        {
            Debug.LogWarning("[ContentsDetails] No coupon available");
        }
    }

    /// <summary>
    /// Posts the device serial, user id and content code. The answer goes to UseBetaCouponSuccess
    /// or UseBetaCouponFail, and both clear the guard.
    /// </summary>
    private void UseBetaCoupon()
    {
        string php = "https://contents-server.example/callemex/device/CALLEMEX.UseCoupon.php";
        string userID = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);

        var form = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerial", SerialManager.Instance.serialKey),
            new MultipartFormDataSection("mb_id", userID),
            new MultipartFormDataSection("contentCode", contentInfo.contentCode)
        };

        StartCoroutine(UnityWebRequestManager.Instance.PostRequest(php, form, UseBetaCouponSuccess, UseBetaCouponFail));
    }

    /// <summary>
    /// Only status added counts as success. It installs, logs the returned coupon, lowers
    /// couponCount by one and refreshes the command post coupon display. needBuy is cleared after
    /// InstallContents, and content that is still not installed gets the Install label.
    /// </summary>
    private void UseBetaCouponSuccess(string value)
    {
        Debug.Log($"[ContentsDetails] UseBetaCoupon response: {value}");

        try
        {
            JObject json = JObject.Parse(value);
            string status = (string)json["status"];
            string useCoupon = (string)json["wr_coupon"];

            Debug.Log($"[ContentsDetails] UseBetaCoupon result: {status}");

            if (status == "added")
            {
                Instance.InstallContents();
                CALLEMEXLog.Instance.SendToLogDB($"Beta Coupon Used: {useCoupon}");

                Global.Instance.couponCount--;
                CommandPostPage.Instance.CouponObjectChagne();

                contentInfo.needBuy = false;

                if (contentInfo.needInstall)
                {
                    SetButtonToInstall();
                    SetButtonSize(false);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[ContentsDetails] UseBetaCoupon parse error: {e.Message}");
        }
        finally
        {
            // The guard is released even when parsing throws, so a bad response cannot block later
            // coupon attempts.
            _isUsingCoupon = false;
        }
    }

    private void UseBetaCouponFail(string value)
    {
        Debug.LogError($"[ContentsDetails] UseBetaCoupon failed: {value}");
        _isUsingCoupon = false;
    }

    /// <summary>
    /// Fetches the short serial only when it is empty and internet is up. Callers must check again
    /// with HasShortSerialForServer, because this coroutine also ends without fetching when
    /// offline.
    /// </summary>
    private IEnumerator EnsureShortSerialForServer(string caller)
    {
        if (!string.IsNullOrEmpty(ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial)))
        {
            yield break;
        }

        if (!Global.Instance.isInternet)
        {
            Debug.LogWarning($"[ContentsDetails] ShortSerial empty and internet unavailable. Skip {caller}.");
            yield break;
        }

        Debug.Log($"[ContentsDetails] ShortSerial empty - fetching for {caller}");
        yield return StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));
    }

    /// <summary>
    /// Returns whether a short serial is stored now, and logs the caller's name when it is missing.
    /// </summary>
    private bool HasShortSerialForServer(string caller)
    {
        bool hasSerial = !string.IsNullOrEmpty(ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial));
        if (!hasSerial)
        {
            Debug.LogWarning($"[ContentsDetails] ShortSerial empty. Skip {caller}.");
        }
        return hasSerial;
    }

    private void UseShopCoupon()
    {
        StartCoroutine(UseShopCouponCoroutine());
    }

    /// <summary>
    /// The skip path clears the coupon guard itself, because no request callback will run to do it.
    /// </summary>
    private IEnumerator UseShopCouponCoroutine()
    {
        string path = "https://contents-server.example/callemex/device/CALLEMEX.CouponPurchase.php";
        yield return StartCoroutine(EnsureShortSerialForServer("UseShopCoupon"));
        if (!HasShortSerialForServer("UseShopCoupon"))
        {
            _isUsingCoupon = false;
            yield break;
        }
        string userID = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);
        string serial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);

        var form = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("serial", serial),
            new MultipartFormDataSection("mb_id", userID),
            new MultipartFormDataSection("contentCode", contentInfo.contentCode)
        };

        yield return StartCoroutine(
            UnityWebRequestManager.Instance.PostRequest(path, form, UseShopCouponSuccess, UseShopCouponFail)
        );
    }

    /// <summary>
    /// Status SUCCESS installs and clears needBuy. Unlike the beta and event paths, it changes no
    /// local coupon count here.
    /// </summary>
    private void UseShopCouponSuccess(string value)
    {
        Debug.Log($"[ContentsDetails] UseShopCouponSuccesss response: {value}");

        try
        {
            JObject json = JObject.Parse(value);
            string status = (string)json["status"];

            Debug.Log($"[ContentsDetails] UseBetaCoupon result: {status}");

            if (status == "SUCCESS")
            {
                Instance.InstallContents();


                contentInfo.needBuy = false;

                if (contentInfo.needInstall)
                {
                    SetButtonToInstall();
                    SetButtonSize(false);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[ContentsDetails] UseBetaCoupon parse error: {e.Message}");
        }
        finally
        {
            _isUsingCoupon = false;
        }
    }

    private void UseShopCouponFail(string value)
    {
        Debug.Log($"[ContentsDetails] UseShopCouponFail response: {value}");
        _isUsingCoupon = false;
    }

    /// <summary>
    /// Logs the coupon number from wr_coupon. A response that cannot be parsed is ignored without a
    /// log.
    /// </summary>
    private void UseCouponSuccess(string value)
    {

        try
        {
            JObject json = JObject.Parse(value);
            string userNum = (string)json["wr_coupon"];
            CALLEMEXLog.Instance.SendToLogDB($"Coupon Use : {userNum}");

        }
        catch (Exception)
        {

        }
    }

    private void UseCouponFail(string value)
    {
    }

    /// <summary>
    /// ForceUpdateCanvases runs first so the ScrollRect uses current layout sizes. 1 is the top in
    /// Unity's normalized vertical position.
    /// </summary>
    public void ScrollToTop()
    {
        Canvas.ForceUpdateCanvases();
        contentsScrollRect.verticalNormalizedPosition = 1f;
    }
    private void GetBuyList()
    {
        StartCoroutine(GetBuyListCoroutine());
    }

    /// <summary>
    /// Posts the short serial to the buy-list endpoint. Without a short serial no check is made,
    /// and the button keeps the state GetContentDetail chose.
    /// </summary>
    private IEnumerator GetBuyListCoroutine()
    {
        string unm = "https://contents-server.example/callemex/device/3.0_Test/CALLEMEX.GetBuyList.php";
        yield return StartCoroutine(EnsureShortSerialForServer("GetBuyList"));
        if (!HasShortSerialForServer("GetBuyList"))
        {
            yield break;
        }

        List<IMultipartFormSection> dataList = new List<IMultipartFormSection>();
        dataList.Add(new MultipartFormDataSection("mb_pcbserial", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial)));

        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(unm, dataList, GetBuyListSuccess, GetBuyListFail));
    }

    /// <summary>
    /// Expects a JSON array of order rows. The first row whose it_name equals contentName exactly
    /// and whose ct_status is one of three accepted values marks the content bought and relabels
    /// the button; later rows are not read. Parse errors, including missing fields, are only
    /// logged.
    /// </summary>
    private void GetBuyListSuccess(string value)
    {
        try
        {
            JArray outerArray = JArray.Parse(value);

            for (int i = 0; i < outerArray.Count; i++)
            {
                if (outerArray[i]["it_name"].ToString() == contentInfo.contentName)
                {
                    if (outerArray[i]["ct_status"].ToString() == "입금"
                        || outerArray[i]["ct_status"].ToString() == "완료"
                        || outerArray[i]["ct_status"].ToString() == "배송")
                    {
                        ContentsManager.Instance.UpdateBuyContents(contentInfo);
                        if (contentInfo.needBuy)
                            SetButtonToPurchase();

                        else if (contentInfo.needBuy == false && contentInfo.needInstall == true)
                        {
                            SetButtonToInstall();
                            if (ContentsManager.Instance.IsPending(contentInfo.contentCode))
                            {
                                int remaining = ContentsManager.Instance.GetRemainingCount(contentInfo.contentCode);
                                if (remaining > 0)
                                {
                                    SetButtonWaiting(remaining);

                                }
                                else
                                {
                                    SetButtonWaitingSimple();

                                }
                                SetButtonSize(false);
                            }
                        }

                        else
                            SetButtonToStart();

                        break;
                    }

                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);

        }
    }

    private void GetBuyListFail(string value)
    {

    }

    /// <summary>
    /// Records this page as the state before the notice and puts focus on the long button, then
    /// shows the NeedInternet alarm.
    /// </summary>
    private void NeedInternet()
    {
        Global.Instance.beforeNotice = Global.GAMESTATE.ContentDetail;
        lastObject = this.longBtn;
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
    }

    private void BuyContent()
    {
        StartCoroutine(CheckBuyContent());
    }

    /// <summary>
    /// Refreshes the coupon counts from the product service before deciding, so the counts checked
    /// here are current. Any of the three coupon kinds opens the UseCoupon alarm; with none, the QR
    /// purchase notice opens.
    /// </summary>
    private IEnumerator CheckBuyContent()
    {
        Global.Instance.beforeNotice = Global.GAMESTATE.ContentDetail;
        lastObject = longBtn;
        yield return StartCoroutine(StartUpManager.Instance.productService.StartGetAllCoupons());

        if (Global.Instance.couponCount > 0)
        {
            NoticePanel.Instance.gameObject.SetActive(true);

            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UseCoupon);
        }
        else if (Global.Instance.hasEventCoupon == true)
        {
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UseCoupon);
        }
        else if (Global.Instance.shopCouponCount > 0)
        {
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UseCoupon);
        }
        else
            OpenBuyNotice();
    }

    public void UseEventCoupon()
    {
        StartCoroutine(UseEventCouponCoroutine());
    }

    /// <summary>
    /// Sends the short serial, the content code, the SerialNumber value and the user id with type
    /// useEventCoupon. The skip path clears the guard because no callback will run.
    /// </summary>
    private IEnumerator UseEventCouponCoroutine()
    {
        string url = "https://contents-server.example/callemex/device/CALLEMEX.EventCheck.php";
        yield return StartCoroutine(EnsureShortSerialForServer("UseEventCoupon"));
        if (!HasShortSerialForServer("UseEventCoupon"))
        {
            _isUsingCoupon = false;
            yield break;
        }

        string serial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
        string pcbSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);
        string userID = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID);

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("type", "useEventCoupon"),
            new MultipartFormDataSection("serial", serial),
            new MultipartFormDataSection("contentCode", contentInfo.contentCode),
            new MultipartFormDataSection("pcbSerial", pcbSerial),
            new MultipartFormDataSection("mb_id", userID)
        };

        yield return StartCoroutine(
            UnityWebRequestManager.Instance.PostRequest(url, formData, UseEventCouponSuccess, UseEventCouponFail)
        );
    }

    /// <summary>
    /// SUCCESS installs, logs the coupon and clears hasEventCoupon. ALREADY_USED and NO_COUPON also
    /// clear hasEventCoupon, so CheckBuyContent no longer offers it. An unknown status changes
    /// nothing but the log.
    /// </summary>
    private void UseEventCouponSuccess(string value)
    {
        Debug.Log($"[ContentsDetails] UseEventCoupon response: {value}");

        try
        {
            JObject json = JObject.Parse(value);
            string status = (string)json["status"];

            switch (status)
            {
                case "SUCCESS":
                    Instance.InstallContents();

                    string couponCode = (string)json["useCoupon"];
                    CALLEMEXLog.Instance.SendToLogDB($"Event Coupon Used: {couponCode}");

                    Global.Instance.hasEventCoupon = false;
                    CommandPostPage.Instance.CouponObjectChagne();

                    contentInfo.needBuy = false;

                    if (contentInfo.needInstall)
                    {
                        SetButtonToInstall();
                        SetButtonSize(false);
                    }
                    break;

                case "ALREADY_USED":
                    Debug.Log("[ContentsDetails] Event coupon already used");
                    Global.Instance.hasEventCoupon = false;
                    break;

                case "NO_COUPON":
                    Debug.Log("[ContentsDetails] No event coupon available");
                    Global.Instance.hasEventCoupon = false;
                    break;

                default:
                    Debug.LogWarning($"[ContentsDetails] Unknown status: {status}");
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[ContentsDetails] UseEventCoupon parse error: {e.Message}");
        }
        finally
        {
            _isUsingCoupon = false;
        }
    }

    private void UseEventCouponFail(string value)
    {
        Debug.LogError($"[ContentsDetails] UseEventCoupon failed: {value}");
        _isUsingCoupon = false;
    }
    /// <summary>
    /// Opens the purchase notice with a QR code built for the current content.
    /// </summary>
    public void OpenBuyNotice()
    {
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.BuyContent);
        NoticePanel.Instance.SetBuyContentQR(contentInfo);
    }

    /// <summary>
    /// Opens the product registration notice. The handler is removed before it is added, so several
    /// registration prompts still leave one callback.
    /// </summary>
    private void NeedRegistration()
    {
        Global.Instance.beforeNotice = Global.GAMESTATE.ContentDetail;
        lastObject = longBtn;
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.ProductReg);
        NoticePanel.Instance.OnRegistrationSuccess -= OnRegistrationSuccess;
        NoticePanel.Instance.OnRegistrationSuccess += OnRegistrationSuccess;
    }

    /// <summary>
    /// A one-shot callback that removes itself. It swaps contentInfo for the MergeContents entry
    /// with the same code, since that entry may have changed; if none is found, the old object
    /// stays. The purchase notice reopens when the content is still unpaid.
    /// </summary>
    private void OnRegistrationSuccess()
    {
        // 중복 구독 방지
        NoticePanel.Instance.OnRegistrationSuccess -= OnRegistrationSuccess;

        // contentInfo 갱신 - Merge 데이터 참조로 교체
        Debug.Log("[ContentsDetails] OnRegistrationSuccess: refreshing contentInfo.");
        ContentsInfo updated = ContentsManager.Instance.DataManager.MergeContents
            .Find(x => x.contentCode == contentInfo.contentCode);

        if (updated != null)
        {
            contentInfo = updated;
            ContentsManager.Instance.contentsDetailSelect = contentInfo;
        }

        // 버튼 상태 갱신
        UpdateButtonState();

        // needBuy가 여전히 true인 경우 결제 팝업 오픈
        if (contentInfo.needBuy)
        {
            OpenBuyNotice();
        }
    }

    /// <summary>
    /// Needs internet. Master content downloads together with its first matching slave, found by
    /// swapping MASTER for SLAVE in the name.
    /// </summary>
    private void TryInstall()
    {
        if (Global.Instance.isInternet == false)
        {
            NeedInternet();
            return;
        }

        if (contentInfo.isMaster)
        {
            ContentsInfo slave = null;
            string seachName = contentInfo.contentName.Replace("MASTER", "SLAVE");
            for (int i = 0; i < ContentsManager.Instance.DataManager.MergeContents.Count; i++)
            {
                if (ContentsManager.Instance.DataManager.MergeContents[i].contentName.Contains(seachName))
                {
                    slave = ContentsManager.Instance.DataManager.MergeContents[i];
                    break;
                }
            }
            ContentsManager.Instance.DownloadMasterSlave(contentInfo, slave);
        }
        else
        {
            ContentsManager.Instance.DownloadContent(contentInfo);
        }


        if (ContentsManager.Instance.IsPending(contentInfo.contentCode))
        {
            int remaining = ContentsManager.Instance.GetRemainingCount(contentInfo.contentCode);
            if (remaining > 0)
            {
                SetButtonWaiting(remaining);

            }
            else
            {
                SetButtonWaitingSimple();

            }
            SetButtonSize(false);
        }
    }

    /// <summary>
    /// Master content opens the master/slave view. While it is active, that view receives all
    /// clicks and keys through the checks in the input handlers.
    /// </summary>
    private void TryStart()
    {
        if (contentInfo.isMaster)
        {
            masterslaveView.SetActive(true);
            masterslave.SetImage(contentInfo);
        }
        else
        {
            ContentsManager.Instance.ContentsStart(contentInfo);
        }
    }

    /// <summary>
    /// Opens the NeedRegistration alarm, with this page recorded as the return state and the long
    /// button as the focus.
    /// </summary>
    private void AlreadyInstall()
    {
        Global.Instance.beforeNotice = Global.GAMESTATE.ContentDetail;
        lastObject = this.longBtn;
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedRegistration);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
    }

    /// <summary>
    /// Called when the notice panel reports a download has ended; it sets the Start label without
    /// changing the button size.
    /// </summary>
    public void DownloadEnd()
    {
        SetButtonToStart();
    }

    /// <summary>
    /// Sets _eventsRegistered the first time; later calls return at once.
    /// </summary>
    private void CursorAndEventOn()
    {
        if (_eventsRegistered)
            return;

        _eventsRegistered = true;
    }

    private void Instance_ContentDownloadEvent()
    {
        DownloadEnd();
    }

    /// <summary>
    /// Forwards a download request from the notice panel to the manager. The overload below does
    /// the same for a master/slave pair.
    /// </summary>
    private void Instance_ContentDownloadStartEvent(ContentsInfo content)
    {
        ContentsManager.Instance.DownloadContent(content);
    }

    private void Instance_ContentDownloadStartEvent(ContentsInfo master, ContentsInfo slave)
    {
        ContentsManager.Instance.DownloadMasterSlave(master, slave);
    }

    /// <summary>
    /// Handles status strings from the manager. START refreshes the buttons and the info text.
    /// DELETING... writes the localized deleting text to both labels. Any text containing ERROR
    /// restores the button for the current state and shows the UpdateError alarm. Any other string,
    /// such as progress text, is shown as it is on the long button.
    /// </summary>
    private void ContentsDetailsEvent(string obj)
    {
        if (obj == "START")
        {
            UpdateButtonState();
            ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
            var text = LocalizationSettings.StringDatabase.GetLocalizedString("ContentDetail", CheckInstalledKey); ;
            SetInfoText(text);
        }
        else
        {
            if (obj == "DELETING...")
            {
                ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

                var text = LocalizationSettings.StringDatabase.GetLocalizedString("ContentDetail", "Deleting_key");
                if (longButtonText != null)
                {
                    longButtonText.text = text;
                }

                // infoText도 같이 변경
                if (infoText != null)
                {
                    infoText.text = text;
                }
                return;
            }
            // The button is rebuilt from needBuy, needInstall and the stored isNeedUpdate,
            // matching UpdateButtonState, before the alarm opens.
            if (obj.Contains("ERROR"))
            {
                if (contentInfo.needBuy)
                {
                    SetButtonToPurchase();
                    SetButtonSize(false);
                }
                else if (contentInfo.needBuy == false && contentInfo.needInstall == true)
                {
                    ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
                    string text = LocalizationSettings.StringDatabase.GetLocalizedString("ContentDetail", InstallKey); ;
                    SetButtonToInstall();
                    SetButtonSize(false);
                    longButtonText.text = text;
                }
                else
                {
                    if (isNeedUpdate == false)
                    {
                        SetButtonToStart();
                        SetButtonSize(true);
                    }
                    if (isNeedUpdate)
                    {
                        SetButtonToUpdate();
                        SetButtonSize(true);
                    }

                }
                NoticePanel.Instance.gameObject.SetActive(true);
                NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.UpdateError);
                return;
            }
            // This raw text lasts until the next localization refresh of the long button writes
            // the label again.
            longButtonText.text = obj;
        }
    }

    /// <summary>
    /// Removes focus visuals from all four targets and shows the not-focused video overlay. Callers
    /// then focus one target again.
    /// </summary>
    private void AllFoucsOff()
    {
        longBtn.GetComponent<ButtonEvent>().OnFocusExit();
        backBtn.GetComponent<ButtonEvent>().OnFocusExit();
        deleteBtn.GetComponent<ButtonEvent>().OnFocusExit();
        displayImage.gameObject.GetComponent<ButtonEvent>().OnFocusExit();
        videoNotFoucs.SetActive(true);
    }

    [SerializeField] GameObject upArrowImg;
    [SerializeField] GameObject downArrowImg;

    /// <summary>
    /// true gives a 680-wide long button with the delete button beside it; false gives an 860-wide
    /// button alone. is3Button follows the same choice, which changes the L/R focus ring.
    /// </summary>
    public void SetButtonSize(bool isShowDelete)
    {
        if (isShowDelete == true)
        {
            RectTransform rt = longBtn.GetComponent<RectTransform>();
            Vector2 newSize = rt.sizeDelta;
            newSize.x = 680;
            rt.sizeDelta = newSize;

            is3Button = true;

            deleteBtn.SetActive(true);
        }
        else
        {
            RectTransform rt = longBtn.GetComponent<RectTransform>();
            Vector2 newSize = rt.sizeDelta;
            newSize.x = 860;
            rt.sizeDelta = newSize;

            is3Button = false;
            deleteBtn.SetActive(false);
        }
    }

    /// <summary>
    /// Called on OnPendingListChanged and in OnEnable. It only sets the waiting state, and does
    /// nothing when the content is not queued, so leaving the queue does not restore the earlier
    /// label here.
    /// </summary>
    private void RefreshWaitingInstallUI()
    {
        if (ContentsManager.Instance.IsPending(contentInfo.contentCode))
        {
            int remaining = ContentsManager.Instance.GetRemainingCount(contentInfo.contentCode);
            if (remaining > 0)
            {
                SetButtonWaiting(remaining);

            }
            else
            {
                SetButtonWaitingSimple();
            }
            SetButtonSize(false);
        }
    }

    /// <summary>
    /// Arguments are cleared so a format argument set earlier is not applied to this entry.
    /// RefreshButtonText then raises OnLocalizedTextUpdated with the new text.
    /// </summary>
    public void SetButtonToPurchase()
    {
        longButtonTextEvent.StringReference.TableEntryReference = PurchaseKey;
        longButtonTextEvent.StringReference.Arguments = null;
        RefreshButtonText();
    }

    public void SetButtonToInstall()
    {
        longButtonTextEvent.StringReference.TableEntryReference = InstallKey;
        longButtonTextEvent.StringReference.Arguments = null;
        RefreshButtonText();
    }

    /// <summary>
    /// Also sets the short info reference, so Start and Update each change two labels, while
    /// Purchase and Install change only the long button.
    /// </summary>
    public void SetButtonToStart()
    {
        shortInfoTextEvent.StringReference.TableEntryReference = CheckInstalledKey;
        longButtonTextEvent.StringReference.TableEntryReference = StartKey;
        longButtonTextEvent.StringReference.Arguments = null;
        RefreshButtonText();
    }

    public void SetButtonToUpdate()
    {
        longButtonTextEvent.StringReference.TableEntryReference = UpdateKey;
        shortInfoTextEvent.StringReference.TableEntryReference = NeedUpdateKey;
        longButtonTextEvent.StringReference.Arguments = null;
        RefreshButtonText();
    }

    public void SetButtonToNeedInstall()
    {
        shortInfoTextEvent.StringReference.TableEntryReference = NeedInstallKey;
        RefreshButtonText();
    }

    public void SetButtonToCheckInstall()
    {
        shortInfoTextEvent.StringReference.TableEntryReference = CheckInstalledKey;
        RefreshButtonText();
    }

    /// <summary>
    /// The count is not stored here. OnLocalizedTextUpdated reads it from the manager again at each
    /// refresh.
    /// </summary>
    public void SetButtonWaiting(int remaining)
    {
        longButtonTextEvent.StringReference.TableEntryReference = WaitingDownloadKey;
        longButtonTextEvent.StringReference.Arguments = null;
        RefreshButtonText();
    }

    public void SetButtonWaitingSimple()
    {
        longButtonTextEvent.StringReference.TableEntryReference = WaitingDownloadSimpleKey;
        longButtonTextEvent.StringReference.Arguments = null;
        RefreshButtonText();
    }

    /// <summary>
    /// Passes the price as the format argument of the Price_key entry and refreshes it.
    /// </summary>
    public void SetPrice(string price)
    {
        priceTextEvent.StringReference.TableEntryReference = "Price_key";
        priceTextEvent.StringReference.Arguments = new object[] { price };
        priceTextEvent.RefreshString();
    }

    /// <summary>
    /// Copies the localized text into the button. Under the waiting key it appends the live
    /// remaining count, so 3 gives the localized waiting text followed by (3). ScrollToTop runs
    /// after each refresh.
    /// </summary>
    private void OnLocalizedTextUpdated(string localized)
    {
        longButtonText.text = localized;

        if (longButtonTextEvent.StringReference.TableEntryReference.Key == WaitingDownloadKey)
        {
            int remaining = ContentsManager.Instance.GetRemainingCount(contentInfo.contentCode);
            longButtonText.text += $" ({remaining})";
        }
        ScrollToTop();
    }

    /// <summary>
    /// Fetches the stream manifest through YoutubeExplode and picks a stream in this order: 360p
    /// muxed (video with audio), then 360p video-only, then the highest-quality muxed stream, then
    /// the highest video-only stream. The video-only choices carry no audio track.
    /// </summary>
    public IEnumerator PlayYouTubeVideoCoroutine()
    {
        var youtube = YoutubeClientFactory.GetAuto();
        var manifestTask = youtube.Videos.Streams
                                  .GetManifestAsync(youTubeVideoId)
                                  .AsTask();
        // The async task is polled each frame with WaitUntil, so Unity's main thread is not
        // blocked while the manifest loads.
        yield return new WaitUntil(() => manifestTask.IsCompleted);

        if (manifestTask.IsFaulted)
        {
            Debug.LogError("[YT] manifest fetch failed: " + manifestTask.Exception);
            yield break;
        }

        var manifest = manifestTask.Result;
        Debug.Log($"[YT] Manifest 수신: muxed={manifest.GetMuxedStreams().Count()} / videoOnly={manifest.GetVideoOnlyStreams().Count()}");

        // 1) 360p muxed(video+audio) 우선
        IStreamInfo chosen = null;
        foreach (var s in manifest.GetMuxedStreams())
        {
            if (s.VideoQuality.MaxHeight == 360) { chosen = s; Debug.Log("[YT] 선택된 muxed 360p 스트림"); break; }
        }
        // 2) 없으면 video-only 360p
        if (chosen == null)
        {
            foreach (var s in manifest.GetVideoOnlyStreams())
            {
                if (s.VideoQuality.MaxHeight == 360) { chosen = s; Debug.Log("[YT] 선택된 video-only 360p 스트림"); break; }
            }
        }
        // 3) 그래도 없으면 최고 화질
        if (chosen == null)
        {
            Debug.LogWarning("[YT] 1080p 스트림을 찾지 못해 최고 화질 스트림으로 재생합니다.");
            chosen = manifest.GetMuxedStreams().GetWithHighestVideoQuality()
                   ?? manifest.GetVideoOnlyStreams().GetWithHighestVideoQuality();
        }
        if (chosen == null)
        {
            Debug.LogWarning("[YT] 재생 가능한 스트림을 찾지 못했습니다.");
            yield break;
        }

        Debug.Log("[YT] 선택된 스트림 URL = " + chosen.Url);

        // Plays from the stream URL and sends track 0's audio through audioSource. Preparation
        // finishes in OnVideoPrepared, which swaps the display texture.
        videoPlayer.source = UnityEngine.Video.VideoSource.Url;
        videoPlayer.url = chosen.Url;
        videoPlayer.audioOutputMode = UnityEngine.Video.VideoAudioOutputMode.AudioSource;
        videoPlayer.SetTargetAudioSource(0, audioSource);
        videoPlayer.prepareCompleted += OnVideoPrepared;
        videoPlayer.errorReceived += OnVideoError;
        videoPlayer.Prepare();

        yield return new WaitUntil(() => videoPlayer.isPrepared);
    }


    #region Youtube Video

    [Header("YouTube Video")]
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private AudioSource audioSource;

    [Header("Render Textures")]
    [SerializeField] private RenderTexture idleTexture;
    [SerializeField] private RenderTexture videoTexture;

    [Header("Display")]
    [SerializeField] private RawImage displayImage;

    [Header("Loading")]
    [SerializeField] private Loading videoLoading;
    [SerializeField] private Loading deleteLoading;

    private bool isPreparing;
    private bool isPaused;

    /// <summary>
    /// Called by GetContentDetail before any media is requested. It stops and clears the player and
    /// shows the loading spinner. displayImage shows the idle texture until OnVideoPrepared
    /// switches it, so no frame from the previous content appears.
    /// </summary>
    public void InitializeVideoPlayer()
    {
        ResetVideoPlayer();
        videoLoading.gameObject.SetActive(true);
        videoLoading.StartLoading();

        ClearRenderTexture(idleTexture);
        ClearRenderTexture(videoTexture);

        if (videoPlayer.isPlaying)
            videoPlayer.Stop();

        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.errorReceived -= OnVideoError;

        videoPlayer.url = string.Empty;
        videoPlayer.targetTexture = videoTexture;

        displayImage.texture = idleTexture;

    }

    /// <summary>
    /// Detaches the prepare and error handlers and empties the URL. It sets targetTexture to null,
    /// which InitializeVideoPlayer then sets back to videoTexture.
    /// </summary>
    private void ResetVideoPlayer()
    {
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.errorReceived -= OnVideoError;

        if (videoPlayer.isPlaying || videoPlayer.isPrepared)
            videoPlayer.Stop();

        videoPlayer.url = string.Empty;
        videoPlayer.targetTexture = null;

        isPaused = false;
        isPreparing = false;
    }

    /// <summary>
    /// Clears the video texture before showing it, hides the spinner and starts playback.
    /// </summary>
    private void OnVideoPrepared(VideoPlayer vp)
    {
        ClearRenderTexture(videoTexture);
        displayImage.texture = videoTexture;

        videoLoading.StopLoading();
        videoLoading.gameObject.SetActive(false);

        vp.Play();
    }

    private void OnVideoError(VideoPlayer vp, string msg)
    {
    }

    /// <summary>
    /// Release followed by Create discards the texture's old pixels, leaving an empty texture of
    /// the same size.
    /// </summary>
    private void ClearRenderTexture(RenderTexture rt)
    {
        if (rt == null) return;
        rt.Release();
        rt.Create();
    }
    #endregion
    #region Get PNG

    /// <summary>
    /// Builds the icon URL from the homepage path, the name and a language suffix, so Racing in
    /// English becomes .../img/contents/Racing(Eng).png. Any language other than en, ko or zh-Hant
    /// leaves the URL empty; the request fails and the icon GetContentDetail cleared stays empty.
    /// </summary>
    private IEnumerator GetIconRequest(string gameName)
    {
        string url = "";
        if (ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage) == "en")
        {
            url = $"{PathManager.Instance.homepagePath}/img/contents/{gameName}{"(Eng)"}.png";
        }
        else if (ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage) == "ko")
        {
            url = $"{PathManager.Instance.homepagePath}/img/contents/{gameName}{"(Kor)"}.png";
        }
        else if (ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage) == "zh-Hant")
        {
            url = $"{PathManager.Instance.homepagePath}/img/contents/{gameName}{"(Cht)"}.png";
        }

        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
        {
            yield return uwr.SendWebRequest();

            if (uwr.result == UnityWebRequest.Result.ConnectionError || uwr.result == UnityWebRequest.Result.ProtocolError)
            {
                uwr.Dispose();
            }
            else
            {
                Texture2D texture = DownloadHandlerTexture.GetContent(uwr);

                Rect rect = new Rect(0f, 0f, texture.width, texture.height);
                // The pivot is at the centre, and SetNativeSize then makes the Image match the
                // downloaded pixel size.
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                pngImg.sprite = sprite;

                pngImg.SetNativeSize();

                uwr.Dispose();
            }
        }
    }

    #endregion

    /// <summary>
    /// Each U or D press moves the normalized position by this amount: from 0.5, up gives 0.8; from
    /// 0.9, up is clamped to 1.
    /// </summary>
    float step = 0.3f; // 740 → 20% ≈ 0.27


    public void ScrollUp()
    {
        contentsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(contentsScrollRect.verticalNormalizedPosition + step);
        UpdateArrows();
    }

    /// <summary>
    /// Down from 0.2 is clamped to 0; one more press at 0 wraps to the top (1) instead of staying
    /// at the bottom.
    /// </summary>
    public void ScrollDown()
    {
        float ratio = contentsScrollRect.verticalNormalizedPosition;

        // 이미 맨 아래면 맨 위로 순환
        if (ratio <= 0.0001f)
        {
            contentsScrollRect.verticalNormalizedPosition = 1f;
        }
        else
        {
            contentsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(ratio - step);
        }
        UpdateArrows();
    }

    public void ScrollToBottom()
    {
        contentsScrollRect.verticalNormalizedPosition = 0f;
    }

    // ====== 외부에서 데이터 바인딩용 API ======

    /// <summary>타이틀 텍스트</summary>
    public void SetTitleText(string title)
    {
        titleText.text = title;
    }

    /// <summary>인포(설명) 텍스트</summary>
    public void SetInfoText(string text)
    {
        infoText.text = text;
    }
    public void SetYouTubeId(string id)
    {
        youTubeVideoId = id;
    }
    /// <summary>
    /// 스크롤 위치를 맨 위로 초기화
    /// </summary>
    public void ShowUI()
    {
        ScrollToTop();
    }

    /// <summary>
    /// Makes a sprite of the whole texture with a centred pivot and sizes the Image to it.
    /// InputItemPNG uses this for the description image.
    /// </summary>
    public void SetItemTexture(Texture2D tex)
    {
        pngImg.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        pngImg.SetNativeSize();
    }

    public void SetIconSprite(Sprite sprite)
    {

        pngImg.sprite = sprite;

        pngImg.SetNativeSize();
    }

    /// <summary>
    /// Sets the manager's selected content as well as this page's own reference. SetContentsDetail
    /// sets only the page.
    /// </summary>
    public void SendContentInfo(ContentsInfo contentInfo)
    {
        ContentsManager.Instance.contentsDetailSelect = contentInfo;
        this.contentInfo = contentInfo;
    }

    /// <summary>
    /// Puts arcade focus on the long button directly, without the one-frame delay of
    /// FocusPrimaryButtonNextFrame.
    /// </summary>
    public void SetArcade()
    {
        arcadeSelect = ArcadeSelect.LongBtn;
        lastObject = longBtn;

        AllFoucsOff();
        longBtn.GetComponent<ButtonEvent>().OnFocusEnter();
    }

    [SerializeField] private GameObject bookmarkOff;
    [SerializeField] private GameObject bookmarkOn;
    /// <summary>
    /// Exactly one of the two bookmark objects is active after this call.
    /// </summary>
    public void BookmarkOnOff(bool bookmarkStatus)
    {
        if (bookmarkStatus == true)
        {
            bookmarkOff.SetActive(false);
            bookmarkOn.SetActive(true);
        }
        else
        {
            bookmarkOff.SetActive(true);
            bookmarkOn.SetActive(false);
        }
    }

    [SerializeField] private GameObject multiIcon;
    [SerializeField] private GameObject singleIcon;

    /// <summary>
    /// The icon follows contentInfo.isMaster: master content shows the multi icon, all other
    /// content the single icon.
    /// </summary>
    public void MultiOnOff(bool isMulti)
    {
        if (contentInfo.isMaster)
        {
            multiIcon.SetActive(true);
            singleIcon.SetActive(false);
        }
        else
        {
            multiIcon.SetActive(false);
            singleIcon.SetActive(true);
        }

    }


    /// <summary>
    /// Does nothing until the player is prepared. isPaused is checked with isPlaying, so a player
    /// stopped for any other reason is resumed.
    /// </summary>
    public void TogglePlayPause()
    {
        if (!videoPlayer.isPrepared)
            return;

        if (videoPlayer.isPlaying && !isPaused)
            PauseVideo();
        else
            ResumeVideo();
    }

    /// <summary>
    /// A pause while not playing is ignored and leaves isPaused unchanged.
    /// </summary>
    public void PauseVideo()
    {
        if (!videoPlayer.isPlaying)
            return;

        videoPlayer.Pause();
        isPaused = true;
    }

    public void ResumeVideo()
    {
        if (!videoPlayer.isPrepared)
            return;

        videoPlayer.Play();
        isPaused = false;
    }

    [SerializeField] TextMeshProUGUI infoText;
    public bool isMasterSlavePage;
    bool isNeedUpdate;

    /// <summary>
    /// Sums the fixed 540 video width and the icon image height, and shows the down arrow only when
    /// the sum exceeds 1453. An image 1000 high gives 1540, which shows it; 900 gives 1440, which
    /// hides it.
    /// </summary>
    private void CheckWidthSum()
    {
        float width = 540f;   // 비디오 width
        float height = pngImg.rectTransform.rect.height;

        float sum = width + height;

        // 1453보다 큰 경우에만 아래 화살표 표시
        downArrowImg.SetActive(sum > 1453f);
    }

    Coroutine deleteTextAnimCoroutine;

    /// <summary>
    /// Loops until stopped, cycling ., .., ... after the localized deleting text every 0.4 seconds
    /// on both labels. DeleteCompleted or a new DeleteContent call stops it.
    /// </summary>
    IEnumerator DeleteTextAnimation()
    {
        string selectType = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
        string baseText = LocalizationSettings.StringDatabase.GetLocalizedString("ContentDetail", "Deleting_key");

        string[] dots = new string[] { ".", "..", "..." };

        int index = 0;
        while (true)
        {
            string suffix = dots[index];
            string finalText = baseText + suffix;

            if (longButtonText != null)
                longButtonText.text = finalText;

            if (infoText != null)
                infoText.text = finalText;

            // The modulo wraps the index 0, 1, 2, 0, so the dots repeat without growing.
            index = (index + 1) % dots.Length;
            yield return new WaitForSeconds(0.4f);
        }
    }

    /// <summary>
    /// A serializable shape for a JSON response with a status, a stream URL, a quality, a height, a
    /// title and a message.
    /// </summary>
    [Serializable]
    private class YouTubeResponse
    {
        public string status;
        public string url;
        public string quality;
        public int height;
        public string title;
        public string message;
    }
}
