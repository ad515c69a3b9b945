// The start (player): the insides of the home screen's online panels, as the scene files would set them: the content
// detail's layout (ContentsDetails; its buttons and texts are in ContentsScene.cs), the server notice popup, list and detail, the attendance popup (DailyCheckManager), the
// home coupon icon, and the purchase and alarm notices. Only what the code needs in a given shape is set: the names its
// click handlers switch on, objects that carry a ButtonEvent, the string table of each localized text (set in the
// inspector in Unity), arrays of the needed length, the list item prefab, and the parts a scene holds switched off.
// Images that carry their words in the art (the attendance stamps, "coupon issued") get a TMP label with those words,
// so that `show` prints what a person would see.
// Alarm_Notice and BuyContents_Notice live in the Title scene's Managers/NoticePanel (kept across scenes); they are
// opened only from the home screen, so they are wired here once per NoticePanel, when "CommandPost" loads.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public static partial class Player
{
    // The NoticePanel whose purchase and alarm notices are wired (a new one comes with each new Title scene).
    private static NoticePanel onlineNoticePanel;

    static partial void WireOnlinePanels(GameObject canvas, CommandPostPage page)
    {
        WireDetailLayout(canvas, page);
        WireServerNotices(canvas);
        WireDailyCheck(page);
        // The home screen's coupon icon: shown by the page while a coupon is held, off in the scene.
        var coupon = Get<GameObject>(page, "couponObject");
        ArtText(coupon, "Coupon");
        coupon.SetActive(false);
        WirePurchaseNotices();
    }

    // The content detail's buttons, texts and spinners are wired with the contents panels (ContentsScene.cs); here only
    // what its online jobs need besides: a description taller than its view (the scroll), the Master/Slave choice where
    // both the home page and the detail can show it, and the scroll arrows off.
    private static void WireDetailLayout(GameObject canvas, CommandPostPage page)
    {
        var detail = canvas.transform.Find("ContentsDetails").GetComponent<ContentsDetails>();
        // The web-view image and the video under the title are taller than the view.
        var scroll = Get<ScrollRect>(detail, "contentsScrollRect");
        (scroll.viewport ?? (RectTransform)scroll.transform).sizeDelta = new Vector2(1000, 740);
        scroll.content.sizeDelta = new Vector2(1000, 1740);
        // The Master/Slave choice is the home page's one; it sits on the canvas above the home and detail panels.
        var masterSlave = Get<MasterSlave>(page, "masterslave");
        masterSlave.transform.SetParent(canvas.transform, false);
        if (Get<MasterSlave>(detail, "masterslave") != masterSlave) Wire(detail, "masterslave", masterSlave);
        foreach (var f in new[] { "upArrowImg", "downArrowImg" }) Get<GameObject>(detail, f).SetActive(false);
    }

    private static void WireServerNotices(GameObject canvas)
    {
        // The boot popup: page text, arrows, skip toggle with its check marks, close; notice items are made from a prefab.
        var popup = canvas.transform.Find("ServerNoticePanel").GetComponent<ServerNoticePanel>();
        Wire(popup, "noticeItemPrefab", Engine.NewPrefab("ServerNoticeItem"));
        var toggle = Get<Toggle>(popup, "skipToggle").gameObject;
        ArtText(toggle, "Do not show today");
        foreach (var (f, mark) in new[] { ("checkImage", "[v]"), ("uncheckImage", "[ ]") })
        {
            var img = Get<GameObject>(popup, f);
            img.transform.SetParent(toggle.transform, false);
            ArtText(img, mark);
        }
        ArtText(Get<GameObject>(popup, "closeButton"), "Close");

        // The list ("Alarm" top button): items are copies of the "ServerNotice" prefab (its click handler matches
        // "ServerNotice(Clone)"); the page numbers sit in the pagination panel that is hidden for a single page.
        var list = canvas.transform.Find("ServerNoticeCollection").GetComponent<ServerNoticeCollection>();
        var item = Engine.NewPrefab("ServerNotice");
        item.AddComponent<Image>();
        item.AddComponent<NoticeListItem>();
        Wire(list, "serverNoticePrefab", item);
        Wire(list, "spawnPoint", Get<ScrollRect>(list, "scrollRect").content);
        var pagination = Get<GameObject>(list, "paginationPanel");
        foreach (var f in new[] { "leftArrowBtn", "rightArrowBtn", "currentPageText", "totalPageText" })
            Get<Component>(list, f).transform.SetParent(pagination.transform, false);
        ArtText(Get<GameObject>(list, "backButton"), "Back");
        var detail = canvas.transform.Find("ServerNoticeDetail").GetComponent<ServerNoticeDetail>();
        ArtText(Get<GameObject>(detail, "backButton"), "Back");
        Get<GameObject>(detail, "backButtonFocus").SetActive(false);
        Get<GameObject>(list, "backButtonFocus").SetActive(false);
    }

    private static void WireDailyCheck(CommandPostPage page)
    {
        var daily = Get<DailyCheckManager>(page, "dailyCheckManager");
        // Seven day stamps per language, inside that language's collection; the "done" and "coupon" art.
        foreach (var (lang, done, coupon) in new[] { ("kr", "출석 완료!", "7일 출석 쿠폰 발급!"), ("en", "Checked in!", "7-day coupon issued!") })
        {
            var collection = Get<GameObject>(daily, lang + "Collection");
            Wire(daily, lang + "CheckImagesCollection", Enumerable.Range(1, 7)
                .Select(i => ArtText(Child(collection, $"Day {i}"), lang == "kr" ? $"{i}일차 출석" : $"Day {i} checked")).ToArray());
            ArtText(Get<GameObject>(daily, lang + "AttendanceComplete"), done);
            ArtText(Get<GameObject>(daily, lang + "CouponIssued"), coupon);
        }
        ArtText(daily.transform.Find("Attend").gameObject, "Attend");
        ArtText(daily.transform.Find("Do not view again").gameObject, "Do not view again today");
    }

    private static void WirePurchaseNotices()
    {
        var panel = NoticePanel.Instance;
        if (panel == null || panel == onlineNoticePanel) return;
        onlineNoticePanel = panel;

        // Alarm: one big close button, or Ok and a small close; its click handler matches "Notice Ok" / "Notice Close".
        var alarm = Get<Alarm_Notice>(panel, "alarm_Notice");
        NoticeText(alarm, "titleTextEvent");
        NoticeText(alarm, "infoTextEvent");
        Wire(alarm, "infoText", Get<LocalizeStringEvent>(alarm, "infoTextEvent").GetComponent<TextMeshProUGUI>());
        var big = Btn(alarm.gameObject, "Notice Close Big Button");
        Wire(alarm, "bigCloseObject", big);
        Wire(alarm, "bigCloseFocus", big.GetComponent<ButtonEvent>());
        OnlineNoticeCaption(big, "Close_key");
        var two = Get<GameObject>(alarm, "twoBtnObject");
        var ok = Btn(two, "Notice Ok Button");
        var small = Btn(two, "Notice Close Small Button");
        Wire(alarm, "okBtnFocus", ok.GetComponent<ButtonEvent>());
        Wire(alarm, "smallBtnFocus", small.GetComponent<ButtonEvent>());
        OnlineNoticeCaption(ok, "ok_key");
        OnlineNoticeCaption(small, "Close_key");

        // Purchase: title, info, the QR with its caption in the QR frame, and the close button.
        var buy = Get<BuyContents_Notice>(panel, "buyContents_Notice");
        foreach (var f in new[] { "titleTextEvent", "infoTextEvent", "qrRegiTextEvent" }) NoticeText(buy, f);
        Wire(buy, "infoText", Get<LocalizeStringEvent>(buy, "infoTextEvent").GetComponent<TextMeshProUGUI>());
        var qrFrame = Get<GameObject>(buy, "qrFrameObject");
        Get<Image>(buy, "qrImage").transform.SetParent(qrFrame.transform, false);
        Get<LocalizeStringEvent>(buy, "qrRegiTextEvent").transform.SetParent(qrFrame.transform, false);
        var close = Btn(buy.gameObject, "Notice Close Button");
        Wire(buy, "closeObject", close);
        OnlineNoticeCaption(close, "Close_key");
    }

    // A button's fixed caption from the "Notice" table.
    private static void OnlineNoticeCaption(GameObject button, string key)
    {
        var ev = Child(button, "Text", typeof(LocalizeStringEvent)).GetComponent<LocalizeStringEvent>();
        ev.StringReference.SetReference("Notice", key);
    }

    // The words an image shows in its art, as a TMP text on it.
    private static GameObject ArtText(GameObject go, string text)
    {
        var tmp = go.GetComponent<TextMeshProUGUI>() ?? go.AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        return go;
    }
}
