using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

/// <summary>
/// 물리 키보드 감지 (Wi-Fi 비밀번호 입력 화면 전용).
/// - Windows: user32 GetRawInputDeviceList 로 실제 HID 키보드 연결/해제를 주기적으로 확인
/// - 모든 OS: 모니터링 중 물리 키 입력(Input.inputString)이 들어오면 물리 키보드로 판단
/// WifiInputPage 는 물리 키보드가 감지되면 자체(가상) 키보드를 숨기고,
/// 장치가 빠지면 다시 자체 키보드로 돌아간다.
/// </summary>
public class KeyboardManager : MonoBehaviour
{
    public static KeyboardManager Instance;

    [Header("Polling (Windows device check)")]
    [SerializeField] private float pollInterval = 1.0f;

    public event Action OnPhysicalKeyboardDetected;
    public event Action OnDeviceDisconnected;

    /// <summary>물리 키보드가 감지된 상태 (장치 확인 또는 실제 키 입력)</summary>
    public bool PhysicalKeyDetected { get; private set; }

    private Coroutine monitorCoroutine;
    private bool hardwareKeyboardConnected; // 마지막 장치 확인 결과 (Windows)
    private bool loggedNoWindowsApi;

    [StructLayout(LayoutKind.Sequential)]
    private struct RAWINPUTDEVICELIST
    {
        public IntPtr hDevice;
        public uint dwType;
    }

    private const uint RIM_TYPEKEYBOARD = 1;
    private const uint RIDI_DEVICENAME = 0x20000007;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetRawInputDeviceList(IntPtr pRawInputDeviceList, ref uint puiNumDevices, uint cbSize);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern uint GetRawInputDeviceInfo(IntPtr hDevice, uint uiCommand, StringBuilder pData, ref uint pcbSize);

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 키보드 감지 시작. 시작하자마자 한 번 장치를 확인하므로
    /// 바로 뒤의 ShouldShowCustomKeyboard() 가 현재 상태를 반영한다.
    /// </summary>
    public void StartKeyboardMonitoring()
    {
        StopKeyboardMonitoring();

        if (IsWindows())
        {
            hardwareKeyboardConnected = WindowsHasRealHardwareKeyboard();
            if (hardwareKeyboardConnected)
            {
                PhysicalKeyDetected = true;
            }
            Debug.Log($"[KeyboardManager] Monitoring start - hardware keyboard connected={hardwareKeyboardConnected}");
        }
        else
        {
            if (!loggedNoWindowsApi)
            {
                loggedNoWindowsApi = true;
                Debug.Log("[KeyboardManager] user32 GetRawInputDeviceList is Windows-only; on this OS a physical keyboard is detected by key input only");
            }
            Debug.Log("[KeyboardManager] Monitoring start - waiting for physical key input");
        }

        monitorCoroutine = StartCoroutine(MonitorKeyboard());
    }

    public void StopKeyboardMonitoring()
    {
        if (monitorCoroutine != null)
        {
            StopCoroutine(monitorCoroutine);
            monitorCoroutine = null;
            Debug.Log("[KeyboardManager] Monitoring stop");
        }
    }

    /// <summary>
    /// 자체(가상) 키보드를 보여야 하는지 여부. 물리 키보드가 감지되지 않았으면 true.
    /// </summary>
    public bool ShouldShowCustomKeyboard()
    {
        return !PhysicalKeyDetected;
    }

    /// <summary>
    /// 감지 상태 초기화 (입력 화면을 닫을 때). 다음 모니터링 시작 때 다시 판단한다.
    /// </summary>
    public void ForceResetPhysicalKeyDetection()
    {
        PhysicalKeyDetected = false;
        hardwareKeyboardConnected = false;
    }

    private IEnumerator MonitorKeyboard()
    {
        float timer = 0f;

        while (true)
        {
            yield return null;

            // 실제 키 입력 기준 감지 (가상 키보드가 보이는 상태에서 물리 키가 눌림)
            if (!PhysicalKeyDetected && !string.IsNullOrEmpty(Input.inputString))
            {
                SetDetected("physical key input");
            }

            if (!IsWindows())
            {
                continue;
            }

            timer += Time.unscaledDeltaTime;
            if (timer < pollInterval)
            {
                continue;
            }
            timer = 0f;

            bool connected = WindowsHasRealHardwareKeyboard();
            if (connected && !hardwareKeyboardConnected)
            {
                hardwareKeyboardConnected = true;
                SetDetected("hardware keyboard connected");
            }
            else if (!connected && hardwareKeyboardConnected)
            {
                hardwareKeyboardConnected = false;
                PhysicalKeyDetected = false;
                Debug.Log("[KeyboardManager] Hardware keyboard disconnected");
                OnDeviceDisconnected?.Invoke();
            }
        }
    }

    private void SetDetected(string reason)
    {
        PhysicalKeyDetected = true;
        Debug.Log($"[KeyboardManager] Physical keyboard detected ({reason})");
        OnPhysicalKeyboardDetected?.Invoke();
    }

    private static bool IsWindows()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }

    /// <summary>
    /// 실제 하드웨어 키보드(HID/ACPI) 연결 여부. RDP/가상/ROOT 장치는 제외.
    /// (OnscreenKeyboardToggler 와 같은 판정)
    /// </summary>
    private static bool WindowsHasRealHardwareKeyboard()
    {
        try
        {
            uint numDevices = 0;
            int structSize = Marshal.SizeOf(typeof(RAWINPUTDEVICELIST));

            if (GetRawInputDeviceList(IntPtr.Zero, ref numDevices, (uint)structSize) != 0 || numDevices == 0)
            {
                return false;
            }

            IntPtr pDevices = Marshal.AllocHGlobal((int)(structSize * numDevices));
            try
            {
                if (GetRawInputDeviceList(pDevices, ref numDevices, (uint)structSize) == uint.MaxValue)
                {
                    Debug.LogWarning($"[KeyboardManager] GetRawInputDeviceList failed. Win32={Marshal.GetLastWin32Error()}");
                    return false;
                }

                for (int i = 0; i < numDevices; i++)
                {
                    var ri = (RAWINPUTDEVICELIST)Marshal.PtrToStructure(
                        new IntPtr(pDevices.ToInt64() + (i * structSize)),
                        typeof(RAWINPUTDEVICELIST));

                    if (ri.dwType != RIM_TYPEKEYBOARD) continue;

                    uint cch = 0;
                    GetRawInputDeviceInfo(ri.hDevice, RIDI_DEVICENAME, null, ref cch);
                    if (cch == 0) continue;

                    var sb = new StringBuilder((int)cch);
                    if (GetRawInputDeviceInfo(ri.hDevice, RIDI_DEVICENAME, sb, ref cch) == uint.MaxValue)
                        continue;

                    string up = sb.ToString().ToUpperInvariant();

                    if (up.Contains("RDP") || up.Contains("VIRTUAL") || up.Contains("ROOT")) continue;
                    if (up.Contains(@"\\?\HID#") || up.Contains("ACPI"))
                        return true;
                }
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(pDevices);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[KeyboardManager] Raw input device check failed: {e.Message}");
            return false;
        }
    }
}
