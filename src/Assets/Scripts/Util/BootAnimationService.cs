using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// 부팅 애니메이션 / HOME 이미지 자동 업데이트 서비스
///
/// 판정 순서 (서버 Whitelist 조회로 브랜드 검증):
///   1) Android 9.x 가 아니면 즉시 skip
///   2) 서버에 brand 조회 (PcbSerialKey 기반)
///   3) 응답 != "norranor" 면 skip
///   4) 서버 버전 파일 가져옴
///   5) 로컬 저장된 버전(ATS_Files/bootanim_ver.txt)과 같으면 skip
///   6) 다르면 파일 두 개 다운로드 → 적용 성공 시 버전 파일 갱신
///      (실제 반영은 PDA 재부팅 시)
/// </summary>
public class BootAnimationService
{
    // ========== 서버 설정 ==========
    private const string TargetBrand = "norranor";
    private const string BrandCheckUrl = "https://device-server.example/callemex/device/CALLEMEX.Get_wr_sales.php";
    private const string VersionUrl = "https://device-server.example/callemex/device/BootAnim/norranor/version.txt";
    private const string AnimUrl = "https://device-server.example/callemex/device/BootAnim/norranor/bootanimation.zip";
    private const string LogoUrl = "https://device-server.example/callemex/device/BootAnim/norranor/logo.png";

    // ========== 설치 타겟 ==========
    private const string SystemBootAnimDir = "/system/media";
    private const string SystemBootAnimPath = "/system/media/bootanimation.zip";

    private const string LogoTargetDir = "/storage/emulated/0/Android/data/Logo";
    private const string LogoTargetPath = "/storage/emulated/0/Android/data/Logo/logo.png";

    /// <summary>로컬 버전 파일 경로 (ATS_Files 하위)</summary>
    private string VersionFilePath => Path.Combine(PathManager.Instance.atsFolderPath, "bootanim_ver.txt");

    /// <summary>
    /// PcbSerialKey 기반 브랜드 확인 → 서버 버전 비교 → 파일 다운로드 → 적용
    /// 앱 시작 직후 Global.Instance.isInternet 가 준비된 시점의 코루틴에서 호출할 것.
    /// </summary>
    public IEnumerator CheckAndUpdateBootAnimation(string pcbSerialKey)
    {
        // 1) Android 9.x 조건 필터 — 핵심은 타겟 디바이스 식별용
        if (!IsAndroid9())
        {
            Debug.Log("[BootAnim] Not Android 9.x, skip boot animation feature.");
            yield break;
        }
        if (!Global.Instance.isInternet)
        {
            Debug.Log("[BootAnim] No internet, skip.");
            yield break;
        }
        if (string.IsNullOrEmpty(pcbSerialKey))
        {
            Debug.Log("[BootAnim] PcbSerialKey is empty, skip.");
            yield break;
        }

        // 2) 브랜드 확인
        string brand = null;
        List<IMultipartFormSection> form = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("pcbSerialkey", pcbSerialKey)
        };
        yield return UnityWebRequestManager.Instance.PostRequest(BrandCheckUrl, form,
            value => { Debug.Log($"[BootAnim] Brand response: {value}"); brand = ParseBrand(value); },
            error => Debug.LogWarning($"[BootAnim] Brand request failed: {error}"));

        if (brand != TargetBrand)
        {
            Debug.Log($"[BootAnim] Brand is not {TargetBrand} ({brand}), skip.");
            yield break;
        }

        // 3) 서버 버전 확인
        string serverVer = null;
        yield return UnityWebRequestManager.Instance.GetRequest(VersionUrl,
            text => { serverVer = string.IsNullOrEmpty(text) ? null : text.Trim(); Debug.Log($"[BootAnim] Server version: {serverVer}"); },
            error => Debug.LogWarning($"[BootAnim] Version request failed: {error}"));

        if (string.IsNullOrEmpty(serverVer))
        {
            Debug.Log("[BootAnim] No server version, skip.");
            yield break;
        }

        string localVer = ReadLocalVersion();
        if (serverVer == localVer)
        {
            Debug.Log($"[BootAnim] Already up to date. ver={serverVer}");
            yield break;
        }

        Debug.Log($"[BootAnim] Update needed. local={localVer} server={serverVer}");

        // 4) 파일 다운로드
        byte[] animData = null;
        yield return UnityWebRequestManager.Instance.GetRequest(AnimUrl, "",
            (path, data) => { animData = data; },
            error => Debug.LogWarning($"[BootAnim] Anim download failed: {error}"));

        if (animData == null || animData.Length == 0)
        {
            Debug.LogWarning("[BootAnim] Anim data empty, skip.");
            yield break;
        }

        byte[] logoData = null;
        yield return UnityWebRequestManager.Instance.GetRequest(LogoUrl, "",
            (path, data) => { logoData = data; },
            error => Debug.LogWarning($"[BootAnim] Logo download failed: {error}"));

        if (logoData == null || logoData.Length == 0)
        {
            Debug.LogWarning("[BootAnim] Logo data empty, skip.");
            yield break;
        }

        // 5) 설치 — 실제 반영은 PDA 재부팅 후
        bool animOk = ApplyBootAnimation(animData);
        bool logoOk = ApplyLogo(logoData);

        if (animOk && logoOk)
        {
            WriteLocalVersion(serverVer);
            Debug.Log($"[BootAnim] Updated to ver={serverVer} (reboot to take effect)");
        }
        else
        {
            Debug.LogWarning($"[BootAnim] Apply incomplete (anim={animOk}, logo={logoOk}). Version not recorded, will retry next boot.");
        }
    }

    // ---------- 서버 응답 파싱 ----------

    // "Success ... Whitelist : norranor" 형태 → "norranor" 추출
    private string ParseBrand(string response)
    {
        if (string.IsNullOrEmpty(response)) return null;
        response = response.Trim();
        if (!response.StartsWith("Success")) return null;
        int idx = response.LastIndexOf(':');
        if (idx < 0 || idx + 1 >= response.Length) return null;
        return response.Substring(idx + 1).Trim();
    }

    // ---------- 로컬 버전 관리 ----------

    private string ReadLocalVersion()
    {
        string path = VersionFilePath;
        try
        {
            if (!File.Exists(path)) return "";
            return File.ReadAllText(path).Trim();
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[BootAnim] Read version failed: {ex.Message}");
            return "";
        }
    }

    private void WriteLocalVersion(string version)
    {
        string path = VersionFilePath;
        try
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            File.WriteAllText(path, version);
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[BootAnim] Write version failed: {ex.Message}");
        }
    }

    // ---------- 파일 설치 ----------

    private bool ApplyBootAnimation(byte[] data)
    {
        Debug.Log("[BootAnim] Not Android device, skip boot animation apply.");
        return false;
    }

    private bool ApplyLogo(byte[] data)
    {
        Debug.Log("[BootAnim] Not Android device, skip logo apply.");
        return false;
    }

    private void RunSuCommand(string cmd)
    {
    }

    // ---------- Android 버전 확인 ----------

    /// <summary>
    /// Android OS 버전이 9.x 인지 확인
    /// SystemInfo.operatingSystem 예: "Android OS 9 / API-28 (PPR1.180610.011/....)"
    /// </summary>
    private bool IsAndroid9()
    {
        try
        {
            string os = SystemInfo.operatingSystem;
            Match m = Regex.Match(os, @"Android OS (\d+)");
            if (m.Success)
            {
                int major = int.Parse(m.Groups[1].Value);
                return major == 9;
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"[BootAnim] Failed to check Android version: {ex.Message}");
        }
        return false;
    }
}
