/*
 * Keeps a NewMath DLL and its DllVer.txt version file current in the sensor DLL folder, then
 * initializes NewMath from that folder. SearchAndUpdateDll is a coroutine that reads the local
 * version. When Global reports internet, it asks a server for the latest version and a download
 * URL, and downloads a zip only when the DLL is missing or older. Every failure path falls back to
 * a zip bundled under Resources, and both routes unpack into the temp folder before moving
 * NewMath.dll and DllVer.txt into place. The version fields are written by request callbacks and
 * read once the yielded request returns.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using UnityEngine.Localization;


public class DllUpdateService
{
    Version localNewmathDll = new Version("1.0.0.0");
    Version serverNewmathDll;
    /// <summary>
    /// The companion DB file is deleted only when the installed NewMath version is strictly greater
    /// than this one.
    /// </summary>
    Version notNeedCallemexDBVer = new Version("2.0.0.3");

    bool isCallemexDBExists;
    bool isDllVerExists;
    bool isNewmathUpdate;
    bool isCallemexDeleteNeed;
    bool isNewmathExists;
    /// <summary>
    /// Set only from the server's DownloadURL field; if the version request fails it keeps its
    /// previous value, which starts out empty.
    /// </summary>
    string newMathDownloadPath = string.Empty;
    public IEnumerator SearchAndUpdateDll()
    {
        string callemexDBDllPath = "";
        string dllVerPath = "";
        string serverApiUrl = "https://fentador.example/callemex/core/NewmathDllVer.php";
        string path = "";
        string tempFolder = "";

        dllVerPath = PathManager.Instance.newMathDllVerPath;
        callemexDBDllPath = PathManager.Instance.callemexDBPath;
        path = PathManager.Instance.sensorDllPath;
        string newMathPath = PathManager.Instance.newMathPath;

        tempFolder = PathManager.Instance.foldertemp;     

        // The Resources fallback writes its zip into this folder, so it must exist before any
        // install path runs.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        //====== 파일/버전 존재 확인 ======
        if (File.Exists(callemexDBDllPath)) isCallemexDBExists = true;
        if (File.Exists(dllVerPath)) isDllVerExists = true;
        if (File.Exists(newMathPath)) isNewmathExists = true;

        //====== 로컬 파일 버전 읽기 ======
        if (isDllVerExists)
        {
            // Returns null for unparsable text, which keeps isNewmathUpdate false in the online
            // branch because the comparison is skipped.
            localNewmathDll = GetVersionFromTxt(dllVerPath);
        }
        else
        {
            isNewmathUpdate = true;
        }

        //====== 오프라인이면 서버 체크 스킵, 로컬 파일 사용 ======
        if (!Global.Instance.isInternet)
        {
            Debug.Log("[DllUpdate] No internet, skip server check. Using local DLL.");
            // Offline, an existing DLL is used as is even when isNewmathUpdate is set; only a
            // missing DLL triggers the Resources install.
            if (!isNewmathExists)
            {
                Debug.Log("[DllUpdate] NewMath DLL not found locally, extracting from Resources.");
                CopyAndExtractDll(path);
            }
        }
        else
        {
            //====== 서버에서 버전 체크 ======
            yield return UnityWebRequestManager.Instance.GetRequest(serverApiUrl, (value) =>
            {
                OnServerVersionSuccess(value);
            }, (err) =>
            {
                // On a failed version request the bundled zip's version is used as the server
                // version, so a local DLL older than the bundle still counts as outdated.
                serverNewmathDll = GetVersionFromResources();
            });

            if (localNewmathDll != null)
            {
                isNewmathUpdate = CompareVersion(localNewmathDll, serverNewmathDll);
            }

            if (!isNewmathExists)
            {
                yield return UnityWebRequestManager.Instance.GetRequest(newMathDownloadPath, tempFolder, OnDllDownloadSuccess, (err) => { CopyAndExtractDll(path); });
            }
            if (isNewmathUpdate)
            {
                yield return UnityWebRequestManager.Instance.GetRequest(newMathDownloadPath, tempFolder, OnDllDownloadSuccess, (err) => { CopyAndExtractDll(path); });
            }
        }

        // Re-read after any install so the cleanup below uses the version actually on disk; null
        // if the file is missing or unreadable.
        localNewmathDll = GetVersionFromTxt(dllVerPath);

        NewMath.Instance.NewMathSetting(PathManager.Instance.sensorDllPath);
        NewMath.Instance.SetMathConfig(ConfigManager.Instance.warningJObject);

        Debug.Log("[DllUpdate] NewMath initialized. isInternet=" + Global.Instance.isInternet);

        if (isCallemexDBExists)
        {
            isCallemexDeleteNeed = CompareVersion(notNeedCallemexDBVer, localNewmathDll);
            if (isCallemexDeleteNeed && File.Exists(callemexDBDllPath))
            {
                File.Delete(callemexDBDllPath);
            }
        }

        // Output 폴더로 경고 파일 복사
        string productionPath = PathManager.Instance.warningFilePath;
        string productionFile = System.IO.Path.GetFileName(productionPath);
        string outPath = @"C:\FentaDor\Fentador\Launcher\Output";
        outPath = System.IO.Path.Combine(outPath, productionFile);
        // The copy runs only when the output file is absent, so the overwrite flag never replaces
        // an existing copy.
        if (!File.Exists(outPath))
        {
            File.Copy(productionPath, outPath, true);           
        }
    }

    private void OnServerVersionSuccess(string value)
    {
        JObject jObject = JObject.Parse(value);
        string newmathVerStr = jObject["NewmathDllVer"]?.ToString();
        newMathDownloadPath = jObject["DownloadURL"]?.ToString();

        // On a missing or malformed version string TryParse leaves serverNewmathDll null, which
        // makes the later comparison report no update.
        Version.TryParse(newmathVerStr, out serverNewmathDll);
    }

    //====== DLL 다운로드 및 압축 해제 ======
    private void OnDllDownloadSuccess(string path, byte[] data)
    {
        // 다운로드된 zip 파일 경로
        string zipPath = Path.Combine(path, "NewMath.zip");
        // path is the temp folder handed to GetRequest, so the zip and its extracted files share
        // that folder.
        File.WriteAllBytes(zipPath, data);

        string tempFolder = "";
        tempFolder = PathManager.Instance.foldertemp;
        string extractFolder = tempFolder;

        try
        {
            Debug.Log("ZipPath = " + zipPath);
            // 압축 해제
            UnZipFile(zipPath, extractFolder);

            // 두 파일의 경로 정의
            string newMathDllPath = System.IO.Path.Combine(extractFolder, "NewMath.dll");
            string dllVerPath = System.IO.Path.Combine(extractFolder, "DllVer.txt");

            string destNewMathDllPath = System.IO.Path.Combine(PathManager.Instance.sensorDllPath, "NewMath.dll");
            string destDllVerPath = System.IO.Path.Combine(PathManager.Instance.sensorDllPath, "DllVer.txt");

            // UnZipFile logs and swallows its own errors, so a bad archive surfaces here as
            // missing extracted files and reaches the catch.
            if (!File.Exists(newMathDllPath) || !File.Exists(dllVerPath))
            {
                throw new FileNotFoundException("NewMath files not found in extracted package");
            }

            // 대상 폴더에 동일한 파일이 있으면 삭제
            if (File.Exists(destNewMathDllPath))
            {
                // Deleting first is needed because File.Move throws when the destination already
                // exists.
                File.Delete(destNewMathDllPath);
            }

            if (File.Exists(destDllVerPath))
            {
                File.Delete(destDllVerPath);
            }

            // 새 DLL 이동
            File.Move(newMathDllPath, destNewMathDllPath);
            // 버전 파일 이동
            File.Move(dllVerPath, destDllVerPath);

            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
                Debug.Log("[DllUpdate] NewMath.zip deleted");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("DLL 압축 해제 오류: " + ex.Message);            
            // The Resources install runs only when no DLL is in place, so a failure that left the
            // old DLL untouched keeps that DLL.
            if (!File.Exists(Path.Combine(PathManager.Instance.sensorDllPath, "NewMath.dll")))
            {
                CopyAndExtractDll(PathManager.Instance.sensorDllPath);
            }
        }        
    }

    //====== 리소스에서 DLL 복사 후 압축 해제 ======
    private void CopyAndExtractDll(string path)
    {
        // Uses the first asset whose name carries a four-part version; the break ignores later
        // matches, and with no match nothing is written.
        TextAsset[] resources = Resources.LoadAll<TextAsset>("NewMath");
        foreach (TextAsset res in resources)
        {
            Match match = Regex.Match(res.name, @"NewMath_(\d+\.\d+\.\d+\.\d+)");
            if (match.Success)
            {
                //모든것을 DLL 폴더로 복사                
                string versionStr = match.Groups[1].Value;
                string zipPath = Path.Combine(path, "NewMath.zip");
                // A missing extracted file makes File.Move throw into the catch below, which only
                // logs it and leaves the sensor folder as it is.
                File.WriteAllBytes(zipPath, res.bytes);

                try
                {
                    string tempFolder = "";
                    tempFolder = PathManager.Instance.foldertemp;
                    string extractFolder = tempFolder;
                    Debug.Log("CopyAndExtractDll ZipPath = " + zipPath);
                    // 압축 해제
                    UnZipFile(zipPath, extractFolder);

                    // 두 파일의 경로 정의
                    string newMathDllPath = System.IO.Path.Combine(extractFolder, "NewMath.dll");
                    string dllVerPath = System.IO.Path.Combine(extractFolder, "DllVer.txt");

                    string destNewMathDllPath = System.IO.Path.Combine(PathManager.Instance.sensorDllPath, "NewMath.dll");
                    string destDllVerPath = System.IO.Path.Combine(PathManager.Instance.sensorDllPath, "DllVer.txt");

                    // 대상 폴더에 동일한 파일이 있으면 삭제
                    if (File.Exists(destNewMathDllPath))
                    {
                        File.Delete(destNewMathDllPath);
                    }            

                    if (File.Exists(destDllVerPath))
                    {
                        File.Delete(destDllVerPath);
                    }

                    // 새 DLL 이동
                    File.Move(newMathDllPath, destNewMathDllPath);
                    // 버전 파일 이동
                    File.Move(dllVerPath, destDllVerPath);

                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                        Debug.Log("[DllUpdate] NewMath.zip deleted");
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("리소스 압축 해제 실패: " + ex.Message);
                }
                break;
            }
        }
    }

    //====== 버전 읽기 유틸리티 ======
    public Version GetVersionFromTxt(string dllVerPath)
    {
        if (!File.Exists(dllVerPath))
        {            
            Debug.LogError("버전 파일이 존재하지 않습니다: " + dllVerPath);
            return null;
        }
        try
        {
            string versionString = File.ReadAllText(dllVerPath).Trim();
            return new Version(versionString);
        }
        catch (Exception ex)
        {           
            Debug.LogError("버전 파일 읽기 중 오류 발생: " + ex.Message);
            return null;
        }
    }

    private Version GetVersionFromResources()
    {        
        TextAsset[] resources = Resources.LoadAll<TextAsset>("NewMath");
        foreach (TextAsset res in resources)
        {
            Match match = Regex.Match(res.name, @"NewMath_(\d+\.\d+\.\d+\.\d+)");
            if (match.Success)
            {
                string versionStr = match.Groups[1].Value;
                // Parses the same name pattern CopyAndExtractDll uses, so this reports the version
                // of the zip that fallback would install.
                Version resVersion = new Version(versionStr);
                return resVersion;
            }
        }
        return null;
    }

    private bool CompareVersion(Version local, Version server) { 
        // A null on either side gives no decision and is treated as not older.
        if(local == null || server == null) 
             return false;        

        return local.CompareTo(server) < 0;
    }

    public void UnZipFile(string zipPath, string extractPath)
    {
        try
        {
            if (File.Exists(zipPath))
            {
                if (!Directory.Exists(extractPath))
                {
                    Directory.CreateDirectory(extractPath);
                }
                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    // Files left in the temp folder from an earlier run are overwritten rather
                    // than blocking extraction.
                    zip.ExtractAll(extractPath, ExtractExistingFileAction.OverwriteSilently);
                }
                Debug.Log("ZIP 파일이 성공적으로 압축 해제되었습니다.");                
            }
            else
            {
                Debug.LogError("ZIP 파일이 존재하지 않습니다.");
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("ZIP 파일 압축 해제 중 오류 발생: " + ex.Message);
        }
    }
}
