/*
 * Gives a scene singleton Windows helpers, through user32 calls, to raise the app window and to
 * send synthetic mouse clicks. EnsureFocus checks Unity's focus flag and calls BringToFront only
 * when the app is unfocused. BringToFront restores and foregrounds the active window handle.
 * MouseClick turns a pixel position into absolute mouse coordinates and then sends move, press and
 * release, in that order.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class FocusWindow : MonoBehaviour
{
    public static FocusWindow instance;

    const int SW_RESTORE = 9;
    const int SW_SHOW = 5;
    const uint MOUSEEVENTF_MOVE = 0x0001;
    const uint MOUSEEVENTF_LEFTDOWN = 0x0002;
    const uint MOUSEEVENTF_LEFTUP = 0x0004;
    const uint MOUSEEVENTF_ABSOLUTE = 0x8000;

    [DllImport("user32.dll", SetLastError = true)]
    static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, int dwExtraInfo);
    [DllImport("user32.dll")]
    static extern bool SetCursorPos(int X, int Y);
    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    static extern IntPtr GetActiveWindow();
    [DllImport("user32.dll")]
    static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    void Awake()
    {
        // The first instance is kept; any later copy destroys its whole GameObject.
        if (instance == null) { instance = this; }
        else if (instance != this) { Destroy(gameObject); }
    }

    public void MouseClick(int x, int y)
    {
        // Absolute coordinates span 0 to 65535 across the screen, so x 960 on a 1920-wide screen
        // gives 960*65535/1920 = 32767 after integer division.
        uint safeX = (uint)(x * 65535 / Screen.width);
        uint safeY = (uint)(y * 65535 / Screen.height);
        mouse_event(MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_MOVE, safeX, safeY, 0, 0);
        mouse_event(MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_LEFTDOWN, safeX, safeY, 0, 0);
        mouse_event(MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_LEFTUP, safeX, safeY, 0, 0);
    }

    public void BringToFront()
    {
        try
        {
            IntPtr hWnd = GetActiveWindow();
            // A zero handle means no active window for this thread, so nothing is attempted.
            if (hWnd != IntPtr.Zero)
            {
                // Restoring first brings back a minimized window before it is put in the
                // foreground.
                ShowWindow(hWnd, SW_RESTORE);
                SetForegroundWindow(hWnd);
                Debug.Log("[FocusWindow] BringToFront - PC window focused");
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[FocusWindow] BringToFront PC failed: {e.Message}");
        }
    }

    public void EnsureFocus()
    {
        if (!Application.isFocused)
        {
            Debug.Log("[FocusWindow] App not focused, trying to bring to front...");
            BringToFront();
        }
        else
        {
            Debug.Log("[FocusWindow] App already focused");
        }
    }
}
