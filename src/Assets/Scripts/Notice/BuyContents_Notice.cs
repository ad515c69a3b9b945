/*
 * Shows a purchase notice for one content item and waits for the purchase to complete. When the
 * notice opens, the base fade-in runs SetupBuyContents, which sets the localized texts, shows the
 * QR frame and close button, and turns on polling. BuyContentQR posts the content name to the shop
 * server and gets back an item id; after a short serial is ensured, that id becomes a purchase
 * link drawn as a QR sprite. While buyContentCheck is true, Update polls the buy list about every
 * three seconds. On a matching paid entry, the notice closes and the single item or the
 * MASTER/SLAVE pair is marked bought, then either switches to start or raises a download event.
 * SetContentInfo must run before BuyContentQR or polling, since both read contentInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.Networking;
using UnityEngine.UI;
using QRCoder;
using static ContentsDataManager;

public class BuyContents_Notice : BaseNotice
{
    [Header("콘텐츠 구매 전용 설정")]
    [SerializeField] private Image qrImage;
    [SerializeField] private LocalizeStringEvent qrRegiTextEvent;
    [SerializeField] private GameObject qrFrameObject;
    [SerializeField] private GameObject closeObject;
    [SerializeField] private ContentsDetails contentsDetails;
    [SerializeField] private DataDisplay dataDisplay;

    public event Action ContentDownloadEvent;
    public event Action<ContentsInfo> ContentDownloadStartEvent;
    public event Action<ContentsInfo, ContentsInfo> ContentDownloadMasterSlaveStartEvent;

    /// <summary>
    /// Holds the last purchase link built by BuildPurchaseQrCoroutine, the same string that is
    /// encoded into the QR sprite.
    /// </summary>
    private string qrUri;
    /// <summary>
    /// Becomes true only after SetupBuyContents finishes, and NoticeClose clears it; while it is
    /// true, Update keeps polling the buy list.
    /// </summary>
    public bool buyContentCheck;
    /// <summary>
    /// Adds up seconds between polls and goes back to zero each time it reaches 3.
    /// </summary>
    private float buyContentTimer;
    private ContentsInfo contentInfo;
    /// <summary>
    /// Stops buy-list requests from overlapping. It is set before the first yield of
    /// GetBuyListCoroutine and cleared when the request ends, when no serial is available, or when
    /// the notice closes.
    /// </summary>
    private bool _isBuyListChecking;

    protected override void SubscribeAdditionalLocalizeEvents()
    {
        if (qrRegiTextEvent != null)
            qrRegiTextEvent.OnUpdateString.AddListener(OnAdditionalTextLocalized);
    }

    protected override void UnsubscribeAdditionalLocalizeEvents()
    {
        if (qrRegiTextEvent != null)
            qrRegiTextEvent.OnUpdateString.RemoveListener(OnAdditionalTextLocalized);
    }

    protected override void RefreshAdditionalLocalizeEvents()
    {
        qrRegiTextEvent?.RefreshString();
    }

    /// <summary>
    /// The localized string itself is ignored. Only the layout pass in AdjustSizeNextFrame is
    /// started, one frame after the QR text changes.
    /// </summary>
    private void OnAdditionalTextLocalized(string a)
    {
        StartCoroutine(AdjustSizeNextFrame());
    }

    private void Update()
    {
        if (buyContentCheck)
        {
            buyContentTimer += Time.deltaTime;
            // At 60 fps, deltaTime is about 0.0167, so a poll is attempted roughly every 180
            // frames. If a request is still running at that moment, this tick is skipped and the
            // timer restarts from zero.
            if (buyContentTimer >= 3f)
            {
                buyContentTimer = 0f;
                if (!_isBuyListChecking) GetBuyList();
            }
        }
    }

    protected override IEnumerator OnBeforeFadeIn()
    {
        // The base class waits for this setup to finish before it continues the fade-in.
        yield return StartCoroutine(SetupBuyContents());
    }

    // ==================== 구매 콘텐츠 설정 ====================
    private IEnumerator SetupBuyContents()
    {
        closeObject.GetComponent<ButtonEvent>().OnFocusEnter();

        // Each of the three events gets its table key first and is then refreshed so it loads in
        // the current locale. Refreshing qrRegiTextEvent also fires OnAdditionalTextLocalized.
        titleTextEvent.StringReference.TableEntryReference = "BuyContent_Title_Key";
        infoTextEvent.StringReference.TableEntryReference = "BuyContent_Info_Key";
        qrRegiTextEvent.StringReference.TableEntryReference = "BuyContent_QRInfo_Key";
        titleTextEvent.RefreshString();
        infoTextEvent.RefreshString();
        qrRegiTextEvent.RefreshString();

        qrFrameObject.SetActive(true);
        closeObject.SetActive(true);
        // Waits one frame after the objects are shown before polling is allowed to start.
        yield return null;

        buyContentCheck = true;
    }

    // ==================== 클릭 / 입력 처리 ====================
    public override void OnClickEvent(GameObject targetObj)
    {
        // The match is a substring test on the object name, so any object whose name contains
        // "Notice Close" closes the notice.
        if (targetObj != null && targetObj.name.Contains("Notice Close")) NoticeClose();
    }

    public override void OnArcadePush(string keys)
    {
        // Any key string that contains "S" closes the notice, for example "AS".
        if (keys.Contains("S")) NoticeClose();
    }
    // ==================== 데이터 입력 ====================
    public void SetContentInfo(ContentsInfo contentInfo)
    {
        this.contentInfo = contentInfo;
    }

    // ==================== 콘텐츠 구매 ====================
    public void BuyContentQR()
    {

        string uri = "https://shop.example/callemex/device/3.0_Test/CALLEMEX.GetItem.php";
        string language = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
        // The server gets only two codes: "ko" or "kr" both send "kr", and every other value,
        // including an empty one, sends "en".
        if (language == "ko" || language == "kr") language = "kr";
        else language = "en";

        // The "(MASTER)" marker is removed so a master item is looked up under its base name.
        var data = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("ContentsName", contentInfo.contentName.Replace("(MASTER)", "")),
            new MultipartFormDataSection("Language", language)
        };

        StartCoroutine(UnityWebRequestManager.Instance.PostRequest(uri, data, OnGetItemIDSuccess, OnGetItemIDFail));
    }

    private void OnGetItemIDSuccess(string value)
    {
        try
        {
            // The response must be a JSON object with an it_id field. A parse error or a missing
            // field goes to the catch block, and no QR is built.
            JObject root = JObject.Parse(value);
            string itId = root["it_id"].ToString();
            StartCoroutine(BuildPurchaseQrCoroutine(itId));
        }
        catch (Exception)
        {
        }
    }

    private IEnumerator BuildPurchaseQrCoroutine(string itId)
    {
        // After this wait the code continues even if the serial is still empty, so the device
        // parameter can be blank.
        yield return StartCoroutine(EnsureShortSerialForServer("BuyContentQR"));

        string shortSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial);
        if (string.IsNullOrEmpty(shortSerial))
        {
            Debug.LogWarning("[BuyContents_Notice] ShortSerial empty. QR device parameter will be empty.");
        }

        string language = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);
        // Only an exact "ko" picks the Korean shop path. Every other value, "kr" included, uses
        // the English path.
        qrUri = language == "ko"
            ? "https://shop.example/shop/qr_order.php?it_id=" + itId + "&device=" + shortSerial
            : "https://shop.example/en/shop/qr_order.php?it_id=" + itId + "&device=" + shortSerial;

        SendBuyLinkToIot(qrUri);
        // The 160 only sets the starting texture size; LoadImage later replaces it with the PNG's
        // real size.
        qrImage.sprite = GenerateQRCode(qrUri, 160);
    }

    private void OnGetItemIDFail(string value)
    {
        Debug.LogError("[BuyContents_Notice] QR request failed: " + value);
    }

    private void SendBuyLinkToIot(string url)
    {
        Debug.Log("[BuyContents_Notice] (Editor) BuyLink: " + url);
    }

    // ==================== QR 코드 생성 ====================
    private Sprite GenerateQRCode(string text, int size)
    {
        QRCodeGenerator qrGenerator = new QRCodeGenerator();
        // ECC level Q lets a scanner recover a code with about a quarter of its data damaged.
        QRCodeData qrCodeData = qrGenerator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
        PngByteQRCode pngByteQRCode = new PngByteQRCode(qrCodeData);
        // Draws 20 pixels per module with quiet zones. For example, a 25-module code with 4-module
        // borders on each side becomes (25+8)*20 = 660 pixels square.
        byte[] pngBytes = pngByteQRCode.GetGraphic(20, true);

        Texture2D qrTexture = new Texture2D(size, size);
        // LoadImage resizes the texture to the PNG's dimensions, which is why the sprite rect
        // reads width and height back from the texture.
        qrTexture.LoadImage(pngBytes);

        return Sprite.Create(qrTexture, new Rect(0, 0, qrTexture.width, qrTexture.height), new Vector2(0.5f, 0.5f));
    }

    private IEnumerator EnsureShortSerialForServer(string caller)
    {
        if (!string.IsNullOrEmpty(ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial)))
            yield break;

        // When offline, this returns without a serial, so callers must check the config value
        // again themselves.
        if (!Global.Instance.isInternet)
        {
            Debug.LogWarning("[BuyContents_Notice] ShortSerial empty and internet unavailable. Skip " + caller + ".");
            yield break;
        }

        Debug.Log("[BuyContents_Notice] ShortSerial empty - fetching for " + caller);
        // Blocks until the startup manager's fetch coroutine ends, whether or not the fetch
        // succeeded.
        yield return StartCoroutine(StartUpManager.Instance.GetShortSerialKey(SerialManager.Instance.serialKey));
    }

    private bool HasShortSerialForServer(string caller)
    {
        bool ok = !string.IsNullOrEmpty(ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial));
        if (!ok)
            Debug.LogWarning("[BuyContents_Notice] ShortSerial empty. Skip " + caller + ".");
        return ok;
    }

    // ==================== 구매 확인 반복 ====================
    private void GetBuyList()
    {
        StartCoroutine(GetBuyListCoroutine());
    }

    private IEnumerator GetBuyListCoroutine()
    {
        string uri = "https://shop.example/callemex/device/3.0_Test/CALLEMEX.GetBuyList.php";
        _isBuyListChecking = true;

        yield return StartCoroutine(EnsureShortSerialForServer("GetBuyList"));
        // This check runs after the ensure step because that step can finish without having
        // obtained a serial.
        if (!HasShortSerialForServer("GetBuyList"))
        {
            _isBuyListChecking = false;
            yield break;
        }

        // The request identifies the device by its short serial and the account by its user id.
        var data = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("mb_pcbserial", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial)),
            new MultipartFormDataSection("mb_id", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.UserID))
        };

        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(uri, data, OnGetBuyListSuccess, OnGetBuyListFail));
        // Cleared once the request coroutine ends, whichever callback ran.
        _isBuyListChecking = false;
    }

    private void OnGetBuyListSuccess(string value)
    {
        try
        {
            // Expects an array of order objects, each with it_name and ct_status. Any parse or
            // field error is caught and logged.
            JArray buyArray = JArray.Parse(value);
            foreach (JObject contents in buyArray)
            {
                // The order name is compared with "(MASTER)" stripped from the content name, the
                // same form BuyContentQR sends.
                if (contents["it_name"].ToString() == contentInfo.contentName.Replace("(MASTER)", ""))
                {
                    string status = contents["ct_status"].ToString();
                    // Three status strings count as purchased. The first matching order finishes
                    // the purchase and stops the loop.
                    if (status == "입금" || status == "완료" || status == "배송")
                    {
                        ProcessPurchaseComplete();
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("[BuyContents_Notice] Purchase check failed: " + ex.Message);
        }
    }

    private void ProcessPurchaseComplete()
    {
        // Closes the notice and stops polling before any bought state is updated.
        NoticeClose();
        buyContentCheck = false;

        // A name containing "(MASTER)" is handled as a master with a matching slave item.
        if (contentInfo.contentName.Contains("(MASTER)"))
            ProcessMasterSlaveContent();
        else
            ProcessSingleContent();
    }

    private void ProcessSingleContent()
    {
        ContentsManager.Instance.UpdateBuyContents(contentInfo);
        // Content that needs no install switches the details button straight to start. Otherwise
        // ContentDownloadStartEvent is raised for the listener, which NoticePanel relays.
        if (!contentInfo.needInstall)
        {
            ContentsDetails.Instance.SetButtonToStart();
            ContentsDetails.Instance.SetButtonSize(true);
        }
        else
        {
            ContentDownloadStartEvent?.Invoke(contentInfo);
        }
    }

    private void ProcessMasterSlaveContent()
    {
        ContentsInfo slaveContent = FindSlaveContent();
        ContentsManager.Instance.UpdateBuyContents(contentInfo);
        ContentsManager.Instance.UpdateBuyContents(slaveContent);

        // The start button appears only when a slave was found and neither item needs install. If
        // a slave exists and either item needs install, the pair download event is raised. If no
        // slave is found, neither happens.
        if (!contentInfo.needInstall && slaveContent != null && !slaveContent.needInstall)
        {
            ContentsDetails.Instance.SetButtonToStart();
            ContentsDetails.Instance.SetButtonSize(true);
        }
        else if (slaveContent != null)
        {
            ContentDownloadMasterSlaveStartEvent?.Invoke(contentInfo, slaveContent);
        }
    }
    private ContentsInfo FindSlaveContent()
    {
        // For example, "Game(MASTER)" becomes "Game(SLAVE)". The first merged content whose name
        // contains that string is returned.
        string target = contentInfo.contentName.Replace("MASTER", "SLAVE");
        for (int i = 0; i < ContentsManager.Instance.DataManager.MergeContents.Count; i++)
        {
            if (ContentsManager.Instance.DataManager.MergeContents[i].contentName.Contains(target))
                return ContentsManager.Instance.DataManager.MergeContents[i];
        }
        return null;
    }

    private void OnGetBuyListFail(string value)
    {
        Debug.LogError("[BuyContents_Notice] Buy list request failed: " + value);
    }

    // ==================== 공지 닫기 ====================
    protected override void NoticeClose()
    {
        // Both flags are reset before the base close, so the next opening starts with no poll
        // pending and a fresh setup.
        buyContentCheck = false;
        _isBuyListChecking = false;
        base.NoticeClose();
        // Closing also clears the static registration loop flag on SettingPage.
        SettingPage.registrationCheckRoop = false;
    }
}
