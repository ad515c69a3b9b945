/*
 * Runs a settings screen that takes both mouse clicks and arcade-style key codes (L, R, U, D, S).
 * One SELECTTAB value, arcadeSelect, records which row has focus. Keys walk it through a fixed
 * up/down chain, clicks and focus events set it directly, and ButtonFocus highlights the matching
 * button. Volume, shot-point size and language edits go into SettingManager.setting and are saved
 * at once, with SetVolume and SetShotPointSize snapping values to allowed steps and moving the UI
 * markers. While the page is enabled, Update polls a server for product registration, and wrapper
 * coroutines with busy flags keep the product, account-info and update checks from overlapping.
 * Input goes first to any open overlay (update display, account info, notice, shutdown, loading)
 * and only then to the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.Android;
using UnityEngine.Localization.Tables;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Components;

#region SettingPage
/// <summary>
/// Component behind the settings page, kept as a static singleton so other code can reach it
/// through Instance.
/// </summary>
public class SettingPage : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. The first instance wins, and any later instance destroys its own
    /// GameObject.
    /// </summary>
    public static SettingPage Instance;

    #region Enum

    // Language Select
    public enum Language
    { English, Korean, Chinese_Traditional }

    // Tab Select
    private enum SELECTTAB
    {
        /// <summary>
        /// Order matches the rows on screen from top to bottom. None is only tested in
        /// ProductRegiCheck, where it is replaced with Registration or AccountInfo.
        /// </summary>
        None, Registration, AccountInfo, NetworkSetup, SoftwareUpdate, DeviceCheck, ShotPoint, SFXVolume, BGMVolume, Language, RestoreSetup, FactoryReset, Back, Shutdown
    }

    // Volume Enum
    private enum VolumeEnum
    {
        SFX, BGM
    }
    #endregion

    #region Value
    [SerializeField]
    private GameObject loadingImg;

    // Collections
    [SerializeField]
    private GameObject commandpostCollection;
    [SerializeField]
    private GameObject settingCollection;
    [SerializeField]
    private GameObject networkSetupCollection;
    [SerializeField]
    private GameObject deviceCheckCollection;

    // Texts
    [SerializeField]
    private TextMeshProUGUI detectionCountText;
    [SerializeField]
    private TextMeshProUGUI programVer;

    [SerializeField]
    private RectTransform shotPointFocusImg;

    [Header("Focus")]
    [SerializeField]
    private List<ButtonEvent> buttonFocus;

    [Header("Button")]
    [SerializeField]
    private GameObject needProductRegiBtn;
    [SerializeField]
    private GameObject unProductRegiBtn;
    [SerializeField]
    private GameObject accountInfoBtn;
    [SerializeField]
    private GameObject networkSetupBtn;
    [SerializeField]
    private GameObject softwareUpdateBtn;
    [SerializeField]
    private GameObject deviceCheckBtn;
    [SerializeField]
    private GameObject shotPointSizeObj;
    [SerializeField]
    private GameObject sfxVolumeObj;
    [SerializeField]
    private GameObject bgmVolumeObj;
    [SerializeField]
    private GameObject languageObj;
    [SerializeField]
    private GameObject restoreSetupBtn;
    [SerializeField]
    private GameObject factoryResetBtn;
    [SerializeField]
    private GameObject backBtn;
    [SerializeField]
    private GameObject shutdownBtn;

    // Internal Values
    Language language = Language.English;

    #region Value Set

    /// <summary>
    /// Static, so it is shared across instances. RegiClick sets it to true and a "Success" reply in
    /// ProductCheckSuccess sets it back to false.
    /// </summary>
    public static bool registrationCheckRoop = false;

    /// <summary>
    /// Focus starts on Registration. ProductRegiCheck moves it to AccountInfo when a user ID is
    /// stored.
    /// </summary>
    private SELECTTAB arcadeSelect = SELECTTAB.Registration;

    private bool bootingInit = false;
    /// <summary>
    /// Seconds gathered in Update since the last registration poll. It is reset to 0 each time a
    /// poll starts.
    /// </summary>
    private float timer = 0;
    #endregion
    #endregion

    #region Private Value
    // Vector Value
    private Vector3 volumeMoveValue = new Vector3(45, 0, 0);
    /// <summary>
    /// The volume marker x position is -33 plus 45 per step. Step 0 gives -33, step 3 gives -33 +
    /// 135 = 102, and step 10 gives 417.
    /// </summary>
    private Vector3 volumeFirstValue = new Vector3(-33, 0, 0);

    // Volume Image
    [SerializeField]
    private RectTransform sfxVolumeRectTransform;
    [SerializeField]
    private TextMeshProUGUI sfxVolumeObjectText;
    [SerializeField]
    private RectTransform bgmVolumeRectTransform;
    [SerializeField]
    private TextMeshProUGUI bgmVolumeObjectText;

    /// <summary>
    /// Both sprites are loaded from Resources in Awake. Resources.Load returns null if the asset
    /// path is missing.
    /// </summary>
    private Sprite volumeFocusImage;
    private Sprite volumeDefaultImage;
    /// <summary>
    /// Records which button opened a notice or the device-check view.
    /// </summary>
    private GameObject lastObject;

    private bool localLoadComplete = false;

    [SerializeField]
    private GameObject focus;
    [SerializeField]
    private DataDisplay dataDisplay;
    [SerializeField]
    private GameObject updateBackground;
    [SerializeField]
    private ContentsUpdateDisplay contentsUpdateDisplay;
    [SerializeField]
    private ShutdownPanel shutdownPanel;

    /// <summary>
    /// Null until the first server reply sets the baseline. After that it holds the last
    /// registration result that counted as a change.
    /// </summary>
    private bool? lastRegistrationStatus;
    #endregion
    #region Initializing
    /// <summary>
    /// Subscribes to the localization events before the singleton check, so a duplicate that is
    /// about to be destroyed also subscribes. OnDestroy removes both handlers.
    /// </summary>
    void Awake()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.LoadCompleteEvent += OnLocalizationLoaded;
            LocalizationManager.Instance.ChangeLanguageEvent += OnLanguageChanged;
        }

        volumeDefaultImage = Resources.Load<Sprite>("Image/SettingUI/Volume Default");
        volumeFocusImage = Resources.Load<Sprite>("Image/SettingUI/Volume Focus");

        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Refreshes every LocalizeStringEvent in localizeEvents with the new language.
    /// FinishLocalization then redraws all values and restores focus.
    /// </summary>
    private void OnLanguageChanged()
    {
        foreach (var localizeEvent in localizeEvents)
        {
            localizeEvent.RefreshString();
        }
        FinishLocalization();
    }

    /// <summary>
    /// Runs once localization data is ready. It refreshes the strings and then does the same page
    /// setup as a language change.
    /// </summary>
    private void OnLocalizationLoaded()
    {
        foreach (var localizeEvent in localizeEvents)
        {
            localizeEvent.RefreshString();
        }

        FinishLocalization();
        localLoadComplete = true;
        loadingImg.SetActive(false);
    }

    /// <summary>
    /// Does the same setup as Init, and then hooks focus events from each ButtonEvent in
    /// buttonFocus. It also hides the loading image.
    /// </summary>
    private void FinishLocalization()
    {
        SetShotPointSize(false);
        SetVolume();
        VersionInput();
        LanguageTextSelect();
        ProductRegiCheck();
        DetectionCountInput();
        ButtonFocus();

        // TryGetComponent searches the entry's own GameObject for a ButtonEvent. Entries without
        // one are skipped silently.
        foreach (var buttonEvent in buttonFocus)
        {
            if (buttonEvent.TryGetComponent(out ButtonEvent targetButtonEvent))
            {
                targetButtonEvent.OnFocusEntered += HandleFocusEntered;
            }
        }

        localLoadComplete = true;
        loadingImg.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the localization handlers added in Awake, but only when the LocalizationManager
    /// still exists.
    /// </summary>
    private void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.LoadCompleteEvent -= OnLocalizationLoaded;
            LocalizationManager.Instance.ChangeLanguageEvent -= OnLanguageChanged;
        }
    }

    /// <summary>
    /// Turns a ButtonEvent focus, such as a mouse hover, into arcadeSelect, so arcade keys carry on
    /// from the last focused row. It runs only while this page's GameObject is active.
    /// </summary>
    private void HandleFocusEntered(ButtonEvent focusedButton)
    {
        if (gameObject.activeSelf)
        {
            // All highlights are cleared before matching. A name that matches none of the branches
            // leaves arcadeSelect unchanged, and no branch ever picks AccountInfo.
            AllFocusOff();

            // 버튼 이름에서 불필요한 문자열 제거
            string buttonName = focusedButton.name.Replace(" (ButtonEvent)", "");

            #region 컨트롤러 focus
            // 버튼 이름에서 특정 문자열 포함 여부 검사
            if (buttonName.Contains("Register Device"))
            {
                arcadeSelect = SELECTTAB.Registration;
            }
            else if (buttonName.Contains("Network Setup Btn"))
            {
                arcadeSelect = SELECTTAB.NetworkSetup;
            }
            else if (buttonName.Contains("Software Update Btn"))
            {
                arcadeSelect = SELECTTAB.SoftwareUpdate;
            }
            else if (buttonName.Contains("Device Check Btn"))
            {
                arcadeSelect = SELECTTAB.DeviceCheck;
            }
            else if (buttonName.Contains("ShotPointSizePanel"))
            {
                arcadeSelect = SELECTTAB.ShotPoint;
            }
            else if (buttonName.Contains("SFX Volume Panel"))
            {
                arcadeSelect = SELECTTAB.SFXVolume;
            }
            else if (buttonName.Contains("BGM Volume Panel"))
            {
                arcadeSelect = SELECTTAB.BGMVolume;
            }
            else if (buttonName.Contains("Language Panel"))
            {
                arcadeSelect = SELECTTAB.Language;
            }
            else if (buttonName.Contains("Restore Setup Btn"))
            {
                arcadeSelect = SELECTTAB.RestoreSetup;
            }
            else if (buttonName.Contains("Factory Reset Btn"))
            {
                arcadeSelect = SELECTTAB.FactoryReset;
            }
            else if (buttonName.Contains("Back Btn"))
            {
                arcadeSelect = SELECTTAB.Back;
            }
            else if (buttonName.Contains("ShutdownBtn"))
            {
                arcadeSelect = SELECTTAB.Shutdown;
            }
            #endregion
        }
    }

    /// <summary>
    /// Handler for Global.DetectionEvent, added in OnEnable and removed in OnDisable. It shows the
    /// count that the event carries.
    /// </summary>
    private void DetectionEvent(int obj)
    {
        DetectionCountInputEvent(obj);
    }

    /// <summary>
    /// Reads the count straight from SerialManager at setup. Later updates come in through
    /// DetectionEvent.
    /// </summary>
    private void DetectionCountInput()
    {
        detectionCountText.text = SerialManager.Instance.detectionCount.ToString();
    }

    private void DetectionCountInputEvent(int count)
    {
        detectionCountText.text = count.ToString();
    }
    #endregion

    #region Mouse
    /// <summary>
    /// Takes names of the form "SFX Key N" or "BGM Key N" and stores N × 10 as the volume. For
    /// example, "SFX Key 7" gives effectVolume 70. SetVolume then moves the marker and saves.
    /// int.Parse throws if what is left after removing the prefix is not an integer, and the SFX
    /// test runs before the BGM test.
    /// </summary>
    public void OnClickEvent(string collider)
    {
        if (collider.Contains("SFX"))
        {
            arcadeSelect = SELECTTAB.SFXVolume;
            ButtonFocus();

            var number = int.Parse(collider.Replace("SFX Key ", "")) * 10;
            SettingManager.setting.effectVolume = number;
            SetVolume();
        }
        else if (collider.Contains("BGM"))
        {
            arcadeSelect = SELECTTAB.BGMVolume;
            ButtonFocus();

            var number = int.Parse(collider.Replace("BGM Key ", "")) * 10;
            SettingManager.setting.bgmVolume = number;
            SetVolume();
        }

        print(collider);
    }
    #endregion

    #region Update


    /// <summary>
    /// Polls registration every 10 s once it has been recorded as "Success", and every 5 s before
    /// that. Update only runs while the component is enabled, so polling stops when the page is
    /// hidden.
    /// </summary>
    private void Update()
    {
        timer += Time.deltaTime;
        float timeValue = Global.Instance.CheckRegistration == "Success" ? 10f : 5f;

        if (timer >= timeValue)
        {
            timer = 0;
            // If a check is still running when the timer fires, the call is skipped and the timer
            // still resets. The next try then comes one full interval later.
            SafeStartProductCheck();
        }
    }
    #endregion

    #region Enable & Disable
    /// <summary>
    /// Attaches the shared cursor and notice panel to the first Canvas found, marks this page as
    /// current in Global, and subscribes to the input, unregister and detection events.
    /// </summary>
    private void OnEnable()
    {
        SerialManager.Instance.DetectionCountCheck();
        CursorEvent.Instance.CursorInput(FindObjectOfType<Canvas>());
        NoticePanel.Instance.NoticeInput(FindObjectOfType<Canvas>());

        Global.Instance.nowPage = gameObject;
        Global.Instance.PassOnClickEvent += Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent += Global_PassOnArcadeEvent;

        NoticePanel.Instance.UnregiEvent += Instance_UnregiEvent;

        Global.Instance.DetectionEvent += DetectionEvent;

        // Clears the busy flags on every activation, so a flag left set from an earlier activation
        // cannot block new requests.
        _isAccountInfoLoading = false;
        _isUpdateChecking = false;
        _isUpdateDisplayOpen = false;

        // Shows the button that fits the current registration state, then highlights the focused
        // row.
        ProductRegiCheck();
        ButtonFocus();
    }

    /// <summary>
    /// Each busy flag is paired with a Coroutine handle. The flags block duplicate starts, and the
    /// handles let a stale coroutine be stopped before a new one begins.
    /// </summary>
    private bool _isProductChecking = false;
    private bool _hasRegistrationBaseline = false;
    private Coroutine _productCheckRoutine;
    private bool _isAccountInfoLoading = false;
    private bool _isUpdateChecking = false;
    private Coroutine _accountInfoCo;
    private Coroutine _updateCheckCo;
    private bool _isUpdateDisplayOpen = false;

    /// <summary>
    /// Stops only the product-check coroutine and clears its flag. It removes the four handlers
    /// that OnEnable added.
    /// </summary>
    private void OnDisable()
    {
        if (_productCheckRoutine != null)
        {
            StopCoroutine(_productCheckRoutine);
            _productCheckRoutine = null;
        }
        _isProductChecking = false;

        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;

        NoticePanel.Instance.UnregiEvent -= Instance_UnregiEvent;

        Global.Instance.DetectionEvent -= DetectionEvent;
    }

    /// <summary>
    /// Does nothing while a check is in flight. Otherwise it stops any old handle and starts a new
    /// wrapped check.
    /// </summary>
    private void SafeStartProductCheck()
    {
        if (_isProductChecking)
        {
            Debug.Log("[SettingPage] ProductCheck already running, skip");
            return;
        }

        if (_productCheckRoutine != null)
        {
            StopCoroutine(_productCheckRoutine);
            _productCheckRoutine = null;
        }

        _productCheckRoutine = StartCoroutine(ProductCheckWrapper());
    }

    /// <summary>
    /// Sets the busy flag around ProductCheck. It has no try/finally, so if the coroutine is
    /// stopped early, the flag is only reset by OnDisable or the next OnEnable path.
    /// </summary>
    private IEnumerator ProductCheckWrapper()
    {
        _isProductChecking = true;
        yield return StartCoroutine(ProductCheck());
        _isProductChecking = false;
        _productCheckRoutine = null;
    }

    /// <summary>
    /// Same guard pattern as the product check, for the account-info request.
    /// </summary>
    private void SafeStartAccountInfo()
    {
        if (_isAccountInfoLoading)
        {
            Debug.Log("[SettingPage] AccountInfo loading already in progress, skip");
            return;
        }

        if (_accountInfoCo != null)
        {
            StopCoroutine(_accountInfoCo);
            _accountInfoCo = null;
        }

        _accountInfoCo = StartCoroutine(AccountInfoWrapper());
    }

    /// <summary>
    /// The finally block clears the flag and the handle when the inner coroutine ends, or when the
    /// iterator is disposed.
    /// </summary>
    private IEnumerator AccountInfoWrapper()
    {
        _isAccountInfoLoading = true;
        try
        {
            yield return StartCoroutine(StartAccountInfo());
        }
        finally
        {
            _isAccountInfoLoading = false;
            _accountInfoCo = null;
        }
    }

    /// <summary>
    /// Same guard pattern, for the software update check.
    /// </summary>
    private void SafeStartUpdateCheck()
    {
        if (_isUpdateChecking)
        {
            Debug.Log("[SettingPage] UpdateCheck already in progress, skip");
            return;
        }

        if (_updateCheckCo != null)
        {
            StopCoroutine(_updateCheckCo);
            _updateCheckCo = null;
        }

        _updateCheckCo = StartCoroutine(UpdateCheckWrapper());
    }

    /// <summary>
    /// Wraps UpdateCheck. Its finally block resets _isUpdateChecking, while UpdateCheck manages
    /// _isUpdateDisplayOpen by itself.
    /// </summary>
    private IEnumerator UpdateCheckWrapper()
    {
        _isUpdateChecking = true;
        try
        {
            yield return StartCoroutine(UpdateCheck());
        }
        finally
        {
            _isUpdateChecking = false;
            _updateCheckCo = null;
        }
    }
    #endregion

    #region Server Logic
    /// <summary>
    /// Sends the device serial number from ConfigManager as the form field "pcbSerialkey" to the
    /// registration lookup endpoint. The reply text goes to ProductCheckSuccess, or to
    /// ProductCheckError on failure.
    /// </summary>
    IEnumerator ProductCheck()
    {
        string postUrl = "https://devices.example/callemex/device/3.0_Test/CALLEMEX.GetProductConnect_ID.php";

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("pcbSerialkey", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber)));

        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(postUrl, formData, ProductCheckSuccess, ProductCheckError));
    }

    /// <summary>
    /// Reads the reply text. statusChanged is computed before any state is written, so it compares
    /// this reply with the previous baseline.
    /// </summary>
    void ProductCheckSuccess(string value)
    {
        LogManager.WriteLog("ProductCheckSuccess, " + value);
        bool isSuccess = value.Contains("Success");
        bool statusChanged = _hasRegistrationBaseline && lastRegistrationStatus.HasValue && lastRegistrationStatus.Value != isSuccess;

        if (value.Contains("Success"))
        {
            // The user ID is whatever follows "ID : ". For example, "Success ID : abc " splits
            // into two parts and trims to "abc". If the marker is missing, the ID is stored as an
            // empty string.
            string[] parts = value.Split(new string[] { "ID : " }, StringSplitOptions.None);
            string userID = parts.Length > 1 ? parts[1].Trim() : "";

            Global.Instance.isRegistrationCheck = true;

            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, userID);
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "Success");
            // Reads the value back from ConfigManager instead of using the literal, so Global
            // matches what was actually stored.
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);

            // Closes a registration notice that has the Registration tag, such as the one
            // RegiClick opens.
            NoticePanel.Instance.HideIf(NoticePanel.NoticeTag.Registration);
            ProductRegiCheck();
            registrationCheckRoop = false;

            Global.Instance.dataDisplayInput.Add("Product registration has been completed.");
        }
        else if (value.Contains("Fail"))
        {
            Global.Instance.isRegistrationCheck = false;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, "");
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "");
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);
            ProductRegiCheck();
        }

        // The first reply only records a baseline. Later replies act only when the success result
        // flips, and StartUpManager is notified only when the device is now unregistered.
        if (!_hasRegistrationBaseline)
        {
            _hasRegistrationBaseline = true;
            lastRegistrationStatus = isSuccess;
            Debug.Log("[SettingPage] Registration baseline set: " + isSuccess);
        }
        else if (statusChanged)
        {
            lastRegistrationStatus = isSuccess;
            if (!Global.Instance.isRegistrationCheck)
            {
                StartUpManager.Instance.HandleRegistrationStatusChange();
            }
        }
    }

    /// <summary>
    /// A request error marks the device unregistered in memory only. The stored user ID and
    /// registration values are left as they are.
    /// </summary>
    void ProductCheckError(string value)
    {
        Global.Instance.isRegistrationCheck = false;
    }
    #endregion

    #region Initializing
    /// <summary>
    /// Normalises and saves shot size and volume first, then fills the version and language state,
    /// updates the registration button, shows the detection count and restores focus.
    /// </summary>
    private void Init()
    {
        SetShotPointSize(false);
        SetVolume();
        VersionInput();
        LanguageTextSelect();
        ProductRegiCheck();
        DetectionCountInput();
        ButtonFocus();
    }
    #endregion

    #region UI EventHandler
    /// <summary>
    /// Routes a click to the top overlay first. An active loading spinner swallows the click, but
    /// it is only checked after the update, account and notice overlays. A null target does
    /// nothing.
    /// </summary>
    public void Global_PassOnClickEvent(GameObject targetObj)
    {
        if (contentsUpdateDisplay.gameObject.activeSelf)
        {
            contentsUpdateDisplay.OnClickEvent(targetObj);
        }
        else if (accountInfoObj.gameObject.activeSelf)
        {
            accountInfoObj.OnClickEvent(targetObj);
        }
        else if (NoticePanel.Instance.gameObject.activeSelf)
        {
            NoticePanel.Instance.OnClickEvent(targetObj);
        }
        else if (loadingSpinner.gameObject.activeSelf)
        {
            return;
        }
        else if (shutdownPanel.gameObject.activeSelf)
        {
            shutdownPanel.OnClickEvent(targetObj);
        }
        else if (null != targetObj)
        {
            // Button Sound
            if (targetObj.name.Contains("Network Setup"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                NetworkSetupClick();
                // NetworkSetupClick sets NetworkSetup, and this line then replaces it with Back.
                arcadeSelect = SELECTTAB.Back;
            }
            else if (targetObj.name.Contains("Back"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                BackClick();
                arcadeSelect = SELECTTAB.Back;
            }
            else if (targetObj.name.Contains("Register Device"))
            {
                RegiClick();
                arcadeSelect = SELECTTAB.Registration;
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            }
            else if (targetObj.name.Contains("Account"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                SafeStartAccountInfo();
            }
            else if (targetObj.name.Contains("Software Update"))
            {
                // Unlike most branches here, no button sound plays, and the check starts only if
                // none is already running.
                SafeStartUpdateCheck();
            }
            else if (targetObj.name.Contains("Device Check"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                DeviceCheckClick();
            }
            else if (targetObj.name.Contains("BulletSmall"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                SettingManager.setting.shotPointSize = 30;
                SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
                SetShotPointSize(true);
                arcadeSelect = SELECTTAB.ShotPoint;
            }
            else if (targetObj.name.Contains("BulletMiddle"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                SettingManager.setting.shotPointSize = 50;
                SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
                SetShotPointSize(true);
                arcadeSelect = SELECTTAB.ShotPoint;
            }
            else if (targetObj.name.Contains("BulletLarge"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                SettingManager.setting.shotPointSize = 70;
                SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
                SetShotPointSize(true);
                arcadeSelect = SELECTTAB.ShotPoint;
            }
            else if (targetObj.name.Contains("BulletSizeLeftIcon"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

                // The left icon cycles 30 → 70 → 50 → 30. Any other stored value is left alone
                // here and snapped by SetShotPointSize.
                switch (SettingManager.setting.shotPointSize)
                {
                    case 30: SettingManager.setting.shotPointSize = 70; break;
                    case 50: SettingManager.setting.shotPointSize = 30; break;
                    case 70: SettingManager.setting.shotPointSize = 50; break;
                }

                SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
                SetShotPointSize(true);
                arcadeSelect = SELECTTAB.ShotPoint;
            }
            else if (targetObj.name.Contains("BulletSizeRightIcon"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

                // The right icon cycles the other way, 30 → 50 → 70 → 30.
                switch (SettingManager.setting.shotPointSize)
                {
                    case 30: SettingManager.setting.shotPointSize = 50; break;
                    case 50: SettingManager.setting.shotPointSize = 70; break;
                    case 70: SettingManager.setting.shotPointSize = 30; break;
                }

                SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
                SetShotPointSize(true);
                arcadeSelect = SELECTTAB.ShotPoint;
            }
            else if (targetObj.name.Contains("Language Left"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                LanguageSettingClickLeft();
                arcadeSelect = SELECTTAB.Language;
            }
            else if (targetObj.name.Contains("Language Right"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                LanguageSettingClickRight();
                arcadeSelect = SELECTTAB.Language;
            }
            else if (targetObj.name.Contains("SFX Left"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                VolumeSet(VolumeEnum.SFX, true);
                arcadeSelect = SELECTTAB.SFXVolume;
            }
            else if (targetObj.name.Contains("SFX Right"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                VolumeSet(VolumeEnum.SFX, false);
                arcadeSelect = SELECTTAB.SFXVolume;
            }
            else if (targetObj.name.Contains("BGM Left"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                VolumeSet(VolumeEnum.BGM, true);
                arcadeSelect = SELECTTAB.BGMVolume;
            }
            else if (targetObj.name.Contains("BGM Right"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                VolumeSet(VolumeEnum.BGM, false);
                arcadeSelect = SELECTTAB.BGMVolume;
            }
            else if (targetObj.name.Contains("Restore Setup"))
            {
                arcadeSelect = SELECTTAB.RestoreSetup;
                ButtonSelect();
            }
            else if (targetObj.name.Contains("Factory Reset"))
            {
                arcadeSelect = SELECTTAB.FactoryReset;
                ButtonSelect();
            }
            else if (targetObj.name.Contains("Shutdown"))
            {
                shutdownPanel.gameObject.SetActive(true);
            }
            else
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MissSound);
            }
        }
    }

    /// <summary>
    /// Routes arcade keys. Overlays get the key first, and here the shutdown panel is checked
    /// before the loading spinner. The page then handles L/R to change values, U/D to move focus
    /// and S to select.
    /// </summary>
    public void Global_PassOnArcadeEvent(string keys)
    {
        if (contentsUpdateDisplay.gameObject.activeSelf)
        {
            contentsUpdateDisplay.OnArcadePush(keys);
        }
        else if (accountInfoObj.gameObject.activeSelf)
        {
            accountInfoObj.OnArcadePush(keys);
        }
        else if (NoticePanel.Instance.gameObject.activeSelf)
        {
            NoticePanel.Instance.OnArcadePush(keys);
        }
        else if (shutdownPanel.gameObject.activeSelf)
        {
            shutdownPanel.OnArcadePush(keys);
        }
        else if (loadingSpinner.gameObject.activeSelf)
        {
            return;
        }
        else if (keys == "L")
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            // On a value row, L lowers the value or moves backward. On Back and Shutdown, L and R
            // just swap focus between those two.
            switch (arcadeSelect)
            {
                case SELECTTAB.ShotPoint:
                    ShotPointSizeChangeArcade(false);
                    break;
                case SELECTTAB.SFXVolume:
                    VolumeSet(VolumeEnum.SFX, true);
                    break;
                case SELECTTAB.BGMVolume:
                    VolumeSet(VolumeEnum.BGM, true);
                    break;
                case SELECTTAB.Language:
                    LanguageSettingClickLeft();
                    break;
                case SELECTTAB.Back:
                    arcadeSelect = SELECTTAB.Shutdown;
                    break;
                case SELECTTAB.Shutdown:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                default:
                    break;
            }
        }
        else if (keys == "R")
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            switch (arcadeSelect)
            {
                case SELECTTAB.ShotPoint:
                    ShotPointSizeChangeArcade(true);
                    break;
                case SELECTTAB.SFXVolume:
                    VolumeSet(VolumeEnum.SFX, false);
                    break;
                case SELECTTAB.BGMVolume:
                    VolumeSet(VolumeEnum.BGM, false);
                    break;
                case SELECTTAB.Language:
                    LanguageSettingClickRight();
                    break;
                case SELECTTAB.Back:
                    arcadeSelect = SELECTTAB.Shutdown;
                    break;
                case SELECTTAB.Shutdown:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                default:
                    break;
            }
        }
        else if (keys == "U")
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            switch (arcadeSelect)
            {
                case SELECTTAB.Registration:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                case SELECTTAB.AccountInfo:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                case SELECTTAB.NetworkSetup:
                    // Up from NetworkSetup goes to whichever top button is visible. With no stored
                    // user ID that is Registration, otherwise AccountInfo.
                    arcadeSelect = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID) == "" ? SELECTTAB.Registration : SELECTTAB.AccountInfo;
                    break;
                case SELECTTAB.SoftwareUpdate:
                    arcadeSelect = SELECTTAB.NetworkSetup;
                    break;
                case SELECTTAB.DeviceCheck:
                    arcadeSelect = SELECTTAB.SoftwareUpdate;
                    break;
                case SELECTTAB.ShotPoint:
                    arcadeSelect = SELECTTAB.DeviceCheck;
                    break;
                case SELECTTAB.SFXVolume:
                    arcadeSelect = SELECTTAB.ShotPoint;
                    break;
                case SELECTTAB.BGMVolume:
                    arcadeSelect = SELECTTAB.SFXVolume;
                    break;
                case SELECTTAB.Language:
                    arcadeSelect = SELECTTAB.BGMVolume;
                    break;
                case SELECTTAB.RestoreSetup:
                    arcadeSelect = SELECTTAB.Language;
                    break;
                case SELECTTAB.FactoryReset:
                    arcadeSelect = SELECTTAB.RestoreSetup;
                    break;
                // Back and Shutdown sit on the same bottom row, so Up from either one goes to
                // FactoryReset.
                case SELECTTAB.Back:
                    arcadeSelect = SELECTTAB.FactoryReset;
                    break;
                case SELECTTAB.Shutdown:
                    arcadeSelect = SELECTTAB.FactoryReset;
                    break;
                default:
                    break;
            }
        }
        else if (keys == "D")
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            switch (arcadeSelect)
            {
                case SELECTTAB.Registration:
                    arcadeSelect = SELECTTAB.NetworkSetup;
                    break;
                case SELECTTAB.AccountInfo:
                    arcadeSelect = SELECTTAB.NetworkSetup;
                    break;
                case SELECTTAB.NetworkSetup:
                    arcadeSelect = SELECTTAB.SoftwareUpdate;
                    break;
                case SELECTTAB.SoftwareUpdate:
                    arcadeSelect = SELECTTAB.DeviceCheck;
                    break;
                case SELECTTAB.DeviceCheck:
                    arcadeSelect = SELECTTAB.ShotPoint;
                    break;
                case SELECTTAB.ShotPoint:
                    arcadeSelect = SELECTTAB.SFXVolume;
                    break;
                case SELECTTAB.SFXVolume:
                    arcadeSelect = SELECTTAB.BGMVolume;
                    break;
                case SELECTTAB.BGMVolume:
                    arcadeSelect = SELECTTAB.Language;
                    break;
                case SELECTTAB.Language:
                    arcadeSelect = SELECTTAB.RestoreSetup;
                    break;
                case SELECTTAB.RestoreSetup:
                    arcadeSelect = SELECTTAB.FactoryReset;
                    break;
                case SELECTTAB.FactoryReset:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                // Down from the bottom row wraps to the top button. For example, with an empty
                // user ID, Down from Shutdown goes to Registration.
                case SELECTTAB.Back:
                    arcadeSelect = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID) == "" ? SELECTTAB.Registration : SELECTTAB.AccountInfo;
                    break;
                case SELECTTAB.Shutdown:
                    arcadeSelect = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID) == "" ? SELECTTAB.Registration : SELECTTAB.AccountInfo;
                    break;
                default:
                    break;
            }
        }
        else if (keys == "S" && keys.Contains("S"))
        {
            ButtonSelect();
        }

        // Every key except S redraws the highlight, including keys an overlay has consumed and
        // unknown keys.
        if (keys != "S")
        {
            AllFocusOff();
            ButtonFocus();
        }
    }

    /// <summary>
    /// Plays the button sound, then runs the action for the focused row. On value rows such as
    /// ShotPoint or the volumes, select plays the sound only.
    /// </summary>
    private void ButtonSelect()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        switch (arcadeSelect)
        {
            case SELECTTAB.Registration: RegiClick(); break;
            case SELECTTAB.AccountInfo: 
                SafeStartAccountInfo(); 
                break;
            case SELECTTAB.NetworkSetup: NetworkSetupClick(); break;
            case SELECTTAB.SoftwareUpdate: 
                SafeStartUpdateCheck(); 
                break;
            case SELECTTAB.DeviceCheck: DeviceCheckClick(); break;
            // Restore and factory reset only open an alarm notice with the matching code. They
            // record which button opened it and that the notice came from the Setting state.
            case SELECTTAB.RestoreSetup:
                Global.Instance.beforeNotice = Global.GAMESTATE.Setting;
                lastObject = restoreSetupBtn;
                NoticePanel.Instance.gameObject.SetActive(true);
                NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.SettingReset);
                break;
            case SELECTTAB.FactoryReset:
                Global.Instance.beforeNotice = Global.GAMESTATE.Setting;
                lastObject = factoryResetBtn;
                NoticePanel.Instance.gameObject.SetActive(true);
                NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.FactoryReset);
                break;
            case SELECTTAB.Back: BackClick(); break;
            case SELECTTAB.Shutdown:
                shutdownPanel.gameObject.SetActive(true);
                break;
            default:break;
        }
    }
    #endregion

    #region Account
    [SerializeField]
    private AccountInfo accountInfoObj;
    [SerializeField]
    private AccountInfoHelper accountInfoHelper;

    /// <summary>
    /// Without internet, it shows the NeedInternet alarm and fetches nothing. Otherwise it waits
    /// for the helper's request and then opens the account panel, whatever that request returned.
    /// </summary>
    IEnumerator StartAccountInfo()
    {
        if (!Global.Instance.isInternet)
        {
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
            yield break;
        }
        yield return StartCoroutine(accountInfoHelper.GetAccountInfo());
        accountInfoObj.gameObject.SetActive(true);
    }
    #endregion

    #region ETC Logic

    /// <summary>
    /// Highlights only the button for arcadeSelect, and None highlights nothing. It does not clear
    /// other highlights, so callers that move focus call AllFocusOff first.
    /// </summary>
    private void ButtonFocus()
    {
        switch (arcadeSelect)
        {
            case SELECTTAB.Registration: needProductRegiBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.AccountInfo: accountInfoBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.NetworkSetup: networkSetupBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.SoftwareUpdate: softwareUpdateBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.DeviceCheck: deviceCheckBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.ShotPoint: shotPointSizeObj.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.SFXVolume: sfxVolumeObj.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.BGMVolume: bgmVolumeObj.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.Language: languageObj.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.RestoreSetup: restoreSetupBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.FactoryReset: factoryResetBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.Back : backBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
            case SELECTTAB.Shutdown: shutdownBtn.GetComponent<ButtonEvent>().OnFocusEnter(); break;
        }
    }

    /// <summary>
    /// Maps the stored code to the Language field. An unknown or empty code leaves the field as it
    /// was, which starts out as English.
    /// </summary>
    private void LanguageTextSelect()
    {
        string selectLanguage = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
        if (selectLanguage == "ko")
        {
            language = Language.Korean;
        }
        else if (selectLanguage == "en")
        {
            language = Language.English;
        }
        else if (selectLanguage == "zh-Hant")
        {
            language = Language.Chinese_Traditional;
        }
    }

    private void VersionInput()
    {
        programVer.text = Application.version.ToString();
    }

    /// <summary>
    /// Pins the marker to the right-middle of its parent, then snaps the stored size. 1–30 becomes
    /// 30, 31–69 becomes 50, and anything else, including 0 or negative values, becomes 70. For
    /// example, 45 snaps to 50 and places the marker at x -250.
    /// </summary>
    protected void SetShotPointSize(bool isShotPointCheck = false)
    {
        shotPointFocusImg.anchorMin = new Vector2(1f, 0.5f);
        shotPointFocusImg.anchorMax = new Vector2(1f, 0.5f);
        shotPointFocusImg.pivot = new Vector2(1f, 0.5f);

        // ShotPoint 사이즈
        int shotPointSize = SettingManager.setting.shotPointSize;

        if (0 < shotPointSize && shotPointSize <= 30)
        {
            shotPointSize = 30;
        }
        else if (30 < shotPointSize && shotPointSize < 70)
        {
            shotPointSize = 50;
        }
        else
        {
            shotPointSize = 70;
        }

        switch (shotPointSize)
        {
            case 30:
                shotPointFocusImg.anchoredPosition = new Vector2(-390, 0);
                break;
            case 50:
                shotPointFocusImg.anchoredPosition = new Vector2(-250, 0);
                break;
            default:
                shotPointFocusImg.anchoredPosition = new Vector2(-110, 0);
                break;
        }

        // Writes the snapped size back and saves, so an out-of-range value in the config is
        // corrected on the next draw.
        SettingManager.setting.shotPointSize = shotPointSize;
        SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
    }

    /// <summary>
    /// Converts each volume to a 0–10 step by integer division. For example, 37 gives step 3, is
    /// stored as 30, places the marker at x 102 and shows "3". The zero branches give the same
    /// result as the division. No clamping happens here, so a value of 120 would become step 12.
    /// </summary>
    protected void SetVolume()
    {
        int sfxValue = SettingManager.setting.effectVolume;
        int bgmValue = SettingManager.setting.bgmVolume;

        int sfxNumber = 0;
        int bgmNumber = 0;

        #region effect
        if (sfxValue == 0)
        {
            sfxNumber = 0;
        }
        else
        {
            sfxNumber = sfxValue / 10;
        }
        #endregion

        #region BGM
        if (bgmValue == 0)
        {
            bgmNumber = 0;
        }
        else
        {
            bgmNumber = bgmValue / 10;
        }
        #endregion

        SettingManager.setting.effectVolume = sfxNumber * 10;
        SettingManager.setting.bgmVolume = bgmNumber * 10;

        // UI Image Setting
        sfxVolumeRectTransform.anchoredPosition = volumeFirstValue + (volumeMoveValue * sfxNumber);
        // The BGM marker uses the same position formula as the SFX marker.
        bgmVolumeRectTransform.anchoredPosition = volumeFirstValue + (volumeMoveValue * bgmNumber);
        sfxVolumeObjectText.text = sfxNumber.ToString();
        bgmVolumeObjectText.text = bgmNumber.ToString();

        // Real Sound Volume Setting
        SoundManager.Instance.SetVolume();

        // ATS Save
        SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
    }

    /// <summary>
    /// With an empty stored user ID, it shows the registration button and hides the account button,
    /// and the reverse when an ID exists. Focus moves only if it sat on the hidden button or on
    /// None, and other rows keep their focus.
    /// </summary>
    public void ProductRegiCheck()
    {
        if (ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID) == "")
        {
            // Object
            if (!needProductRegiBtn.activeSelf) needProductRegiBtn.SetActive(true);
            if (accountInfoBtn.activeSelf) accountInfoBtn.SetActive(false);

            // Select
            if (arcadeSelect != SELECTTAB.Registration)
            {
                if (arcadeSelect == SELECTTAB.AccountInfo || arcadeSelect == SELECTTAB.None)
                {
                    arcadeSelect = SELECTTAB.Registration;
                }
            }
        }
        else
        {
            // Object
            if (needProductRegiBtn.activeSelf) needProductRegiBtn.SetActive(false);
            if (!accountInfoBtn.activeSelf) accountInfoBtn.SetActive(true);

            // Select
            if (arcadeSelect != SELECTTAB.AccountInfo)
            {
                if (arcadeSelect == SELECTTAB.Registration || arcadeSelect == SELECTTAB.None)
                {
                    arcadeSelect = SELECTTAB.AccountInfo;
                }
            }
        }

        ButtonFocus();
    }

    /// <summary>
    /// Stores the language code in ConfigManager, updates the local field and passes the same code
    /// to Global.SetLanguage. The two Debug.Log lines show the value before and after.
    /// </summary>
    protected void LanguageSetting(Language selectLanguage)
    {
        Debug.Log($"[Toggle BEFORE] language = {language}");

        if (selectLanguage == Language.English)
        {
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.SelectLanguage, "en");
            language = Language.English;

            Global.Instance.SetLanguage("en");
        }
        else if (selectLanguage == Language.Korean)
        {
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.SelectLanguage, "ko");
            language = Language.Korean;

            Global.Instance.SetLanguage("ko");
        }
        else if (selectLanguage == Language.Chinese_Traditional)
        {
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.SelectLanguage, "zh-Hant");
            language = Language.Chinese_Traditional;

            Global.Instance.SetLanguage("zh-Hant");
        }

        Debug.Log($"[Toggle AFTER]  language = {language}");
    }

    /// <summary>
    /// Steps a volume by 10 and limits it to 0–100, then lets SetVolume snap, apply and save. For
    /// example, 95 up gives 100, and 5 down gives 0. The SFX and BGM limit tests use different
    /// comparisons but reach the same values.
    /// </summary>
    private void VolumeSet(VolumeEnum volumeEnum, bool volumeDown)
    {
        switch (volumeEnum)
        {
            case VolumeEnum.SFX:
                if (volumeDown)
                {
                    int input = SettingManager.setting.effectVolume;

                    if ((input - 10) <= 0)
                    {
                        input = 0;
                    }
                    else
                    {
                        input = input - 10;
                    }

                    SettingManager.setting.effectVolume = input;
                    SetVolume();
                }
                else
                {
                    int input = SettingManager.setting.effectVolume;

                    if ((input + 10) >= 100)
                    {
                        input = 100;
                    }
                    else
                    {
                        input = input + 10;
                    }

                    SettingManager.setting.effectVolume = input;
                    SetVolume();
                }
                break;
            case VolumeEnum.BGM:
                {
                    if (volumeDown)
                    {
                        int input = SettingManager.setting.bgmVolume;

                        if ((input - 10) < 0)
                        {
                            input = 0;
                        }
                        else
                        {
                            input = input - 10;
                        }

                        SettingManager.setting.bgmVolume = input;
                        SetVolume();
                    }
                    else
                    {
                        int input = SettingManager.setting.bgmVolume;

                        if ((input + 10) > 100)
                        {
                            input = 100;
                        }
                        else
                        {
                            input = input + 10;
                        }

                        SettingManager.setting.bgmVolume = input;
                        SetVolume();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Hides the settings collection and shows the network setup collection, leaving focus on
    /// NetworkSetup.
    /// </summary>
    public void NetworkSetupClick()
    {
        arcadeSelect = SELECTTAB.NetworkSetup;
        settingCollection.SetActive(false);
        networkSetupCollection.SetActive(true);
    }
    /// <summary>
    /// Opens the notice panel before testing the connection. With internet it shows the product
    /// registration case, tagged Registration so ProductCheckSuccess can close it. Without internet
    /// it shows the NeedInternet alarm.
    /// </summary>
    private void RegiClick()
    {
        arcadeSelect = SELECTTAB.Registration;
        ButtonFocus();
        Global.Instance.beforeNotice = Global.GAMESTATE.Setting;
        SettingPage.registrationCheckRoop = true;
        NoticePanel.Instance.gameObject.SetActive(true);

        if (!Global.Instance.isInternet)
        {
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
        }
        else
        {
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.ProductReg, NoticePanel.NoticeTag.Registration, true);
        }
    }
    /// <summary>
    /// arcadeSelect ends as Registration, so focus starts at the top when the page opens again, and
    /// OnEnable swaps this to AccountInfo if an ID is stored. On the click path,
    /// Global_PassOnClickEvent sets Back straight after this call.
    /// </summary>
    public void BackClick()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        arcadeSelect = SELECTTAB.Back;
        arcadeSelect = SELECTTAB.Registration;
        settingCollection.SetActive(false);
        commandpostCollection.SetActive(true);
    }
    /// <summary>
    /// Cycles English → Korean → Traditional Chinese → English.
    /// </summary>
    private void LanguageSettingClickRight()
    {

        if (language == Language.English)
        {
            LanguageSetting(Language.Korean);
        }
        else if (language == Language.Korean)
        {
            LanguageSetting(Language.Chinese_Traditional);
        }
        else if (language == Language.Chinese_Traditional)
        {
            LanguageSetting(Language.English);
        }
    }
    /// <summary>
    /// Cycles in reverse: English → Traditional Chinese → Korean → English.
    /// </summary>
    private void LanguageSettingClickLeft()
    {
        if (language == Language.English)
        {
            LanguageSetting(Language.Chinese_Traditional);
        }
        else if (language == Language.Korean)
        {
            LanguageSetting(Language.English);
        }
        else if (language == Language.Chinese_Traditional)
        {
            LanguageSetting(Language.Korean);
        }
    }
    /// <summary>
    /// Records the button that opened the view and swaps the settings collection for the
    /// device-check collection.
    /// </summary>
    public void DeviceCheckClick()
    {
        arcadeSelect = SELECTTAB.DeviceCheck;
        lastObject = deviceCheckBtn;
        settingCollection.SetActive(false);
        deviceCheckCollection.SetActive(true);
    }
    /// <summary>
    /// Uses the same 30/50/70 cycle as the size icons, with isUp going toward larger sizes. Values
    /// outside that set stay unchanged until SetShotPointSize snaps them.
    /// </summary>
    private void ShotPointSizeChangeArcade(bool isUp)
    {
        if (isUp)
        {
            if (SettingManager.setting.shotPointSize == 30)
            {
                SettingManager.setting.shotPointSize = 50;
            }
            else if (SettingManager.setting.shotPointSize == 50)
            {
                SettingManager.setting.shotPointSize = 70;
            }
            else if (SettingManager.setting.shotPointSize == 70)
            {
                SettingManager.setting.shotPointSize = 30;
            }
        }
        else
        {
            if (SettingManager.setting.shotPointSize == 30)
            {
                SettingManager.setting.shotPointSize = 70;
            }
            else if (SettingManager.setting.shotPointSize == 50)
            {
                SettingManager.setting.shotPointSize = 30;
            }
            else if (SettingManager.setting.shotPointSize == 70)
            {
                SettingManager.setting.shotPointSize = 50;
            }
        }
        SettingManager.Instance.SaveConfigSetting(SettingManager.setting);
        SetShotPointSize(true);
    }

    /// <summary>
    /// Goes through ButtonSelect, so it opens the SettingReset confirmation instead of resetting
    /// directly.
    /// </summary>
    public void SettingResetClick()
    {
        arcadeSelect = SELECTTAB.RestoreSetup;
        ButtonSelect();
    }
    /// <summary>
    /// Restores defaults: both volumes at 30, shot size 50 and English. The settings are saved
    /// several times along the way, and SetVolume comes last, so the sound levels are applied after
    /// the saves.
    /// </summary>
    public void SettingReset()
    {
        int cSFXvalue = 30;
        int cBGMvalue = 30;

        SettingManager.setting.effectVolume = cSFXvalue;
        SettingManager.setting.bgmVolume = cBGMvalue;

        SettingManager.setting.shotPointSize = 50;

        SettingManager.Instance.SaveConfigSetting(SettingManager.setting);

        SetShotPointSize(true);

        LanguageSetting(Language.English);

        SetVolume();
    }
    /// <summary>
    /// Calls OnFocusExit on every entry in buttonFocus, whatever the current focus is.
    /// </summary>
    private void AllFocusOff()
    {
        for(int i = 0; i<buttonFocus.Count; i++)
        {
            buttonFocus[i].OnFocusExit();
        }
    }

    /// <summary>
    /// Opens the update display directly. This skips the USB, internet and registration checks that
    /// UpdateCheck performs.
    /// </summary>
    public void SoftwareUpdateClick()
    {
        arcadeSelect = SELECTTAB.SoftwareUpdate;

        updateBackground.SetActive(true);
        contentsUpdateDisplay.gameObject.SetActive(true);
    }
    /// <summary>
    /// Does the same as the FactoryReset case of ButtonSelect, but without the button sound or any
    /// change to arcadeSelect.
    /// </summary>
    public void FactoryResetClick()
    {
        Global.Instance.beforeNotice = Global.GAMESTATE.Setting;
        lastObject = factoryResetBtn;
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
        NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.FactoryReset);
    }
    #endregion
    #region Event
    /// <summary>
    /// Called by NoticePanel's UnregiEvent, and redraws the registration and account buttons from
    /// the stored user ID.
    /// </summary>
    void Instance_UnregiEvent()
    {
        ProductRegiCheck();
    }
    #endregion
    #region Cursor And Event Unsbscribe
    /// <summary>
    /// Returns the cursor and notice panel to their parents and removes the click, arcade and
    /// unregister handlers. The detection handler stays subscribed.
    /// </summary>
    private void CursorAndEventOff()
    {
        CursorEvent.Instance.CursorParentInit();
        NoticePanel.Instance.NoticeParentInit();

        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;

        NoticePanel.Instance.UnregiEvent -= Instance_UnregiEvent;
    }
    #endregion

    [SerializeField]
    private Loading loadingSpinner;

    /// <summary>
    /// While the spinner is active, clicks and arcade keys for the page are ignored unless an
    /// overlay earlier in the routing order is open.
    /// </summary>
    public void StartLoading()
    {
        loadingSpinner.gameObject.SetActive(true);
        loadingSpinner.StartLoading();
    }

    public void StopLoading()
    {
        loadingSpinner.StopLoading();
        loadingSpinner.gameObject.SetActive(false);
    }

    #region Localization
    [SerializeField]
    private LocalizeStringEvent[] localizeEvents;
    private int localizedCount = 0;
    #endregion

    #region UpdateCheck
    #region UpdateCheck
    /// <summary>
    /// Uses _isUpdateDisplayOpen as a second guard against running twice. It starts the spinner,
    /// then tries a USB update first, then an online check after waiting for
    /// StartUpManager.UtilVerCheck.
    /// </summary>
    private IEnumerator UpdateCheck()
    {
        if (_isUpdateDisplayOpen)
        {
            Debug.Log("[SettingPage] UpdateCheck - already in progress, skip");
            yield break;
        }

        _isUpdateDisplayOpen = true;
        StartLoading();

        // A detected USB update opens the display at once, without checking internet or
        // registration.
        if (contentsUpdateDisplay.AndroidUsbSearch())
        {
            Debug.Log("[UpdateCheck] USB detected - showing USB update");
            contentsUpdateDisplay.gameObject.SetActive(true);
            _isUpdateDisplayOpen = false;
            yield break;
        }

        if (Global.Instance.isInternet)
        {
            // Wait for UtilVerCheck to complete
            yield return StartCoroutine(StartUpManager.Instance.UtilVerCheck());

            // Check registration
            if (Global.Instance.CheckRegistration == "Success")
            {
                // Registration Success: Show update list
                contentsUpdateDisplay.gameObject.SetActive(true);
            }
            else if (UtilManager.Instance.listInstallCollection.Count > 0) // Updates available
            {
                // Registration Failed, but updates available: Show update list
                contentsUpdateDisplay.gameObject.SetActive(true);
            }
            else
            {
                // The spinner is stopped only on the alarm paths. When the update display opens,
                // the spinner is left active.
                StopLoading();
                NoticePanel.Instance.gameObject.SetActive(true);
                NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
                NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedRegistration);
            }
        }
        else
        {
            // No internet: Show alarm
            StopLoading();
            Debug.Log("[SoftwareUpdate] No internet and no USB detected");
            NoticePanel.Instance.gameObject.SetActive(true);
            NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
            NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.NeedInternet);
        }

        // Clears the guard once the online or offline path has finished, so a later request can
        // run again.
        _isUpdateDisplayOpen = false;
    }
    #endregion
    #endregion
}
#endregion
