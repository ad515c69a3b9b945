/*
 * Base popup behaviour shared by notice windows: each activation fades the panel in, and closing
 * fades it out and deactivates it together with its parent. A CanvasGroup drives the alpha and
 * blocks input until the fade-in completes, while the _isClosing flag, set for the whole fade-out,
 * lets subclasses ignore input and stops a second close from starting. While enabled the popup
 * listens for locale changes and localized string updates and, one frame after text changes,
 * resizes its info area to the text height. Subclasses supply click and arcade handling and may
 * hook into the fade-in and into extra localized strings.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// 알림/모달 팝업 기본 클래스
/// </summary>
public abstract class BaseNotice : MonoBehaviour
{
    #region Unity UI Components

    [Header("페이드 설정")]
    [SerializeField] protected CanvasGroup cg;
    /// <summary>
    /// Seconds per fade, counted in unscaled time, so fades still run while Time.timeScale is 0.
    /// </summary>
    [SerializeField] protected float fadeDuration = 0.15f;

    [Header("로컬라이제이션")]
    [SerializeField] protected LocalizeStringEvent titleTextEvent;
    [SerializeField] protected LocalizeStringEvent infoTextEvent;

    [Header("레이아웃")]
    [SerializeField] protected TextMeshProUGUI infoText;
    [SerializeField] protected RectTransform rectTransform;
    [SerializeField] protected Image bgImg;

    #endregion

    #region Private Fields

    /// <summary>
    /// The running fade coroutine, kept so a new fade can stop the old one first.
    /// </summary>
    protected Coroutine fadeCo;
    /// <summary>
    /// True from the start of a fade-out until it finishes or the object is disabled partway
    /// through.
    /// </summary>
    protected bool _isClosing;

    #endregion

    #region Abstract Methods

    /// <summary>UI 버튼 클릭 이벤트 처리</summary>
    public abstract void OnClickEvent(GameObject targetObj);

    /// <summary>아케이드 버튼 입력 처리</summary>
    public abstract void OnArcadePush(string keys);

    #endregion

    #region Unity Lifecycle

    /// <summary>
    /// Leaves the popup transparent, non-interactive and inactive, so it only appears when
    /// something activates it.
    /// </summary>
    protected virtual void Awake()
    {
        InitializeCanvasGroup();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs on every activation: subscribe, refresh all localized strings for the current locale,
    /// then fade in.
    /// </summary>
    protected virtual void OnEnable()
    {
        SubscribeLocalization();
        OnLocaleChanged(LocalizationSettings.SelectedLocale);
        StartFadeIn();
    }

    protected virtual void OnDisable()
    {
        UnsubscribeLocalization();
    }

    /// <summary>
    /// Unsubscribing in both places does no harm, because removing a handler that is not attached
    /// has no effect.
    /// </summary>
    protected virtual void OnDestroy()
    {
        UnsubscribeLocalization();
    }

    #endregion

    #region Initialization

    private void InitializeCanvasGroup()
    {
        if (cg == null)
            cg = GetComponent<CanvasGroup>();

        if (cg == null)
            cg = gameObject.AddComponent<CanvasGroup>();

        cg.alpha = 0f;
        cg.blocksRaycasts = false;
        cg.interactable = false;
    }

    #endregion

    #region Fade Animation

    protected void StartFadeIn()
    {
        if (fadeCo != null)
            StopCoroutine(fadeCo);

        fadeCo = StartCoroutine(FadeInCoroutine());
    }

    /// <summary>
    /// Waits for the subclass hook, one more frame and a canvas update so the text size is settled
    /// before anything becomes visible; input is enabled only once alpha reaches 1.
    /// </summary>
    protected virtual IEnumerator FadeInCoroutine()
    {
        _isClosing = false;

        cg.alpha = 0f;
        cg.blocksRaycasts = false;
        cg.interactable = false;

        // 자식 초기화 대기
        yield return StartCoroutine(OnBeforeFadeIn());

        yield return null;
        Canvas.ForceUpdateCanvases();

        ForceUpdateInfoText();
        yield return new WaitForEndOfFrame();

        // 페이드인
        float t = 0f;
        // The floor keeps t / dur finite when fadeDuration is 0 or negative. With 0.15 s at about
        // 60 fps the fade takes roughly nine frames.
        float dur = Mathf.Max(0.0001f, fadeDuration);

        while (t < dur)
        {
            // A close started during the fade-in wins, and the fade-out coroutine continues from
            // the current alpha.
            if (_isClosing) yield break;
            if (!isActiveAndEnabled)
            {
                fadeCo = null;
                yield break;
            }

            t += Time.unscaledDeltaTime;
            cg.alpha = Mathf.Clamp01(t / dur);
            yield return null;
        }

        cg.alpha = 1f;
        cg.blocksRaycasts = true;
        cg.interactable = true;
        fadeCo = null;
    }

    /// <summary>Fade-in 전 자식 초기화용 (기본: 즉시 완료)</summary>
    protected virtual IEnumerator OnBeforeFadeIn()
    {
        yield return null;
    }

    /// <summary>
    /// With disableParent true, the parent object is also hidden once the fade-out ends.
    /// </summary>
    protected void StartFadeOut(bool disableParent = true)
    {
        if (_isClosing) return;

        if (fadeCo != null)
            StopCoroutine(fadeCo);

        fadeCo = StartCoroutine(FadeOutCoroutine(disableParent));
    }

    protected virtual IEnumerator FadeOutCoroutine(bool disableParent = true)
    {
        if (cg == null)
            cg = GetComponent<CanvasGroup>() ?? gameObject.AddComponent<CanvasGroup>();

        if (_isClosing) yield break;
        _isClosing = true;

        cg.blocksRaycasts = false;
        cg.interactable = false;

        float t = 0f;
        // Fades from whatever alpha is current, so closing halfway through a fade-in, e.g. at 0.4,
        // goes from 0.4 to 0 over the full duration.
        float start = cg.alpha;
        float dur = Mathf.Max(0.0001f, fadeDuration);

        while (t < dur)
        {
            if (!isActiveAndEnabled)
            {
                // The flag is cleared here, otherwise every later close would be refused.
                _isClosing = false;
                fadeCo = null;
                yield break;
            }

            t += Time.unscaledDeltaTime;
            cg.alpha = Mathf.Lerp(start, 0f, t / dur);
            yield return null;
        }

        cg.alpha = 0f;
        // Deactivating triggers OnDisable, which removes the localization handlers.
        gameObject.SetActive(false);

        // 상위 오브젝트도 비활성화 (Notice 패턴)
        if (disableParent && transform.parent != null)
            transform.parent.gameObject.SetActive(false);

        _isClosing = false;
        fadeCo = null;
    }

    #endregion

    #region Localization Handling

    /// <summary>
    /// Handlers added here are removed in UnsubscribeLocalization; subclasses add their own through
    /// the virtual hooks.
    /// </summary>
    private void SubscribeLocalization()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

        if (infoTextEvent != null)
            infoTextEvent.OnUpdateString.AddListener(OnTextLocalized);

        if (titleTextEvent != null)
            titleTextEvent.OnUpdateString.AddListener(OnTextLocalized);

        SubscribeAdditionalLocalizeEvents();
    }

    private void UnsubscribeLocalization()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;

        if (infoTextEvent != null)
            infoTextEvent.OnUpdateString.RemoveListener(OnTextLocalized);

        if (titleTextEvent != null)
            titleTextEvent.OnUpdateString.RemoveListener(OnTextLocalized);

        UnsubscribeAdditionalLocalizeEvents();
    }

    /// <summary>추가 로컬라이즈 이벤트 구독</summary>
    protected virtual void SubscribeAdditionalLocalizeEvents() { }

    /// <summary>추가 로컬라이즈 이벤트 구독 해제</summary>
    protected virtual void UnsubscribeAdditionalLocalizeEvents() { }

    protected virtual void OnLocaleChanged(UnityEngine.Localization.Locale locale)
    {
        titleTextEvent?.RefreshString();
        infoTextEvent?.RefreshString();
        RefreshAdditionalLocalizeEvents();
    }

    /// <summary>추가 로컬라이즈 이벤트 새로고침</summary>
    protected virtual void RefreshAdditionalLocalizeEvents() { }

    /// <summary>
    /// Each localized string update schedules a resize one frame later.
    /// </summary>
    private void OnTextLocalized(string a)
    {
        StartCoroutine(AdjustSizeNextFrame());
    }

    /// <summary>
    /// Waits a frame so the new text is laid out before measuring; the background is made opaque
    /// white afterwards.
    /// </summary>
    protected IEnumerator AdjustSizeNextFrame()
    {
        yield return null;
        ForceUpdateInfoText();

        if (bgImg != null)
            bgImg.color = new Color(1f, 1f, 1f, 1f);
    }

    #endregion

    #region Text Size Helpers

    /// <summary>
    /// Rebuilds the text mesh and layout so preferredHeight is current, then sets the container
    /// height to it rounded up while keeping the width; a preferred height of 83.2 gives 84.
    /// </summary>
    protected void ForceUpdateInfoText()
    {
        if (infoText != null)
        {
            infoText.ForceMeshUpdate(false, false);
            LayoutRebuilder.ForceRebuildLayoutImmediate(infoText.rectTransform);

            if (rectTransform != null)
            {
                float fixedHeight = Mathf.Ceil(infoText.preferredHeight);
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, fixedHeight);
            }
        }
    }

    #endregion

    #region Common Actions

    /// <summary>
    /// Ignored while already closing, so repeated presses give neither a second sound nor a second
    /// fade-out.
    /// </summary>
    protected virtual void NoticeClose()
    {
        if (_isClosing) return;

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        StartFadeOut(true);
    }

    #endregion
}
