using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The kiosk's settings as the pages use them. ConfigManager hands over the setting.bin and
/// ats.bin objects and calls CoroutineInit; the user's choices (volumes, shot point size) are
/// written back into setting.bin, which ConfigManager reads again at the next start.
/// </summary>
public class SettingManager : MonoBehaviour
{
    public static SettingManager Instance;

    private const int DefaultVolume = 30;
    private const int DefaultShotPointSize = 50;

    [Serializable]
    public class Setting
    {
        /// <summary>Cabinet type 0-6 = 32, 50, 20, 24A, 27, 32A, 55.</summary>
        public int type;
        public int nMoSize = 32;
        public int effectVolume = DefaultVolume;
        public int bgmVolume = DefaultVolume;
        public int shotPointSize = DefaultShotPointSize;
        /// <summary>Sensor bit order of the error code (SensorCheckPage).</summary>
        public bool SB;
    }

    [Serializable]
    public class ATS
    {
        /// <summary>Board serial from ats.bin; null when none is stored.</summary>
        public string SerialNumber;
    }

    public static Setting setting = new Setting();
    public static ATS ats = new ATS();

    public JObject settingJObject;
    public JObject atsJObject;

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

    /// <summary>
    /// Fills setting and ats from the objects ConfigManager set, then applies the volumes
    /// once the SoundManager is there.
    /// </summary>
    public void CoroutineInit()
    {
        Setting loaded = new Setting();
        if (settingJObject != null)
        {
            loaded.type = ReadInt(settingJObject, "type", loaded.type);
            loaded.nMoSize = ReadInt(settingJObject, "nMoSize", loaded.nMoSize);
            loaded.effectVolume = ReadInt(settingJObject, "effectVolume", DefaultVolume);
            loaded.bgmVolume = ReadInt(settingJObject, "bgmVolume", DefaultVolume);
            loaded.shotPointSize = ReadInt(settingJObject, "shotPointSize", DefaultShotPointSize);
            loaded.SB = ReadBool(settingJObject, "SB", false);
        }
        else
        {
            Debug.LogWarning("[SettingManager] settingJObject is empty, default settings used");
        }
        setting = loaded;

        ATS loadedAts = new ATS();
        if (atsJObject != null)
        {
            JToken serial = atsJObject["SerialNumber"];
            string serialNumber = serial == null || serial.Type == JTokenType.Null ? null : serial.ToString();
            loadedAts.SerialNumber = string.IsNullOrEmpty(serialNumber) ? null : serialNumber;
        }
        ats = loadedAts;

        Debug.Log($"[SettingManager] Init type={setting.type}, nMoSize={setting.nMoSize}, effect={setting.effectVolume}, bgm={setting.bgmVolume}, shotPoint={setting.shotPointSize}");

        StartCoroutine(ApplySettingCor());
    }

    /// <summary>
    /// Keeps the user's settings (volumes, shot point size) in setting.bin.
    /// </summary>
    public void SaveConfigSetting(Setting value)
    {
        if (value == null)
            return;

        setting = value;

        if (settingJObject == null)
        {
            Debug.LogWarning("[SettingManager] Settings not loaded yet, save skipped");
            return;
        }

        settingJObject["effectVolume"] = value.effectVolume;
        settingJObject["bgmVolume"] = value.bgmVolume;
        settingJObject["shotPointSize"] = value.shotPointSize;

        FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.SettingBin, settingJObject.ToString());
    }

    private IEnumerator ApplySettingCor()
    {
        yield return new WaitUntil(() => SoundManager.Instance != null);
        SoundManager.Instance.SetVolume();
    }

    private static int ReadInt(JObject jObject, string key, int defaultValue)
    {
        JToken token = jObject[key];
        if (token == null || token.Type == JTokenType.Null)
            return defaultValue;

        try
        {
            return token.ToObject<int>();
        }
        catch (Exception)
        {
            return int.TryParse(token.ToString(), out int value) ? value : defaultValue;
        }
    }

    private static bool ReadBool(JObject jObject, string key, bool defaultValue)
    {
        JToken token = jObject[key];
        if (token == null || token.Type == JTokenType.Null)
            return defaultValue;

        try
        {
            return token.ToObject<bool>();
        }
        catch (Exception)
        {
            return bool.TryParse(token.ToString(), out bool value) ? value : defaultValue;
        }
    }
}
