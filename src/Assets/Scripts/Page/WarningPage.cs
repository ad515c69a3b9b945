/*
 * Runs a paged warning screen that must be acknowledged before the player moves on to the
 * CommandPost scene. On start, a coroutine shows each warning page for two seconds and leaves the
 * last one on screen; input is ignored until it finishes. After that, arcade keys or clicks move
 * focus among the Left, Agree and Right buttons and page through the warnings. Every page change
 * goes through BtnObjectSizeChange, which sets the localized text entry, shows or hides the
 * buttons and re-applies focus. Agreeing stores the app version in PlayerPrefs, and
 * ShouldShowWarning compares against it later.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Components;

public class WarningPage : BaseSceneController
{
    /// <summary>
    /// PlayerPrefs key holding the Application.version string the player last agreed to; it is
    /// shared by AgreeBtnClick (writer) and ShouldShowWarning (reader).
    /// </summary>
    private const string WARNING_AGREED_VERSION_KEY = "WarningAgreedVersion";

    /// <summary>
    /// Page-indicator sprites loaded in Awake; the dot at nowImageIndex gets selectedImage and
    /// every other dot gets unselectedImage.
    /// </summary>
    Sprite selectedImage;
    Sprite unselectedImage;

    [SerializeField] LocalizeStringEvent localizedTextEvent;
    [SerializeField] Sprite[] warningImage;
    [SerializeField] Image warningImageInput;
    /// <summary>
    /// Indexed by (int)SELECTTAB, so the order must be Left, Agree, Right; FocusEvent and
    /// BtnObjectSizeChange both rely on it.
    /// </summary>
    [SerializeField] GameObject[] warningBtns;
    [SerializeField] Loading loading;

    /// <summary>
    /// Zero-based page currently shown; it also picks the localization key, so page 0 uses
    /// "Warning_1".
    /// </summary>
    int nowImageIndex;
    /// <summary>
    /// Becomes true only when RotationImage finishes; until then all arcade input and clicks on
    /// Left/Right/Agree are dropped.
    /// </summary>
    bool loadingComplete = false;

    /// <summary>
    /// One indicator dot per page; it must have at least as many entries as warningImage, because
    /// both are indexed by nowImageIndex.
    /// </summary>
    [SerializeField] Image[] selectedImageArray;

    bool isBtnClick = false;

    bool _eventsRegistered = false;
    bool isLoadingComplete;

    #region SELECTTAB
    /// <summary>
    /// Focus starts on Agree, which is visible on every page.
    /// </summary>
    SELECTTAB eSelect = SELECTTAB.Agree;
    enum SELECTTAB
    {
        Left,
        Agree,
        Right,
    }
    #endregion

    void Awake()
    {
        selectedImage = Resources.Load<Sprite>("Image/Warning/Warning_Selected");
        unselectedImage = Resources.Load<Sprite>("Image/Warning/Warning_UnSelected");

        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

        // Called once by hand so the text is bound to "Warning_1" before any locale change fires.
        OnLocaleChanged(LocalizationSettings.SelectedLocale);

    }

    /// <summary>
    /// BtnObjectSizeChange runs here to lay out the first page before the coroutine starts; the
    /// coroutine then redoes the layout for each page.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        BtnObjectSizeChange();
        StartCoroutine(RotationImage());

        isLoadingComplete = ContentsManager.Instance.isLoadingComplete;
    }

    void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged(Locale _)
    {
        // 테이블 참조 설정
        SetLocalizedEntry();

        // 텍스트 강제 리프레시
        localizedTextEvent.RefreshString();
    }

    void SetLocalizedEntry()
    {
        localizedTextEvent.StringReference.TableReference = "Warning";
        localizedTextEvent.StringReference.TableEntryReference = $"Warning_{nowImageIndex + 1}"; // 테이블에서 키를 읽어옴
    }

    /// <summary>
    /// The L/R branches cycle focus only among buttons visible on the current page, and S activates
    /// the focused one. On the middle page R steps forward in enum order (Left→Agree→Right→Left)
    /// and L steps backward.
    /// </summary>
    protected override void Global_PassOnArcadeEvent(string keys)
    {
        if (!loadingComplete)
            return;

        if (keys == "L")
        {
            // The first page has no Left button and the last page has no Right button, so those
            // pages just toggle between two states.
            if (nowImageIndex == 0)
            {
                if(eSelect == SELECTTAB.Right)
                {
                    eSelect = SELECTTAB.Agree;
                }
                else if(eSelect == SELECTTAB.Agree)
                {
                    eSelect = SELECTTAB.Right;
                }
            }
            else if(nowImageIndex == 1)
            {
                if (eSelect == SELECTTAB.Left)
                {
                    eSelect = SELECTTAB.Right;
                }
                else if (eSelect == SELECTTAB.Right)
                {
                    eSelect = SELECTTAB.Agree;
                }
                else if (eSelect == SELECTTAB.Agree)
                {
                    eSelect = SELECTTAB.Left;
                }
            }
            else if(nowImageIndex==2)
            {
                if (eSelect == SELECTTAB.Agree)
                {
                    eSelect = SELECTTAB.Left;
                }
                else if (eSelect == SELECTTAB.Left)
                {
                    eSelect = SELECTTAB.Agree;
                }
            }

            FocusEvent();

            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
        }
        else if (keys == "R")
        {
            // Mirrors the L branch. On two-button pages both keys toggle, so only the middle page
            // differs by direction.
            if (nowImageIndex == 0)
            {
                if(eSelect == SELECTTAB.Right)
                {
                    eSelect = SELECTTAB.Agree;
                }
                else if(eSelect == SELECTTAB.Agree)
                {
                    eSelect = SELECTTAB.Right;
                }
            }
            else if (nowImageIndex == 1)
            {
                if (eSelect == SELECTTAB.Left)
                {
                    eSelect = SELECTTAB.Agree;
                }
                else if (eSelect == SELECTTAB.Agree)
                {
                    eSelect = SELECTTAB.Right;
                }
                else if (eSelect == SELECTTAB.Right)
                {
                    eSelect = SELECTTAB.Left;
                }
            }
            else if(nowImageIndex==2)
            {
                if(eSelect==SELECTTAB.Agree)
                {
                    eSelect = SELECTTAB.Left;
                }
                else if(eSelect==SELECTTAB.Left)
                {
                    eSelect = SELECTTAB.Agree;
                }
            }

            FocusEvent();

            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
        }
        else if (keys == "S" && loadingComplete)
        {
            // Left and Right are only reachable when that neighbouring page exists, which keeps
            // MoveLeftImage and MoveRightImage inside the array.
            switch(eSelect)
            {
                case SELECTTAB.Left:
                    MoveLeftImage();
                    break;
                case SELECTTAB.Right:
                    MoveRightImage();
                    break;
                case SELECTTAB.Agree:
                    AgreeBtnClick();
                    break;
            }
        }
    }

    // 여기서 버튼에 들어가있는 이벤트 시스템을 변경
    protected override void Global_PassOnClickEvent(GameObject obj)
    {
        // Buttons are matched by a substring of their GameObject name, checked in this order, so a
        // name containing both "Left" and "Agree" counts as Left. Clicks on unrecognized objects
        // play the miss sound even before loading completes.
        if (null != obj)
        {
            if (obj.name.Contains("Left"))
            {
                if (!loadingComplete)
                    return;

                eSelect = SELECTTAB.Left;
                FocusEvent();

                MoveLeftImage();

                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
            }
            else if (obj.name.Contains("Right"))
            {
                if (!loadingComplete)
                    return;

                eSelect = SELECTTAB.Right;
                FocusEvent();

                MoveRightImage();

                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);
            }
            else if (obj.name.Contains("Agree"))
            {
                if (!loadingComplete)
                    return;

                eSelect = SELECTTAB.Agree;
                AgreeBtnClick();

                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            }
            else
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MissSound);
            }
        }
    }

    /// <summary>
    /// With three pages the sequence is show 0, wait 2s, show 1, wait 2s, show 2 with no wait,
    /// giving about four seconds in total.
    /// </summary>
    IEnumerator RotationImage()
    {
        nowImageIndex = 0;

        while (nowImageIndex < warningImage.Length)
        {
            for (int i = 0; i < selectedImageArray.Length; i++)
            {
                selectedImageArray[i].sprite = unselectedImage;
            }

            selectedImageArray[nowImageIndex].sprite = selectedImage;
            warningImageInput.sprite = warningImage[nowImageIndex];

            BtnObjectSizeChange();

            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.NextSound);

            if (nowImageIndex != warningImage.Length - 1)
            {
                yield return new WaitForSeconds(2f);
            }
            nowImageIndex++;
        }
        // The loop exits with the index one past the end, so it is stepped back to the last page,
        // where the user then starts.
        nowImageIndex--;
        loadingComplete = true;
    }

    /// <summary>
    /// Expects nowImageIndex &gt; 0. Landing on the first page hides Left, so focus is moved to
    /// Agree.
    /// </summary>
    void MoveLeftImage()
    {
        nowImageIndex--;

        if(nowImageIndex==0)
        {
            eSelect = SELECTTAB.Agree;
            FocusEvent();
        }

        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

        for (int i = 0; i < selectedImageArray.Length; i++)
        {
            selectedImageArray[i].sprite = unselectedImage;
        }

        BtnObjectSizeChange();

        selectedImageArray[nowImageIndex].sprite = selectedImage;
        warningImageInput.sprite = warningImage[nowImageIndex];
    }

    /// <summary>
    /// The hardcoded 2 is the last page for a three-image set. Right is hidden there, so focus
    /// moves to Agree.
    /// </summary>
    void MoveRightImage()
    {
        nowImageIndex++;
        if (nowImageIndex == 2)
        {
            eSelect = SELECTTAB.Agree;
            FocusEvent();
        }

        for (int i = 0; i < selectedImageArray.Length; i++)
        {
            selectedImageArray[i].sprite = unselectedImage;
        }

        BtnObjectSizeChange();

        selectedImageArray[nowImageIndex].sprite = selectedImage;
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
        warningImageInput.sprite = warningImage[nowImageIndex];
    }
    /// <summary>
    /// PlayerPrefs.Save flushes the value at once, so the agreement persists even if the app quits
    /// right after the scene change.
    /// </summary>
    void AgreeBtnClick()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

        // 확인 버튼을 눌렀을 때 현재 버전 저장
        PlayerPrefs.SetString(WARNING_AGREED_VERSION_KEY, Application.version);
        PlayerPrefs.Save();
        Debug.Log($"[WarningPage] Warning agreed for version: {Application.version}");

        // CommandPost로 이동
        LoadScene("CommandPost");
    }

    // 저장된 버전과 현재 버전을 비교하여 WarningPage를 보여줄지 결정
    public static bool ShouldShowWarning()
    {
        string savedVersion = PlayerPrefs.GetString(WARNING_AGREED_VERSION_KEY, "");
        string currentVersion = Application.version;

        // Any difference in the version string, including a downgrade, counts as changed. For
        // example, saved "1.0.2" against current "1.0.3" returns true.
        if (string.IsNullOrEmpty(savedVersion))
        {
            Debug.Log("[WarningPage] No agreed version, show warning");
            return true; // 처음 실행
        }

        if (savedVersion != currentVersion)
        {
            Debug.Log($"[WarningPage] Version changed: {savedVersion} -> {currentVersion}, show warning");
            return true; // 버전이 바뀜
        }

        Debug.Log($"[WarningPage] Already agreed for version: {currentVersion}");
        return false; // 이미 같은 버전에서 동의함
    }

    /// <summary>
    /// The Agree button (warningBtns[1]) is 860 wide from x=20 when Left is hidden, and 680 wide
    /// from x=200 when Left is shown beside it. The last page resets only the width and keeps the
    /// anchors and position from the previous layout.
    /// </summary>
    void BtnObjectSizeChange()
    {
        RectTransform rect = warningBtns[1].GetComponent<RectTransform>();

        // Page 1 maps to "Warning_2".
        UpdateLocalizedText("Warning", "Warning_" + (nowImageIndex + 1).ToString());

        if(nowImageIndex==0)
        {
            warningBtns[0].SetActive(false);
            warningBtns[2].SetActive(true);

            rect.sizeDelta = new Vector2(860, 200);
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = new Vector2(20, -1700);
        }
        else if(nowImageIndex==1)
        {
            warningBtns[0].SetActive(true);
            warningBtns[2].SetActive(true);

            rect.sizeDelta = new Vector2(680, 200);
            rect.anchorMin = new Vector2(0, 1);
            rect.anchorMax = new Vector2(0, 1);
            rect.pivot = new Vector2(0, 1);
            rect.anchoredPosition = new Vector2(200, -1700);
        }
        else if(nowImageIndex==2)
        {
            rect.sizeDelta = new Vector2(860, 200);
            warningBtns[0].SetActive(true);
            warningBtns[2].SetActive(false);
        }

        // Visibility has just changed, so the focus highlight is re-applied to the current
        // eSelect.
        FocusEvent();
    }

    /// <summary>
    /// Null-guarded, unlike SetLocalizedEntry, so this is a no-op if no LocalizeStringEvent is
    /// assigned.
    /// </summary>
    void UpdateLocalizedText(string tableName, string entryName)
    {
        if (localizedTextEvent != null)
        {
            localizedTextEvent.StringReference.TableReference = tableName;
            localizedTextEvent.StringReference.TableEntryReference = entryName;
        }
    }

    /// <summary>
    /// Every button leaves focus first, so exactly one button ends up highlighted: the one at the
    /// int value of eSelect.
    /// </summary>
    void FocusEvent()
    {
        for(int i = 0; i < warningBtns.Length; i++)
        {
            warningBtns[i].GetComponent<ButtonEvent>().OnFocusExit();
        }
        int FocusNum = (int)eSelect;

        warningBtns[FocusNum].GetComponent<ButtonEvent>().OnFocusEnter();
    }

    /// <summary>
    /// The overlay is activated before it is started; StopLoading reverses this, stopping first and
    /// then hiding.
    /// </summary>
    public void StartLoading()
    {
        loading.gameObject.SetActive(true);
        loading.StartLoading();
    }

    public void StopLoading()
    {
        loading.StopLoading();
        loading.gameObject.SetActive(false);
    }
}
