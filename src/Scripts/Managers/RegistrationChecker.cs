/*
 * Polls registration status on a timer, but only when legacy polling is switched on in the
 * inspector. Each cycle waits, then posts the serial number stored in config to a server. The
 * response callbacks write the user ID and registration result back to config, and Global's
 * registration fields are then refreshed from that stored value.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class RegistrationChecker : MonoBehaviour
{
    [Header("등록 체크 간격")]
    [Tooltip("성공 시 다음 체크 대기 시간")]
    [SerializeField] float intervalSuccess = 30f;

    [Tooltip("실패 시 다음 체크 대기 시간")]
    [SerializeField] float intervalFail = 5f;

    [Header("Legacy")]
    [Tooltip("CommandPostPage polling 중복 방지를 위해 기본 비활성화")]
    [SerializeField] bool enableLegacyPolling = false;

    Coroutine _checkRoutine;

    private void OnEnable()
    {
        if (!enableLegacyPolling)
        {
            Debug.Log("[RegistrationChecker] Legacy polling disabled. CommandPostPage handles ProductCheck.");
            return;
        }

        _checkRoutine = StartCoroutine(CheckLoop());
    }

    private void OnDisable()
    {
        if (_checkRoutine != null)
            StopCoroutine(_checkRoutine);
    }

    // 무한 루프로 성공/실패 상태에 따라 다른 간격으로 체크
    IEnumerator CheckLoop()
    {
        while (true)
        {
            // The interval is chosen from the result of the previous cycle, so the first check
            // always waits: 30 seconds after a stored "Success" and 5 seconds otherwise, using the
            // default values.
            yield return new WaitForSeconds(Global.Instance.CheckRegistration == "Success" ? intervalSuccess : intervalFail);
            yield return StartCoroutine(ProductCheck());
        }
    }

    IEnumerator ProductCheck()
    {
        string api = "https://device-api.example/callemex/device/3.0_Test/CALLEMEX.GetProductConnect_ID.php";

        string pcbSerialKey = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);
        List<IMultipartFormSection> sectionList = new List<IMultipartFormSection>()
        {
            new MultipartFormDataSection("pcbSerialkey", pcbSerialKey)
        };

        LogManager.WriteLog("pcbSerialKey = " + pcbSerialKey);
        // 공용 UnityWebRequestManager.Instance.PostRequest를 사용하여 웹 요청을 보냅니다.
        yield return StartCoroutine(UnityWebRequestManager.Instance.PostRequest(
            api,               // 요청을 보낼 웹사이트 퍼블릭 서버 경로
            sectionList,       // 보낼 데이터
            ProductCheckSuccess,  // 성공 시 처리
            ProductCheckError        // 실패 시 처리
        ));
        // Runs after either callback. After an error, config is unchanged, so this value still
        // reflects the last stored result.
        Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);
    }

    private void ProductCheckSuccess(string value)
    {
        // "Success" is tested first, so a response containing both words counts as a success, and
        // a response containing neither changes nothing.
        if (value.Contains("Success"))
        {
            string userID = "";
            // Example: "Success ID : abc " splits into two parts, and the second part trims to
            // "abc". Without the marker, the ID is stored as empty while the registration is still
            // recorded as "Success".
            var strArray = value.Split(new[] { "ID : " }, StringSplitOptions.None);
            if (strArray.Length > 1)
            {
                userID = strArray[1].Trim();
            }
            Global.Instance.isRegistrationCheck = true;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, userID);
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "Success");
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);
        }
        else if (value.Contains("Fail"))
        {
            Global.Instance.isRegistrationCheck = false;
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.UserID, "");
            ConfigManager.Instance.ATSWrite(ConfigManager.ATSValue.Registration, "");
            Global.Instance.CheckRegistration = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.Registration);
        }
    }
    private void ProductCheckError(string value)
    {
        // Only the flag is cleared here, and the stored user ID and registration value are kept.
        Global.Instance.isRegistrationCheck = false;
    }
}
