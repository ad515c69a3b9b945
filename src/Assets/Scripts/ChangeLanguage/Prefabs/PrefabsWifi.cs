/*
 * Fills one row of a Wi-Fi list with a lock or open icon, the network name and a signal-bars
 * sprite, and later reports that name through GetSSID. One SetWifi overload takes a
 * WifiManager_PC.Wifi record and keeps it. The other takes a raw text line, shows the lock image
 * when the line mentions WPA2, and strips any trailing annotation from the name. GetSSID prefers
 * the stored record's name and falls back to the label text, so it works after either overload.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrefabsWifi : MonoBehaviour
{
    [SerializeField] public Image needPassword;
	[SerializeField] public TextMeshProUGUI wifiName;
    [SerializeField] public Image wifiSignal;

    [SerializeField] public Sprite[] wifiSignalStrength;

    [SerializeField] public Sprite wifiNeedPassword;
    [SerializeField] public Sprite wifiNotNeedPassword;

    public WifiManager_PC.Wifi wifiDetails_Pc = null;

    /// <summary>
    /// Loads the icons from Resources on every call, which overwrites any sprites set in the
    /// Inspector, then maps the signal text to a sprite index. Only "Strong", "Fair", "Weak" and
    /// "Very Weak" match, giving indices 4 down to 1. Any other text leaves the previous signal
    /// sprite in place, and index 0 is never chosen here.
    /// </summary>
    public void SetWifi(WifiManager_PC.Wifi wifi)
    {
        string path = "Image/Icon/WifiSignal";
        wifiNeedPassword = Resources.Load<Sprite>("Image/Icon/wifi_password");
        wifiNotNeedPassword = Resources.Load<Sprite>("Image/Icon/wifi");

        // Sprites are looked up at Image/Icon/WifiSignal/0 through /4, and an asset that is not
        // found loads as null.
        wifiSignalStrength = new Sprite[5];
        for (int i = 0; i < 5; i++)
        {
            wifiSignalStrength[i] = Resources.Load<Sprite>($"{path}/{i}");
        }

        // Kept so that GetSSID can return the record's name rather than the displayed label.
        wifiDetails_Pc = wifi;

        if (wifi.NeedPassword == true)
        {
            needPassword.sprite = wifiNeedPassword;
        }
        else
        {
            needPassword.sprite = wifiNotNeedPassword;
        }
        wifiName.text = wifi.Name;

        switch(wifi.SignalStrength)
        {
            case "Strong":
                {
                    wifiSignal.sprite = wifiSignalStrength[4];
                    break;
                }
            case "Fair":
                {
                    wifiSignal.sprite = wifiSignalStrength[3];
                    break;
                }
            case "Weak":
                {
                    wifiSignal.sprite = wifiSignalStrength[2];
                    break;
                }
            case "Very Weak":
                {
                    wifiSignal.sprite = wifiSignalStrength[1];
                    break;
                }
        }
    }

    /// <summary>
    /// Unlike the record overload, this one hides or shows the lock image itself instead of
    /// swapping its sprite, and it leaves wifiDetails_Pc untouched.
    /// </summary>
    public void SetWifi(string value)
    {
        if(value.Contains("WPA2"))
        {
            needPassword.gameObject.SetActive(true);
        }
        else
        {
            needPassword.gameObject.SetActive(false);
        }

        // The name ends at whichever of '(' or '[' comes first. For "Home [WPA2] (80%)", '[' is at
        // 5 and '(' is at 12, so the cut is at 5 and the label becomes "Home". With neither
        // character present, the whole trimmed value is used.
        int parenIndex = value.IndexOf('(');
        int bracketIndex = value.IndexOf('[');
        if (parenIndex == -1 || (bracketIndex != -1 && bracketIndex < parenIndex))
        {
            parenIndex = bracketIndex;
        }

        string cleanedValue = (parenIndex != -1) ? value.Substring(0, parenIndex).Trim() : value.Trim();

        wifiName.text = cleanedValue;
    }

    /// <summary>
    /// Returns null only when no record name is stored and the label reference is unassigned.
    /// </summary>
    public string GetSSID()
    {
        if (wifiDetails_Pc != null && !string.IsNullOrEmpty(wifiDetails_Pc.Name))
        {
            return wifiDetails_Pc.Name;
        }

        if (wifiName != null)
        {
            return wifiName.text;
        }
        return null;
    }
}
