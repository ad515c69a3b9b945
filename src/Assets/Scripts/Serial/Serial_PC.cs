/*
 * Finds and talks to serial boards on desktop through System.IO.Ports. StartSerialCheck starts a
 * background scanner that reads the port list every 0.5 s. When the count changes, the list is
 * empty or a port has died, the scanner closes everything and probes each port again. Probing
 * sends Q and then {Q}, tags a port that answers as Sensor, Arcade or temp, and gives it its own
 * reader thread, which splits input into lines and raises onCallbackTest. listSerialPorts is
 * shared across these threads under _lock. SerialExit and SerialReconnect stop and restart the
 * cycle.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using UnityEngine;

using Debug = UnityEngine.Debug;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Text;
using System.ComponentModel;
using System.Net.Json;

using System.Runtime.ConstrainedExecution;

public class Serial_PC
{
    /// <summary>
    /// Replaced with a new list on each rebuild, and read or written only while holding _lock.
    /// </summary>
    private List<SerialPortInfo> listSerialPorts = new List<SerialPortInfo>();
    private List<SerialPort> listErrorPorts = new List<SerialPort>();

    // 생성자에서 처리할 필요 없음
    private List<Thread> listReadSerialThread = new List<Thread>();

    private readonly object _lock = new object();
    public class SerialPortInfo
    {
        public string PortName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Cleared by the reader thread when it ends and by SendCommand on a write error. The
        /// scanner treats any false value as a reason to rebuild all ports.
        /// </summary>
        public bool IsAlive { get; set; } = true;
        public SerialPort SerialPort { get; private set; } = null;

        public SerialPortInfo(string portName, SerialPort serialPort, string description = "")
        {
            this.PortName = portName;
            this.Description = description;
            this.SerialPort = serialPort;
        }
    }

    public delegate void OnCallbackTouch(float x, float y, bool ismouse);
    public event OnCallbackTouch CallbackTouchEnded = null;

    public delegate void OnCallbackTest(string keys);
    /// <summary>
    /// Raised on the reader threads rather than the Unity main thread, once per received line, with
    /// surrounding whitespace trimmed.
    /// </summary>
    public event OnCallbackTest onCallbackTest = null;

    /// <summary>
    /// Static, so one scanner thread reference is shared by all Serial_PC instances, while the exit
    /// flags belong to each instance.
    /// </summary>
    static Thread portFound = null;

    private string[] portNames;

    /// <summary>
    /// Holds the port count from the last rebuild. Only the count is compared, so a different set
    /// of ports with the same count triggers a rebuild only when a reader has died or the list is
    /// empty.
    /// </summary>
    private int serialCount = 0;

    private bool foundPortExit = false;
    /// <summary>
    /// Checked by every reader loop. SerialExit sets it, and SerialReconnect clears it before new
    /// readers start.
    /// </summary>
    private bool threadExit = false;

    public void StartSerialCheck()
    {
        //최초 연결을 확인하는 포트.
        portFound = new Thread(FoundPort);
        portFound.IsBackground = true;
        portFound.Start();
    }

    /// <summary>
    /// Runs until foundPortExit is set. A failing GetPortNames is retried after 1 s instead of
    /// ending the thread.
    /// </summary>
    private void FoundPort()
    {
        while (true)
        {
            if (foundPortExit)
                break;
            try
            {
                portNames = SerialPort.GetPortNames();
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Serial] GetPortNames failed: " + e.Message);
                Thread.Sleep(1000);
                continue;
            }

            // 리스트 변경이 필요한지 확인
            bool needUpdate = false;
            lock (_lock)
            {
                // 포트 개수가 변경되었거나, 리스트가 비었거나, 죽은 포트가 있는지 확인
                if (portNames.Length != serialCount || listSerialPorts.Count == 0)
                {
                    needUpdate = true;
                }
                else
                {
                    // 죽은 포트가 있는지 확인
                    foreach (var info in listSerialPorts)
                    {
                        if (!info.IsAlive)
                        {
                            needUpdate = true;
                            break;
                        }
                    }
                }
            }

            if (needUpdate)
            {
                // 기존 포트들 정리
                CloseAllPorts();

                lock (_lock)
                {
                    listSerialPorts = new List<SerialPortInfo>();
                    listReadSerialThread = new List<Thread>();
                    // serialCount takes the full count, including COM1 and silent ports, so it
                    // matches what GetPortNames returns on the next pass.
                    serialCount = portNames.Length;
                }

                // Runs outside the lock because probing sleeps. Each kept port is added under the
                // lock as it is found.
                ConnectSerial();
            }

            Thread.Sleep(500);  // 0.5초 간격으로 체크
        }
    }

    private void CloseAllPorts()
    {
        lock (_lock)
        {
            for (int i = 0; i < listSerialPorts.Count; i++)
            {
                try
                {
                    if (listSerialPorts[i].SerialPort != null && listSerialPorts[i].SerialPort.IsOpen)
                    {
                        listSerialPorts[i].SerialPort.Close();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("[Serial] Port close error: " + e.Message);
                }
            }
        }
    }

    private void ConnectSerial()
    {
        for (int i = 0; i < portNames.Length; i++)
        {
            // COM1 is never probed.
            if (portNames[i] == "COM1")
                continue;

            // Every probe uses 115200 baud, 8 data bits, no parity and one stop bit.
            SerialPort serialPort = new SerialPort(portNames[i], 115200, Parity.None, 8, StopBits.One);

            try
            {
                if (serialPort.IsOpen)
                {
                    serialPort.Close();
                }

                serialPort.WriteTimeout = 500;
                serialPort.ReadTimeout = 500;
                serialPort.Open();

                // A port that answers but matches neither Sensor nor Arcade keeps the "temp"
                // description and still gets a reader, but SendCommand writes nothing to it.
                SerialPortInfo portInfo = new SerialPortInfo(portNames[i], serialPort, "temp");

                serialPort.Write("Q\n");
                Thread.Sleep(100);

                // Only what arrived within 100 ms counts as the reply, so a slower board falls
                // through to the {Q} probe.
                string temp = serialPort.ReadExisting();

                if (!string.IsNullOrEmpty(temp))
                {
                    if (temp.Contains("DEV"))
                    {
                        portInfo = new SerialPortInfo(serialPort.PortName, serialPort, "Sensor");
                        try
                        {
                            // Assumes the whole reply is one JSON object with a numeric DEV field:
                            // DEV 423 marks the board old, while 424 and above do not. A parse
                            // failure is logged, leaves isOldSerial unchanged, and the port is
                            // still kept as Sensor.
                            JObject jsonData = JObject.Parse(temp);
                            if (int.Parse(jsonData["DEV"].ToString()) < 424)
                            {
                                SerialManager.Instance.isOldSerial = true;
                            }
                        }
                        catch (Exception jsonEx)
                        {
                            Debug.LogWarning("[Serial] DEV parse error: " + jsonEx.Message);
                        }
                    }

                    Thread dataCheckThread = new Thread(() => ReadData(portInfo));
                    dataCheckThread.IsBackground = true;
                    dataCheckThread.Start();

                    lock (_lock)
                    {
                        listSerialPorts.Add(portInfo);
                        listReadSerialThread.Add(dataCheckThread);
                    }

                    // isSerialConnect is set for any port that answered Q. The {Q} path sets
                    // isArcadeConnect instead, and only when ARCADE appears in the reply.
                    SerialManager.Instance.isSerialConnect = true;
                    LogManager.WriteLog(serialPort.PortName + ", SerialBoard Connect Success.");
                }
                else
                {
                    serialPort.Write("{Q}\n");
                    Thread.Sleep(100);
                    string temp1 = serialPort.ReadExisting();

                    if (!string.IsNullOrEmpty(temp1))
                    {
                        if (temp1.Contains("ARCADE"))
                        {
                            portInfo = new SerialPortInfo(serialPort.PortName, serialPort, "Arcade");
                            SerialManager.Instance.isArcadeConnect = true;
                        }

                        Thread dataCheckThread = new Thread(() => ReadData(portInfo));
                        dataCheckThread.IsBackground = true;
                        dataCheckThread.Start();

                        lock (_lock)
                        {
                            listSerialPorts.Add(portInfo);
                            listReadSerialThread.Add(dataCheckThread);
                        }

                        LogManager.WriteLog(serialPort.PortName + ", Arcade Connect Success.");
                    }
                    else
                    {
                        // A port that is silent to both probes is closed and not tracked, so it is
                        // probed again on the next rebuild.
                        serialPort.Close();
                    }
                }
            }
            catch (TimeoutException ex)
            {
                LogManager.WriteLog(serialPort.PortName + ", Timeout error.");
                try { serialPort.Close(); } catch { }
            }
            catch (Exception ex)
            {
                LogManager.WriteLog(serialPort.PortName + ", Error: " + ex.Message);
                try { serialPort.Close(); } catch { }
            }
        }
    }

    /// <summary>
    /// Runs on its own background thread until the port closes or threadExit is set. It then marks
    /// portInfo dead in finally, and the scanner takes that as a request to rebuild.
    /// </summary>
    private void ReadData(SerialPortInfo portInfo)
    {
        SerialPort serialPort = portInfo.SerialPort;
        try
        {            
            StringBuilder receivedData = new StringBuilder();

            while (!threadExit && serialPort != null && serialPort.IsOpen)
            {
                try
                {
                    if (serialPort != null && serialPort.IsOpen && serialPort.BytesToRead > 0)
                    {
                        // 포트 잠김 점유 시간을 최소화하기 위해 1바이트씩만 읽음
                        int data = (char)serialPort.ReadByte();
                        receivedData.Append((char)data);

                        // 개행 문자가 나오면 하나의 패킷 완성으로 간주하고 콜백 처리
                        if ((char)data == '\n')
                        {
                            // Trim also strips a trailing \r, so \r\n and \n endings give the same
                            // message. A bare \n produces an empty message that is still
                            // delivered.
                            string message = receivedData.ToString().Trim();

                            // 수신 데이터가 있을 때만 콜백 처리
                            if (onCallbackTest != null)
                            {
                                onCallbackTest(message);
                            }

                            receivedData.Clear();
                        }
                    }
                    else
                    {
                        // 데이터가 없으면 CPU 점유율을 내리기 위해 1ms 대기
                        Thread.Sleep(1);
                    }
                }
                catch (TimeoutException)
                {
                    // 읽을 데이터가 없을 때 발생하는 타임아웃은 정상적인 상황이므로 무시
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Serial] ReadData error: " + serialPort?.PortName + ", " + e.Message);
        }
        finally
        {
            portInfo.IsAlive = false;
            Debug.Log("[Serial] ReadData thread ended: " + serialPort?.PortName);
        }
    }

    /// <summary>
    /// Sensor ports get the text plus \n, and Arcade ports get it wrapped in braces. For example,
    /// "X" is sent as "X\n" and as "{X\n}". Ports tagged temp get nothing.
    /// </summary>
    public void SendCommand(string value)
    {
        string n1 = value + "\n";
        string e1 = string.Format("{{{0}}}", n1);

        List<SerialPortInfo> portsCopy;
        lock (_lock)
        {
            // Works on a copy so that writes, which can block up to the 500 ms write timeout,
            // happen without holding _lock.
            portsCopy = new List<SerialPortInfo>(listSerialPorts);
        }

        foreach (SerialPortInfo portInfo in portsCopy)
        {
            try
            {
                if (portInfo.SerialPort == null || !portInfo.SerialPort.IsOpen || !portInfo.IsAlive)
                {
                    continue;
                }
                if (portInfo.Description == "Sensor")
                {
                    portInfo.SerialPort.Write(n1);
                }
                else if (portInfo.Description == "Arcade")
                {
                    portInfo.SerialPort.Write(e1);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Serial] SendCommand error: " + portInfo.PortName + ", " + e.Message);
                // A failed write marks the port dead, so the scanner rebuilds all ports on its
                // next pass.
                portInfo.IsAlive = false;
            }
        }
    }



    /// <summary>
    /// Sets the flags first so the readers and the scanner stop looping, and then closes the ports
    /// so readers waiting on them end too. Only the scanner is joined, for at most 1 s.
    /// </summary>
    public void SerialExit()
    {
        // 탐색, 읽기 스레드 모두 종료 명령
        foundPortExit = true;
        threadExit = true;

        // 포트 닫기 (ReadData의 Read 작업 즉시 종료)
        CloseAllPorts();

        lock (_lock)
        {
            listSerialPorts.Clear();
            listReadSerialThread.Clear();
        }

        // 탐색 스레드 종료 대기 (최대 1초)
        if (portFound != null && portFound.IsAlive)
        {
            portFound.Join(1000);
        }
    }

    /// <summary>
    /// Does nothing while a scanner thread is still alive, including one that SerialExit has
    /// flagged but that has not finished. Otherwise it resets both flags, and the new scanner finds
    /// an empty list and probes every port again.
    /// </summary>
    public void SerialReconnect()
    {
        // 이미 탐색 중이면 중복 실행 방지
        if (portFound != null && portFound.IsAlive)
            return;

        threadExit = false;
        foundPortExit = false;

        portFound = new Thread(FoundPort);
        portFound.IsBackground = true;
        portFound.Start();
    }
}
