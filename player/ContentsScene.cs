// The contents panels of the home screen ("CommandPost"), as their scene file would set them: the content detail
// page (ContentsDetails: its Long Button / Back / Delete buttons, the button and info texts with their string-table
// localizers, the video area that takes focus, its spinners switched off), the software-update list
// (ContentsUpdateDisplay: the row prefab, Cancel / Update Button / Select All, the pagination arrows) with its install
// page (UpdatePage, switched off), and the notice that offers a content update (UpdateNotice).
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

public static partial class Player
{
    static partial void WireContents(GameObject canvas, CommandPostPage page)
    {
        WireContentsDetails(canvas.transform.Find("ContentsDetails").GetComponent<ContentsDetails>(), page);
        WireUpdateDisplay(Get<ContentsUpdateDisplay>(page, "contentsUpdateDisplay"));
        WireUpdateNotice();
    }

    // A text carrying a localizer of the given string table (the scene binds the localizer to the text it sits on).
    private static LocalizeStringEvent Localized(GameObject text, string table)
    {
        var e = text.AddComponent<LocalizeStringEvent>();
        e.SetTable(table);
        return e;
    }

    private static void WireContentsDetails(ContentsDetails detail, CommandPostPage page)
    {
        var go = detail.gameObject;
        var longBtn = Btn(go, "Long Button");
        var longText = Child(longBtn, "Text", typeof(TextMeshProUGUI));
        Wire(detail, "longBtn", longBtn);
        Wire(detail, "longButtonText", longText.GetComponent<TextMeshProUGUI>());
        Wire(detail, "longButtonTextEvent", Localized(longText, "ContentDetail"));
        Wire(detail, "backBtn", Btn(go, "Back"));
        Wire(detail, "deleteBtn", Btn(go, "Delete"));
        var info = Get<TextMeshProUGUI>(detail, "infoText").gameObject;
        Wire(detail, "shortInfoTextEvent", Localized(info, "ContentDetail"));
        var price = Child(go, "Price", typeof(TextMeshProUGUI));
        Wire(detail, "priceTextEvent", Localized(price, "ContentDetail"));
        Get<RawImage>(detail, "displayImage").gameObject.AddComponent<ButtonEvent>();
        Wire(detail, "masterslaveView", Get<GameObject>(page, "masterslaveView"));
        foreach (var (f, name) in new[] { ("videoLoading", "Video Loading"), ("deleteLoading", "Delete Loading") })
        {
            var spinner = Child(go, name, typeof(Loading));
            spinner.SetActive(false);
            Wire(detail, f, spinner.GetComponent<Loading>());
        }
        foreach (var f in new[] { "bookmarkOn", "multiIcon" }) Get<GameObject>(detail, f).SetActive(false);
    }

    private static void WireUpdateDisplay(ContentsUpdateDisplay display)
    {
        var go = display.gameObject;
        var scroll = Get<ScrollRect>(display, "scrollRect");
        Wire(display, "spawnPoint", scroll.content.gameObject);
        Wire(display, "prefabsContentsUpdateObj", UpdateRowPrefab());
        Wire(display, "cancelButtonObj", Btn(go, "Cancel"));
        Wire(display, "updateButtonObj", Btn(go, "Update Button"));
        var selectAll = Btn(go, "Select All");
        Wire(display, "allChecked", Child(selectAll, "All Checked"));
        Wire(display, "notChecked", Child(selectAll, "Not Checked"));
        Wire(display, "selectAllFocus", Child(selectAll, "Focus"));
        var pagination = Get<GameObject>(display, "paginationPanel");
        Wire(display, "leftArrowBtn", Btn(pagination, "Page Left").GetComponent<Button>());
        Wire(display, "rightArrowBtn", Btn(pagination, "Page Right").GetComponent<Button>());
        foreach (var f in new[] { "currentPageText", "totalPageText" }) Get<Component>(display, f).transform.SetParent(pagination.transform, false);

        // The install page covers the list while it works; the list and its background are what it closes on an error.
        var updatePage = Get<UpdatePage>(display, "updatePage");
        Wire(updatePage, "softwareUpdatePage", go);
        Wire(updatePage, "softwareUpdatePageBg", Get<GameObject>(display, "background"));
        updatePage.gameObject.SetActive(false);
    }

    // One row of the update list: the row is named "Content NNN" by the display (its click handler reads the number),
    // with a name and a version text and the check boxes.
    private static GameObject UpdateRowPrefab()
    {
        var row = Engine.NewPrefab("Content");
        foreach (var t in new[] { typeof(Image), typeof(ButtonEvent), typeof(PrefabsContentsUpdate), typeof(ScrollRectHandler) }) row.AddComponent(t);
        var c = row.GetComponent<PrefabsContentsUpdate>();
        foreach (var (field, name) in new[] { ("contentName", "Name Text"), ("contentVer", "Ver Text") })
        {
            var text = Engine.NewPrefab(name);
            text.transform.SetParent(row.transform, false);
            Set(c, field, text.AddComponent<TextMeshProUGUI>());
        }
        foreach (var (field, name) in new[] { ("selectcheckBox", "Selected"), ("unSelectcheckBox", "Unselected"), ("focusObject", "Focus") })
        {
            var box = Engine.NewPrefab(name);
            box.transform.SetParent(row.transform, false);
            Set(c, field, box);
        }
        Set(c, "checkImage", row.transform.Find("Selected").gameObject.AddComponent<Image>());
        Set(c, "buttonEvent", row.GetComponent<ButtonEvent>());
        return row;
    }

    // UpdateNotice (asks before a content update): its title and info from the "Notice" table (the info takes the
    // content's name), the big close, and the OK / small close pair; its click handler matches "Notice Ok" / "Notice Close".
    // The notice lives with the Title scene's managers (kept across scenes), so it is wired once.
    private static UpdateNotice wiredUpdateNotice;

    private static void WireUpdateNotice()
    {
        var notice = Engine.Find<UpdateNotice>(true).FirstOrDefault();
        if (notice == null || notice == wiredUpdateNotice) return;
        wiredUpdateNotice = notice;
        foreach (var (field, key) in new[] { ("titleTextEvent", "UpdateNotice_Title_Key"), ("infoTextEvent", "UpdateNotice_Info_Key") })
        {
            var ev = Get<LocalizeStringEvent>(notice, field);
            if (ev.GetComponent<TextMeshProUGUI>() == null) ev.gameObject.AddComponent<TextMeshProUGUI>();
            ev.StringReference.SetReference("Notice", key);
        }
        Wire(notice, "infoText", Get<LocalizeStringEvent>(notice, "infoTextEvent").GetComponent<TextMeshProUGUI>());
        var big = Btn(notice.gameObject, "Notice Close Big Button");
        Wire(notice, "bigCloseObject", big);
        Wire(notice, "bigCloseFocus", big.GetComponent<ButtonEvent>());
        big.SetActive(false);
        var two = Get<GameObject>(notice, "twoBtnObject");
        var ok = Btn(two, "Notice Ok Button");
        var small = Btn(two, "Notice Close Small Button");
        Wire(notice, "okBtnFocus", ok.GetComponent<ButtonEvent>());
        Wire(notice, "smallBtnFocus", small.GetComponent<ButtonEvent>());
        foreach (var (button, key) in new[] { (ok, "ok_key"), (small, "Close_key") })
            Child(button, "Text", typeof(LocalizeStringEvent)).GetComponent<LocalizeStringEvent>().StringReference.SetReference("Notice", key);
    }
}
