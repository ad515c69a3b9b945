/*
 * Drives the serial board on Android through a native Java plugin. AndroidSerialUnitySetting must
 * run first to bind the plugin class and the current activity, because the guarded send methods do
 * nothing while that class is null. StartCheckSerial runs the handshake as a coroutine: it repeats
 * Q until SerialManager reports a sensor or a version, then repeats S until the key flag is set
 * (skipped for old boards), and finally sends X. Replies are not parsed here; the coroutines only
 * poll flags on SerialManager.Instance and Global.Instance. The first instance is kept in
 * Instance.
 */
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;


using Debug = UnityEngine.Debug;
using JetBrains.Annotations;

public class Serial_Android : MonoBehaviour
{ 
	public static Serial_Android Instance;

	AndroidJavaClass serialAndroid;
    AndroidJavaObject context;
    AndroidJavaClass unityPlayer;

	/// <summary>
	/// With these values each handshake stage waits at most about 10 × (1 s + 0.2 s) = 12 s, plus
	/// up to 0.1 s of poll overshoot per attempt.
	/// </summary>
	const int MAX_RETRY = 10;
    const float RESPONSE_TIMEOUT = 1f;
    const float RETRY_INTERVAL = 0.2f;
    /// <summary>
    /// The first instance to wake becomes Instance, and any later copy destroys its whole
    /// GameObject.
    /// </summary>
    void Awake()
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

    void Start()
    {
    }
    
    /// <summary>
    /// Waits 3 s before asking the plugin for its full-screen check. The trailing 0.5 s wait only
    /// delays the end of this coroutine. AndroidSerialUnitySetting must have run before this
    /// starts.
    /// </summary>
    IEnumerator FullScreenCheck()
    {
        yield return new WaitForSeconds(3f);
        serialAndroid.CallStatic("FullScreenModeCheckCilck");
        yield return new WaitForSeconds(0.5f);
	}

	/// <summary>
	/// Must be called before any command method. It binds the plugin class and reads
	/// UnityPlayer.currentActivity into context.
	/// </summary>
	public void AndroidSerialUnitySetting()
    {
        serialAndroid = new AndroidJavaClass("com.fentador.nativeuart.nativeuart.Nativeuart");
        unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        context = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
    }

    /// <summary>
    /// Each stage yields on a nested coroutine, so X is sent only after the version and key stages
    /// have ended, whether they succeeded or ran out of retries.
    /// </summary>
    public IEnumerator StartCheckSerial()
    {
        LogManager.WriteLog("[Serial_Android] StartCheckSerial Begin");

        // 1. Q 명령으로 시리얼 버전 확보 (최대 10회 재시도)
        yield return StartCoroutine(CheckSerialVersionWithRetry());
        
        // 2. 시리얼 버전이 충분하면(구버전 아님) S 명령으로 키 확보
        if (!SerialManager.Instance.isOldSerial)
        {
            // Runs only when the board is not flagged as old, and that flag is read as soon as the
            // Q stage has ended.
            yield return StartCoroutine(CheckSerialKeyWithRetry());
        }
    	
        // X 명령 전송
    	SendCommand("X\n");
        LogManager.WriteLog("[Serial_Android] StartCheckSerial Complete");
    }

    /// <summary>
    /// Q 명령 반복 전송으로 시리얼 버전 확보
    /// 1초 내 응답 없으면 재시도 (최대 10회)
    /// </summary>
    private IEnumerator CheckSerialVersionWithRetry()
    {
        LogManager.WriteLog("[Serial_Android] CheckSerialVersion Start");
        int retry = 0;
        
        // Each attempt sends Q on channel 1 and then polls every 0.1 s for up to RESPONSE_TIMEOUT.
        // A sensor flag or a non-empty version ends the whole coroutine at once. If the plugin is
        // unbound, no command goes out but the waits still run.
        while (retry < MAX_RETRY)
        {
            // Q 명령 전송
            if (serialAndroid != null)
            {
                serialAndroid.CallStatic("NativeuartSend", 1, "Q\n");
                LogManager.WriteLog($"[Serial_Android] Sent Q command (attempt {retry + 1}/{MAX_RETRY})");
            }

            // 응답 대기
            float startTime = Time.time;
            // Time.time is scaled game time, so this timeout stretches when Time.timeScale is
            // lowered.
            while (Time.time - startTime < RESPONSE_TIMEOUT)
            {
                // 응답 확인: isSensorConnet 또는 serialVer 확인
                if (SerialManager.Instance.isSensorConnect || !string.IsNullOrEmpty(SerialManager.Instance.serialVer))
                {
                    LogManager.WriteLog("[Serial_Android] Q response received - isSensorConnet: " + SerialManager.Instance.isSensorConnect + ", serialVer: " + SerialManager.Instance.serialVer);
                    yield break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            
            LogManager.WriteLog($"[Serial_Android] Q timeout, retry {retry + 1}/{MAX_RETRY}");
            yield return new WaitForSeconds(RETRY_INTERVAL);
            retry++;
        }
        
        // After ten silent attempts this only logs and sets no failure flag, so the caller goes on
        // with whatever isOldSerial already holds.
        LogManager.WriteLog("[Serial_Android] CheckSerialVersion failed after max retries");
    }

    /// <summary>
    /// S 명령 반복 전송으로 시리얼 키 확보
    /// 1초 내 응답 없으면 재시도 (최대 10회)
    /// </summary>
    private IEnumerator CheckSerialKeyWithRetry()
    {
        LogManager.WriteLog("[Serial_Android] CheckSerialKey Start");
        int retry = 0;
        
        // Uses the same retry pattern as the version stage, but success is judged by
        // isGetSerialKey alone; error_GetKey only changes what is logged.
        while (retry < MAX_RETRY)
        {
            // S 명령 전송
            if (serialAndroid != null)
            {
                serialAndroid.CallStatic("NativeuartSend", 1, "S\n");
                LogManager.WriteLog($"[Serial_Android] Sent S command (attempt {retry + 1}/{MAX_RETRY})");
            }

            // 응답 대기
            float startTime = Time.time;
            while (Time.time - startTime < RESPONSE_TIMEOUT)
            {
                // 응답 확인: isGetSerialKey == true (DevInfo 수신 완료)
                if (SerialManager.Instance.isGetSerialKey)
                {
                    if (Global.Instance.error_GetKey)
                    {
                        LogManager.WriteLog("[Serial_Android] S response received but error_GetKey is true");
                    }
                    else
                    {
                        // The key itself is masked in the log.
                        LogManager.WriteLog("[Serial_Android] S response received - serialKey: " + (string.IsNullOrEmpty(SerialManager.Instance.serialKey) ? "(empty)" : "****"));
                    }
                    yield break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            
            LogManager.WriteLog($"[Serial_Android] S timeout, retry {retry + 1}/{MAX_RETRY}");
            yield return new WaitForSeconds(RETRY_INTERVAL);
            retry++;
        }
        
        // 최대 재시도 초과 시 에러 처리
        LogManager.WriteLog("[Serial_Android] CheckSerialKey failed after max retries");
        // When retries run out, both flags are set together. Code waiting on isGetSerialKey is
        // released and can tell the failure apart through error_GetKey.
        SerialManager.Instance.isGetSerialKey = true;
        Global.Instance.error_GetKey = true;
    }

    //시리얼 연결시작
    public void SerialConnect()
    {
        // isSerialConnect is set right after Connect is called, not on any reply from the board.
        if (serialAndroid != null)
        {
   			serialAndroid.CallStatic("Connect");
            SerialManager.Instance.isSerialConnect = true;
        }

    }

    //시리얼 버전을 확인합니다.
    public IEnumerator CheckSerialVersion()
    {
        if (serialAndroid != null)
        {           
           serialAndroid.CallStatic("NativeuartSend", 1, "Q\n");
           yield return new WaitForSeconds(0.1f);
           serialAndroid.CallStatic("NativeuartSend", 1, "{Q}\n");       
           yield return new WaitForSeconds(0.1f);
        }
    }

    public void CheckSerial()
    {
        if (serialAndroid != null)
        {
            serialAndroid.CallStatic("NativeuartSend", 1, "S\n");
        }
    }

    public void SendCommand(string value)
    {
        if (serialAndroid != null)
        {
            serialAndroid.CallStatic("NativeuartSend", 1, value);
        }
    }
    /// <summary>
    /// serialType picks the plugin channel. The plain overload and the handshake use channel 1, and
    /// the CAN and MULTI helpers use 3 and 4.
    /// </summary>
    public void SendCommand(int serialType, string value)
    {
        if (serialAndroid != null)
        {
            serialAndroid.CallStatic("NativeuartSend", serialType, value);
        }
    }
    public void SendCommandAll(string value) //CAN COMMU
    {
        if (serialAndroid != null)
        {
            // Calls the plugin's NativeuartSend without a channel argument, which is a different
            // signature from the channel sends.
            serialAndroid.CallStatic("NativeuartSend", value);
        }
    }
    public void SendCommandToExTargetCAN(string value) //CAN COMMU
    {
        SendCommand(3, value);
    }
    public void SendCommandToExTargetMULTI(string value) //CAN COMMU
    {
        SendCommand(4, value);
    }

    /// <summary>
    /// 시리얼 확인을 중단할 때 사용합니다.
    /// </summary>
    public void StopSerialCheck(bool checkStop)
    {
        serialAndroid.CallStatic("StopCheckSerial", checkStop);
    }

    /// <summary>
    /// 시리얼 보드와의 재연결을 시도합니다.
    /// </summary>
    public void SerialReConnect()
    {
        if (serialAndroid != null)
        {
            // Reconnects through NativeuartConnect, a different plugin entry point from the
            // Connect used by SerialConnect, and does not change isSerialConnect.
            serialAndroid.CallStatic("NativeuartConnect");
        }
    }

    public void Disconnect()
    {
        if(serialAndroid != null)
        {
            serialAndroid.CallStatic("NativeuartDisconnect");
        }
    }
}
