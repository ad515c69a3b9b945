/*
 * Runs a three-button shutdown menu (reboot, program exit, back) that works by click or by arcade
 * keys. arcadeStatus holds the focused button, and its enum order matches btnObjects indices 0, 1
 * and 2. "U" and "D" move focus cyclically with wrap-around, and "S" triggers the focused button
 * through ButtonSelect. Every focus change first clears all buttons, then highlights one. Back
 * only hides the panel.
 */
using UnityEngine;

public class ShutdownPanel : MonoBehaviour
{
    [SerializeField]
    GameObject[] btnObjects;
    Arcade arcadeStatus;

    /// <summary>
    /// Start runs once per component lifetime, and OnEnable is empty. Reopening the panel after
    /// Back therefore keeps the previously focused button instead of resetting to reboot.
    /// btnObjects needs at least three entries, each with a ButtonEvent.
    /// </summary>
    void Start()
    {
        arcadeStatus = Arcade.CALLEMEXReboot;
        AllFocusOff();

        btnObjects[0].GetComponent<ButtonEvent>().OnFocusEnter();
    }

    void OnEnable()
    {
    }


    public void OnClickEvent(GameObject targetObj)
    {
        if (null != targetObj)
        {
            if (targetObj.name.Contains("CALLEMEX Reboot"))
            {
                ContentsManager.Instance.Reboot();
            }
            else if (targetObj.name.Contains("Program Exit"))
            {
                ContentsManager.Instance.ExitProgram();
            }
            else if (targetObj.name.Contains("Back"))
            {
                BackClick();
            }
        }
    }

    /// <summary>
    /// Keys are tested in the order U, D, S with Contains. A string such as "UD" therefore only
    /// moves focus up.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        if (keys.Contains("U"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

            // Going up from reboot wraps to Back (index 2). Going down from Back wraps to reboot
            // (index 0).
            switch (arcadeStatus)
            {
                case Arcade.CALLEMEXReboot:
                    arcadeStatus = Arcade.Back;
                    AllFocusOff();
                    btnObjects[2].GetComponent<ButtonEvent>().OnFocusEnter();
                    break;
                case Arcade.ProgramExit:
                    arcadeStatus = Arcade.CALLEMEXReboot;
                    AllFocusOff();
                    btnObjects[0].GetComponent<ButtonEvent>().OnFocusEnter();
                    break;
                case Arcade.Back:
                    arcadeStatus = Arcade.ProgramExit;
                    AllFocusOff();
                    btnObjects[1].GetComponent<ButtonEvent>().OnFocusEnter();
                    break;
                default:
                    break;
            }
           
        }
        else if (keys.Contains("D"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MoveSound);

            switch (arcadeStatus)
            {
                case Arcade.CALLEMEXReboot:
                    arcadeStatus = Arcade.ProgramExit;
                    AllFocusOff();
                    btnObjects[1].GetComponent<ButtonEvent>().OnFocusEnter();
                    break;
                case Arcade.ProgramExit:
                    arcadeStatus = Arcade.Back;
                    AllFocusOff();
                    btnObjects[2].GetComponent<ButtonEvent>().OnFocusEnter();
                    break;
                case Arcade.Back:
                    arcadeStatus = Arcade.CALLEMEXReboot;
                    AllFocusOff();
                    btnObjects[0].GetComponent<ButtonEvent>().OnFocusEnter();
                    break;
                default:
                    break;
            }
        }
        else if (keys.Contains("S"))
        {
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

            ButtonSelect();
        }
    }

    void ButtonSelect()
    {
        switch (arcadeStatus)
        {
            case Arcade.CALLEMEXReboot:
                ContentsManager.Instance.Reboot();
                break;
            case Arcade.ProgramExit:
                ContentsManager.Instance.ExitProgram();
                break;
            case Arcade.Back:
                BackClick();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Clears focus on every button so that only the one highlighted next remains focused.
    /// </summary>
    void AllFocusOff()
    {
        for (int i = 0; i < btnObjects.Length; i++)
        {
            btnObjects[i].GetComponent<ButtonEvent>().OnFocusExit();
        }
    }

    /// <summary>
    /// Deactivating the panel leaves arcadeStatus as it was for the next time the panel is shown.
    /// </summary>
    public void BackClick()
    {
        this.gameObject.SetActive(false);
    }


    /// <summary>
    /// Values double as btnObjects indices: 0 reboot, 1 exit, 2 back.
    /// </summary>
    private enum Arcade
    {
        CALLEMEXReboot = 0,
        ProgramExit,
        Back,
    }
}
