/*
 * Shows the device registration notice. Before fading in, it fetches the short serial, sets the
 * localized texts, and draws a QR code for a registration page chosen by language, with the short
 * serial as the device parameter. If the device is not already registered, a coroutine posts the
 * board serial every 2.5 seconds until a reply contains Success. It then stores the returned ID
 * and the registration state, waits for the start-up manager's status handler, raises
 * OnRegistrationSuccess and closes. Closing stops the poll and clears
 * SettingPage.registrationCheckRoop, and updates to the extra localized texts rebuild the layout
 * one frame later.
 */
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.Networking;
using UnityEngine.UI;

public class Registration_Notice : BaseNotice
{
    /// <summary>
    /// Handle of the running poll, kept so NoticeClose can stop it; null when no poll is running.
    /// </summary>
    private Coroutine _pollCoroutine;

    [Header("등록 전용 설정")]
    [SerializeField] private RectTransform registrationFrameRectTransform;
    [SerializeField] private TextMeshProUGUI serialNumbertext;
    [SerializeField] private LocalizeStringEvent serialTextEvent;
    [SerializeField] private TextMeshProUGUI shortSerialText;
    [SerializeField] private Image qrImage;
    [SerializeField] private LocalizeStringEvent qrRegiTextEvent;
    [SerializeField] private GameObject qrFrameObject;
    [SerializeField] private GameObject closeObject;

    /// <summary>
    /// Raised from the poll after the registration state is saved and the status handler has
    /// finished.
    /// </summary>
    public event Action OnRegistrationSuccess;

    /// <summary>
    /// Hooks the serial and QR caption events so each localized text update rebuilds the frame
    /// layout; the unsubscribe below removes the same listener.
    /// </summary>
    protected override void SubscribeAdditionalLocalizeEvents()
    {
        if (serialTextEvent != null)
        {
            serialTextEvent.OnUpdateString.AddListener(OnAdditionalTextLocalized);
        }

        if (qrRegiTextEvent != null)
        {
            qrRegiTextEvent.OnUpdateString.AddListener(OnAdditionalTextLocalized);
        }
    }

    protected override void UnsubscribeAdditionalLocalizeEvents()
    {
        if (serialTextEvent != null)
        {
            serialTextEvent.OnUpdateString.RemoveListener(OnAdditionalTextLocalized);
        }

        if (qrRegiTextEvent != null)
        {
            qrRegiTextEvent.OnUpdateString.RemoveListener(OnAdditionalTextLocalized);
        }
    }

    protected override void RefreshAdditionalLocalizeEvents()
    {
        serialTextEvent?.RefreshString();
        qrRegiTextEvent?.RefreshString();
    }

    private void OnAdditionalTextLocalized(string _)
    {
        StartCoroutine(AdjustRegistrationLayout());
    }

    private IEnumerator AdjustRegistrationLayout()
    {
        // Waits one frame so the updated text is in place before the layout is rebuilt.
        yield return null;

        if (registrationFrameRectTransform != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(registrationFrameRectTransform);
        }
    }

    protected override IEnumerator OnBeforeFadeIn()
    {
        // The short serial is fetched first because SetupRegistration reads it from config for the
        // QR link and label.
        yield return StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));
        yield return StartCoroutine(SetupRegistration());

        // An already registered device gets the notice without polling.
        if (Global.Instance.CheckRegistration != "Success")
        {
            _pollCoroutine = StartCoroutine(PollRegistration());
        }
    }

    private IEnumerator PollRegistration()
    {
        string uri = "https://device-portal.example/callemex/device/3.0_Test/CALLEMEX.GetProductConnect_ID.php";
        // The poll sends the full serial number from config, while the QR code and label use the
        // short serial.
        string pcbSerialkey = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);

        Debug.Log("[Registration_Notice] PollRegistration start.");

        while (gameObject.activeSelf)
        {
            // The wait comes before each request, so the first check happens 2.5 seconds after the
            // notice opens.
            yield return new WaitForSeconds(2.5f);

            // Checked again after each wait and after each request, since the notice can be closed
            // while the coroutine is suspended.
            if (!gameObject.activeSelf)
            {
                yield break;
            }

            string pollResult = "";
            bool pollDone = false;

            var formData = new List<IMultipartFormSection>
            {
                new MultipartFormDataSection("pcbSerialkey", pcbSerialkey),
            };

            // The success callback keeps the reply text; on error pollResult stays empty, fails
            // the Success check, and the loop tries again.
            yield return StartCoroutine(
                UnityWebRequestManager.Instance.PostRequest(
                    uri,
                    formData,
                    (v) => { pollResult = v; pollDone = true; },
                    (v) => { pollDone = true; }
                )
            );

            if (!gameObject.activeSelf)
            {
                yield break;
            }

            if (pollResult.Contains("Success"))
            {
                Debug.Log("[Registration_Notice] Registration success detected.");

                // Example: the reply "Success ID : abc" splits into "Success " and " abc", and the
                // trimmed "abc" becomes the user ID; without the marker, the ID is empty.
                string[] parts = pollResult.Split(new string[] { "ID : " }, StringSplitOptions.None);
                string idFromServer = parts.Length > 1 ? parts[1].Trim() : "";

                Global.Instance.isRegistrationCheck = true;
                ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, idFromServer);
                ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "Success");
                Global.Instance.CheckRegistration = "Success";

                // Waits for the start-up manager to react to the new state before listeners are
                // told and the notice closes.
                yield return StartCoroutine(StartUpManager.Instance.HandleRegistrationStatusChangeCor());

                OnRegistrationSuccess?.Invoke();

                NoticeClose();
                yield break;
            }
        }
    }

    private IEnumerator SetupRegistration()
    {
        // Entry keys are set before RefreshString so each event loads the registration texts.
        titleTextEvent.StringReference.TableEntryReference = "Registration_Title_Key";
        infoTextEvent.StringReference.TableEntryReference = "Registration_key";
        qrRegiTextEvent.StringReference.TableEntryReference = "Registration_RegiDevice_Text";
        serialTextEvent.StringReference.TableEntryReference = "Registration_RegiDeviceNum_Text";

        titleTextEvent.RefreshString();
        infoTextEvent.RefreshString();
        qrRegiTextEvent.RefreshString();
        serialTextEvent.RefreshString();

        string shortSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);

        // A missing short serial still produces a QR code and label, with ERROR in place of the
        // serial.
        if (string.IsNullOrEmpty(shortSerial))
        {
            shortSerial = "ERROR";
        }

        // 🔥 언어에 따라 QR 링크 분기
        string qrUrl;

        string language = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

        // Only the exact value ko selects the first page; any other language, including an empty
        // one, gets the second.
        if (language == "ko")
        {
            qrUrl = $"https://device-portal.example/bbs/product_reg.php?device_go=1&device={shortSerial}";
        }
        else
        {
            qrUrl = $"https://device-portal.example/en/bbs/product_reg.php?device_go=1&device={shortSerial}";
        }

        qrImage.sprite = GenerateQRCode(qrUrl, 160);
        shortSerialText.text = shortSerial;

        shortSerialText.gameObject.SetActive(true);
        qrFrameObject.SetActive(true);
        serialNumbertext.gameObject.SetActive(true);
        closeObject.SetActive(true);
        // Close is the only button here, so it takes focus, and S or a click on it closes the
        // notice.
        closeObject.GetComponent<ButtonEvent>().OnFocusEnter();

        yield return null;
    }
    public override void OnClickEvent(GameObject targetObj)
    {
        if (targetObj != null && targetObj.name.Contains("Notice Close"))
        {
            NoticeClose();
        }
    }
    public override void OnArcadePush(string keys)
    {
        // Any key string containing S closes the notice; other keys are ignored.
        if (keys.Contains("S"))
        {
            NoticeClose();
        }
    }
    protected override void NoticeClose()
    {
        // The poll is stopped before the base close so it cannot post or write registration state
        // after the notice is gone.
        if (_pollCoroutine != null)
        {
            StopCoroutine(_pollCoroutine);
            _pollCoroutine = null;
        }

        base.NoticeClose();
        SettingPage.registrationCheckRoop = false;
    }
    private Sprite GenerateQRCode(string text, int size)
    {
        // The code is built with error correction level Q.
        QRCodeGenerator qrGen = new();

        QRCodeData qrData = qrGen.CreateQrCode(
            text,
            QRCodeGenerator.ECCLevel.Q);

        PngByteQRCode qrCode = new(qrData);
        // GetGraphic(20) draws each QR module as 20 pixels and returns PNG bytes; LoadImage
        // replaces the texture's contents and dimensions with those of the PNG, and the sprite
        // covers the full texture with a centered pivot.
        byte[] pixels = qrCode.GetGraphic(20);
        Texture2D tex = new(size, size);
        tex.LoadImage(pixels);

        return Sprite.Create(
            tex,
            new Rect(0, 0, tex.width, tex.height),
            new Vector2(0.5f, 0.5f)
        );
    }
}
