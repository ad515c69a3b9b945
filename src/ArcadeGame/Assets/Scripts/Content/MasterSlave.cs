/*
 * Shows a choice between a master and a slave version of one content entry, plus a back button,
 * and reacts to arcade keys, clicks and focus events from ButtonEvent components. SetImage stores
 * masterContent and slaveContent, which ButtonSelect later starts through ContentsManager.
 * OnEnable saves the current Global.Instance.nowPage, makes this object the current page and
 * focuses the master button. Up/down keys and focus events change arcadeSelect, and ButtonSelect
 * acts on it: it starts the chosen content or restores the saved page, then deactivates this
 * object. OnDisable removes the focus handlers that OnEnable added.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MasterSlave : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI contentsName;
    [SerializeField] private Image masterImg;
    [SerializeField] private Image slaveImg;
    [SerializeField] private GameObject back;

    ContentsDataManager.ContentsInfo masterContent;
    ContentsDataManager.ContentsInfo slaveContent;

    /// <summary>
    /// Page that was current when this object was enabled. Only the Back choice writes it back to
    /// Global.Instance.nowPage; starting content leaves nowPage pointing at this object.
    /// </summary>
    GameObject nowPageBackUp;

    enum ArcadeSelect
    {
        Master,
        Slave,
        Back
    }
    /// <summary>
    /// Current selection. It is reset to Master on every enable, so each opening starts on the
    /// master button.
    /// </summary>
    ArcadeSelect arcadeSelect = ArcadeSelect.Master;

    private void OnEnable()
    {
        AllFocusOff();
        // Handlers are added on every enable and removed in OnDisable, so repeated open and close
        // cycles do not stack subscriptions.
        FocusEventAdd();
        // This must run before nowPage is overwritten below, or the backup would hold this object
        // itself.
        nowPageBackUp = Global.Instance.nowPage;
        arcadeSelect = ArcadeSelect.Master;
        Global.Instance.nowPage = this.gameObject;
        masterImg.GetComponent<ButtonEvent>().OnFocusEnter();
    }

    public void PassOnClickEvent(GameObject targetObj)
    {
        // Matching is by substring of the clicked object's name, checked in the order Back,
        // Master, Slave; a name that matches none of them does nothing.
        if (targetObj.name.Contains("Back"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            arcadeSelect = ArcadeSelect.Back;
            ButtonSelect();
            return;
        }
        if (targetObj.name.Contains("Master"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            arcadeSelect = ArcadeSelect.Master;
            ButtonSelect();
            return;
        }
        if (targetObj.name.Contains("Slave"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            arcadeSelect = ArcadeSelect.Slave;
            ButtonSelect();
        }
    }

    public void PassOnArcadeEvent(string keys)
    {
        // Up and down cycle through Master, Slave and Back with wrap-around: down from Back goes
        // to Master, and up from Master goes to Back.
        if (keys == "U")
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            switch (arcadeSelect)
            {
                case ArcadeSelect.Master:
                    arcadeSelect = ArcadeSelect.Back;
                    break;
                case ArcadeSelect.Slave:
                    arcadeSelect = ArcadeSelect.Master;
                    break;
                case ArcadeSelect.Back:
                    arcadeSelect = ArcadeSelect.Slave;
                    break;
            }
        }
        if (keys == "D")
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);
            switch (arcadeSelect)
            {
                case ArcadeSelect.Master:
                    arcadeSelect = ArcadeSelect.Slave;
                    break;
                case ArcadeSelect.Slave:
                    arcadeSelect = ArcadeSelect.Back;
                    break;
                case ArcadeSelect.Back:
                    arcadeSelect = ArcadeSelect.Master;
                    break;
            }
        }
        // Only S confirms. Every other key string, including ones that are neither U nor D, clears
        // all highlights and then highlights the current selection.
        if (keys == "S")
        {
            if (keys.Contains("S"))
            {
                ButtonSelect();
            }
        }
        else
        {
            AllFocusOff();
            ButtonFocus();
        }

    }

    void AllFocusOff()
    {
        masterImg.GetComponent<ButtonEvent>().OnFocusExit();
        slaveImg.GetComponent<ButtonEvent>().OnFocusExit();
        back.GetComponent<ButtonEvent>().OnFocusExit();
    }

    /// <summary>
    /// The display name drops the (MASTER) tag, and the slave is found by exact name match. For
    /// example, Racing(MASTER) shows Racing and looks up Racing(SLAVE) in MergeContents. If several
    /// entries match, the last one wins.
    /// </summary>
    public void SetImage(ContentsDataManager.ContentsInfo contentInfo)
    {
        masterContent = contentInfo;

        string tmp = contentInfo.contentName;
        tmp = tmp.Replace("(MASTER)", "");
        contentsName.text = tmp;
        tmp += "(SLAVE)";

        masterImg.sprite = contentInfo.masterslaveSprite;
        for (int i = 0; i < ContentsManager.Instance.DataManager.MergeContents.Count; i++)
        {
            if (ContentsManager.Instance.DataManager.MergeContents[i].contentName == tmp)
            {
                slaveContent = ContentsManager.Instance.DataManager.MergeContents[i];
                slaveImg.sprite = ContentsManager.Instance.DataManager.MergeContents[i].masterslaveSprite;
            }
        }
    }

    void ButtonFocus()
    {
        switch (arcadeSelect)
        {
            case (ArcadeSelect.Master):
                masterImg.GetComponent<ButtonEvent>().OnFocusEnter();
                break;
            case (ArcadeSelect.Slave):
                slaveImg.GetComponent<ButtonEvent>().OnFocusEnter();
                break;
            case (ArcadeSelect.Back):
                back.GetComponent<ButtonEvent>().OnFocusEnter();
                break;
        }
    }

    /// <summary>
    /// Every branch deactivates this object, which runs OnDisable and removes the focus
    /// subscriptions.
    /// </summary>
    void ButtonSelect()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
        switch (arcadeSelect)
        {
            case (ArcadeSelect.Master):
                ContentsManager.Instance.ContentsStart(masterContent);
                this.gameObject.SetActive(false);
                break;
            case (ArcadeSelect.Slave):
                ContentsManager.Instance.ContentsStart(slaveContent);
                this.gameObject.SetActive(false);
                break;
            case (ArcadeSelect.Back):
                Global.Instance.nowPage = nowPageBackUp;
                this.gameObject.SetActive(false);
                break;
        }
    }

    void FocusEventAdd()
    {
        ButtonEvent master = masterImg.GetComponent<ButtonEvent>();
        ButtonEvent slave = slaveImg.GetComponent<ButtonEvent>();
        ButtonEvent backBtn = back.GetComponent<ButtonEvent>();

        master.OnFocusEntered += HandleFocusEntered;
        slave.OnFocusEntered += HandleFocusEntered;
        backBtn.OnFocusEntered += HandleFocusEntered;
    }

    void OnDisable()
    {
        masterImg.GetComponent<ButtonEvent>().OnFocusEntered -= HandleFocusEntered;
        slaveImg.GetComponent<ButtonEvent>().OnFocusEntered -= HandleFocusEntered;
        back.GetComponent<ButtonEvent>().OnFocusEntered -= HandleFocusEntered;
    }

    /// <summary>
    /// Keeps arcadeSelect in step with whichever button reports focus, so a later S key or up/down
    /// move starts from that button. It is ignored while this object is inactive.
    /// </summary>
    void HandleFocusEntered(ButtonEvent focusedButton)
    {
        if (!this.gameObject.activeSelf)
            return;
        AllFocusOff();
        if (focusedButton.name.Contains("Master"))
        {
            arcadeSelect = MasterSlave.ArcadeSelect.Master;
            return;
        }
        if (focusedButton.name.Contains("Slave"))
        {
            arcadeSelect = MasterSlave.ArcadeSelect.Slave;
            return;
        }
        if (focusedButton.name.Contains("Back"))
        {
            arcadeSelect = MasterSlave.ArcadeSelect.Back;
            return;
        }
    }
}
