/*
 * Runs the boot screen. It sets the model label, starts the opening music, and runs two coroutines
 * side by side: a 15.2-second fill animation and a boot sequence. The boot sequence waits on
 * start-up flags, registers the product, reports the serial and version, and runs the start-up
 * check. The scene changes only after openingDone and bootStartDone are both set. bootStartDone is
 * set by the contents manager's thumbnail-load event, not by BootStart. Both paths call
 * TryMoveNextScene, and sceneLoaded makes sure the scene loads only once.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class BootPage : BaseSceneController
{
    [SerializeField] private GameObject bootPanel;
    [SerializeField] private Image openingImageLine;
    [SerializeField] private TextMeshProUGUI openingInch;
    [SerializeField] private TextMeshProUGUI verText;

    /// <summary>
    /// openingDone is set by LoopTransformImage, bootStartDone by ThumnbnailLoadEvent, and
    /// sceneLoaded by the first TryMoveNextScene call that gets past its checks.
    /// </summary>
    private bool openingDone;
    private bool bootStartDone;
    private bool sceneLoaded;
    protected override void Start()
    {
        base.Start();
        InchSelect();
        SoundManager.Instance.Play_BGMSound(SoundManager.BGM_SOUND.OPENING, false);
        StartCoroutine(LoopTransformImage());
        StartCoroutine(BootStart());
        
        // Removed in OnDestroy so the manager does not call back into a destroyed page.
        ContentsManager.Instance.ThumnbnailLoadEvent += ThumnbnailLoadEvent;

        verText.text = string.Format("Ver: {0}", Application.version);

        // Creates an empty history file before ContentHistory.PathSet, so that step finds a file.
        if (!File.Exists(PathManager.Instance.contentHistoryPath))
        {
            File.Create(PathManager.Instance.contentHistoryPath).Dispose();
        }
        ContentHistory.Inst.PathSet();
    }

    private void TryMoveNextScene()
    {
        // Whichever finishes last, the opening or the thumbnail load, gets past these checks. The
        // earlier call returns here with no effect.
        if (sceneLoaded) return;
        if (!openingDone || !bootStartDone) return;

        sceneLoaded = true;
        // bool.Parse accepts only "True" or "False", ignoring case. Any other stored text throws
        // here.
        Global.Instance.warningSkip = bool.Parse(ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.WarningPageSkip));
        string lang = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SelectLanguage);

        string nextScene;
        // 최초 실행: 언어 미선택 → LanguageSelect
        if (string.IsNullOrEmpty(lang) || lang == "Not Select")
        {
            nextScene = "LanguageSelect";
        }
        else if (!WarningPage.ShouldShowWarning())
        {
            // 언어 선택 완료 + 경고 동의 완료 → 바로 CommandPost
            nextScene = "CommandPost";
            Debug.Log("[BootPage] Warning already agreed, skip to CommandPost");
        }
        else
        {
            // 언어 선택 완료 + 경고 동의 필요 → Warning
            nextScene = "Warning";
        }

        StartCoroutine(FadeOutAndLoadScene(nextScene));
    }

    private void ThumnbnailLoadEvent()
    {
        bootStartDone = true;
        Debug.Log("[BootPage] BootStart done. openingDone=" + openingDone);
        TryMoveNextScene();
    }

    private void OnDestroy()
    {
        ContentsManager.Instance.ThumnbnailLoadEvent -= ThumnbnailLoadEvent;
    }

    private IEnumerator FadeOutAndLoadScene(string sceneName)
    {
        var bgm = SoundManager.Instance.BGM_Sound;
        if (bgm != null && bgm.isPlaying)
        {
            // Fades linearly over 2 seconds, so at t = 1 the volume is half its start. If no BGM
            // is playing, the scene loads at once.
            float duration = 2f;
            float startVolume = bgm.volume;
            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                bgm.volume = Mathf.Lerp(startVolume, 0f, t / duration);
                yield return null;
            }
            bgm.volume = 0f;
            bgm.Stop();
        }
        LoadScene(sceneName);
    }
    
    protected override void PostAwake()
    {

    }

    private void InchSelect()
    {
        // setting.type selects the label. Values outside 0 to 6 fall through to the default label.
        // Because n1n2 is fixed at false, the second string of each pair is the one used.
        var selectInch = SettingManager.setting.type;
        //일단 인치관련 요청이 없어서 N1N2 변수 false로 해놓겠습니다.
        bool n1n2 = false;

        switch (selectInch)
        {
            case 0:
                openingInch.text = n1n2 ? "CALLEMEX-N2 32" : "CALLEMEX 32";
                break;
            case 1:
                openingInch.text = n1n2 ? "CALLEMEX 50" : "CALLEMEX 50";
                break;
            case 2:
                openingInch.text = n1n2 ? "CALLEMEX-N2 20" : "CALLEMEX 20";
                break;
            case 3:
                openingInch.text = n1n2 ? "CALLEMEX-N2 24" : "CALLEMEX 24";
                break;
            case 4:
                openingInch.text = n1n2 ? "CALLEMEX-N2 27" : "CALLEMEX 27";
                break;
            case 5:
                openingInch.text = n1n2 ? "CALLEMEX-N2 32" : "CALLEMEX 32";
                break;
            case 6:
                openingInch.text = n1n2 ? "CALLEMEX-N2 55K" : "CALLEMEX 55K";
                break;
            default:
                openingInch.text = n1n2 ? "CALLEMEX-N2 32" : "CALLEMEX 32";
                break;
        }
    }

    private IEnumerator LoopTransformImage()
    {
        // The fill grows by 0.08 per second, so starting from 0 it reaches 1 after 12.5 seconds.
        // It then holds full until the 15.2-second timer runs out, and openingDone follows.
        float timer = 15.2f;
        while(timer > 0)
        {
            timer -= Time.deltaTime;

            if(openingImageLine.fillAmount < 1)
            {
                openingImageLine.fillAmount += Time.deltaTime * 0.08f;
            }
            yield return null;
        }
        openingImageLine.fillAmount = 1f;
        Debug.Log("[BootPage] Opening done. bootStartDone=" + bootStartDone);
        openingDone = true;
        TryMoveNextScene();
    }

    private IEnumerator BootStart()
    {
        // WaitUntil re-checks these flags every frame. The three steps that follow run one after
        // another, each finishing before the next begins.
        yield return new WaitUntil(() => StartUpManager.Instance.bootNetworkCheck);
        //제품 체크 유무
        yield return new WaitUntil(() => StartUpManager.Instance.productService.isProductCheckComplete);
        //제품 체크
        yield return StartCoroutine(ProductCheck());
        yield return StartCoroutine(ServerSerialVerInput());
        yield return StartCoroutine(StartUpManager.Instance.StartCALLEMEXCheck());
    }

    private IEnumerator ProductCheck()
    {
        string url = "https://device-service.example/callemex/device/3.0_Test/CALLEMEX.GetProductConnect_ID.php";
        LogManager.WriteLog("pcbSerialKey = " + ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber));

        string getPCBSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);
        // An empty stored serial is replaced by the start-up manager's PCB key and written back.
        // The form below then reads the value from config, not from the local variable.
        if (getPCBSerial == "")
        {
            getPCBSerial = StartUpManager.Instance.PcbSerialKey;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.SerialNumber, getPCBSerial);
            Debug.Log("pcbSerialKey = " + getPCBSerial);
        }
        Debug.Log("pcbSerialKey = " + ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber));

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("pcbSerialkey", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber)));
        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(url, formData, ProductCheckSuccess, ProductCheckError));

    }

    private void ProductCheckSuccess(string value)
    {
        LogManager.WriteLog("ProductCheckSuccess, " + value);
        // "Success" is tested first, so a reply that contains both words counts as a success. A
        // reply that contains neither changes nothing.
        if (value.Contains("Success"))
        {
            // Takes the text after the first "ID : " marker. For example, "Success ID : AB12"
            // stores "AB12". If the marker is absent, an empty user ID is stored.
            string[] parts = value.Split(new string[] { "ID : " }, System.StringSplitOptions.None);
            string getCode = parts.Length > 1 ? parts[1].Trim() : "";

            Global.Instance.isRegistrationCheck = true;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, getCode);
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "Success");
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);

            if (NoticePanel.Instance.gameObject.activeSelf)
            {
                NoticePanel.Instance.gameObject.SetActive(false);
            }            
            Global.Instance.dataDisplayInput.Add("Product registration has been completed.");
        }
        else if (value.Contains("Fail"))
        {
            // Clears the stored user ID and registration, then starts the reinstall routine on
            // this page. That routine stops if the page is destroyed.
            Global.Instance.isRegistrationCheck = false;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, "");
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "");
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);
            StartCoroutine(StartUpManager.Instance.RefreshInstall());
        }
    }

    private void ProductCheckError(string value)
    {
        // On a request error only the flag is cleared. The stored user ID and registration keep
        // their values.
        Global.Instance.isRegistrationCheck = false;
    }
    
    private IEnumerator ServerSerialVerInput()
    {
        string url = "https://device-service.example/callemex/device/CALLEMEX.SerialVer.php";
        LogManager.WriteLog("pcbSerialKey = " + ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber));

        string getPCBSerial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);
        if (getPCBSerial == "")
        {
            getPCBSerial = StartUpManager.Instance.PcbSerialKey;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.SerialNumber, getPCBSerial);
            Debug.Log("pcbSerialKey = " + getPCBSerial);
        }

        string getPCBSerialVer = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialVer);
        // Same fallback as the serial: an empty stored version is taken from the serial manager
        // and saved before posting.
        if (getPCBSerialVer == "")
        {
            getPCBSerialVer = SerialManager.Instance.serialVer;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.SerialVer, getPCBSerialVer);
            Debug.Log("pcbSerial Ver = " + getPCBSerialVer);
        }

        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        formData.Add(new MultipartFormDataSection("mb_pcbserial", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber)));
        formData.Add(new MultipartFormDataSection("mb_serialver", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialVer)));
        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(url, formData, ServerSerialVerInputSuccess, ServerSerialVerInputError));
    }

    private void ServerSerialVerInputSuccess(string value)
    {
        // Both replies are only logged. The boot sequence continues either way.
        Debug.Log(value);
    }

    private void ServerSerialVerInputError(string value)
    {        
        Debug.Log(value);
    }

}
