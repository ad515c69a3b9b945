/*
 * Runs the device unregistration notice. It opens with the Unregister button focused, and focus
 * moves between Unregister and Close through L/R keys, button focus events or clicks. Confirming
 * starts one unregister attempt at a time: the attempt makes sure a short serial exists, looks up
 * the public IP address, and sends a GET with the stored user ID, short serial and IP. On success
 * it clears the stored user ID and registration state, fades out and raises UnRegiEvent; on
 * failure it only logs and allows another try.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class UnRegistration_Notice : BaseNotice
{
    [Header("등록 해제 전용 설정")]
    [SerializeField] private DataDisplay dataDisplay;
    [SerializeField] private ButtonEvent unRegi;
    [SerializeField] private ButtonEvent unRegiClose;

    /// <summary>
    /// The button the S key acts on.
    /// </summary>
    ArcadeSelect arcadeSelect;
    private enum ArcadeSelect
    {
        Close, Unregi
    }

    /// <summary>
    /// Public IP returned by the lookup, sent with the unregister request.
    /// </summary>
    string ipAddress;
    public event System.Action UnRegiEvent;

    /// <summary>
    /// Set while an attempt is in flight so repeated presses or clicks start only one request;
    /// cleared on each failure branch and in both result callbacks.
    /// </summary>
    private bool _isProcessing = false;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Focus events from either button update arcadeSelect, so keys continue from a button
        // focused by the pointer; OnDisable removes them again.
        unRegi.OnFocusEntered += HandleFocusEntered;
        unRegiClose.OnFocusEntered += HandleFocusEntered;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        unRegi.OnFocusEntered -= HandleFocusEntered;
        unRegiClose.OnFocusEntered -= HandleFocusEntered;
    }

    protected override IEnumerator OnBeforeFadeIn()
    {
        yield return StartCoroutine(SetupUnRegistration());
    }

    private IEnumerator SetupUnRegistration()
    {
        // Each opening starts on Unregister, with Close unhighlighted.
        arcadeSelect = ArcadeSelect.Unregi;
        unRegiClose.OnFocusExit();
        unRegi.OnFocusEnter();

        titleTextEvent.StringReference.TableEntryReference = "Unregistration_Title_Key";
        infoTextEvent.StringReference.TableEntryReference = "Unregistration_Info_Key";

        titleTextEvent.RefreshString();
        infoTextEvent.RefreshString();

        yield return null;
    }

    public override void OnClickEvent(GameObject targetObj)
    {
        if (targetObj == null)
        {
            return;
        }

        // Close and Cancel both dismiss the notice and are checked before the Unregister match.
        if (targetObj.name.Contains("Notice Close") || targetObj.name.Contains("Notice Cancel"))
        {
            NoticeClose();
            return;
        }

        if (targetObj.name.Contains("Unregister"))
        {
            ExecuteUnRegistration();
        }
    }

    public override void OnArcadePush(string keys)
    {
        // L or R anywhere in the key string toggles focus, S selects, and other keys are ignored.
        if (keys.Contains("L") || keys.Contains("R"))
        {
            HandleLeftRightInput();
            return;
        }

        if (keys.Contains("S"))
        {
            HandleSelectInput();
        }
    }

    private void HandleLeftRightInput()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

        if (arcadeSelect == ArcadeSelect.Unregi)
        {
            arcadeSelect = ArcadeSelect.Close;
            unRegi.OnFocusExit();
            unRegiClose.OnFocusEnter();
        }
        else
        {
            arcadeSelect = ArcadeSelect.Unregi;
            unRegi.OnFocusEnter();
            unRegiClose.OnFocusExit();
        }
    }

    private void HandleSelectInput()
    {
        if (arcadeSelect == ArcadeSelect.Close)
        {
            NoticeClose();
        }
        else
        {
            ExecuteUnRegistration();
        }
    }

    private void ExecuteUnRegistration()
    {
        if (_isProcessing)
        {
            return;
        }

        _isProcessing = true;
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        StartCoroutine(GetLocationAndUnregister());
    }

    private IEnumerator GetLocationAndUnregister()
    {
        var shortSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
        // Without a stored short serial it is fetched once; if it is still empty, the attempt ends
        // and the flag is released.
        if (string.IsNullOrEmpty(shortSerial))
        {
            yield return StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));
            shortSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);

            if (string.IsNullOrEmpty(shortSerial))
            {
                Debug.LogError("[UnRegistration_Notice] Failed to get ShortSerial");
                _isProcessing = false;
                yield break;
            }
        }

        // Public IP lookup; the query field of its JSON reply holds the caller's address.
        string getBaseURi = "http://ip-api.com/json/";

        using (UnityWebRequest request = UnityWebRequest.Get(getBaseURi))
        {
            yield return request.SendWebRequest();

            // A failed lookup ends the attempt before any unregister request is sent.
            if (request.isNetworkError || request.isHttpError)
            {
                Debug.LogError($"[UnRegistration_Notice] Failed to retrieve location: {request.error}");
                _isProcessing = false;
                yield break;
            }

            JObject json = JObject.Parse(request.downloadHandler.text);
            ipAddress = json["query"].ToString();

            // The user ID is read from config at this moment, so it must still hold the registered
            // ID.
            string getUrlWithArgument = $"https://device-portal.example/bbs/product_reg_ins.php?device_go=1&type=remove&mb_id={ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID)}&device={shortSerial}&ip={ipAddress}";

            // Started without waiting, so this coroutine ends here and the callbacks finish the
            // attempt.
            StartCoroutine(UnityWebRequestManager.Instance.GetRequest(
                getUrlWithArgument,
                OnUnregiSuccess,
                OnUnregiFail
            ));
        }
    }

    private void OnUnregiSuccess(string value)
    {
        _isProcessing = false;

        // The registration state and user ID are written as empty strings and CheckRegistration is
        // reloaded from config, so it reads empty instead of Success.
        Global.Instance.isRegistrationCheck = false;
        ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, "");
        ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "");
        Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);

        // The notice fades out, then UnRegiEvent tells listeners the device is unregistered.
        StartFadeOut(true);
        UnRegiEvent?.Invoke();
    }
    private void OnUnregiFail(string value)
    {
        _isProcessing = false;

        Debug.LogError($"[UnRegistration_Notice] Unregistration failed: {value}");
    }

    /// <summary>
    /// Handles button Events from ButtonEvent script
    /// </summary>
    /// <param name="focusedButton">Calls button OnFocusEntered that involved the raised Event</param>
    private void HandleFocusEntered(ButtonEvent focusedButton)
    {
        // Focus events that arrive while the notice is inactive are ignored.
        if (!gameObject.activeSelf) return;

        unRegi.OnFocusExit();
        unRegiClose.OnFocusExit();

        // Button names must match exactly; any other name clears both highlights without changing
        // arcadeSelect.
        if (focusedButton.name.Equals("Notice Cancel Button"))
        {
            arcadeSelect = ArcadeSelect.Close;
        }
        else if (focusedButton.name.Equals("Unregister Button"))
        {
            arcadeSelect = ArcadeSelect.Unregi;
        }
    }

    protected override void NoticeClose()
    {
        // Also clears SettingPage.registrationCheckRoop, as the registration notice does.
        base.NoticeClose();
        SettingPage.registrationCheckRoop = false;
    }
}
