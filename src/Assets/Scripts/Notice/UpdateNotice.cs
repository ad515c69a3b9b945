/*
 * Shows the content-update prompt. ContentNameInput takes installed content, finds the server
 * entry with the same code, keeps it only when its version is newer, and puts the content name
 * into the info text. The OK choice downloads the kept entry, or a master together with its
 * matching slave, and closes the notice; the close choice only closes. Focus sits on OK when the
 * notice is enabled, and L/R keys toggle between OK and the small close button, while _busy blocks
 * a second start during an ExecuteDownload call.
 */
using TMPro;
using UnityEngine;

public class UpdateNotice : BaseNotice
{
    [Header("업데이트 전용 설정")]
    [SerializeField] private GameObject bigCloseObject;
    [SerializeField] private GameObject twoBtnObject;
    [SerializeField] private SettingPage settingPage;
    [SerializeField] private ButtonEvent bigCloseFocus;
    [SerializeField] private ButtonEvent smallBtnFocus;
    [SerializeField] private ButtonEvent okBtnFocus;

    /// <summary>
    /// Server entry to download; set only by ContentNameInput when the server version is newer, and
    /// otherwise left as it was.
    /// </summary>
    private ContentsDataManager.ContentsInfo contentInfo;
    private enum Arcade { None, Ok, SmallClose }
    Arcade arcade;
    private bool _busy;

    protected override void OnEnable()
    {
        base.OnEnable();

        AllFocusOff();
        // Each opening focuses OK.
        arcade = Arcade.Ok;
        okBtnFocus.OnFocusEnter();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        bigCloseFocus.OnFocusEntered -= HandleFocusEntered;
        smallBtnFocus.OnFocusEntered -= HandleFocusEntered;
        okBtnFocus.OnFocusEntered -= HandleFocusEntered;
    }

    public override void OnClickEvent(GameObject targetObj)
    {
        if (targetObj == null)
        {
            return;
        }

        if (targetObj.name.Contains("Notice Close"))
        {
            NoticeClose();
            return;
        }

        if (targetObj.name.Contains("Notice Ok"))
        {
            ExecuteDownload();
        }
    }

    public override void OnArcadePush(string keys)
    {
        if (keys.Contains("L") || keys.Contains("R"))
        {
            HandleLeftRightInput();
            return;
        }

        if (keys.Contains("S"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

            // S on OK downloads; S in any other state closes the notice.
            if (arcade == Arcade.Ok)
            {
                ExecuteDownload();
            }
            else
            {
                NoticeClose();
            }
        }
    }

    private void HandleLeftRightInput()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

        // L and R toggle between OK and the small close button; from None nothing changes.
        if (arcade == Arcade.Ok)
        {
            arcade = Arcade.SmallClose;
            AllFocusOff();
            smallBtnFocus.OnFocusEnter();
            return;
        }

        if (arcade == Arcade.SmallClose)
        {
            arcade = Arcade.Ok;
            AllFocusOff();
            okBtnFocus.OnFocusEnter();
        }
    }
    public void ContentNameInput(ContentsDataManager.ContentsInfo content)
    {
        // System.Version compares field by field, so 1.10.0 counts as newer than 1.9.0.
        System.Version installedVer = new System.Version(content.installedVer);

        var serverList = ContentsManager.Instance.CheckInfoDownloadContents();
        for (int i = 0; i < serverList.Count; i++)
        {
            if (serverList[i].contentCode == content.contentCode)
            {
                System.Version serverVer = new System.Version(serverList[i].contentVer);
                // An equal or older server version leaves contentInfo unchanged.
                if (serverVer <= installedVer)
                {
                    break;
                }

                contentInfo = serverList[i];
                break;
            }
        }

        if (infoTextEvent != null)
        {
            // The content name fills the info string's argument.
            infoTextEvent.StringReference.Arguments = new object[] { content.contentName };
            infoTextEvent.RefreshString();
        }
    }

    private void ExecuteDownload()
    {
        if (_busy)
        {
            return;
        }

        _busy = true;

        // With no target, for example when no newer version was found, the notice stays open and
        // shows a message.
        if (contentInfo == null || string.IsNullOrEmpty(contentInfo.contentCode))
        {
            infoText?.SetText("No target content info.");
            _busy = false;
            return;
        }

        string contentCode = contentInfo.contentCode;

        // If a download or install is already running for this code, the notice closes instead of
        // starting another.
        if (ContentsManager.Instance?.Downloader?.IsDownloadingFor(contentCode) == true
         || ContentsManager.Instance?.Installer?.IsInstallingFor(contentCode) == true)
        {
            infoText?.SetText("Already in progress...");
            NoticeClose();
            _busy = false;
            return;
        }

        // A master is downloaded together with its slave; if no slave is found, nothing starts and
        // the notice stays open.
        if (contentInfo.isMaster)
        {
            var target = FindSlaveForMaster(contentInfo);
            if (target == null)
            {
                infoText?.SetText("SLAVE content not found.");
                _busy = false;
                return;
            }
            ContentsManager.Instance.DownloadMasterSlave(contentInfo, target);
        }
        else
        {
            ContentsManager.Instance.DownloadContent(contentInfo);
        }

        NoticeClose();
        _busy = false;

    }

    private ContentsDataManager.ContentsInfo FindSlaveForMaster(ContentsDataManager.ContentsInfo master)
    {
        if (master == null) return null;

        // Example: a master named "Game MASTER" gives "Game SLAVE", and the first merged entry
        // whose name contains that text is returned; the replacement is case-sensitive.
        string slaveName = master.contentName.Replace("MASTER", "SLAVE");
        var list = ContentsManager.Instance?.DataManager?.MergeContents;

        if (list == null) return null;

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].contentName.Contains(slaveName))
            {
                return list[i];
            }
        }

        return null;
    }

    private void HandleFocusEntered(ButtonEvent focusedButton)
    {
        AllFocusOff();

        if (!gameObject.activeSelf)
        {
            return;
        }

        bigCloseFocus.OnFocusExit();
        smallBtnFocus.OnFocusExit();
        okBtnFocus.OnFocusExit();
    }

    /// <summary>
    /// Removes focus from all three buttons before one is set.
    /// </summary>
    private void AllFocusOff()
    {
        okBtnFocus.OnFocusExit();
        smallBtnFocus.OnFocusExit();
        bigCloseFocus.OnFocusExit();
    }
}
