/*
 * Hosts five kinds of notice in one modal panel and keeps exactly one child active, selected by
 * noticeCase. Clicks and arcade keys go to that child, and the children's events are raised again
 * here so outside code subscribes in one place. Show and ChooseCase set the case and a NoticeTag,
 * which Hide and HideIf use to close by category. The panel turns itself off one frame after
 * Start. After that, each enable moves it to the origin, and each disable raises OnPanelClosed.
 * NoticeInput and NoticeParentInit move the panel between a canvas and the util object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static ContentsDataManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NoticePanel : MonoBehaviour
{
    /// <summary>
    /// The first Awake claims the singleton, and any later copy destroys its own GameObject.
    /// </summary>
    public static NoticePanel Instance;
    [SerializeField] private GameObject util;
    [Header("Notice 컴포넌트들")]
    [SerializeField] private Registration_Notice registrationNotice;
    [SerializeField] private UnRegistration_Notice unRegistration_Notice;
    [SerializeField] private BuyContents_Notice buyContents_Notice;
    [SerializeField] private Alarm_Notice alarm_Notice;
    [SerializeField] private UpdateNotice updateNotice;
    public NoticeCase noticeCase;

    /// <summary>
    /// Set by the tagged ChooseCase and reset to None by Hide.
    /// </summary>
    public NoticeTag CurrentTag { get; private set; } = NoticeTag.None;
    // 공지(모달)가 현재 열려 있는지
    public bool IsShowing => gameObject.activeSelf;

    /// <summary>
    /// Stays false until the first self-hide in WaitForLoading, so the first OnEnable does not move
    /// the panel.
    /// </summary>
    private bool localLoadComplete;

    private Color defaultColor = new Color(0.0f, 0.0f, 0.0f, 0.8f);

    public event Action UnregiEvent;
    public event Action ContentDownloadEvent;
    public event Action<ContentsInfo> ContentDownloadStartEvent;
    public event Action<ContentsInfo, ContentsInfo> ContentDownloadMasterSlaveStartEvent;
    public event Action OnPanelClosed;
    public event Action OnRegistrationSuccess;

    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        // This relay is wired in Awake and OnDestroy, so registration success is passed on even
        // while the panel is inactive. The other relays in OnEnable only work while the panel is
        // active.
        registrationNotice.OnRegistrationSuccess += Registration_Notice_OnRegistrationSuccess;
    }

    private void OnDestroy()
    {
        registrationNotice.OnRegistrationSuccess -= Registration_Notice_OnRegistrationSuccess;
    }
    /* Unity methods */
    private void Start()
    {
        StartCoroutine(WaitForLoading());
    }

    private void OnEnable()
    {
        unRegistration_Notice.UnRegiEvent += UnRegistration_Notice_UnRegiEvent;
        buyContents_Notice.ContentDownloadEvent += BuyContents_Notice_ContentDownloadEvent;
        buyContents_Notice.ContentDownloadStartEvent += BuyContents_Notice_ContentDownloadStartEvent;
        buyContents_Notice.ContentDownloadMasterSlaveStartEvent += BuyContents_Notice_ContentDownloadMasterSlaveStartEvent;

        // After the initial load, every reopen puts the panel at the world origin, with z set to
        // 0.
        if (localLoadComplete)
            gameObject.transform.position = Vector2.zero;
    }

    private void OnDisable()
    {
        unRegistration_Notice.UnRegiEvent -= UnRegistration_Notice_UnRegiEvent;
        buyContents_Notice.ContentDownloadEvent -= BuyContents_Notice_ContentDownloadEvent;
        buyContents_Notice.ContentDownloadStartEvent -= BuyContents_Notice_ContentDownloadStartEvent;
        buyContents_Notice.ContentDownloadMasterSlaveStartEvent -= BuyContents_Notice_ContentDownloadMasterSlaveStartEvent;
        // Raised on every disable, including Hide, ChooseCase-driven closes and the first
        // self-hide in WaitForLoading.
        OnPanelClosed?.Invoke();
    }
    private void Registration_Notice_OnRegistrationSuccess()
    {
        OnRegistrationSuccess?.Invoke();
    }

    /* Listeners */
    private void BuyContents_Notice_ContentDownloadEvent()
    {
        ContentDownloadEvent?.Invoke();
    }

    private void UnRegistration_Notice_UnRegiEvent()
    {
        UnregiEvent?.Invoke();
    }

    private void BuyContents_Notice_ContentDownloadMasterSlaveStartEvent(ContentsInfo contentinfo, ContentsInfo slavecontent)
    {
        ContentDownloadMasterSlaveStartEvent?.Invoke(contentinfo, slavecontent);
    }

    private void BuyContents_Notice_ContentDownloadStartEvent(ContentsInfo contentinfo)
    {
        ContentDownloadStartEvent?.Invoke(contentinfo);
    }

    public void OnClickEvent(GameObject targetObj)
    {
        // A case with no branch leaves the input unhandled.
        switch (noticeCase)
        {
            case NoticeCase.ProductReg:
                registrationNotice.OnClickEvent(targetObj);
                break;
            case NoticeCase.ProductUnRegi:
                unRegistration_Notice.OnClickEvent(targetObj);
                break;
            case NoticeCase.BuyContent:
                buyContents_Notice.OnClickEvent(targetObj);
                break;
            case NoticeCase.Alarm:
                alarm_Notice.OnClickEvent(targetObj);
                break;
            case NoticeCase.UpdateNotice:
                updateNotice.OnClickEvent(targetObj);
                break;
        }
    }

    public void OnArcadePush(string keys)
    {
        switch (noticeCase)
        {
            case NoticeCase.ProductReg:
                registrationNotice.OnArcadePush(keys);
                break;
            case NoticeCase.ProductUnRegi:
                unRegistration_Notice.OnArcadePush(keys);
                break;
            case NoticeCase.BuyContent:
                buyContents_Notice.OnArcadePush(keys);
                break;
            case NoticeCase.Alarm:
                alarm_Notice.OnArcadePush(keys);
                break;
            case NoticeCase.UpdateNotice:
                updateNotice.OnArcadePush(keys);
                break;
        }
    }

    private NoticeTag DefaultTagFor(NoticeCase c)
    {
        switch (c)
        {
            // Both registration cases share one tag, so HideIf(Registration) closes either of
            // them. Network is never picked here; it is set only by passing it to ChooseCase
            // directly.
            case NoticeCase.ProductReg:    return NoticeTag.Registration;
            case NoticeCase.ProductUnRegi: return NoticeTag.Registration;
            case NoticeCase.BuyContent:    return NoticeTag.Etc;
            case NoticeCase.Alarm:         return NoticeTag.Warning;
            case NoticeCase.UpdateNotice:  return NoticeTag.Etc;
            default:                       return NoticeTag.Etc;
        }
    }

    public void Show(NoticeCase c)
    {
        // For example, Show(NoticeCase.Alarm) selects the alarm notice, records Warning as the tag
        // and activates the panel.
        ChooseCase(c, DefaultTagFor(c), autoShow: true);
    }

    public void ChooseCase(NoticeCase noticeCase, NoticeTag tag, bool autoShow = true)
    {
        ChooseCase(noticeCase);
        CurrentTag = tag;
        // The panel is activated only when it is inactive and autoShow is true. The tag is set
        // even when the panel stays hidden.
        if (autoShow && !gameObject.activeSelf) gameObject.SetActive(true);
    }

    /// <summary>
    /// This overload changes neither CurrentTag nor whether the panel itself is active.
    /// </summary>
    public void ChooseCase(NoticeCase noticeCase)
    {
        // Every child is turned off first, so choosing the same case again toggles that child off
        // and then on.
        AllNoticeSetActiveFalse();
        this.noticeCase = noticeCase;
        switch (noticeCase)
        {
            case NoticeCase.ProductReg:
                registrationNotice.gameObject.SetActive(true);
                break;
            case NoticeCase.ProductUnRegi:
                unRegistration_Notice.gameObject.SetActive(true);
                break;
            case NoticeCase.BuyContent:
                buyContents_Notice.gameObject.SetActive(true);
                break;
            case NoticeCase.Alarm:
                alarm_Notice.gameObject.SetActive(true);
                break;
            case NoticeCase.UpdateNotice:
                updateNotice.gameObject.SetActive(true);
                break;
        }
    }

    private void AllNoticeSetActiveFalse()
    {
        registrationNotice.gameObject.SetActive(false);
        unRegistration_Notice.gameObject.SetActive(false);
        buyContents_Notice.gameObject.SetActive(false);
        alarm_Notice.gameObject.SetActive(false);
        updateNotice.gameObject.SetActive(false);
    }

    public void SetBuyContentQR(ContentsInfo contentInfo)
    {
        // The content must be stored before the request, because BuyContentQR reads it to build
        // the form data.
        buyContents_Notice.SetContentInfo(contentInfo);
        buyContents_Notice.BuyContentQR();
    }

    public void AlarmCodeInput(Alarm_Notice.AlarmCode alarmCode)
    {
        alarm_Notice.AlarmCodeInput(alarmCode);
    }

    public void UpdateNoticeContentNameInput(ContentsInfo content)
    {
        updateNotice.ContentNameInput(content);
    }

    /// <summary>
    /// 바깥에 있는 Notice 들을 안으로 집어 넣을 때 사용
    /// </summary>
    /// <param name="canvas"></param>
    public void NoticeInput(Canvas canvas)
    {
        gameObject.transform.SetParent(canvas.transform);

        // The panel is placed second from last so the final sibling still draws over it. For
        // example, with 4 children the panel goes to index 2 and the child after it moves to 3.
        if (canvas.transform.childCount > 1)
        {
            gameObject.transform.SetSiblingIndex(canvas.transform.childCount - 2);
        }
        else
        {
            gameObject.transform.SetAsLastSibling();
        }

        // The scale is reset because reparenting keeps world scale, which can leave an odd local
        // scale under the canvas.
        gameObject.transform.localScale = Vector3.one;
    }

    public void NoticeParentInit()
    {
        gameObject.transform.SetParent(util.transform);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        CurrentTag = NoticeTag.None;
    }

    public void HideIf(NoticeTag tag)
    {
        // The panel hides only when its tag matches, so one system cannot close a notice opened by
        // another.
        if (CurrentTag == tag) Hide();
    }

    private IEnumerator WaitForLoading()
    {
        // The panel stays active for its first frame, then turns off and marks loading done. That
        // triggers OnDisable and OnPanelClosed once.
        yield return null;
        gameObject.SetActive(false);

        localLoadComplete = true;
    }

    public enum NoticeCase
    {
        ProductReg,
        ProductUnRegi,
        BuyContent,
        Alarm,
        UpdateNotice
    }

    /// <summary>
    /// None is the value while no notice is shown. The other values group cases for HideIf.
    /// </summary>
    public enum NoticeTag
    {
        None,           // 진행 중인 공지 없음
        Registration,
        Network,
        Warning,
        Etc
    }
}
