using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

/// <summary>
/// Tells the pages when the string tables are ready and when the language changes.
///
/// LoadCompleteEvent reaches every handler once: handlers added before the tables are ready
/// run when initialization completes, a handler added later runs on the next frame. Pages
/// subscribe from Awake/Start of scenes loaded long after the first load, and Global/ConfigManager
/// .SetLanguage subscribe just to select a language, so a late handler must still run. A handler
/// is dropped once it has run and the event is not raised again on a locale change (that is
/// ChangeLanguageEvent): running the old language handlers again would bring back an old language.
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    public static LocalizationManager Instance;

    private readonly List<Action> loadCompleteHandlers = new List<Action>();
    private bool isInitialized;
    private Coroutine raiseCoroutine;

    public event Action LoadCompleteEvent
    {
        add
        {
            if (value == null)
                return;

            loadCompleteHandlers.Add(value);
            if (isInitialized)
            {
                RaiseLoadCompleteNextFrame();
            }
        }
        remove
        {
            loadCompleteHandlers.Remove(value);
        }
    }

    public event Action ChangeLanguageEvent;

    /// <summary>
    /// True once the tables are ready and LoadCompleteEvent has reached every handler added so far
    /// (a page that subscribes and then checks this does not run its handler twice).
    /// </summary>
    public bool IsLocalizationInitialized
    {
        get { return isInitialized && loadCompleteHandlers.Count == 0; }
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        LocalizationSettings.SelectedLocaleChanged += OnSelectedLocaleChanged;
    }

    private void OnEnable()
    {
        if (Instance != this)
            return;

        if (!isInitialized)
        {
            StartCoroutine(InitializeCor());
        }
        else if (loadCompleteHandlers.Count > 0)
        {
            RaiseLoadCompleteNextFrame();
        }
    }

    private void OnDisable()
    {
        // Coroutines stop with the object; OnEnable starts them again.
        raiseCoroutine = null;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            LocalizationSettings.SelectedLocaleChanged -= OnSelectedLocaleChanged;
        }
    }

    private IEnumerator InitializeCor()
    {
        yield return LocalizationSettings.InitializationOperation;

        isInitialized = true;
        Locale locale = LocalizationSettings.SelectedLocale;
        Debug.Log($"[LocalizationManager] Localization initialized. Locale: {(locale != null ? locale.Identifier.Code : "none")}");

        RaiseLoadComplete();
    }

    private void RaiseLoadCompleteNextFrame()
    {
        if (raiseCoroutine != null)
            return;

        if (!isActiveAndEnabled)
        {
            RaiseLoadComplete();
            return;
        }

        raiseCoroutine = StartCoroutine(RaiseLoadCompleteCor());
    }

    private IEnumerator RaiseLoadCompleteCor()
    {
        yield return null;
        raiseCoroutine = null;
        RaiseLoadComplete();
    }

    private void RaiseLoadComplete()
    {
        // One at a time, so a handler removed by an earlier one is not run.
        while (loadCompleteHandlers.Count > 0)
        {
            Action handler = loadCompleteHandlers[0];
            loadCompleteHandlers.RemoveAt(0);

            try
            {
                handler();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    private void OnSelectedLocaleChanged(Locale locale)
    {
        Debug.Log($"[LocalizationManager] Language changed: {(locale != null ? locale.Identifier.Code : "none")}");
        ChangeLanguageEvent?.Invoke();
    }
}
