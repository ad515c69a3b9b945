using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Install된 Contents를 대시보드로 전송하는 클래스
/// </summary>
public class ContentsUploader
{
    private readonly string uploadUri = "https://dashboard.example/callemex/device/CALLEMEX.InstallCheck.php";

    public IEnumerator UploadInstalledContents()
    {   // 업로드할 시리얼 번호, 설치 프로그램 정보
        string serialnumber;
        if (!string.IsNullOrEmpty(SettingManager.ats.SerialNumber))
        {
            serialnumber = SettingManager.ats.SerialNumber;
        }
        else
        {
            serialnumber = SerialManager.Instance.serialKey;
        }
        JArray programs = ContentsManager.Instance.BinManager.GetEntries();
        if (programs == null) yield break;
      
        // Deep Clone
        JArray array = (JArray)programs.DeepClone();

        // 업로드 대상 array 아이템 정리
        foreach (JObject item in array)
        {
            item.Remove("package");
            item.Remove("book");
            item.Remove("new");
            item["factoryReset"] = false;
        }

        // JObject로 선언 후 Root에 item 추가
        JObject rootObj = new JObject();
        rootObj.Add("item", array);

        // 완성된 JSON 형식 JObject를 string으로 저장
        string result = rootObj.ToString(Formatting.None);

        // MultipartFormSection 형식에 serialNumber와 모든 item 정보 추가
        List<IMultipartFormSection> data = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("mb_pcbserial", serialnumber),
            new MultipartFormDataSection("mb_item", result)
        };
        yield return UnityWebRequestManager.Instance.PostRequest(uploadUri, data, OnUploadSuccess, OnUploadFail);
    }

    private void OnUploadSuccess(string value)
    {
        Debug.Log("Contents upload to server succeeded");
    }

    private void OnUploadFail(string value)
    {
        Debug.LogError("Contents upload to server failed: " + value);
    }
}
