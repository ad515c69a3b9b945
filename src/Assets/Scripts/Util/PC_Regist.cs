using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Debug = UnityEngine.Debug;

/// <summary>
/// 런처를 Windows 시작 프로그램(HKCU\...\Run)에 등록해 PC 부팅 시 자동 실행되게 한다.
/// 레지스트리 패키지 없이 reg.exe 로 등록 (Windows 전용).
/// </summary>
public static class PC_Regist
{
    const string RunKey = @"HKCU\Software\Microsoft\Windows\CurrentVersion\Run";
    const string ValueName = "CALLEMEX_Launcher";

    public static void RegisterSelfToStartup()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Debug.Log("[PC_Regist] RegisterSelfToStartup skipped - Windows registry (HKCU Run) is Windows-only");
            return;
        }

        try
        {
            string exePath = Process.GetCurrentProcess().MainModule.FileName;

            var psi = new ProcessStartInfo
            {
                FileName = "reg",
                Arguments = $"add \"{RunKey}\" /v {ValueName} /t REG_SZ /d \"\\\"{exePath}\\\"\" /f",
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            using (var process = Process.Start(psi))
            {
                string error = process.StandardError.ReadToEnd();
                process.StandardOutput.ReadToEnd();
                process.WaitForExit(5000);

                if (process.HasExited && process.ExitCode == 0)
                {
                    Debug.Log($"[PC_Regist] Registered to startup: {exePath}");
                }
                else
                {
                    Debug.LogWarning($"[PC_Regist] Startup registration failed: {error}");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[PC_Regist] Startup registration failed: {e.Message}");
        }
    }
}
