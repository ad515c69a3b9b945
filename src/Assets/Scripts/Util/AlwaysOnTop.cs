using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Debug = UnityEngine.Debug;

/// <summary>
/// 런처 창을 화면 맨 앞으로 가져온다 (Windows 전용, user32).
/// 부팅 시 Global.Awake 에서 호출된다.
/// </summary>
public class AlwaysOnTop
{
    const int SW_SHOW = 5;

    // Unity 플레이어 창의 윈도우 클래스 이름
    const string UnityWindowClass = "UnityWndClass";

    [DllImport("user32.dll")]
    static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    public void BringWindowToTop()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            Debug.Log("[AlwaysOnTop] BringWindowToTop skipped - user32 window API is Windows-only");
            return;
        }

        try
        {
            IntPtr hWnd = Process.GetCurrentProcess().MainWindowHandle;
            if (hWnd == IntPtr.Zero)
            {
                hWnd = FindWindow(UnityWindowClass, null);
            }

            if (hWnd == IntPtr.Zero)
            {
                Debug.LogWarning("[AlwaysOnTop] Launcher window not found");
                return;
            }

            ShowWindow(hWnd, SW_SHOW);
            SetForegroundWindow(hWnd);
            Debug.Log("[AlwaysOnTop] Launcher window brought to front");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[AlwaysOnTop] BringWindowToTop failed: {e.Message}");
        }
    }
}
