using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sends the launcher's event lines (boot, downloads, installs, updates...) to the maker's log
/// service, keyed by the board serial, and keeps them in the local log as well.
/// </summary>
public class CALLEMEXLog : MonoBehaviour
{
    public static CALLEMEXLog Instance;

    private const string LogUrl = "https://device-api.example/callemex/device/CALLEMEX.Log.php";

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

    public void SendToLogDB(string log)
    {
        StartCoroutine(SendToLogDBCor(log));
    }

    /// <summary>
    /// Writes the line to the local log and posts it; waits for the answer (or the request timeout).
    /// A failure is only logged.
    /// </summary>
    public IEnumerator SendToLogDBCor(string log)
    {
        if (string.IsNullOrEmpty(log))
            yield break;

        LogManager.WriteLog("[CALLEMEXLog] " + log);

        // A form section may not be empty, so a serial not known yet is left out.
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        string pcbSerial = GetPcbSerial();
        if (!string.IsNullOrEmpty(pcbSerial))
        {
            formData.Add(new MultipartFormDataSection("mb_pcbserial", pcbSerial));
        }
        formData.Add(new MultipartFormDataSection("log", log));

        yield return UnityWebRequestManager.Instance.PostRequest(LogUrl, formData,
            (value) =>
            {
                Debug.Log($"[CALLEMEXLog] Sent: {log}");
            },
            (error) =>
            {
                Debug.Log($"[CALLEMEXLog] Send failed: {error}");
                LogManager.WriteLog($"[CALLEMEXLog] Send failed: {error}");
            });
    }

    private static string GetPcbSerial()
    {
        string serial = "";
        try
        {
            if (ConfigManager.Instance != null)
            {
                serial = ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.SerialNumber);
            }
        }
        catch (Exception)
        {
            // ats.bin not loaded yet
        }

        if (string.IsNullOrEmpty(serial) && SerialManager.Instance != null)
        {
            serial = SerialManager.Instance.serialKey;
        }

        return serial ?? "";
    }
}
