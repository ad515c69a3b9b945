/*
 * Drives a language choice screen with three radio-style options and a Next button, which can be
 * used with pointer clicks, hover focus and arcade up, down and select keys. _arcadeState indexes
 * buttonEvents to place focus, while _selectedLanguage holds the locale code. Each language
 * handler sets both values and then redraws the radio sprites and the focus. Picking a language
 * switches the active Unity Localization locale at once as a preview. Next stores the code in the
 * ATS config and loads the Warning scene once the localization manager reports its load complete.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Language selection page supporting keyboard, mouse, and arcade button controls.
/// Uses BaseSceneController for unified input handling.
/// </summary>
public class LanguagePage : BaseSceneController
{
    [Header("Radio Button Images")]
    [SerializeField] Image RadioKorObj;
    [SerializeField] Image RadioEngObj;
    [SerializeField] Image RadioChinese_Traditional;

    [Header("Focus Objects")]
    [SerializeField] ButtonEvent[] buttonEvents;

    private Sprite _selectImg;
    private Sprite _unselectImg;
    private bool _isProgrammatic;
    /// <summary>
    /// Holds a locale code ("en", "ko" or "zh-Hant") that must match a LocaleIdentifier code; it
    /// also decides which radio image gets the select sprite.
    /// </summary>
    private string _selectedLanguage = "en"; // Track selected language

    /// <summary>
    /// The values double as indexes into buttonEvents, so the inspector array must list English,
    /// Korean, Traditional Chinese and Next in this order.
    /// </summary>
    private enum Arcade { English = 0, Korean = 1, ChineseTraditional = 2, Next = 3 }
    /// <summary>
    /// It is never assigned at declaration, so it starts as English (0).
    /// </summary>
    private Arcade _arcadeState;

    #region Unity Lifecycle

    /// <summary>
    /// Runs the base setup first, then loads both radio sprites before UpdateRadioButtons needs
    /// them.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        transform.position = Vector2.zero;

        _selectImg = Resources.Load<Sprite>("Image/Icon/RadioButton/RadioButtonSelect");
        _unselectImg = Resources.Load<Sprite>("Image/Icon/RadioButton/RadioButtonUnselect");

        // Subscribe to focus events for mouse/keyboard sync
        foreach (var btn in buttonEvents)
        {
            btn.OnFocusEntered += HandleFocusEntered;
        }

        // Read ATS to determine if language was already selected
        var atsLanguage = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
        // Timezone detection runs only when no language is stored. When a value is stored, the
        // field defaults ("en", English) are kept as they are.
        if (string.IsNullOrEmpty(atsLanguage) || atsLanguage == "Not Select")
        {
            // No language selected yet - use timezone-based detection
            string timezoneLanguage = TimeSyncManager.Instance != null ? TimeSyncManager.Instance.GetLanguageFromTimezone() : null;
            
            // A null or unrecognised timezone result falls to the default branch and gives
            // English.
            switch (timezoneLanguage)
            {
                case "ko":
                    _selectedLanguage = "ko";
                    _arcadeState = Arcade.Korean;
                    break;
                case "zh-Hant":
                    _selectedLanguage = "zh-Hant";
                    _arcadeState = Arcade.ChineseTraditional;
                    break;
                case "en":
                default:
                    _selectedLanguage = "en";
                    _arcadeState = Arcade.English;
                    break;
            }
        }

        // The first focus is set directly, without clearing the other buttons first.
        buttonEvents[(int)_arcadeState].OnFocusEnter();
        UpdateRadioButtons();
    }

    #endregion

    #region BaseSceneController Overrides

    protected override void PostAwake()
    {
    }

    /// <summary>
    /// Matches on a substring of the clicked object's name, tested in order, so the first match
    /// wins; an object that matches none is ignored.
    /// </summary>
    protected override void Global_PassOnClickEvent(GameObject targetObj)
    {
        if (targetObj == null) return;

        if (targetObj.name.Contains("EngText"))
        {
            EnglishClick();
            return;
        }

        if (targetObj.name.Contains("KorText"))
        {
            KoreanClick();
            return;
        }

        if (targetObj.name.Contains("Chinese"))
        {
            ChineseTraditionalClick();
            return;
        }

        if (targetObj.name.Contains("Next"))
        {
            NextClick();
            return;
        }
    }

    /// <summary>
    /// Keys are compared by exact equality, so only the single strings U, D or S do anything.
    /// </summary>
    protected override void Global_PassOnArcadeEvent(string keys)
    {
        if (keys == "U")
        {
            arrowNavigate(-1);
        }
        else if (keys == "D")
        {
            arrowNavigate(+1);
        }
        else if (keys == "S")
        {
            ButtonSelect();
        }
    }

    #endregion

    #region Input Handlers

    /// <summary>
    /// Moves focus with wraparound over all four states and leaves the chosen language unchanged.
    /// Example: from English (index 0) with dir -1, (0 - 1 + 4) % 4 = 3 gives Next; from Next with
    /// +1, (3 + 1 + 4) % 4 = 0 gives English.
    /// </summary>
    private void arrowNavigate(int dir)
    {
        var values = (Arcade[])System.Enum.GetValues(typeof(Arcade));
        int idx = System.Array.IndexOf(values, _arcadeState);
        idx = (idx + dir + values.Length) % values.Length;
        _arcadeState = values[idx];
        UpdateFocus();
    }

    /// <summary>
    /// Selecting Next commits the choice; selecting a language only previews it.
    /// </summary>
    private void ButtonSelect()
    {
        switch (_arcadeState)
        {
            case Arcade.English: EnglishClick(); break;
            case Arcade.Korean: KoreanClick(); break;
            case Arcade.ChineseTraditional: ChineseTraditionalClick(); break;
            case Arcade.Next: NextClick(); break;
        }
    }

    #endregion

    #region Click Handlers

    private void EnglishClick()
    {
        _selectedLanguage = "en";
        _arcadeState = Arcade.English;

        UpdateRadioButtons();
        UpdateFocus();
    }

    private void KoreanClick()
    {
        _selectedLanguage = "ko";
        _arcadeState = Arcade.Korean;

        UpdateRadioButtons();
        UpdateFocus();
    }

    private void ChineseTraditionalClick()
    {
        _selectedLanguage = "zh-Hant";
        _arcadeState = Arcade.ChineseTraditional;

        UpdateRadioButtons();
        UpdateFocus();
    }

    /// <summary>
    /// Resets all three images to the unselect sprite, then marks only the one matching
    /// _selectedLanguage, and skips any null image slot. It also switches the active locale so the
    /// page text changes at once; if no available locale has that code, the current locale stays.
    /// </summary>
    private void UpdateRadioButtons()
    {
        // 모든 언어 이미지 unselect
        if (RadioEngObj != null)
            RadioEngObj.sprite = _unselectImg;
        if (RadioKorObj != null)
            RadioKorObj.sprite = _unselectImg;
        if (RadioChinese_Traditional != null)
            RadioChinese_Traditional.sprite = _unselectImg;

        // 선택된 언어별 이미지 select
        switch (_selectedLanguage)
        {
            case "en":
                if (RadioEngObj != null)
                    RadioEngObj.sprite = _selectImg;
                break;
            case "ko":
                if (RadioKorObj != null)
                    RadioKorObj.sprite = _selectImg;
                break;
            case "zh-Hant":
                if (RadioChinese_Traditional != null)
                    RadioChinese_Traditional.sprite = _selectImg;
                break;
        }

        var locale = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales
            .GetLocale(new UnityEngine.Localization.LocaleIdentifier(_selectedLanguage));

        if (locale != null)
            UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = locale;
    }

    /// <summary>
    /// Saves the choice, then hands the locale set and the scene change to a handler on
    /// LoadCompleteEvent, so the page stays until that event fires. Each call adds one more
    /// handler.
    /// </summary>
    private void NextClick()
    {
        ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.SelectLanguage, _selectedLanguage);

        LocalizationManager.Instance.LoadCompleteEvent += () =>
        {
            var locale = UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales
                .GetLocale(new UnityEngine.Localization.LocaleIdentifier(_selectedLanguage));

            if (locale != null)
                UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = locale;

            LoadScene("Warning");
        };
    }

    #endregion

    #region Focus Management

    /// <summary>
    /// Updates visual focus to match current _arcadeState
    /// </summary>
    private void UpdateFocus()
    {
        // While this flag is set, HandleFocusEntered ignores any focus events raised by the focus
        // changes made here, so it does not call back into UpdateFocus.
        _isProgrammatic = true;
        foreach (var btn in buttonEvents)
            btn.OnFocusExit();

        buttonEvents[(int)_arcadeState].OnFocusEnter();
        _isProgrammatic = false;
    }

    /// <summary>
    /// Called when any button receives focus - syncs _arcadeState for mouse hover
    /// </summary>
    private void HandleFocusEntered(ButtonEvent focusedButton)
    {
        if (_isProgrammatic) return;

        // A button that is not in buttonEvents gives -1 and is ignored. Otherwise its array
        // position becomes the state, which relies on the enum order.
        int index = System.Array.IndexOf(buttonEvents, focusedButton);
        if (index >= 0)
        {
            _arcadeState = (Arcade)index;
            UpdateFocus();
        }
    }

    #endregion
}
