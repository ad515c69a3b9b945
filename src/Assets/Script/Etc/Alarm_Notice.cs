/*
 * Shows one of a fixed set of alert popups on top of the shared fade and localization behaviour of
 * BaseNotice. A caller picks the alert with AlarmCodeInput, which looks up the text key, button
 * layout and starting arcade focus for that code and applies them. Later clicks and arcade keys
 * are routed to an OK or close action whose effect again depends on the stored code. Most codes
 * only close the popup, while a few trigger a reset, coupon use, content deletion, the updater or
 * a follow-up alert. Both input entry points ignore everything once a fade-out has begun.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 일반 알림 팝업 (BaseNotice 기반)
/// </summary>
public class Alarm_Notice : BaseNotice
{
    #region Fields

    [Header("알림 전용 설정")]
    [SerializeField] private GameObject bigCloseObject;
    [SerializeField] private GameObject twoBtnObject;
    /// <summary>
    /// Optional references; when left unassigned, HandleSettingReset and HandleAskDelete look them
    /// up in the scene with FindObjectOfType on first use.
    /// </summary>
    [SerializeField] private SettingPage settingPage;
    [SerializeField] private ContentsDetails contentsDetails;
    /// <summary>
    /// Focus highlights for the three buttons; AllFocusOff clears all three before one is entered
    /// again, so at most one shows focus after each change.
    /// </summary>
    [SerializeField] private ButtonEvent bigCloseFocus;
    [SerializeField] private ButtonEvent smallBtnFocus;
    [SerializeField] private ButtonEvent okBtnFocus;

    [Header("APK 설치 설정")]
    [SerializeField] private string launcherUpdaterResourcePath = "AndroidUpdater/LAUNCHER_UPDATER_1.1";
    private string extractedApkPath;

    /// <summary>표시할 알림 종류</summary>
    public enum AlarmCode
    {
        NeedRegistration,
        NeedInternet,
        SettingReset,
        FactoryReset,
        NeedInstallFactoryReset,
        UtilInstall,
        ContentsInstall,
        NoUpdateItems,
        LauncherUpdate,
        UpdateError,
        NeedSoftwareUpdate,
        UseCoupon,
        CouponNotice,
        OfflineContentRunFail,
        OfflineRegiPromotion,
        OfflineInternetPromotion,
        OnlineRegiPromotion,
        AskDelete,
        BetaEnded,
        Prepare
    }

    /// <summary>
    /// The alert currently shown; it is set only by AlarmCodeInput and read by the OK and close
    /// actions, so the same button does different things per alert.
    /// </summary>
    private AlarmCode alarmCode;

    /// <summary>아케이드 버튼 모드</summary>
    private enum Arcade { None, Ok, SmallClose }
    /// <summary>
    /// Which of the two buttons the arcade cursor is on; None means the single big close button,
    /// where left and right input does nothing.
    /// </summary>
    private Arcade arcade;

    /// <summary>알림별 UI 설정 데이터</summary>
    private struct AlarmConfig
    {
        public Arcade arcadeMode;
        public string localizationKey;
        public bool showBigClose;
        public bool showTwoBtn;

        public AlarmConfig(Arcade arcade, string key, bool bigClose, bool twoBtn)
        {
            arcadeMode = arcade;
            localizationKey = key;
            showBigClose = bigClose;
            showTwoBtn = twoBtn;
        }
    }

    #endregion

    #region BaseNotice Implementation

    /// <summary>
    /// Clicks are matched by a substring of the clicked object's name, so both "Notice Close Small"
    /// and "Notice Close Big" reach the close action; objects whose names match neither are
    /// ignored.
    /// </summary>
    public override void OnClickEvent(GameObject targetObj)
    {
        if (_isClosing) return;
        if (targetObj == null) return;

        // 닫기 버튼 (Notice Close Small / Notice Close Big)
        if (targetObj.name.Contains("Notice Close"))
        {
            ExecuteCloseAction();
            return;
        }

        // OK 버튼
        if (targetObj.name.Contains("Notice Ok"))
        {
            ExecuteOkAction();
            return;
        }
    }

    /// <summary>
    /// keys is checked by substring, and left or right wins over select: a keys string containing
    /// both L and S only moves the cursor. Input is accepted during the fade-in, since only the
    /// closing flag is checked.
    /// </summary>
    public override void OnArcadePush(string keys)
    {
        if (_isClosing) return;

        // 좌우 입력: Ok와 SmallClose 토글
        if (keys.Contains("L") || keys.Contains("R"))
        {
            HandleLeftRightInput();
            return;
        }

        // 선택 입력
        if (keys.Contains("S"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            HandleSelectInput();
        }
    }

    /// <summary>
    /// Both directions do the same toggle, e.g. Ok with either L or R moves to SmallClose and back;
    /// in None mode neither branch runs.
    /// </summary>
    private void HandleLeftRightInput()
    {
        if (arcade == Arcade.Ok)
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            arcade = Arcade.SmallClose;
            AllFocusOff();
            smallBtnFocus.OnFocusEnter();
        }
        else if (arcade == Arcade.SmallClose)
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            arcade = Arcade.Ok;
            AllFocusOff();
            okBtnFocus.OnFocusEnter();
        }
    }

    /// <summary>
    /// Select in None mode acts like pressing the big close button, which for LauncherUpdate starts
    /// the updater instead of closing.
    /// </summary>
    private void HandleSelectInput()
    {
        if (arcade == Arcade.Ok)
            ExecuteOkAction();
        else if (arcade == Arcade.SmallClose)
            ExecuteCloseAction();
        else
            ExecuteCloseAction(); // BigClose 또는 None
    }

    /// <summary>
    /// Only the four confirmation alerts, the ones configured with two buttons, have an OK action
    /// of their own; any other code just closes.
    /// </summary>
    private void ExecuteOkAction()
    {
        switch (alarmCode)
        {
            case AlarmCode.FactoryReset:
                HandleFactoryReset();
                break;
            case AlarmCode.SettingReset:
                HandleSettingReset();
                break;
            case AlarmCode.UseCoupon:
                HandleUseCoupon();
                break;
            case AlarmCode.AskDelete:
                HandleAskDelete();
                break;
            default:
                NoticeClose();
                break;
        }
    }

    /// <summary>
    /// For LauncherUpdate the big button is labelled OK and runs the updater; for UseCoupon the
    /// close button opens the purchase notice without calling this popup's NoticeClose; for
    /// CouponNotice the flag written after closing is the one HandleNeedSoftwareUpdateClose reads
    /// before offering this notice.
    /// </summary>
    private void ExecuteCloseAction()
    {
        switch (alarmCode)
        {
            case AlarmCode.LauncherUpdate:
                ContentsManager.Instance.UpdaterRun();
                break;
            case AlarmCode.UseCoupon:
                ContentsDetails.Instance.OpenBuyNotice();
                break;
            case AlarmCode.CouponNotice:
                NoticeClose();
                ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.CouponNotice, true);
                break;
            case AlarmCode.NeedSoftwareUpdate:
                HandleNeedSoftwareUpdateClose();
                break;
            default:
                NoticeClose();
                break;
        }
    }

    #endregion

    #region Action Handlers

    /// <summary>
    /// The install state is stored as text and parsed; bool.Parse accepts only "True" or "False" in
    /// any letter case and throws otherwise. When the utility is missing, the same open popup is
    /// switched to the NeedInstallFactoryReset alert instead of closing.
    /// </summary>
    private void HandleFactoryReset()
    {
        bool isInstalled = bool.Parse(UtilManager.Instance.getUtilInfo["FactoryReset"]["install"].ToString());

        if (isInstalled)
        {
            LogManager.WriteLog("Setting Factory Reset Start");
            ContentsManager.Instance.FactoryReset();
        }
        else
        {
            LogManager.WriteLog("Setting Factory Reset Not Install");
            AlarmCodeInput(AlarmCode.NeedInstallFactoryReset);
        }
    }

    /// <summary>
    /// The scene lookup runs only while the field is still null; the reset runs before the fade-out
    /// starts.
    /// </summary>
    private void HandleSettingReset()
    {
        if (settingPage == null)
            settingPage = FindObjectOfType<SettingPage>();

        settingPage.SettingReset();
        NoticeClose();
    }

    private void HandleUseCoupon()
    {
        ContentsDetails.Instance.UseCoupon();
        NoticeClose();
    }

    private void HandleAskDelete()
    {
        if (contentsDetails == null)
            contentsDetails = FindObjectOfType<ContentsDetails>();

        contentsDetails.DeleteContent();
        NoticeClose();
    }

    /// <summary>
    /// Closes first, then may open a coupon reminder through NoticePanel, only when the stored
    /// CouponNotice flag is empty or reads false in any letter case and at least one coupon exists.
    /// For example a count of 2 with an unset flag opens the reminder, while a count of 0 never
    /// does.
    /// </summary>
    private void HandleNeedSoftwareUpdateClose()
    {
        NoticeClose();

        string useMent = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.CouponNotice);

        if ((string.IsNullOrEmpty(useMent) ||
             useMent.Equals("False", StringComparison.OrdinalIgnoreCase) ||
             useMent.Equals("false", StringComparison.OrdinalIgnoreCase)) &&
            Global.Instance.couponCount > 0)
        {
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(AlarmCode.CouponNotice);
        }
    }

    #endregion

    #region Alarm Code Input

    /// <summary>
    /// Entry point for showing an alert. Calling it again on an open popup, as HandleFactoryReset
    /// does, swaps text, buttons and focus without starting a new fade.
    /// </summary>
    public void AlarmCodeInput(AlarmCode alarmCode)
    {
        this.alarmCode = alarmCode;

        AlarmConfig config = GetAlarmConfig(alarmCode);
        arcade = config.arcadeMode;

        // 텍스트 설정
        infoTextEvent.StringReference.TableEntryReference = config.localizationKey;
        // Refreshing here produces the text for the new key, so the size adjustment started at the
        // end of this method measures that text.
        infoTextEvent.RefreshString();

        // UI 표시 설정
        bigCloseObject.SetActive(config.showBigClose);
        twoBtnObject.SetActive(config.showTwoBtn);

        // BigClose 버튼 텍스트 조정
        var bigCloseText = bigCloseObject.GetComponentInChildren<UnityEngine.Localization.Components.LocalizeStringEvent>();
        // The label lookup may find nothing, so it is null-checked; LauncherUpdate labels the
        // single button OK because its close action starts the updater.
        if (bigCloseText != null)
        {
            bigCloseText.StringReference.TableEntryReference =
                (alarmCode == AlarmCode.LauncherUpdate) ? "ok_key" : "Close_key";
        }

        // 포커스 초기화
        AllFocusOff();
        // Initial focus follows the layout: OK for two-button alerts, matching arcade = Ok set
        // above, otherwise the big close button.
        if (config.showTwoBtn)
            okBtnFocus.OnFocusEnter();
        else
            bigCloseFocus.OnFocusEnter();

        StartCoroutine(AdjustSizeNextFrame());
    }

    /// <summary>
    /// Every declared AlarmCode has a case, so the default only catches integers cast to the enum
    /// outside its members; those get a big close button and an empty text key.
    /// </summary>
    private AlarmConfig GetAlarmConfig(AlarmCode code)
    {
        switch (code)
        {
            // BigClose만 사용
            case AlarmCode.NeedRegistration:
                return new AlarmConfig(Arcade.None, "Alarm_NeedRegi_key", true, false);
            case AlarmCode.NeedInternet:
                return new AlarmConfig(Arcade.None, "Alarm_NeedInternet_key", true, false);
            case AlarmCode.NeedInstallFactoryReset:
                return new AlarmConfig(Arcade.None, "Alarm_NeedInstallFactoryReset_key", true, false);
            case AlarmCode.UtilInstall:
                return new AlarmConfig(Arcade.None, "Alarm_UtilInstall_key", true, false);
            case AlarmCode.ContentsInstall:
                return new AlarmConfig(Arcade.None, "Alarm_ContentsInstall_key", true, false);
            case AlarmCode.NoUpdateItems:
                return new AlarmConfig(Arcade.None, "Alarm_NoUpdateItems_key", true, false);
            case AlarmCode.LauncherUpdate:
                return new AlarmConfig(Arcade.None, "Alarm_LauncherUpdate_key", true, false);
            case AlarmCode.UpdateError:
                return new AlarmConfig(Arcade.None, "Alarm_UpdateError_key", true, false);
            case AlarmCode.NeedSoftwareUpdate:
                return new AlarmConfig(Arcade.None, "Alarm_SoftwareUpdateDetect_key", true, false);
            case AlarmCode.CouponNotice:
                return new AlarmConfig(Arcade.None, "Coupon_key", true, false);
            case AlarmCode.OfflineContentRunFail:
                return new AlarmConfig(Arcade.None, "OfflineContentRunFail_key", true, false);
            case AlarmCode.OfflineRegiPromotion:
                return new AlarmConfig(Arcade.None, "OfflineRegiPromotion_key", true, false);
            case AlarmCode.OfflineInternetPromotion:
                return new AlarmConfig(Arcade.None, "OfflineInternetPromotion_key", true, false);
            case AlarmCode.OnlineRegiPromotion:
                return new AlarmConfig(Arcade.None, "RegiPromotion_Key", true, false);
            case AlarmCode.BetaEnded:
                return new AlarmConfig(Arcade.None, "Alarm_BetaEnded_key", true, false);
            case AlarmCode.Prepare:
                return new AlarmConfig(Arcade.None, "Alarm_Prepare_key", true, false);

            // TwoBtn 사용
            case AlarmCode.FactoryReset:
                return new AlarmConfig(Arcade.Ok, "Alarm_FactoryReset_key", false, true);
            case AlarmCode.SettingReset:
                return new AlarmConfig(Arcade.Ok, "Alarm_SettingReset_key", false, true);
            case AlarmCode.UseCoupon:
                return new AlarmConfig(Arcade.Ok, "Alarm_UseCoupon_key", false, true);
            case AlarmCode.AskDelete:
                return new AlarmConfig(Arcade.Ok, "Alarm_AskDelete_key", false, true);

            default:
                return new AlarmConfig(Arcade.None, "", true, false);
        }
    }

    #endregion

    #region Focus Handling

    /// <summary>
    /// Exits focus on all three buttons, including any whose parent object is currently hidden.
    /// </summary>
    private void AllFocusOff()
    {
        okBtnFocus.OnFocusExit();
        smallBtnFocus.OnFocusExit();
        bigCloseFocus.OnFocusExit();
    }

    private void HandleFocusEntered(ButtonEvent focusedButton)
    {
        if (_isClosing) return;

        AllFocusOff();

        if (!gameObject.activeSelf) return;

        bigCloseFocus.OnFocusExit();
        smallBtnFocus.OnFocusExit();
        okBtnFocus.OnFocusExit();
    }

    #endregion
}
