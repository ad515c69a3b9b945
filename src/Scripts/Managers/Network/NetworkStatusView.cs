using System.Linq;
using ManagedNativeWifi;              // 반드시 필요 (InterfaceInfo, NativeWifi)
using UnityEngine;
using UnityEngine.UI;

public class NetworkStatusView : MonoBehaviour
{
    // 너가 쓰는 진짜 UI 아이콘(UnityEngine.UI.Image)
    [Header("Icons")]
    [SerializeField] Image        icon;
    [SerializeField] Sprite       wifiIcon;
    [SerializeField] Sprite       ethernetIcon;
    [SerializeField] Sprite       disconnectedIcon;

    private enum NetState { None, Wifi, Ethernet }

    NetState currentState;
    NetState networkType;


    void Awake()
    {
        // (선택) Inspector에서 안 물렸으면 동일 GameObject의 Image 자동 할당
        if (!icon) icon = GetComponent<Image>();

        if (!wifiIcon)          wifiIcon         = Resources.Load<Sprite>("Image/Icon/wifi");
        if (!ethernetIcon)      ethernetIcon     = Resources.Load<Sprite>("Image/Icon/WifiSignal/4");
        if (!disconnectedIcon)  disconnectedIcon = Resources.Load<Sprite>("Image/Icon/globe_disconnect");
    }

    void OnEnable()
    {
        InvokeRepeating(nameof(CheckNetwork_PC), 0f, 2f);
    }

    void OnDisable()
    {
        CancelInvoke(nameof(CheckNetwork_PC));
    }

    private void UpdateIconState()
    {
        if (Global.Instance == null || !Global.Instance.isInternet)
        {
            ApplyState(NetState.None);
            return;
        }
        ApplyState(networkType);
    }

    // =========================
    // PC (Windows) 네트워크 상태 체크
    // 실행 스레드: Unity 메인 스레드 (화면에서 직접 호출됨)
    // =========================
    void CheckNetwork_PC()
    {
        // 1) Wi-Fi SSID 읽기 (무선 카드 없거나 OFF면 null)
        //    안전하게 try/catch로 래핑
        bool hasWifi = false;
        try
        {
            // 무선 NIC/드라이버가 없는 PC면 이 호출에서 예외가 날 수 있으니 방어
            var iface = ManagedNativeWifi.NativeWifi.EnumerateInterfaces().FirstOrDefault();
            if (iface != null)
            {
                // 현재 SSID를 읽어 연결 여부 판단
                hasWifi = !string.IsNullOrEmpty(WifiManager_PC.Instance != null ? WifiManager_PC.Instance.GetCurrentWifiSSID() : null);
            }
        }
        catch
        {
            // 드라이버/서비스 문제, 무선 없는 노트북 등
            hasWifi = false;
        }

        // 2) OS 레벨 인터넷 접근성 확인(게이트웨이 기준)
        NetworkReachability r = Application.internetReachability;

        // 3) 최종 판단
        switch (r)
        {
            case NetworkReachability.NotReachable:
                networkType = NetState.None;
                break;

            case NetworkReachability.ReachableViaLocalAreaNetwork:
                // Wi-Fi 연결 + LAN통신 → Wi-Fi로 표시
                // Wi-Fi 미연결 + LAN통신 → Ethernet로 표시
                networkType = hasWifi ? NetState.Wifi : NetState.Ethernet;
                break;

            default:
                // 그 외 접근성 상태
                // Wi-Fi 연결 → Wi-Fi로 표시
                // Wi-Fi 미연결 → 연결 끊김으로 표시
                networkType = hasWifi ? NetState.Wifi : NetState.None;
                break;
        }
        
        // 4) UI 갱신 (Sprite만 교체)
        UpdateIconState();
    }

    // ApplyState: 상태 변화 시 Sprite 교체 (중복 호출 방지)
    void ApplyState(NetState state)
    {
        if (currentState == state) return;
        currentState = state;

        switch (state)
        {
            case NetState.Wifi:
                icon.sprite = wifiIcon;
                break;
            case NetState.Ethernet:
                icon.sprite = ethernetIcon;
                break;
            default: // None
                icon.sprite = disconnectedIcon;
                break;
        }
    }
}
