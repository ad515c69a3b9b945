/*
 * Shows one notice's title and start date in a list row, remembers the row's index, and can toggle
 * a focus highlight. OnClick raises OnItemClicked with that index, and listeners can read the
 * notice back through GetNoticeData.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class NoticeListItem : MonoBehaviour
{
    [Header("UI References")]
    [SerializeField] private TextMeshProUGUI titleText;
    [SerializeField] private TextMeshProUGUI dateText;
    [SerializeField] private GameObject focusImage;

    private ServerNoticeItem _noticeData;
    private int _index;

    public event System.Action<int> OnItemClicked;

    private void Awake()
    {
        // The child lookup runs only when titleText is unassigned, so if titleText is set in the
        // inspector, the date and focus references are not searched for. Later code tolerates any
        // reference that stays null.
        if (titleText == null)
        {
            Transform gameObjectChild = transform.Find("GameObject");
            if (gameObjectChild != null)
            {
                Transform textChild = gameObjectChild.Find("Text");
                if (textChild != null)
                    titleText = textChild.GetComponent<TextMeshProUGUI>();

                Transform dateChild = gameObjectChild.Find("Date");
                if (dateChild != null)
                    dateText = dateChild.GetComponent<TextMeshProUGUI>();

                Transform focusChild = gameObjectChild.Find("FocusImage");
                if (focusChild != null)
                    focusImage = focusChild.gameObject;
            }
        }
    }

    public void SetData(ServerNoticeItem notice, int index)
    {
        _noticeData = notice;
        _index = index;

        if (titleText != null)
            titleText.text = notice.Title;

        if (dateText != null)
            dateText.text = notice.StartDate ?? "";

        // Clears the highlight so that a row which has been given new data does not keep an
        // earlier focus.
        SetFocus(false);
        Debug.Log($"[NoticeListItem] SetData - Index: {index}, Title: {notice.Title}");
    }

    public void SetFocus(bool isFocused)
    {
        if (focusImage != null)
        {
            focusImage.SetActive(isFocused);
        }
    }
    public ServerNoticeItem GetNoticeData()
    {
        return _noticeData;
    }

    public int GetIndex()
    {
        return _index;
    }

    public void OnClick()
    {
        Debug.Log($"[NoticeListItem] Clicked - Index: {_index}, Title: {_noticeData?.Title}");
        // Before SetData has run, the index passed here is 0, and the null-conditional access
        // keeps the log line from failing.
        OnItemClicked?.Invoke(_index);
    }
}
