// The start (player): the registration and account panels' insides, as the scene files would set them.
// Registration_Notice and UnRegistration_Notice live in the Title scene's Managers/NoticePanel (kept across scenes);
// they are only opened from the home screen, so they are wired here once per NoticePanel, when "CommandPost" loads.
// AccountInfo is the settings page's account panel (the scene-data stand-in made it, with its AccountInfoHelper);
// only AccountInfo's own fields are set here.
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;

public static partial class Player
{
    // The NoticePanel whose registration notices are wired (a new one comes with each new Title scene).
    private static NoticePanel wiredNoticePanel;

    static partial void WireAccount(GameObject canvas, CommandPostPage page)
    {
        WireRegistrationNotices();

        var setting = canvas.GetComponentInChildren<SettingPage>(true);
        var info = Get<AccountInfo>(setting, "accountInfoObj");
        var ui = info.gameObject;
        Wire(info, "commandpostCollection", canvas.transform.Find("CommandPost").gameObject);
        Wire(info, "settingCollection", setting.gameObject);
        // The names its click handler switches on ("Back", "GoToCp", "Unregister Device").
        Wire(info, "backBtn", Btn(ui, "Back Button"));
        Wire(info, "homeBtn", Btn(ui, "GoToCp Button"));
        Wire(info, "unregiBtn", Btn(ui, "Unregister Device Button"));
        // The coupon line sits in the coupon box that it shows or hides.
        Get<TextMeshProUGUI>(info, "couponText").transform.SetParent(Get<GameObject>(info, "couponsObj").transform, false);
        // Opened by the settings page's account button; off in the scene.
        ui.SetActive(false);
    }

    private static void WireRegistrationNotices()
    {
        var panel = NoticePanel.Instance;
        if (panel == null || panel == wiredNoticePanel) return;
        wiredNoticePanel = panel;

        var reg = Get<Registration_Notice>(panel, "registrationNotice");
        foreach (var f in new[] { "titleTextEvent", "infoTextEvent", "qrRegiTextEvent", "serialTextEvent" }) NoticeText(reg, f);
        Wire(reg, "infoText", Get<LocalizeStringEvent>(reg, "infoTextEvent").GetComponent<TextMeshProUGUI>());
        // "Device number" label (serialNumbertext) above the short serial; the QR and its caption in the QR frame.
        Wire(reg, "serialNumbertext", Get<LocalizeStringEvent>(reg, "serialTextEvent").GetComponent<TextMeshProUGUI>());
        var qrFrame = Get<GameObject>(reg, "qrFrameObject");
        Get<UnityEngine.UI.Image>(reg, "qrImage").transform.SetParent(qrFrame.transform, false);
        Get<LocalizeStringEvent>(reg, "qrRegiTextEvent").transform.SetParent(qrFrame.transform, false);
        Wire(reg, "closeObject", Btn(reg.gameObject, "Notice Close Button"));

        var unreg = Get<UnRegistration_Notice>(panel, "unRegistration_Notice");
        foreach (var f in new[] { "titleTextEvent", "infoTextEvent" }) NoticeText(unreg, f);
        Wire(unreg, "infoText", Get<LocalizeStringEvent>(unreg, "infoTextEvent").GetComponent<TextMeshProUGUI>());
        // Its focus handler compares these exact names.
        Wire(unreg, "unRegi", Btn(unreg.gameObject, "Unregister Button").GetComponent<ButtonEvent>());
        Wire(unreg, "unRegiClose", Btn(unreg.gameObject, "Notice Cancel Button").GetComponent<ButtonEvent>());
    }
}
