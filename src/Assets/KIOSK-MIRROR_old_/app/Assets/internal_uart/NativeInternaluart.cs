/*
 * Bridges Unity to a native Android helper class held in nu: each public method forwards a command
 * as a static Java call, and the Msg* methods take string results back. Connection state drives
 * Unity timers. A connect message starts a repeating "Q" query. A disconnect or error stops that
 * query and schedules Connect again after 2 seconds. Incoming serial text is either handled as a
 * whole message or built up one character at a time between braces. In both cases it is classified
 * as sensor or arcade traffic and passed on to SerialManager.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class NativeInternaluart : MonoBehaviour
{
    /// <summary>
    /// Singleton reference. The first instance to run Awake claims it, and any later duplicate
    /// destroys its own GameObject.
    /// </summary>
    public static NativeInternaluart Instance;
    /// <summary>
    /// Holds the characters received between '{' and '}' in ReadData. It is cleared as soon as the
    /// closing brace arrives.
    /// </summary>
    private   StringBuilder stringBuilder = new StringBuilder();

    public Text logtext; 

    /// <summary>
    /// Handle to the native class. Methods that null-check it do nothing while it is unset, and
    /// WifiStatus returns false instead.
    /// </summary>
    AndroidJavaClass nu = null;
    AndroidJavaObject context = null;
    AndroidJavaClass unityPlayer = null;

    /// <summary>
    /// True only between an opening '{' and its closing '}'. Characters that arrive while it is
    /// false are dropped.
    /// </summary>
    private bool _buffer_check = false;
    /// <summary>
    /// Last detected device type. It is reset to SERIAL.NONE on disconnect or error.
    /// </summary>
    private int _nSerialTpye = (int)SERIAL.NONE;
    private int _nAndroidSDK;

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

    public void StartA()
    {

    }

    public void LoadLibrary()
    {
        if (nu != null)
        {
            // Reads the SDK version before asking the native side to load its library.
            _nAndroidSDK = nu.CallStatic<int>("GetSDKVer");
            nu.CallStatic("LoadLibrary");
        }
    }

    public void ComPortInit()
    {
        if (nu != null)
        {
            nu.CallStatic("Connect");
        }
    }

    // msg 처리
    public void MsgInitialize(string _sMsg)
    {
        Debug.Log(string.Format("internal uart init : {0}", _sMsg));
    }

    public void MsgDeviceInfo(string _sMsg)
    {
        Debug.Log(string.Format("internal device info : {0}", _sMsg));
    }

    public void MsgDeviceCount(string _sMsg)
    {
        Debug.Log(string.Format("internal device count : {0}", _sMsg));
    }

    public void MsgReadDataCount(string _sMsg)
    {
        Debug.Log(string.Format("internal data count : {0}", _sMsg)); 
    }

    /// <summary>
    /// Target of InvokeRepeating. It writes the query both bare and wrapped in braces, the same
    /// probe pair the Serial class sends.
    /// </summary>
    public void SendData()
    {
        if (nu != null)
        {
            nu.CallStatic("NativeuartSend", "Q\n");
            nu.CallStatic("NativeuartSend", "{Q}\n");
        }
    }

    public void SendData(string _sData)
    { 
        if (nu != null)
        {
            nu.CallStatic("NativeuartSend", _sData);
        }
    }

    public void MsgDeviceConnect(string _sMsg) {

        // bool.Parse accepts only "True" or "False", ignoring case and surrounding whitespace; any
        // other text throws FormatException.
        bool b_connect = bool.Parse(_sMsg);
        Debug.Log(string.Format("internal uart : {0}", b_connect));

        if (b_connect == true)
        {
            // Cancelling first keeps repeated connect messages from stacking timers. After a
            // connect, SendData runs at 0.2 s and then every 3 s.
            if (IsInvoking("SendData")) {
                CancelInvoke("SendData");
            }
            InvokeRepeating("SendData", 0.2f, 3f);
        }
        else
        {
            // Only one reconnect stays pending: any earlier one is cancelled before the new
            // 2-second retry is scheduled.
            if (IsInvoking("Connect"))
            {
                CancelInvoke("Connect");
            }
            if (IsInvoking("SendData"))
            {
                CancelInvoke("SendData");
            }
            Invoke("Connect", 2f);
            _nSerialTpye = (int)SERIAL.NONE;
        }
    }

    public void MsgSerlalError(string _sMsg) {

        if (IsInvoking("Connect"))
        {
            CancelInvoke("Connect");
        }
        if (IsInvoking("SendData"))
        {
            CancelInvoke("SendData");
        }
        // Disconnect also cancels both timers and stops the native serial check. The retry is
        // scheduled after it so that it is not cancelled.
        Disconnect();
        _nSerialTpye = (int)SERIAL.NONE;
        Debug.Log(string.Format("internal uart error : {0}", _sMsg));
        if (IsInvoking("Connect"))
        {
            CancelInvoke("Connect");
        }
        Invoke("Connect", 2f);
    }

    public void MsgReadData(string _sMsg) {

        // Strings longer than one character are treated as complete messages. Single characters,
        // including an empty string, go through the brace assembler.
        if (_sMsg.Length > 1)
        {
            _nSerialTpye = MessageCheck(_sMsg);
            SerialManager.Instance.DataParsing(_sMsg);
        }
        else
        {
            ReadData(_sMsg);
        }
    }


    /// <summary>
    /// Example: '{', 'D', 'E', 'V', '}' yields "{DEV}", which sets SENSOR and is passed to
    /// DataParsing. On other platforms the assembled string is built and then discarded.
    /// </summary>
    private void ReadData(string _char) {
        if (_char.Equals("{"))
        {
            _buffer_check = true;
            stringBuilder.Append(_char);
        }
        else if (_char.Equals("}"))
        {
            _buffer_check = false;
            stringBuilder.Append(_char);
            string str = stringBuilder.ToString();
            stringBuilder.Clear();

            // Unlike MsgReadData, this path forwards data only on Android.
            if (Application.platform == RuntimePlatform.Android)
            {
                if (str.Contains("DEV"))
                {
                    _nSerialTpye = (int)SERIAL.SENSOR;
                }
                else if (str.Contains("ARCADE"))
                {
                    _nSerialTpye = (int)SERIAL.ARCADE;
                }

                SerialManager.Instance.DataParsing(str);
            }

        }
        else
        {
            if (_buffer_check)
            {
                stringBuilder.Append(_char);
            }
        }
    }

    // UART 연결
    public void Connect() {
        if (nu != null)
        {
            nu.CallStatic("NativeuartConnect");
        }
    }

    // UART 해제
    public void Disconnect() {

        if (IsInvoking("Connect"))
        {
            CancelInvoke("Connect");
        }
        if (IsInvoking("SendData"))
        {
            CancelInvoke("SendData");
        }

        if (nu != null)
        {
            nu.CallStatic("NativeuartDisconnect");
            StopSerialCheck(true);
        }
    }

    public void StopSerialCheck(bool checkStop)
    {
        nu.CallStatic("StopCheckSerial", checkStop);
    }

    // full screen mode check
    public void FullScreenCheckOld() {
        if (nu != null)
        {
            nu.CallStatic("FullScreenModeCheckCilck");
        }
    }

    public void FullScreenCheck()
    {
        if (nu != null)
        {
            nu.CallStatic("FullScreenModeClick");
        }
    }

    internal void AppQuit()
    {
        if (nu != null)
        {
            nu.CallStatic("AppQuit");
        }
    }

    /// <summary>
    /// Sensor keywords are tested first, so "DEV" wins even though it contains "D". The arcade list
    /// includes single capital letters, so "UP" counts as arcade. "X9" matches nothing and returns
    /// 0.
    /// </summary>
    private int MessageCheck(string _sMsg)
    {
        // return 1 : DEV , KEY , E1 , ERR , HC , EC , C1 , RESET    
        // return 2 : ARCADE , U , D , L , R , M , S
        int _nSerialTpye = 0;
        if (_sMsg.Contains("DEV") || _sMsg.Contains("KEY") || _sMsg.Contains("E1") || _sMsg.Contains("ERR") || _sMsg.Contains("HC")
            || _sMsg.Contains("EC") || _sMsg.Contains("C1") || _sMsg.Contains("RESET"))
        {
            _nSerialTpye = (int)SERIAL.SENSOR;
        }
        else if (_sMsg.Contains("ARCADE") || _sMsg.Contains("U") || _sMsg.Contains("D") || _sMsg.Contains("L") || _sMsg.Contains("R")
          || _sMsg.Contains("M") || _sMsg.Contains("S"))
        {
            _nSerialTpye = (int)SERIAL.ARCADE;
        }
        

        return _nSerialTpye;
        
    }


    // -------------------------------------------------------------------
    // Wifi

    // Wifi 리스트
    public List<string> wifiList = new List<string>();

    public void StartScanWifi()
    {
        if (nu != null)
        {
            nu.CallStatic("scanWifi");
        }
    }

    /// <summary>
    /// Replaces the whole list rather than appending to it. Example: "A\nB\n" becomes ["A", "B"]
    /// after the empty entries are removed; any '\r' characters are kept.
    /// </summary>
    public void Test(string _sMsg)
    {
        string[] wifis = _sMsg.Split('\n');
        wifiList = new List<string>(wifis);
        wifiList.RemoveAll(item => item == "");
    }

    public void ConnectWifi(string wifiName, string password)
    {
        if (nu != null)
        {
            nu.CallStatic("ConnectWifi_Password", wifiName, password);
        }
    }

    // wifi list _sMsg 처리
    public void MsgWifi(string _sMsg)
    {
        // Appends one line per message. logtext must be assigned, or this throws.
        logtext.text += _sMsg + "\r\n";
    }


    public void MsgWifiConnect(string _sMsg)
    {
        logtext.text += _sMsg + "\r\n";
    }

    // 현재 Wifi가 연결 됬는지?
    public bool WifiStatus()
    {
        if (nu == null)
        {
            return false;
        }
        return nu.CallStatic<bool>("GetWifiStatus");
    }

    public void OnOffWifi(bool OnOff)
    {
        nu.CallStatic("WifiOnOff", OnOff);
    }

    // 이전에 연결된 Wifi로 재연결
    public void ReConnectWifi()
    {
        nu.CallStatic("reconnectToPreviousWifi");
    }


    // Reboot
    public void Reboot()
    {
        if (nu != null)
        {
            nu.CallStatic("Reboot");
        }
    }
}
