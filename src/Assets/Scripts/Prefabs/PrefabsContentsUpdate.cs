/*
 * Builds one row of an update/install list, whose checkbox state is exposed as isInstall.
 * SetPrefabs binds a regular content entry, unchecked and togglable. SetUsbContent binds a USB
 * entry by game key, checked but still togglable. SetUtility binds a utility that is locked as
 * checked and grayed. SelectInstall flips the checkbox and asks the parent ContentsUpdateDisplay
 * to recompute its overall check state. Awake stores the original text colors so the non-utility
 * modes can undo the utility graying.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrefabsContentsUpdate : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI contentName;
    [SerializeField] private TextMeshProUGUI contentVer;
    [SerializeField] private Image checkImage;
    [SerializeField] private GameObject focusObject;
    [SerializeField] private GameObject unSelectcheckBox;
    [SerializeField] private GameObject selectcheckBox;
    [SerializeField] private ButtonEvent buttonEvent;
    /// <summary>
    /// Text color for utility rows, which cannot be unchecked.
    /// </summary>
    [SerializeField] private Color utilityDisabledColor = Color.gray;

    public bool isInstall { get; private set; }
    public bool isLauncher { get; private set; }
    public bool isUtility { get; private set; }
    private ContentsDataManager.ContentsInfo contentsInfo;

    /// <summary>
    /// Set only by SetUsbContent. SetPrefabs and SetUtility leave it as it was.
    /// </summary>
    public string usbGameKey { get; private set; } = "";
    private bool canToggle = true;

    private Color defaultNameColor;
    private Color defaultVerColor;

    /// <summary>
    /// Runs before any Set call, so the captured colors are the original prefab colors and not the
    /// grayed utility ones.
    /// </summary>
    void Awake()
    {
        if(contentName) defaultNameColor = contentName.color;
        if(contentVer) defaultVerColor = contentVer.color;
    }
    /// <summary>
    /// Resets the utility, launcher and toggle flags, because the row may have been used in another
    /// mode before.
    /// </summary>
    public void SetPrefabs(ContentsDataManager.ContentsInfo info)
    {
        contentsInfo = info;
        isUtility = false;
        isLauncher = false;
        canToggle = true;

        if (contentName)
        {
            // Both the master and slave tags are stripped. A null contentName leaves the text
            // null.
            contentName.text = info.contentName?
                .Replace("(MASTER)", "")
                .Replace("(SLAVE)", "")
                .Trim();
        }
        if (contentVer)
            contentVer.text = info.contentVer ?? string.Empty;

        if(contentName) contentName.color = defaultNameColor;
        if(contentVer) contentVer.color = defaultVerColor;

        SetSelected(false);
    }

    public void SetUtility(string name, string ver)
    {
        contentsInfo = null;
        isUtility = true;
        canToggle = false;

        string displayName = name ?? string.Empty;

        // 업데이터 or 팩토리리셋 or 콘트롤러 or 런처라는 단어가 들어가 있는 경우에 필수 꼬리표 달기
        if (!string.IsNullOrEmpty(name))
        {
            // The match ignores case, so "MyUpdater" is shown as "MyUpdater (Required)".
            if (name.IndexOf("Updater",     System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("FactoryReset",System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Launcher",    System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                name.IndexOf("Controller",  System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                displayName = name + " (Required)";
            }
        }

        if (contentName) 
            contentName.text = displayName;
        if (contentVer) 
            contentVer.text = ver ?? string.Empty;

        // isLauncher is set only for utilities, and separately from the Required tag.
        isLauncher = !string.IsNullOrEmpty(name) && name.IndexOf("Launcher", System.StringComparison.OrdinalIgnoreCase) >= 0;

        // With canToggle false, SelectInstall ignores clicks and SetInstallState always forces the
        // checkbox back on.
        SetSelected(true); // 유틸은 항상 선택 상태 고정
        
        if(contentName) contentName.color = utilityDisabledColor;
        if(contentVer) contentVer.color = utilityDisabledColor;
    }

    private void SetSelected(bool selected)
    {
        isInstall = selected;

        if (selectcheckBox)
            selectcheckBox.SetActive(selected);

        if (unSelectcheckBox)
            unSelectcheckBox.SetActive(!selected);
    }

    public void SelectInstall()
    {
        if (!canToggle)
        {
            return;
        }

        // The checkbox is toggled first, so the parent recomputes from the new value.
        SetSelected(!isInstall);

        // 부모 Display에 알림: 전체 체크 상태를 다시 계산하라고
        var display = GetComponentInParent<ContentsUpdateDisplay>();
        // GetComponentInParent searches this object and its ancestors. With no display found,
        // nothing is recomputed.
        if (display != null)
        {
            display.UpdateAllCheckState();
        }
    }

    // USB 전용: 프리팹 생성과 동시에 GameKey/표시명/버전 세팅 + 체크 ON
    public void SetUsbContent(string gameKey, string name, string ver)
    {
        // A null contentsInfo marks a row that is not a regular entry, so ReturnContentsInfo gives
        // null for USB and utility rows.
        contentsInfo = null;     // 기본컨텐츠 아님
        isUtility = false;
        isLauncher = false;
        canToggle = true;
        usbGameKey = gameKey;

        if (contentName) contentName.text = name ?? string.Empty;
        if (contentVer) contentVer.text = ver ?? string.Empty;
        
        if(contentName) contentName.color = defaultNameColor;
        if(contentVer) contentVer.color = defaultVerColor;

        // 처음에는 설치될 항목 → 체크 상태로
        SetSelected(true);
    }

    // 외부에서 상태 재설정 (USB/기본 동일하게 사용)
    public void SetInstallState(bool state)
    {
        // Only utility rows have canToggle false. USB rows follow the state passed in.
        if (!canToggle)
        {
            // USB/Utility는 항상 선택(true)로 고정
            SetSelected(true);
            return;
        }

        SetSelected(state);
    }

    public void SetFocusOnOff(bool isOn)
    {
        if (isOn)
        {
            // buttonEvent is optional, and focus changes are forwarded to it when present.
            buttonEvent?.OnFocusEnter();
        }
        else
        {
            buttonEvent?.OnFocusExit();
        }
    }

    // 아이템 목록에 보여주는 GameName 반환 (유틸 이름 뒤의 꼬리표 제거)
    public string GetDisplayName()
    {
        // Strips the Required tag that SetUtility adds, giving back the name as it was passed. A
        // regular name containing that text would lose it as well.
        return contentName?.text?.Replace(" (Required)", "") ?? string.Empty;
    }

    public ContentsDataManager.ContentsInfo ReturnContentsInfo()
    {
        return contentsInfo;
    }
}
