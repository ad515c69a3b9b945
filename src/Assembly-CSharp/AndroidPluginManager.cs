/*
 * Acts as the Android-side handle that ContentsManager reaches through its AndroidPlugin field,
 * which Awake registers. In the bodies shown, list and lookup calls return empty results, install
 * and service calls write log lines, and a finished APK download is forwarded to ContentsManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Android;

/// <summary>
/// 안드로이드 관련 플러그인 처리
/// </summary>

public class AndroidPluginManager : MonoBehaviour
{
    private const string PluginClassName = "com.fentador.nativeuart.packageList.PackageList";

    void Awake()
    {
        // Only the first instance to wake is registered. A later one keeps running but cannot be
        // reached through ContentsManager. ContentsManager.Instance must already exist at this
        // point.
        if (ContentsManager.Instance.AndroidPlugin == null)
            ContentsManager.Instance.AndroidPlugin = this;
    }

    /// <summary>
    /// 안드로이드 APK 목록 가져오기 (JSON 배열 문자열)
    /// </summary>
    /// <param name="prefix"></param>
    /// <returns></returns>
    public string GetApkList(string prefix = @"fentador.game")
    {
        return "[]";
    }

    /// <summary>
    /// GetApkList 함수 반환 문자열 JArray로 반환하는 함수
    /// </summary>
    /// <param name="prefix"></param>
    /// <returns></returns>
    public Newtonsoft.Json.Linq.JArray GetApkListAsArray(string prefix = @"fentador.game")
    {
        try
        {
            // A null result is replaced by an empty JSON array, and any parse failure is caught
            // below, so callers always get a non-null JArray. With GetApkList returning "[]", the
            // result has Count 0.
            var raw = GetApkList(prefix) ?? "[]";
            return Newtonsoft.Json.Linq.JArray.Parse(raw);
        }
        catch
        {
            return new Newtonsoft.Json.Linq.JArray();
        }
    }

    public void InstallApk_Thread(string filePath)
    {
        Debug.Log("InstallApk Start : " + filePath);
        Debug.Log("InstallApk End : " + filePath);
    }

    public void InstallApk(string filePath)
    {
        Debug.Log("InstallApk Start : " + filePath);
        Debug.Log("InstallApk End : " + filePath);
    }

    /// <summary>
    /// Android APK 다운로드 완료시 실행되는 함수
    /// </summary>
    public void ApkDownloadComplete(string msg)
    {
        // Receives the download result message and passes it to ContentsManager unchanged.
        ContentsManager.Instance.ApkDownloadComplete(msg);
    }

    public void DeleteApk(string packageName)
    {
    }

    public string[] SearchContents(string prefix)
    {
        return new string[0];
    }

    public string GetAppInfo(int index)
    {
        return string.Empty;
    }

    public int[] GetList(string prefix)
    {
        return new int[0];
    }

    public void AndroidWriteReadPermission(string packageName)
    {
    }

    public void RunApp(string contentCode)
    {
    }

    private IEnumerator RunAppAfterSurfaceFlinger(string contentCode)
    {
        yield break;
    }

    /// <summary>
    /// 안드로이드 앱/콘텐츠 서비스 실행 요청 로그
    /// </summary>
    /// <param name="packageName">패키지명</param>
    /// <param name="serviceClassName">서비스 클래스명</param>
    public void RunAppService(string packageName, string serviceClassName)
    {
        // For example, ("a.b", "Svc") logs "[AndroidPlugin] RunAppService: a.b/Svc".
        Debug.Log($"[AndroidPlugin] RunAppService: {packageName}/{serviceClassName}");
    }

    public string OldCALLEMEXCheck()
    {
        return "";
    }

    public string CALLEMEXCheck()
    {
        return "";
    }

    public void InstallerRun()
    {
    }

    public void UpdaterRun()
    {
    }

    public void FactoryReset()
    {
    }

    public void Reboot()
    {
    }

    public void ExitProgram()
    {
    }
}
