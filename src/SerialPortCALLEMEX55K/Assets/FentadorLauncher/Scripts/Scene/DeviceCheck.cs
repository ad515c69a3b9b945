/*
 * Shows a device information page with launcher, utility and DLL versions, storage use, short
 * serial, model name, local IPv4 address and sensor serial-port status, and lets the user move on
 * to a sensor check, settings or command post page. The status words come from the DeviceCheck
 * string table, which is loaded in a coroutine after Start and reloaded on locale change; English
 * fallbacks are shown until then. Input arrives through Global click and arcade events, subscribed
 * in OnEnable and removed in OnDisable, and arcadeSelect picks which of three buttonEvents has
 * focus. A separate entry point validates an APK or ZIP in the temp folder and, when matching
 * content metadata exists, installs it and waits for the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

public class DeviceCheck : MonoBehaviour
{
    GameObject lastObject;

    /// <summary>
    /// It is never assigned at declaration, so navigation starts on SensorCheck. It is not reset on
    /// re-enable, so the page keeps the last position.
    /// </summary>
    SELECTTAB arcadeSelect;

    [SerializeField] GameObject settingCollection;
    [SerializeField] GameObject commandPostCollection;
    [SerializeField] GameObject sensorCheckCollection;

    [SerializeField] GameObject sensorCheckBtn;
    [SerializeField] GameObject backBtn;
    [SerializeField] GameObject gotoCpBtn;

    [SerializeField] TextMeshProUGUI launcherVerText;
    [SerializeField] TextMeshProUGUI factoryResetVerText;
    [SerializeField] TextMeshProUGUI updaterVerText;
    [SerializeField] TextMeshProUGUI newmathDllVerText;
    [SerializeField] TextMeshProUGUI shortSerialText;
    [SerializeField] TextMeshProUGUI modelNameText;
    [SerializeField] TextMeshProUGUI spaceText;
    [SerializeField] TextMeshProUGUI installedContents;
    [SerializeField] TextMeshProUGUI networkIpText;
    [SerializeField] TextMeshProUGUI networkSSIDText;
    [SerializeField] TextMeshProUGUI serialPortStatusText;

    /// <summary>
    /// The order must be Sensor Check, Back, GoToCp, because ButtonFocus addresses them by index 0,
    /// 1 and 2.
    /// </summary>
    [SerializeField] ButtonEvent[] buttonEvents;

    #region Localization

    private const string LOCALIZATION_TABLE_NAME = "DeviceCheck";

    // Cached localized strings
    private string _localizedNotInstall = "Not Install";
    private string _localizedConnected = "Connected";
    private string _localizedNotConnected = "Not Connected";
    private string _localizedUnknown = "Unknown";

    #endregion

    [SerializeField] TextMeshProUGUI installTestResultText;

    /// <summary>
    /// Unity calls OnEnable before Start, so the first OnEnable fills the status texts with the
    /// fallbacks. RefreshUI updates them only after a later locale change.
    /// </summary>
    void Start()
    {
        StartCoroutine(InitializeLocalizationAsync());
    }

    /// <summary>
    /// Waits for localization to initialize before asking for the table. The locale-change handler
    /// is subscribed afterwards, even when the table load fails.
    /// </summary>
    private IEnumerator InitializeLocalizationAsync()
    {
        yield return LocalizationSettings.InitializationOperation;

        var tableOp = LocalizationSettings.StringDatabase.GetTableAsync(LOCALIZATION_TABLE_NAME);
        yield return tableOp;

        if (tableOp.Status == AsyncOperationStatus.Succeeded && tableOp.Result != null)
        {
            LoadLocalizedStrings(tableOp.Result);
        }

        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    private void LoadLocalizedStrings(StringTable table)
    {
        _localizedNotInstall = GetLocalizedString(table, "Status_NotInstall", "Not Install");
        _localizedConnected = GetLocalizedString(table, "Status_Connected", "Connected");
        _localizedNotConnected = GetLocalizedString(table, "Status_NotConnected", "Not Connected");
        _localizedUnknown = GetLocalizedString(table, "Status_Unknown", "Unknown");
    }

    /// <summary>
    /// Returns the fallback when the key has no entry or the entry's value is null or empty.
    /// </summary>
    private string GetLocalizedString(StringTable table, string key, string fallback)
    {
        var entry = table.GetEntry(key);
        if (entry != null && !string.IsNullOrEmpty(entry.LocalizedValue))
        {
            return entry.LocalizedValue;
        }
        return fallback;
    }

    /// <summary>
    /// Skips the reload while the page object itself is inactive; in that case the cached strings
    /// keep their old values.
    /// </summary>
    private void OnLocaleChanged(UnityEngine.Localization.Locale locale)
    {
        if (gameObject.activeSelf)
        {
            Debug.Log($"[DeviceCheck] Locale changed to: {locale.Identifier.Code}");
            StartCoroutine(ReloadLocalizationAndRefreshUI());
        }
    }

    private IEnumerator ReloadLocalizationAndRefreshUI()
    {
        var tableOp = LocalizationSettings.StringDatabase.GetTableAsync(LOCALIZATION_TABLE_NAME);
        yield return tableOp;

        if (tableOp.Status == AsyncOperationStatus.Succeeded && tableOp.Result != null)
        {
            LoadLocalizedStrings(tableOp.Result);
            RefreshUI();
        }
    }

    /// <summary>
    /// Rewrites only the texts that use localized words: the two utility versions and the
    /// serial-port status. Other fields, including a short serial shown as Unknown, keep their
    /// earlier text.
    /// </summary>
    private void RefreshUI()
    {
        // Refresh status texts with new locale
        var factoryResetVer = UtilManager.Instance.getUtilInfo["FactoryReset"]["Ver"].ToString();
        var updaterVer = UtilManager.Instance.getUtilInfo["Updater"]["Ver"].ToString();

        factoryResetVerText.text = string.IsNullOrEmpty(factoryResetVer) ? _localizedNotInstall : factoryResetVer;
        updaterVerText.text = string.IsNullOrEmpty(updaterVer) ? _localizedNotInstall : updaterVer;

        if (SerialManager.Instance.isSensorConnect)
        {
            serialPortStatusText.text = _localizedConnected;
        }
        else
        {
            serialPortStatusText.text = _localizedNotConnected;
        }
    }

    /// <summary>
    /// Runs on every show. It recomputes all displayed values, then registers this page as Global's
    /// current page and subscribes to its input events.
    /// </summary>
    private void OnEnable()
    {
        gameObject.transform.position = Vector2.zero;

        ButtonFocus();

        // Use cached localized strings
        var factoryResetVer = UtilManager.Instance.getUtilInfo["FactoryReset"]["Ver"].ToString();
        var updaterVer = UtilManager.Instance.getUtilInfo["Updater"]["Ver"].ToString();

        if (string.IsNullOrEmpty(factoryResetVer))
            factoryResetVer = _localizedNotInstall;
        if (string.IsNullOrEmpty(updaterVer))
            updaterVer = _localizedNotInstall;

        launcherVerText.text = Application.version;
        factoryResetVerText.text = factoryResetVer;
        updaterVerText.text = updaterVer;
        newmathDllVerText.text = StartUpManager.Instance.GetVersionFromTxt(PathManager.Instance.newMathDllVerPath).ToString();
        spaceText.text = $"{StorageManager.Instance.usingStorage} / {StorageManager.Instance.totalStorage} GB";
        installedContents.text = $"{StorageManager.Instance.totalContentsCount} ({StorageManager.Instance.contentsUseStorage} GB)";

        var shortSerialKey = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
        // With no cached short serial, a coroutine fetches one; until it finishes, the text keeps
        // whatever it last showed.
        if (string.IsNullOrEmpty(shortSerialKey))
            StartCoroutine(GetShortSerialAndUpdateUI());
        else
            shortSerialText.text = shortSerialKey;

        var modelName = "";
        // int.Parse throws if the settings value is not an integer. Types 0 to 6 map to model
        // names, and any other value leaves the text empty.
        var modelType = int.Parse(ConfigManager.Instance.settingJson["type"].ToString());

        if (modelType == 0) modelName = "CALLEMEX32";
        else if (modelType == 1) modelName = "CALLEMEX50";
        else if (modelType == 2) modelName = "CALLEMEX20";
        else if (modelType == 3) modelName = "CALLEMEX24A";
        else if (modelType == 4) modelName = "CALLEMEX27";
        else if (modelType == 5) modelName = "CALLEMEX32A";
        else if (modelType == 6) modelName = "CALLEMEX55K";

        modelNameText.text = modelName;
        networkIpText.text = GetLocalIPAddress();

        if (SerialManager.Instance.isSensorConnect)
        {
            serialPortStatusText.text = _localizedConnected;
        }
        else
        {
            serialPortStatusText.text = _localizedNotConnected;
        }

        Global.Instance.nowPage = this.gameObject;
        // These are paired with the removals in OnDisable, so repeated enable and disable cycles
        // leave a single subscription each.
        Global.Instance.PassOnClickEvent += Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent += Global_PassOnArcadeEvent;
    }

    private void OnDisable()
    {
        Global.Instance.PassOnClickEvent -= Global_PassOnClickEvent;
        Global.Instance.PassOnArcadeEvent -= Global_PassOnArcadeEvent;
    }

    private void OnDestroy()
    {
        // The locale handler stays subscribed while the page is hidden and is removed only when
        // the object is destroyed.
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    /// <summary>
    /// Returns the first IPv4 address listed for the host name. When there is none, the thrown
    /// exception goes to the same catch as DNS errors, which logs it and returns null.
    /// </summary>
    string GetLocalIPAddress()
    {
        try
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    return ip.ToString();
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error getting local IP: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Keys are tested with Contains in the order L/R, U/D, S, and the first matching group acts. L
    /// or R swaps Back and GoToCp but leaves SensorCheck where it is. U or D moves from SensorCheck
    /// to Back, and from either bottom button to SensorCheck.
    /// </summary>
    public void Global_PassOnArcadeEvent(string keys)
    {
        if (keys.Contains("L") || keys.Contains("R"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

            switch (arcadeSelect)
            {
                case SELECTTAB.Back:
                    arcadeSelect = SELECTTAB.GoToCp;
                    break;

                case SELECTTAB.GoToCp:
                    arcadeSelect = SELECTTAB.Back;
                    break;
            }

            ButtonFocus();
            return;
        }

        if (keys.Contains("U") || keys.Contains("D"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

            switch (arcadeSelect)
            {
                case SELECTTAB.SensorCheck:
                    arcadeSelect = SELECTTAB.Back;
                    break;
                case SELECTTAB.Back:
                case SELECTTAB.GoToCp:
                    arcadeSelect = SELECTTAB.SensorCheck;
                    break;
            }

            ButtonFocus();
            return;
        }

        if (keys.Contains("S"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

            ButtonSelect();
        }
    }

    /// <summary>
    /// Matches buttons on a substring of the clicked object's name, and the first match wins; other
    /// objects are ignored.
    /// </summary>
    public void Global_PassOnClickEvent(GameObject targetObj)
    {
        if (targetObj.name.Contains("Sensor Check"))
        {
            lastObject = targetObj;

            SensorCheckClick();
            return;
        }

        if (targetObj.name.Contains("Back"))
        {
            BackClick();
            return;
        }

        if (targetObj.name.Contains("GoToCp"))
        {
            GoToCpClick();
            return;
        }
    }

    private void ButtonFocus()
    {
        switch (arcadeSelect)
        {
            case SELECTTAB.SensorCheck:
                AllFocusOff();
                FocusOn(0); break;
            case SELECTTAB.Back:
                AllFocusOff();
                FocusOn(1); break;
            case SELECTTAB.GoToCp:
                AllFocusOff();
                FocusOn(2); break;
        }
    }

    private void ButtonSelect()
    {
        switch (arcadeSelect)
        {
            case SELECTTAB.SensorCheck:
                SensorCheckClick();
                break;
            case SELECTTAB.Back:
                BackClick();
                break;
            case SELECTTAB.GoToCp:
                GoToCpClick();
                break;
        }
    }

    /// <summary>
    /// Deactivating this object triggers OnDisable, so this page stops taking input before the
    /// sensor page appears.
    /// </summary>
    private void SensorCheckClick()
    {
        Global.Instance.gameState = Global.GAMESTATE.SensorCheck;

        gameObject.SetActive(false);
        sensorCheckCollection.SetActive(true);
    }

    private void BackClick()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        Global.Instance.ClearBullet();

        gameObject.SetActive(false);
        settingCollection.SetActive(true);
    }

    private void GoToCpClick()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        Global.Instance.ClearBullet();

        gameObject.SetActive(false);
        commandPostCollection.SetActive(true);
    }

    private void AllFocusOff()
    {
        for (int i = 0; i < buttonEvents.Length; i++)
            buttonEvents[i].OnFocusExit();
    }

    private void FocusOn(int value)
    {
        for (int i = 0; i < buttonEvents.Length; i++)
            buttonEvents[i].OnFocusExit();

        buttonEvents[value].OnFocusEnter();
    }

    /// <summary>
    /// Waits for the StartUpManager coroutine, then reads the value back from the ATS config; an
    /// empty result shows the localized Unknown.
    /// </summary>
    IEnumerator GetShortSerialAndUpdateUI()
    {
        yield return StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));

        var shortSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
        if (!string.IsNullOrEmpty(shortSerial))
        {
            shortSerialText.text = shortSerial;
        }
        else
        {
            shortSerialText.text = _localizedUnknown;
        }
    }

    #region Install Validation Test

    /// <summary>
    /// Quick validation test button.
    /// Validates the first file found in the Temp folder and runs an install test on it if valid.
    /// Access: DeviceCheck scene UI
    /// </summary>
    public void OnClickInstallValidationTest()
    {
        StartCoroutine(RunInstallValidationTest());
    }

    /// <summary>
    /// Each stage writes its outcome to installTestResultText when one is assigned, and any failure
    /// ends the coroutine.
    /// </summary>
    private IEnumerator RunInstallValidationTest()
    {
        if (installTestResultText != null)
        {
            installTestResultText.text = "Testing...";
        }

        // Scan Temp folder only
        var foldertemp = "";
        foldertemp = PathManager.Instance.foldertemp;

        string testResult = null;

        // Check folder exists
        if (!Directory.Exists(foldertemp))
        {
            testResult = $"Temp folder not found: {foldertemp}";
            Debug.LogError($"[InstallTest] {testResult}");

            if (installTestResultText != null)
            {
                installTestResultText.text = $"FAIL: {testResult}";
            }
            yield break;
        }

        // ZIP files are looked for only when the folder holds no APK at all.
        var files = Directory.GetFiles(foldertemp, "*.apk");

        if (files.Length == 0)
        {
            files = Directory.GetFiles(foldertemp, "*.zip");
        }

        if (files.Length == 0)
        {
            var msg = $"No APK/ZIP file found in: {foldertemp}";
            Debug.LogWarning($"[InstallTest] {msg}");

            if (installTestResultText != null)
            {
                installTestResultText.text = $"FAIL: No file found";
            }
            yield break;
        }

        // Only the first path that GetFiles returns is tested.
        var filePath = files[0];
        Debug.Log($"[InstallTest] Testing file: {filePath}");

        string validationError;
        bool validationPassed = FileUtils.ValidateDownloadedFile(filePath, out validationError);

        if (!validationPassed)
        {
            var msg = $"Validation FAILED: {validationError}";
            Debug.LogError($"[InstallTest] {msg}");

            if (installTestResultText != null)
            {
                installTestResultText.text = $"FAIL: {validationError}";
            }
            yield break;
        }

        Debug.Log($"[InstallTest] Validation PASSED: {filePath}");

        // Try to find matching contentCode and install
        var fileName = Path.GetFileNameWithoutExtension(filePath);
        var contentCode = fileName.StartsWith("com.fentador.") ? fileName : $"com.fentador.{fileName}";

        // A null anywhere along this chain leaves contentInfo null, and the test then ends after
        // validation only.
        var contentInfo = ContentsManager.Instance?.DataManager?.AllContents
            ?.Find(x => x.contentCode == contentCode);

        if (contentInfo == null)
        {
            var msg = $"Validation OK. No ContentInfo for {contentCode} (install skipped)";
            Debug.LogWarning($"[InstallTest] {msg}");

            if (installTestResultText != null)
            {
                installTestResultText.text = $"Validation OK\n(No ContentInfo)";
            }
            yield break;
        }

        Debug.Log($"[InstallTest] Starting install for: {contentCode}");

        if (installTestResultText != null)
        {
            installTestResultText.text = $"Validation OK\nInstalling...";
        }

        // Enqueue install and wait for completion
        ContentsManager.Instance.Installer.Enqueue(contentInfo);

        bool installDone = false;
        bool installFailed = false;
        string failReason = null;

        // Both handlers ignore events for other content codes. A failure also sets installDone, so
        // the wait loop ends.
        System.Action<ContentsDataManager.ContentsInfo> onSuccess = (i) =>
        {
            if (i?.contentCode == contentCode)
            {
                installDone = true;
            }
        };
        System.Action<ContentsDataManager.ContentsInfo, string> onFail = (i, reason) =>
        {
            if (i?.contentCode == contentCode)
            {
                installFailed = true;
                failReason = reason;
                installDone = true;
            }
        };

        ContentEvents.InstallCompleted += onSuccess;
        ContentEvents.InstallFailed += onFail;

        // Elapsed adds Time.deltaTime once per frame, so the limit follows Unity's scaled game
        // time.
        float timeout = 120f; // 2 minutes
        float elapsed = 0f;

        while (!installDone && elapsed < timeout)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The handlers are removed once the loop ends, whether by completion or by timeout.
        ContentEvents.InstallCompleted -= onSuccess;
        ContentEvents.InstallFailed -= onFail;

        // installDone still false means the timeout ran out. Otherwise installFailed tells failure
        // from success.
        if (!installDone)
        {
            testResult = "Install timeout";
            Debug.LogError($"[InstallTest] {testResult}");

            if (installTestResultText != null)
            {
                installTestResultText.text = $"FAIL: Timeout";
            }
        }
        else if (installFailed)
        {
            testResult = $"Install FAILED: {failReason}";
            Debug.LogError($"[InstallTest] {testResult}");

            if (installTestResultText != null)
            {
                installTestResultText.text = $"FAIL: {failReason}";
            }
        }
        else
        {
            testResult = "Install SUCCESS";
            Debug.Log($"[InstallTest] {testResult}");

            if (installTestResultText != null)
            {
                installTestResultText.text = $"SUCCESS";
            }
        }
    }

    #endregion

    /// <summary>
    /// The member order sets only the default value, because ButtonFocus maps each member to its
    /// button index explicitly.
    /// </summary>
    private enum SELECTTAB
    {
        SensorCheck,
        Back,
        GoToCp,
    }
}
