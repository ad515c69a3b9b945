using UnityEngine;
using QRCoder;
using UnityEngine.UI;
using TMPro;

public class Rollback : MonoBehaviour
{
    enum SELECTTAB { Frequentcrashes, Majorfunctionalerror, PoorPerformance, UI_UXInconvenience, HardwareCompatibilityissues, lossOfFunction, etc, Close, Ok }
    SELECTTAB arcadeSelect;
    [SerializeField] GameObject frequentcrashesFocus;
    [SerializeField] GameObject majorfunctionalerrorFocus;
    [SerializeField] GameObject poorPerformanceFocus;
    [SerializeField] GameObject UI_UXInconvenienceFocus;
    [SerializeField] GameObject HardwareCompatibilityissuesFocus;
    [SerializeField] GameObject lossOfFunctionFocus;
    [SerializeField] GameObject etcFocus;
    [SerializeField] GameObject closeFocus;
    [SerializeField] GameObject okFocus;

    [SerializeField] Image frequentcrashesFocusCheck;
    [SerializeField] Image frequentcrashesFocusUnCheck;
    [SerializeField] Image majorfunctionalerrorFocusCheck;
    [SerializeField] Image majorfunctionalerrorFocusUnCheck;
    [SerializeField] Image poorPerformanceFocusCheck;
    [SerializeField] Image poorPerformanceFocusUnCheck;
    [SerializeField] Image UI_UXInconvenienceCheck;
    [SerializeField] Image UI_UXInconvenienceUnCheck;
    [SerializeField] Image HardwareCompatibilityissuesCheck;
    [SerializeField] Image HardwareCompatibilityissuesUnCheck;
    [SerializeField] Image lossOfFunctionCheck;
    [SerializeField] Image lossOfFunctionUnCheck;
    [SerializeField] Image etcCheck;
    [SerializeField] Image etcUnCheck;

    bool okPass;
    bool frequentcrashesCheckbox;
    bool majorfunctionalerrorCheckbox;
    bool poorPerformanceCheckbox;
    bool UI_UXInconvenienceCheckbox;
    bool HardwareCompatibilityCheckbox;
    bool lossOfFunctionCheckbox;
    bool etcCheckbox;

    private void OnEnable()
    {
        frequentcrashesCheckbox = false;
        majorfunctionalerrorCheckbox = false;
        poorPerformanceCheckbox = false;
        UI_UXInconvenienceCheckbox = false;
        HardwareCompatibilityCheckbox = false;
        lossOfFunctionCheckbox = false;
        etcCheckbox = false;

        frequentcrashesFocusCheck.gameObject.SetActive(false);
        frequentcrashesFocusUnCheck.gameObject.SetActive(true);
        majorfunctionalerrorFocusCheck.gameObject.SetActive(false);
        majorfunctionalerrorFocusUnCheck.gameObject.SetActive(true);
        poorPerformanceFocusCheck.gameObject.SetActive(false);
        poorPerformanceFocusUnCheck.gameObject.SetActive(true);
        UI_UXInconvenienceCheck.gameObject.SetActive(false);
        UI_UXInconvenienceUnCheck.gameObject.SetActive(true);
        HardwareCompatibilityissuesCheck.gameObject.SetActive(false);
        HardwareCompatibilityissuesUnCheck.gameObject.SetActive(true);
        lossOfFunctionCheck.gameObject.SetActive(false);
        lossOfFunctionUnCheck.gameObject.SetActive(true);
        etcCheck.gameObject.SetActive(false);
        etcUnCheck.gameObject.SetActive(true);

        AllFocusOff();
        ButtonFocus();
    }

    private void OnDisable()
    {
    }

    public void OnClickEvent(GameObject targetObj)
    {
        if (null != targetObj)
        {
            AllFocusOff();

            if (targetObj.name.Contains("Critical Issue"))
            {
                arcadeSelect = SELECTTAB.Frequentcrashes;
                ButtonFocus();
                ButtonSelect();
                return;
            }
            else if (targetObj.name.Contains("Performance Issue"))
            {
                arcadeSelect = SELECTTAB.PoorPerformance;
                ButtonFocus();
                ButtonSelect();
                return;
            }
            else if (targetObj.name.Contains("Usabliity Issue"))
            {
                arcadeSelect = SELECTTAB.UI_UXInconvenience;
                ButtonFocus();
                ButtonSelect();
                return;
            }
            else if (targetObj.name.Contains("Rollback Ok"))
            {
                arcadeSelect = SELECTTAB.Ok;
                ButtonFocus();
                ButtonSelect();
                return;
            }
            else if (targetObj.name.Contains("Rollback Small Close"))
            {
                arcadeSelect = SELECTTAB.Close;
                ButtonFocus();
                ButtonSelect();
                return;
            }

            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.MissSound);
        }
    }

    public void OnArcadePush(string keys)
    {
        if (keys == "L")
        {
            switch (arcadeSelect)
            {
                case SELECTTAB.Close:
                    arcadeSelect = SELECTTAB.Ok;
                    break;
                case SELECTTAB.Ok:
                    arcadeSelect = SELECTTAB.Close;
                    break;
            }
        }

        if (keys == "R")
        {
            switch (arcadeSelect)
            {
                case SELECTTAB.Close:
                    arcadeSelect = SELECTTAB.Ok;
                    break;
                case SELECTTAB.Ok:
                    arcadeSelect = SELECTTAB.Close;
                    break;
            }
        }

        if (keys == "U")
        {
            switch (arcadeSelect)
            {
                case SELECTTAB.Frequentcrashes:
                    break;
                case SELECTTAB.Majorfunctionalerror:
                    arcadeSelect = SELECTTAB.Frequentcrashes;
                    break;
                case SELECTTAB.PoorPerformance:
                    arcadeSelect = SELECTTAB.Majorfunctionalerror;
                    break;
                case SELECTTAB.UI_UXInconvenience:
                    arcadeSelect = SELECTTAB.PoorPerformance;
                    break;
                case SELECTTAB.HardwareCompatibilityissues:
                    arcadeSelect = SELECTTAB.UI_UXInconvenience;
                    break;
                case SELECTTAB.lossOfFunction:
                    arcadeSelect = SELECTTAB.HardwareCompatibilityissues;
                    break;
                case SELECTTAB.etc:
                    arcadeSelect = SELECTTAB.lossOfFunction;
                    break;
                case SELECTTAB.Close:
                case SELECTTAB.Ok:
                    arcadeSelect = SELECTTAB.etc;
                    break;
            }
        }

        if (keys == "D")
        {
            switch (arcadeSelect)
            {
                case SELECTTAB.Frequentcrashes:
                    arcadeSelect = SELECTTAB.Majorfunctionalerror;
                    break;
                case SELECTTAB.Majorfunctionalerror:
                    arcadeSelect = SELECTTAB.PoorPerformance;
                    break;
                case SELECTTAB.PoorPerformance:
                    arcadeSelect = SELECTTAB.UI_UXInconvenience;
                    break;
                case SELECTTAB.UI_UXInconvenience:
                    arcadeSelect = SELECTTAB.HardwareCompatibilityissues;
                    break;
                case SELECTTAB.HardwareCompatibilityissues:
                    arcadeSelect = SELECTTAB.lossOfFunction;
                    break;
                case SELECTTAB.lossOfFunction:
                    arcadeSelect = SELECTTAB.etc;
                    break;
                case SELECTTAB.etc:
                    arcadeSelect = SELECTTAB.Ok;
                    break;
            }
        }

        if (keys == "S")
        {
            ButtonSelect();
        }
        else
        {
            AllFocusOff();
            ButtonFocus();
        }
    }

    void AllFocusOff()
    {
        frequentcrashesFocus.SetActive(false);
        majorfunctionalerrorFocus.SetActive(false);
        poorPerformanceFocus.SetActive(false);
        UI_UXInconvenienceFocus.SetActive(false);
        HardwareCompatibilityissuesFocus.SetActive(false);
        lossOfFunctionFocus.SetActive(false);
        etcFocus.SetActive(false);
        closeFocus.SetActive(false);
        okFocus.SetActive(false);
    }

    void ButtonFocus()
    {
        switch (arcadeSelect)
        {
            case SELECTTAB.Frequentcrashes:
                frequentcrashesFocus.SetActive(true);
                break;
            case SELECTTAB.Majorfunctionalerror:
                majorfunctionalerrorFocus.SetActive(true);
                break;
            case SELECTTAB.PoorPerformance:
                poorPerformanceFocus.SetActive(true);
                break;
            case SELECTTAB.UI_UXInconvenience:
                UI_UXInconvenienceFocus.SetActive(true);
                break;
            case SELECTTAB.HardwareCompatibilityissues:
                HardwareCompatibilityissuesFocus.SetActive(true);
                break;
            case SELECTTAB.lossOfFunction:
                lossOfFunctionFocus.SetActive(true);
                break;
            case SELECTTAB.etc:
                etcFocus.SetActive(true);
                break;
            case SELECTTAB.Close:
                closeFocus.SetActive(true);
                break;
            case SELECTTAB.Ok:
                okFocus.SetActive(true);
                break;
        }
    }

    void ButtonSelect()
    {
        switch (arcadeSelect)
        {
            case SELECTTAB.Frequentcrashes:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if(frequentcrashesCheckbox == false)
                    {
                        frequentcrashesCheckbox = true;
                        frequentcrashesFocusCheck.gameObject.SetActive(true);
                        frequentcrashesFocusUnCheck.gameObject.SetActive(false);
                    }
                    else
                    {
                        frequentcrashesCheckbox = false;
                        frequentcrashesFocusCheck.gameObject.SetActive(false);
                        frequentcrashesFocusUnCheck.gameObject.SetActive(true);
                    }
                }
                break;
            case SELECTTAB.Majorfunctionalerror:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (majorfunctionalerrorCheckbox == false)
                    {
                        majorfunctionalerrorCheckbox = true;
                        majorfunctionalerrorFocusCheck.gameObject.SetActive(true);
                        majorfunctionalerrorFocusUnCheck.gameObject.SetActive(false);
                    }
                    else
                    {
                        majorfunctionalerrorCheckbox = false;
                        majorfunctionalerrorFocusCheck.gameObject.SetActive(false);
                        majorfunctionalerrorFocusUnCheck.gameObject.SetActive(true);
                    }
                }
                break;
            case SELECTTAB.PoorPerformance:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (poorPerformanceCheckbox == false)
                    {
                        poorPerformanceCheckbox = true;
                        poorPerformanceFocusCheck.gameObject.SetActive(true);
                        poorPerformanceFocusUnCheck.gameObject.SetActive(false);
                    }
                    else
                    {
                        poorPerformanceCheckbox = false;
                        poorPerformanceFocusCheck.gameObject.SetActive(false);
                        poorPerformanceFocusUnCheck.gameObject.SetActive(true);
                    }
                }
                break;
            case SELECTTAB.UI_UXInconvenience:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (UI_UXInconvenienceCheckbox == false)
                    {
                        UI_UXInconvenienceCheckbox = true;
                        UI_UXInconvenienceCheck.gameObject.SetActive(true);
                        UI_UXInconvenienceUnCheck.gameObject.SetActive(false);
                    }
                    else
                    {
                        UI_UXInconvenienceCheckbox = false;
                        UI_UXInconvenienceCheck.gameObject.SetActive(false);
                        UI_UXInconvenienceUnCheck.gameObject.SetActive(true);
                    }
                }
                break;
            case SELECTTAB.HardwareCompatibilityissues:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (HardwareCompatibilityCheckbox == false)
                    {
                        HardwareCompatibilityCheckbox = true;
                        HardwareCompatibilityissuesCheck.gameObject.SetActive(true);
                        HardwareCompatibilityissuesUnCheck.gameObject.SetActive(false);
                    }
                    else
                    {
                        HardwareCompatibilityCheckbox = false;
                        HardwareCompatibilityissuesCheck.gameObject.SetActive(false);
                        HardwareCompatibilityissuesUnCheck.gameObject.SetActive(true);
                    }
                }
                break;
            case SELECTTAB.lossOfFunction:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (lossOfFunctionCheckbox == false)
                    {
                        lossOfFunctionCheckbox = true;
                        lossOfFunctionCheck.gameObject.SetActive(true);
                        lossOfFunctionUnCheck.gameObject.SetActive(false);
                    }
                    else
                    {
                        lossOfFunctionCheckbox = false;
                        lossOfFunctionCheck.gameObject.SetActive(false);
                        lossOfFunctionUnCheck.gameObject.SetActive(true);
                    }
                }
                break;
            case SELECTTAB.etc:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    if (etcCheckbox == false)
                    {
                        etcCheckbox = true;
                        etcCheck.gameObject.SetActive(true);
                        etcUnCheck.gameObject.SetActive(false);
                    }
                    else
                    {
                        etcCheckbox = false;
                        etcCheck.gameObject.SetActive(false);
                        etcUnCheck.gameObject.SetActive(true);
                    }
                }
                break;
            case SELECTTAB.Close:
                {
                    SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                    gameObject.SetActive(false);
                }
                break;
            case SELECTTAB.Ok:
                {
                    OKFunc();
                }
                break;
        }
    }

    void OKFunc()
    {
        SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        if (frequentcrashesCheckbox)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append("Frequent crashes");
        }
        if (majorfunctionalerrorCheckbox)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append("Major functional error");
        }
        if (poorPerformanceCheckbox)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append("Performance degradation");
        }
        if (UI_UXInconvenienceCheckbox)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append("UI/UX inconvenience");
        }
        if (HardwareCompatibilityCheckbox)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append("Hardware compatibility");
        }
        if (lossOfFunctionCheckbox)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append("Loss of function compared to previous versions");
        }
        if (etcCheckbox)
        {
            if (sb.Length > 0)
                sb.Append(", ");
            sb.Append("Other");
        }

        var selectedReasons = sb.Length > 0 ? sb.ToString() : "No reason selected";
        CALLEMEXLog.Instance.SendToLogDB(string.Format("Rollback reasons : {0}", selectedReasons));

        gameObject.SetActive(false);
        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.Alarm);
        NoticePanel.Instance.AlarmCodeInput(Alarm_Notice.AlarmCode.Prepare);

        Debug.Log($"Rollback reasons: {selectedReasons}");
    }
}
