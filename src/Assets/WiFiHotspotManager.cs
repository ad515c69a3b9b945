using System;
using System.Collections;
using System.Diagnostics;
using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.QrCode;

/// <summary>
/// 🔥 WiFi 핫스팟 관리 및 QR 코드 생성
/// Unity에서 핫스팟을 켜고 자동으로 QR 코드 생성
/// </summary>
public class WiFiHotspotManager : MonoBehaviour
{
    [Header("References")]
    public QRCodeCreate qrCodeCreate;           // 위에 만든 QRCodeCreate 스크립트
    public RawImage qrCodeImage;                // QR 코드를 표시할 RawImage
    public Text infoText;                       // 안내 텍스트

    [Header("Hotspot Settings")]
    public string hotspotSSID = "CALLEMEX_SETUP";
    public string hotspotPassword = "temp1234";

    [Header("QR Code Settings")]
    public int qrWidth = 512;                   // QR 코드 이미지 크기
    public int qrHeight = 512;

    [Header("Status")]
    public bool isHotspotRunning = false;
    public string currentIP = "192.168.43.1";   // 기본 핫스팟 IP

    void Start()
    {
        // 핫스팟 SSID 자동 생성
        hotspotSSID = "CALLEMEX_SETUP_" + UnityEngine.Random.Range(1000, 9999);
        StartHotspotAndGenerateQR();
    }

    public void StartHotspotAndGenerateQR() {  StartCoroutine(HotspotAndQRCoroutine()); }

    /// <summary>
    /// 핫스팟 시작 및 QR 코드 생성
    /// </summary>
    IEnumerator HotspotAndQRCoroutine()
    {
        UnityEngine.Debug.Log("🚀 === 핫스팟 & QR 생성 프로세스 시작 ===");

        // 1️⃣ 핫스팟 시작
        UnityEngine.Debug.Log("1️⃣ 핫스팟 시작 중...");
        StartHotspot(hotspotSSID, hotspotPassword);

        // 2️⃣ 핫스팟 초기화 대기 (약 3초)
        UnityEngine.Debug.Log("⏳ 핫스팟 초기화 대기 중... (3초)");
        yield return new WaitForSeconds(3);

        // 3️⃣ IP 주소 확인
        UnityEngine.Debug.Log("3️⃣ IP 주소 확인 중...");
        currentIP = GetHotspotIP();
        UnityEngine.Debug.Log($"📡 핫스팟 IP: {currentIP}");

        // 4️⃣ QR 코드 데이터 생성
        UnityEngine.Debug.Log("4️⃣ QR 데이터 생성 중...");
        string qrData = CreateQRData();
        UnityEngine.Debug.Log($"📋 QR 데이터 생성 완료 ({qrData.Length}자)");

        // 5️⃣ QR 코드 이미지 생성 및 표시
        UnityEngine.Debug.Log("5️⃣ QR 코드 이미지 생성 중...");
        if (qrCodeCreate != null)
        {
            Texture2D qrTexture = qrCodeCreate.GenerateQRCodeTexture(qrData, qrWidth, qrHeight);
            
            if (qrTexture != null && qrCodeImage != null)
            {
                qrCodeImage.texture = qrTexture;
                UnityEngine.Debug.Log("✅ QR 코드가 RawImage에 표시되었습니다!");
            }
            else
            {
                if (qrTexture == null)
                    UnityEngine.Debug.LogError("❌ QR Texture 생성 실패!");
                else
                    UnityEngine.Debug.LogError("❌ qrCodeImage가 연결되지 않았습니다!");
            }
        }
        else
        {
            UnityEngine.Debug.LogError("❌ QRCodeCreate 스크립트가 연결되지 않았습니다!");
        }

        // 6️⃣ 텍스트 정보 업데이트
        if (infoText != null)
        {
            UpdateInfoText();
        }

        isHotspotRunning = true;
        UnityEngine.Debug.Log("✅ === 모든 프로세스 완료! ===");
    }

    /// <summary>
    /// 핫스팟 시작
    /// </summary>
    void StartHotspot(string ssid, string password)
    {
        try
        {
            UnityEngine.Debug.Log($"🔥 핫스팟 시작: SSID={ssid}");

            // 루팅된 기기에서만 동작 (Android)
            // 일반 기기에서는 수동으로 핫스팟을 켜야 함
            Process process = Process.Start(new ProcessStartInfo
            {
                FileName = "su",
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            });

            if (process != null)
            {
                process.StandardInput.WriteLine("svc wifi enable");
                process.StandardInput.WriteLine("sleep 1");
                string command = $"cmd wifi set-wifi-ap-enabled 1 ssid {ShellQuote(ssid)} wpa2 {ShellQuote(password)}";
                process.StandardInput.WriteLine(command);
                process.StandardInput.WriteLine("exit");
                process.StandardInput.Flush();
                process.WaitForExit();

                UnityEngine.Debug.Log("✅ 핫스팟 시작 명령 실행 완료");
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"❌ 핫스팟 시작 오류: {ex.Message}");
        }
    }

    /// <summary>
    /// 셸 명령 인자를 작은따옴표로 감싸기
    /// </summary>
    static string ShellQuote(string value)
    {
        return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
    }

    /// <summary>
    /// 핫스팟 IP 주소 획득
    /// </summary>
    string GetHotspotIP()
    {
        // Unity에서 실행할 때는 시뮬레이션된 IP 반환
        
        UnityEngine.Debug.Log("⚠️ Unity 에디터에서는 기본 IP 사용: 192.168.43.1");
        return "192.168.43.1";  // 핫스팟 기본 게이트웨이
    }

    /// <summary>
    /// IP 주소를 문자열로 변환
    /// </summary>
    string IntToIP(int ip)
    {
        return $"{(ip & 0xFF)}.{((ip >> 8) & 0xFF)}.{((ip >> 16) & 0xFF)}.{((ip >> 24) & 0xFF)}";
    }

    /// <summary>
    /// QR 코드에 포함될 JSON 데이터 생성
    /// </summary>
    string CreateQRData()
    {
        string webServerUrl = $"http://{currentIP}:8080";
        
        string qrData = $@"{{
    ""type"": ""wifi-setup"",
    ""ssid"": ""{hotspotSSID}"",
    ""password"": ""{hotspotPassword}"",
    ""ip"": ""{currentIP}"",
    ""url"": ""{webServerUrl}"",
    ""timestamp"": {DateTime.Now.Ticks}
}}";

        return qrData;
    }

    /// <summary>
    /// 정보 텍스트 업데이트
    /// </summary>
    void UpdateInfoText()
    {
        string info = $@"📱 기기 설정 안내

1️⃣ QR 코드 스캔
   스마트폰으로 위 QR 코드를 스캔하세요

2️⃣ WiFi 연결
   WiFi: {hotspotSSID}
   비밀번호: {hotspotPassword}

3️⃣ 설정 진행
   자동으로 설정 페이지가 열립니다
   URL: http://{currentIP}:8080

✅ 핫스팟이 실행 중입니다";

        infoText.text = info;
        UnityEngine.Debug.Log("✅ 안내 텍스트 업데이트 완료");
    }

    /// <summary>
    /// 핫스팟 정보 반환 (웹 서버에서 사용)
    /// </summary>
    public HotspotInfo GetHotspotInfo()
    {
        return new HotspotInfo
        {
            ssid = hotspotSSID,
            password = hotspotPassword,
            ip = currentIP,
            url = $"http://{currentIP}:8080",
            isRunning = isHotspotRunning
        };
    }

    /// <summary>
    /// 핫스팟 중지
    /// </summary>
    public void StopHotspot()
    {
        try
        {
            UnityEngine.Debug.Log("🛑 핫스팟 중지 중...");

            Process process = Process.Start(new ProcessStartInfo
            {
                FileName = "su",
                UseShellExecute = false,
                RedirectStandardInput = true,
                CreateNoWindow = true
            });

            if (process != null)
            {
                string command = "cmd wifi set-wifi-ap-enabled 0";
                process.StandardInput.WriteLine(command);
                process.StandardInput.WriteLine("exit");
                process.StandardInput.Flush();
                process.WaitForExit();

                UnityEngine.Debug.Log("✅ 핫스팟 중지 완료");
                isHotspotRunning = false;
            }
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"❌ 핫스팟 중지 오류: {ex.Message}");
        }
    }

    void OnApplicationQuit()
    {
        StopHotspot();
    }

    void OnDestroy()
    {
        StopHotspot();
    }
}
