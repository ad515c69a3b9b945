using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;

/// <summary>
/// The cabinet's serial board (gun sensor + arcade buttons) as the rest of the launcher sees it:
/// connection flags, the board's serial key and version, and the callbacks for shots, keys and
/// sensor error codes. On PC it drives Serial_PC (port scan, one reader thread per port); on Android
/// the transports (Serial_Android, NativeInternaluart) call DataParsing themselves.
///
/// The board's lines (what Serial_PC / NativeInternaluart hand to DataParsing):
///   sensor board, JSON:  {"DEV":425}            reply to Q: firmware version (below 424 = old board, no key)
///                        {"KEY":"SGA00032N..."} reply to S: the serial key (characters 5-7 = inch code)
///                        {"ERR":"KEY"}          reply to S: the board has no key
///                        {"E1":[a,b,c,d,t],"EC":m}  a shot: the four sensors' values and the temperature,
///                                               and the mask of the sensors that heard it (15 = all four)
///                        {"HC":n}               detection count (reply to HC)
///                        {"X":"OK"}             reply to X (end of the handshake)
///   arcade panel, braces: {ARCADE}              reply to {Q}
///                        {U} {D} {L} {R} {S} {M} {SM}   keys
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

    // Firmware versions below this one have no serial key (Serial_PC.cs).
    const int OLD_SERIAL_VERSION = 424;
    // Error-code mask of a shot that every sensor heard.
    const int ALL_SENSORS = 15;

    // Handshake timing, as Serial_Android
    const int MAX_RETRY = 10;
    const float RESPONSE_TIMEOUT = 1f;
    const float RETRY_INTERVAL = 0.2f;

    private OnCallbackTouch callbackTouchEnded;
    private OnCallbackKeypad callbackKeypadBegan;
    private OnCallbackErrorCode callbackErrorCode;

    private Serial_PC serial;
    private UnityMainThreadDispatcher dispatcher;
    private Coroutine handshakeRoutine;
    private volatile bool closed;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        if (Application.platform != RuntimePlatform.Android)
        {
            // Serial_PC raises its lines on its reader threads; they are parsed on the main thread.
            dispatcher = UnityMainThreadDispatcher.Instance();
            serial = new Serial_PC();
            serial.onCallbackTest += OnSerialLine;
            serial.StartSerialCheck();
            Debug.Log("[SerialManager] Serial port check started");
        }
    }

    private void Start()
    {
        if (serial != null && handshakeRoutine == null)
        {
            handshakeRoutine = StartCoroutine(StartCheckSerial());
        }
    }

    private void OnDestroy()
    {
        if (Instance != this)
        {
            return;
        }

        closed = true;
        if (serial != null)
        {
            serial.onCallbackTest -= OnSerialLine;
            serial.SerialExit();
        }
        Instance = null;
    }

    // Reader thread of Serial_PC: hand the line to the main thread.
    private void OnSerialLine(string line)
    {
        if (closed || string.IsNullOrEmpty(line))
        {
            return;
        }

        dispatcher.Enqueue(() => DataParsing(line));
    }

    #region Handshake
    /// <summary>
    /// Once a board answered the port scan: Q for the version, S for the serial key (not on old boards), then X.
    /// </summary>
    private IEnumerator StartCheckSerial()
    {
        yield return new WaitUntil(() => isSerialConnect);
        LogManager.WriteLog("[SerialManager] StartCheckSerial Begin");

        int retry = 0;
        while (!isSensorConnect && string.IsNullOrEmpty(serialVer) && retry < MAX_RETRY)
        {
            SerialSendCommand("Q");
            yield return WaitResponse(() => isSensorConnect || !string.IsNullOrEmpty(serialVer));
            retry++;
        }
        LogManager.WriteLog("[SerialManager] Serial version: " + serialVer + (isOldSerial ? " (old board)" : ""));

        if (!isOldSerial)
        {
            retry = 0;
            while (!isGetSerialKey && retry < MAX_RETRY)
            {
                SerialSendCommand("S");
                yield return WaitResponse(() => isGetSerialKey);
                retry++;
            }

            if (!isGetSerialKey)
            {
                LogManager.WriteLog("[SerialManager] CheckSerialKey failed after max retries");
                isGetSerialKey = true;
                Global.Instance.error_GetKey = true;
            }
        }

        SerialSendCommand("X");
        LogManager.WriteLog("[SerialManager] StartCheckSerial Complete");
        handshakeRoutine = null;
    }

    private IEnumerator WaitResponse(Func<bool> received)
    {
        float startTime = Time.time;
        while (Time.time - startTime < RESPONSE_TIMEOUT)
        {
            if (received())
            {
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(RETRY_INTERVAL);
    }
    #endregion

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
    /// <summary>Asks the sensor board for its detection count; the {"HC":n} reply raises DetectionEvent.</summary>
    public void DetectionCountCheck()
    {
        SerialSendCommand("HC");
    }

    public void SerialSendCommand(string command)
    {
        if (serial == null)
        {
            Debug.Log($"[SerialManager] SerialSendCommand skipped (no PC serial): {command}");
            return;
        }
        serial.SendCommand(command);
    }

    /// <summary>One line from the board (see the class comment for the formats).</summary>
    public void DataParsing(string data)
    {
        if (string.IsNullOrWhiteSpace(data))
        {
            return;
        }
        string message = data.Trim();

        if (message.StartsWith("{\""))
        {
            JObject json;
            try
            {
                json = JObject.Parse(message);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[SerialManager] Bad sensor line: {message} ({e.Message})");
                return;
            }
            SensorParsing(json);
        }
        else
        {
            ArcadeParsing(message.Trim('{', '}').Trim());
        }
    }

    private void SensorParsing(JObject json)
    {
        if (json["DEV"] != null)
        {
            serialVer = json["DEV"].ToString();
            isSensorConnect = true;
            if (int.TryParse(serialVer, out int version) && version < OLD_SERIAL_VERSION)
            {
                isOldSerial = true;
            }
            Debug.Log($"[SerialManager] Sensor board version {serialVer}" + (isOldSerial ? " (old board)" : ""));
        }

        if (json["KEY"] != null)
        {
            string key = json["KEY"].ToString().Trim();
            serialKey = key;
            if (key.Length >= 8)
            {
                inch = key.Substring(5, 3);
            }
            if (!key.Contains("SGA"))
            {
                Global.Instance.error_SerialNotCorrect = true;
            }
            isGetSerialKey = true;
            Debug.Log($"[SerialManager] Serial key received, inch {inch}");
        }

        if (json["ERR"] != null)
        {
            Debug.Log($"[SerialManager] Board error: {json["ERR"]}");
            if (!isGetSerialKey)
            {
                isGetSerialKey = true;
                Global.Instance.error_GetKey = true;
            }
        }

        int errorCode = ALL_SENSORS;
        if (json["EC"] != null)
        {
            errorCode = (int)json["EC"];
            if (errorCode > 0)
            {
                callbackErrorCode?.Invoke(errorCode);
            }
        }

        if (json["E1"] is JArray values && values.Count >= 5 && errorCode == ALL_SENSORS)
        {
            Touch((int)values[0], (int)values[1], (int)values[2], (int)values[3], (double)values[4]);
        }

        if (json["HC"] != null)
        {
            detectionCount = (int)json["HC"];
            DetectionEvent?.Invoke(detectionCount);
        }

        if (json["RESET"] != null || json["C1"] != null || json["X"] != null)
        {
            Debug.Log($"[SerialManager] Board: {json.ToString(Newtonsoft.Json.Formatting.None)}");
        }
    }

    // A shot every sensor heard: its screen position from the sensor math.
    private void Touch(int a, int b, int c, int d, double temperature)
    {
        double[] position = NewMath.Instance != null ? NewMath.Instance.PositionXY(a, b, c, d, temperature, inchNum, subtype) : null;
        if (position == null)
        {
            Debug.LogWarning("[SerialManager] Shot ignored: sensor math not loaded");
            return;
        }
        Debug.Log($"[SerialManager] Shot at ({position[0]:0}, {position[1]:0})");
        callbackTouchEnded?.Invoke((float)position[0], (float)position[1], false);
    }

    private void ArcadeParsing(string keys)
    {
        if (keys.Contains("ARCADE"))
        {
            isArcadeConnect = true;
            Debug.Log("[SerialManager] Arcade panel connected");
            return;
        }
        if (keys.Length == 0 || keys.Trim('U', 'D', 'L', 'R', 'S', 'M').Length > 0)
        {
            Debug.Log($"[SerialManager] Unknown board line: {keys}");
            return;
        }
        Debug.Log($"[SerialManager] Key {keys}");
        callbackKeypadBegan?.Invoke(keys);
    }

    /// <summary>Closes the ports (a content is about to use the board).</summary>
    public void Disconnect()
    {
        Debug.Log("[SerialManager] Disconnect");
        serial?.SerialExit();
    }

    /// <summary>Opens the ports again, unless a port scan is already running.</summary>
    public void SafeReconnect()
    {
        if (serial == null)
        {
            return;
        }
        Debug.Log("[SerialManager] SafeReconnect");
        try
        {
            serial.SerialReconnect();
        }
        catch (Exception e)
        {
            Debug.LogWarning("[SerialManager] SafeReconnect failed: " + e.Message);
            return;
        }

        if (handshakeRoutine == null && !isGetSerialKey && !isOldSerial)
        {
            handshakeRoutine = StartCoroutine(StartCheckSerial());
        }
    }
    #endregion
}
