/*
 * Base class for UI pages. Subclasses supply BindEvents and UnbindEvents, which run after
 * base.Start and before base.OnDestroy. Whenever the selected locale changes, the page refreshes
 * every string localizer beneath it and then calls the OnPageLocaleChanged hook. PostAwake opens
 * the first tab, and CheckPosition scrolls a list so that a marker sits at the top.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;

public abstract class BasePage : BaseSceneController
{
    [Header("탭 컨트롤러")]
    [Tooltip("")]
    [SerializeField] protected TabController tabController;
    [Header("아이템 배치 체크용 포지션")]
    [SerializeField] protected Transform[] pi;

    protected abstract void BindEvents();
    protected abstract void UnbindEvents();

    #region LiftCycle

    protected override void Start()
    {
        base.Start();
        BindEvents();
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    protected override void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        // Unbinding happens before base.OnDestroy, the mirror of the order in Start.
        UnbindEvents();
        base.OnDestroy();
    }

    protected override void PostAwake()
    {
        if (tabController != null)
        {
            // Pages without a tab controller skip this step, so it needs no assignment.
            tabController.Show(0);
        }
    }

    private void OnEnable()
    {
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        // OnDisable removes the handler, so locale changes made while the page was hidden are
        // missed. Refreshing immediately on enable catches up.
        OnLocaleChanged(LocalizationSettings.SelectedLocale);
        
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }
    #endregion

    #region Function

    /// <summary>
    /// 스크롤 뷰 위치를 주어진 위치로 이동
    /// </summary>
    /// <param name="spawnPoint">기준 위치</param>
    /// <param name="items">리스트</param>
    protected void CheckPosition(Transform spawnPoint, List<GameObject> items)
    {
        if (items == null || items.Count == 0)
            return;

        // The spawn point must sit under a ScrollRect. Without one, or with an empty list, nothing
        // moves.
        ScrollRect scrollRect = spawnPoint.GetComponentInParent<ScrollRect>();
        if (scrollRect == null)
            return;

        RectTransform content = scrollRect.content;
        RectTransform area = spawnPoint.GetComponent<RectTransform>();


        // Converts the marker's world position into content space. With top-anchored content, a
        // marker at local y -300 gives anchoredPosition.y 300, which scrolls the marker up to the
        // viewport top.
        Vector2 localPos = content.InverseTransformPoint(area.position);

        
        content.anchoredPosition = new Vector2(content.anchoredPosition.x, -localPos.y);
    }

    private void OnLocaleChanged(Locale newLocale)
    {
        // Passing true includes inactive children, so hidden tabs also show the new language.
        var localizers = GetComponentsInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>(true);

        foreach (var loc in localizers)
        {
            loc.RefreshString();
        }

        OnPageLocaleChanged(newLocale);
    }
    protected virtual void OnPageContentLoaded(string result) { }
    protected virtual void OnPageLocaleChanged(Locale newLocale) { }

    #endregion
}
