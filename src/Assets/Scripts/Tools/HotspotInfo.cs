/// <summary>
/// Serializable record of a hotspot's name, password, address, URL and running state.
/// </summary>
[System.Serializable]
public struct HotspotInfo
{
    public string ssid;
    public string password;
    public string ip;
    public string url;
    public bool isRunning;
}
