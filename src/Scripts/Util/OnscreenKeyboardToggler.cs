/*
 * Shows or hides an on-screen keyboard root depending on whether Windows reports a physical
 * keyboard through the Raw Input API. Refresh runs on enable and then every pollInterval seconds,
 * so the container follows keyboards being plugged in or removed. On any platform other than the
 * Windows player or editor the check yields false, so the container is made active. Detection
 * counts keyboard devices whose names carry HID or ACPI markers, after skipping names that mark
 * remote, virtual or root-enumerated devices.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

public class OnscreenKeyboardToggler : MonoBehaviour
{
    [Header("On-screen keyboard container (root GameObject)")]
    [SerializeField] private GameObject keyboardContainer;

    [Header("Editor options")]
    [SerializeField] private bool showInEditor = false;

    [Header("Polling (Android/Windows)")]
    [SerializeField] private float pollInterval = 1.0f;
    /// <summary>
    /// Seconds since the last poll, accumulated from unscaled time so polling continues even when
    /// Time.timeScale is zero.
    /// </summary>
    private float _timer;

    [StructLayout(LayoutKind.Sequential)]
    private struct RAWINPUTDEVICELIST
    {
        public IntPtr hDevice;
        public uint dwType;
    }

    private const uint RIM_TYPEMOUSE = 0;
    private const uint RIM_TYPEKEYBOARD = 1;
    private const uint RIM_TYPEHID = 2;
    private const uint RIDI_DEVICENAME = 0x20000007;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetRawInputDeviceList(IntPtr pRawInputDeviceList, ref uint puiNumDevices, uint cbSize);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern uint GetRawInputDeviceInfo(IntPtr hDevice, uint uiCommand, StringBuilder pData, ref uint pcbSize);

    /// <summary>
    /// Called by Unity when the component is added or reset in the editor; an empty container
    /// defaults to this component's own GameObject.
    /// </summary>
    private void Reset()
    {
        if (keyboardContainer == null)
            keyboardContainer = gameObject;
    }

    private void OnEnable()
    {
        Refresh();
        _timer = 0f;
    }

    private void Update()
    {
        _timer += Time.unscaledDeltaTime;
        if (_timer >= pollInterval)
        {
            _timer = 0f;
            Refresh();
        }
    }

    public void Refresh()
    {
        if (keyboardContainer == null)
        {
            return;
        }

        // The platform test short-circuits, so the native user32 calls are only made on Windows.
        bool hardKb = (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) && WindowsHasRealHardwareKeyboard();
        keyboardContainer.SetActive(!hardKb);
        Debug.Log($"[OKT][Windows] realHardwareKeyboard={hardKb} → OnScreen.SetActive({!hardKb})");
    }

    private static bool WindowsHasRealHardwareKeyboard()
    {
        uint numDevices = 0;
        int structSize = Marshal.SizeOf(typeof(RAWINPUTDEVICELIST));

        // With a null buffer the call only reports the device count in numDevices, and returns
        // zero on success.
        uint firstCall = GetRawInputDeviceList(IntPtr.Zero, ref numDevices, (uint)structSize);
        if (firstCall != 0)
        {
            Debug.LogWarning($"[OKT][Windows] GetRawInputDeviceList(count) failed: ret={firstCall}, lastErr={Marshal.GetLastWin32Error()}");
            return false;
        }
        if (numDevices == 0)
        {
            Debug.Log("[OKT][Windows] No raw input devices.");
            return false;
        }

        // The buffer holds numDevices entries of structSize bytes each, and the finally block
        // frees it on every return path.
        IntPtr pDevices = Marshal.AllocHGlobal((int)(structSize * numDevices));
        try
        {
            uint got = GetRawInputDeviceList(pDevices, ref numDevices, (uint)structSize);
            // A return of uint.MaxValue is the API's error value.
            if (got == uint.MaxValue)
            {
                Debug.LogWarning($"[OKT][Windows] GetRawInputDeviceList(read) failed. Win32={Marshal.GetLastWin32Error()}");
                return false;
            }

            int realKb = 0;
            for (int i = 0; i < numDevices; i++)
            {
                // Entry i starts i * structSize bytes into the buffer; with a 16-byte entry, entry
                // 2 starts at offset 32.
                var ri = (RAWINPUTDEVICELIST)Marshal.PtrToStructure(
                    new IntPtr(pDevices.ToInt64() + (i * structSize)),
                    typeof(RAWINPUTDEVICELIST));

                if (ri.dwType != RIM_TYPEKEYBOARD) continue;

                uint cch = 0;
                // With a null buffer this call only writes the name's length in characters into
                // cch.
                GetRawInputDeviceInfo(ri.hDevice, RIDI_DEVICENAME, null, ref cch);
                if (cch == 0) continue;

                var sb = new StringBuilder((int)cch);
                if (GetRawInputDeviceInfo(ri.hDevice, RIDI_DEVICENAME, sb, ref cch) == uint.MaxValue)
                    continue;

                // Upper-casing makes the substring tests case-insensitive.
                string up = sb.ToString().ToUpperInvariant();

                // Exclusions are tested first, so a name containing both HID# and VIRTUAL is not
                // counted.
                if (up.Contains("RDP") || up.Contains("VIRTUAL") || up.Contains("ROOT")) continue;
                if (up.Contains(@"\\?\HID#") || up.Contains("ACPI"))
                    realKb++;
            }

            Debug.Log($"[OKT][Windows] realKb (filtered HID/ACPI only) = {realKb}");
            return realKb > 0;
        }
        finally
        {
            Marshal.FreeHGlobal(pDevices);
        }
    }
}
