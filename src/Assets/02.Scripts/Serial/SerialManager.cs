using System;
using UnityEngine;

/// <summary>
/// The cabinet's serial board (gun sensor + arcade buttons) as the rest of the launcher sees it:
/// connection flags, the board's serial key and version, and the callbacks for shots, keys and
/// sensor error codes. The transports (Serial_PC, Serial_Android...) write into it.
/// Skeleton for now: the port handling and parsing come with the Serial board issue.
/// </summary>
public class SerialManager : MonoBehaviour
{
    public static SerialManager Instance;

    public delegate void OnCallbackTouch(float x, float y, bool isMouse);
    public delegate void OnCallbackKeypad(string keys);
    public delegate void OnCallbackErrorCode(int errorCode);

    public event Action<int> DetectionEvent;

    #region State
    public bool isSerialConnect;
    public bool isSensorConnect;
    public bool isArcadeConnect;
    public bool isGetSerialKey;
    public bool isOldSerial;

    public string serialKey = "";
    public string serialVer = "";
    /// <summary>Screen size code from the serial key, e.g. "32N", "50K", "55K".</summary>
    public string inch = "";
    /// <summary>Cabinet type of setting.bin (0-6).</summary>
    public int inchNum;
    public int subtype;
    public int detectionCount;
    #endregion

    private OnCallbackTouch callbackTouchEnded;
    private OnCallbackKeypad callbackKeypadBegan;
    private OnCallbackErrorCode callbackErrorCode;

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

    #region Callback
    public void SetCallbackTouchEnded(OnCallbackTouch callback)
    {
        callbackTouchEnded = callback;
    }

    public void SetCallbackKeypadBegan(OnCallbackKeypad callback)
    {
        callbackKeypadBegan = callback;
    }

    public void SetCallbackErrorCode(OnCallbackErrorCode callback)
    {
        callbackErrorCode = callback;
    }
    #endregion

    #region Command
    public void DetectionCountCheck()
    {
        // Left minimal: asking the board for its detection count comes with the Serial board issue.
        Debug.Log("[SerialManager] DetectionCountCheck");
    }

    public void SerialSendCommand(string command)
    {
        // Left minimal: sending to the board comes with the Serial board issue.
        Debug.Log($"[SerialManager] SerialSendCommand: {command}");
    }

    public void DataParsing(string data)
    {
        // Left minimal: parsing the board's lines comes with the Serial board issue.
        Debug.Log($"[SerialManager] DataParsing: {data}");
    }

    public void Disconnect()
    {
        // Left minimal: closing the ports comes with the Serial board issue.
        Debug.Log("[SerialManager] Disconnect");
    }

    public void SafeReconnect()
    {
        // Left minimal: reopening the ports comes with the Serial board issue.
        Debug.Log("[SerialManager] SafeReconnect");
    }
    #endregion
}
