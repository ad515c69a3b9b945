/*
 * Decides at startup whether the title screen can move on to the "Booting" scene. For about five
 * seconds it polls SerialManager for a connected serial that is either old or has a key. If none
 * appears, it reads the ats.bin JSON and, when its SerialNumber contains "SGA", fills
 * SerialManager as if a serial had connected. Either route waits for ConfigManager to finish
 * loading before the scene change. Otherwise the page stays up until Close or arcade "S" sends it
 * to "Boot".
 */
using System.Collections;
using UnityEngine;
using Newtonsoft.Json.Linq;
using ConfigModel = Newtonsoft.Json.Linq.JObject;

public class TitlePage : BaseSceneController
{
    [SerializeField]
    LoadingTemp loading;

    protected override void Start()
    {
        base.Start();

        StartCoroutine(SerialCheck());
    }

    /// <summary>
    /// The loop counts iterations, not elapsed time: 500 iterations of 0.01 reach 5. Each
    /// WaitForSeconds lasts at least one frame, so at 60 frames per second the loop runs for about
    /// 8 seconds.
    /// </summary>
    IEnumerator SerialCheck()
    {
        float time = 0f;

        do
        {
            yield return new WaitForSeconds(0.01f);
            time += 0.01f;

            // Both branches lead to "Booting". The serial only needs to be connected and either
            // old or holding a key.
            if (SerialManager.Instance.isSerialConnect && SerialManager.Instance.isOldSerial)
            {
                yield return new WaitUntil(() => ConfigManager.Instance.configLoadComplete);

                LoadScene("Booting");
                yield break;
            }
            else if (SerialManager.Instance.isSerialConnect && SerialManager.Instance.isGetSerialKey)
            {
                yield return new WaitUntil(() => ConfigManager.Instance.configLoadComplete);

                LoadScene("Booting");
                yield break;
            }
        }
        while (time < 5f);
        
        // ats.bin에서 SerialNumber 체크
        bool serialFoundInAtsBin = false;
        // Any read or parse failure is logged and leaves serialFoundInAtsBin false, so the page
        // stays waiting for user input.
        try
        {
            if (System.IO.File.Exists(PathManager.Instance.atsBinPath))
            {
                string binContent = ConfigManager.Read(PathManager.Instance.atsBinPath);
                if (!string.IsNullOrEmpty(binContent))
                {
                    ConfigModel atsBin = JObject.Parse(binContent);
                    var serialToken = atsBin["SerialNumber"];
                    if (null != serialToken)
                    {
                        string serialNumber = serialToken.ToString();
                        // A serial from the file without "SGA" is ignored entirely, and none of
                        // the SerialManager fields are set.
                        if (!string.IsNullOrEmpty(serialNumber) && serialNumber.Contains("SGA"))
                        {
                            Debug.Log($"[TitlePage] SerialNumber found in atsPath: {serialNumber}");
                            SerialManager.Instance.isSerialConnect = true;
                            SerialManager.Instance.isGetSerialKey = true;
                            SerialManager.Instance.serialKey = serialNumber;
                            SerialManager.Instance.isSensorConnect = true;
                            // SerialVer 읽기
                            var serialVerToken = atsBin["SerialVer"];
                            if (null != serialVerToken)
                            {
                                string serialVer = serialVerToken.ToString();
                                if (!string.IsNullOrEmpty(serialVer))
                                {
                                    SerialManager.Instance.serialVer = serialVer;
                                    Debug.Log($"[TitlePage] SerialVer set from atsPath: {serialVer}");
                                }
                            }
                            // inch: serialKey의 5~7번째 글자
                            if (serialNumber.Length >= 8)
                            {
                                // Substring(5, 3) takes the characters at indices 5, 6 and 7. The
                                // length check keeps a 7-character serial from throwing and leaves
                                // inch unchanged.
                                SerialManager.Instance.inch = serialNumber.Substring(5, 3);
                                Debug.Log($"[TitlePage] Inch set from serialKey: {SerialManager.Instance.inch}");
                            }
                            serialFoundInAtsBin = true;
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log($"[TitlePage] Failed to read SerialNumber from atsPath: {e.Message}");
        }

        // ats.bin에서 문자열을 찾았다면 Booting으로 이동
        if (serialFoundInAtsBin)
        {
            // There is no timeout, so a config load that never completes holds the page here.
            yield return new WaitUntil(() => ConfigManager.Instance.configLoadComplete);
            
            LoadScene("Booting");
            yield break;
        }

    }

    /// <summary>
    /// Close leaves for "Boot", while Ok only sets skipErrorSerial and stays on this page.
    /// </summary>
    protected override void Global_PassOnClickEvent(GameObject targetObj)
    {
        if (null != targetObj)
        {
            if (targetObj.name.Contains("Close"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                LoadScene("Boot");
                Global.Instance.skipErrorSerial = true;
            }
            else if (targetObj.name.Contains("Ok"))
            {
                SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
                Global.Instance.skipErrorSerial = true;
            }

        }

    }

    protected override void Global_PassOnArcadeEvent(string keys)
    {                
        if (keys == "S")
        {
            // Deactivating this object stops coroutines running on it, which halts SerialCheck if
            // it is still polling.
            this.gameObject.SetActive(false);
            SoundManager.Instance.Play_EffectSound(SoundManager.EFFECT_SOUND.BtnSound);
            LoadScene("Boot");
            Global.Instance.skipErrorSerial = true;
        }
    }

    /// <summary>
    /// Only logs the chosen value and message.
    /// </summary>
    void NoticeButtonSelect(int value, Global.NOTICE_MESSAGE noticeMessage)
    {
        Debug.Log(value.ToString() + " " + noticeMessage.ToString());        
    }
}
