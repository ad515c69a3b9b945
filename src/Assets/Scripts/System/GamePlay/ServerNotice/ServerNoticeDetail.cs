/*
 * Shows one notice's title, text and optional image in a scrollable panel that starts hidden.
 * ServerNoticeCollection passes a notice to Show, which fills the fields, activates the panel and
 * starts a coroutine that rebuilds the layout and scrolls to the top. While the panel is active,
 * Update keeps the up and down arrows matched to the scroll position. Arcade keys or clicks either
 * scroll by a fixed fraction of the range or close the panel.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerNoticeDetail : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private ScrollRect contentsScrollRect;
    [SerializeField] private RawImage contentImage;
    [SerializeField] private TextMeshProUGUI contentText;
    [SerializeField] private GameObject backButton;

    [Header("Scroll Arrows")]
    [SerializeField] private GameObject upArrow;
    [SerializeField] private GameObject downArrow;

    [Header("Focus")]
    [SerializeField] private GameObject backButtonFocus;

    /// <summary>
    /// Notice currently displayed; Show sets it and Hide resets it to null.
    /// </summary>
    private ServerNoticeItem _currentNotice;

    //For BaseUI
    public static ServerNoticeDetail Instance { get; private set; }

    /// <summary>
    /// Registers the first instance and destroys duplicates, then keeps the panel hidden until
    /// Show.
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
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Rechecks the arrows every frame, so they also follow scrolling that does not go through
    /// ScrollContent, such as the ScrollRect's own dragging.
    /// </summary>
    private void Update()
    {
        if (gameObject.activeSelf)
        {
            UpdateScrollArrows();
        }
    }

    public void Show(ServerNoticeItem notice)
    {
        if (notice == null)
        {
            Debug.LogWarning("[ServerNoticeDetail] Notice is null");
            return;
        }

        _currentNotice = notice;

        // 제목
        if (titleText != null)
        {
            titleText.text = notice.Title;
        }

        // 본문
        if (contentText != null)
        {
            contentText.text = notice.Content;
        }

        // 이미지가 로드되어 있으면 표시
        if (contentImage != null)
        {
            // Shows only an already loaded texture; nothing is downloaded here, so a notice
            // without one gets no image.
            if (notice.LoadedTexture != null)
            {
                contentImage.texture = notice.LoadedTexture;
                contentImage.gameObject.SetActive(true);
            }
            else
            {
                contentImage.gameObject.SetActive(false);
            }
        }

        // Activated before StartCoroutine, because Unity cannot start a coroutine on an inactive
        // object.
        gameObject.SetActive(true);

        // 레이아웃 새로고침 및 스크롤 상단으로 이동
        StartCoroutine(RefreshLayoutAndScroll());

        //Play Focus
        backButtonFocus.SetActive(true);


        Debug.Log($"[ServerNoticeDetail] Showing: {notice.Title}");
    }

    public void Hide()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        gameObject.SetActive(false);
        _currentNotice = null;
    }

    public ServerNoticeItem GetCurrentNotice()
    {
        return _currentNotice;
    }

    /// <summary>
    /// Waits a frame so the new text and image are measured, then forces the content to rebuild. It
    /// waits another frame for the resulting size, then jumps to the top, which is 1 in the
    /// normalized range.
    /// </summary>
    private IEnumerator RefreshLayoutAndScroll()
    {
        // 콘텐츠 변경 후 레이아웃이 완전히 갱신될 때까지 대기
        yield return null;

        if (contentsScrollRect != null && contentsScrollRect.content != null)
        {
            // Content 레이아웃 강제 갱신
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentsScrollRect.content);

            // ContentSizeFitter가 있으면 갱신
            ContentSizeFitter fitter = contentsScrollRect.content.GetComponent<ContentSizeFitter>();
            if (fitter != null)
            {
                fitter.SetLayoutVertical();
            }
        }

        // 레이아웃 갱신 후 다시 대기
        yield return null;

        // 스크롤 상단으로 이동
        if (contentsScrollRect != null)
        {
            contentsScrollRect.verticalNormalizedPosition = 1f;
        }

        UpdateScrollArrows();
    }

    private void UpdateScrollArrows()
    {
        if (contentsScrollRect == null) return;

        RectTransform content = contentsScrollRect.content;
        RectTransform viewport = contentsScrollRect.viewport;

        if (content == null || viewport == null) return;

        float contentHeight = content.rect.height;
        float viewportHeight = viewport.rect.height;

        // 콘텐츠가 뷰포트보다 작으면 화살표 숨김
        if (contentHeight <= viewportHeight)
        {
            // When the content fits in the viewport, both arrows stay hidden whatever the scroll
            // position.
            if (upArrow != null) upArrow.SetActive(false);
            if (downArrow != null) downArrow.SetActive(false);
            return;
        }

        float normalizedPos = contentsScrollRect.verticalNormalizedPosition;

        // 위쪽으로 더 스크롤할 수 있으면 Up 화살표 표시
        if (upArrow != null)
        {
            // Normalized 1 is the top and 0 the bottom; positions within 0.01 of an end count as
            // being at that end.
            upArrow.SetActive(normalizedPos < 0.99f);
        }

        // 아래로 더 스크롤할 수 있으면 Down 화살표 표시
        if (downArrow != null)
        {
            downArrow.SetActive(normalizedPos > 0.01f);
        }
    }

    private void ScrollContent(int direction)
    {
        if (contentsScrollRect == null) return;

        // Steps a fifth of the scrollable range. Direction 1 goes down, for example from 1.0 to
        // 0.8, and -1 goes up, where 0.9 would become 1.1 and is clamped to 1.0.
        float scrollAmount = 0.2f;
        float newPos = contentsScrollRect.verticalNormalizedPosition - (direction * scrollAmount);
        contentsScrollRect.verticalNormalizedPosition = Mathf.Clamp01(newPos);
        UpdateScrollArrows();
    }

    #region Arcade Input

    public void OnArcadePush(string keys)
    {
        if (!gameObject.activeSelf) return;

        Debug.Log($"[ServerNoticeDetail] OnArcadePush: {keys}");

        // 상세 화면에서는 위/아래로 스크롤만 가능
        if (keys == "U")
        {
            ScrollContent(-1);
        }
        else if (keys == "D")
        {
            ScrollContent(1);
        }
        else if (keys == "S" || keys == "B")
        {
            // Select and back both close the detail, since this panel offers nothing else to
            // choose.
            Hide();
        }
    }

    /// <summary>
    /// Checks Back, then Up, then Down, by reference or by name substring, so a name containing
    /// more than one of these takes the first match.
    /// </summary>
    public void OnClickEvent(GameObject targetObj)
    {
        if (!gameObject.activeSelf) return;
        if (targetObj == null) return;

        string objName = targetObj.name;
        Debug.Log($"[ServerNoticeDetail] OnClickEvent: {objName}");

        if (targetObj == backButton || objName.Contains("Back"))
        {
            Hide();
            return;
        }

        if (targetObj == upArrow || objName.Contains("Up"))
        {
            ScrollContent(-1);
            return;
        }

        if (targetObj == downArrow || objName.Contains("Down"))
        {
            ScrollContent(1);
            return;
        }
    }


    #endregion

}
