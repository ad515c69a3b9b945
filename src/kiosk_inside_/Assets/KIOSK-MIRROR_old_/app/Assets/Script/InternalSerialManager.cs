/*
 * Finds and talks to USB-serial devices from background threads. A watcher thread opens every port
 * except COM1 and COM2 at 115200 baud, 8N1. It probes each one with "Q", and any port that answers
 * within 30 ms gets "S", a device flag on SerialManager and its own reader thread. Reader threads
 * turn bytes into newline-terminated lines and raise onCallbackTest. Every 100 ms the watcher
 * tears everything down and probes again if the port count changes or no port has answered. The
 * exit flags shared with the threads stop the loops, and SerialReconnect starts a watcher again.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using System.Threading;
using UnityEngine;

public class Serial
{
    #region Serial Connect

    public delegate void OnCallbackTouch(float x, float y, bool ismouse);
    public event OnCallbackTouch CallbackTouchEnded;

    public delegate void OnCallbackTest(string keys);
    /// <summary>
    /// Raised from reader threads, not Unity's main thread, so handlers run off the main thread.
    /// </summary>
    public event OnCallbackTest onCallbackTest;
    private string[] portNames;
    private List<SerialPort> listSerialPorts = new List<SerialPort>();
    /// <summary>
    /// Collects ports that gave no reply or threw while being probed. Each is closed before being
    /// added.
    /// </summary>
    private List<SerialPort> listErrorPorts = new List<SerialPort>();
    private List<Thread> listReadSerialThread = new List<Thread>();
    /// <summary>
    /// Port count at the last probe; a different count on a later poll triggers a full re-probe.
    /// </summary>
    private int serialCount = 0;
    private object _lock = new object();

    private bool foundPortExit = false;
    private bool threadExit = false;
    /// <summary>
    /// Static, so every Serial instance shares one watcher slot.
    /// </summary>
    private static Thread portFound = null;

    // SerialPort 연결 시작
    public void StartSerialCheck()
    {
        portFound = new Thread(FoundPort);
        portFound.Start();
    }
    private void FoundPort()
    {
        portNames = SerialPort.GetPortNames();
        serialCount = portNames.Length;

        ConnectSerial();

        while (true)
        {
            if (foundPortExit)
                break;

            portNames = SerialPort.GetPortNames();

            // Example: COM3 is open and COM4 is plugged in, so the count goes from 1 to 2. All
            // ports are closed, the readers are aborted and everything is probed again. This also
            // repeats every 100 ms while no device answers.
            if (portNames.Length != serialCount || listSerialPorts.Count == 0)
            {
                for (int i = 0; i < listSerialPorts.Count; ++i)
                {
                    listSerialPorts[i].Close();
                }
                for (int i = 0; i < listReadSerialThread.Count; ++i)
                {
                    listReadSerialThread[i].Abort();
                }
                listSerialPorts = new List<SerialPort>();
                listReadSerialThread = new List<Thread>();
                portNames = SerialPort.GetPortNames();
                serialCount = portNames.Length;
                ConnectSerial();
            }
            Thread.Sleep(100);
        }
    }

    // portNames 한개씩 시리얼 포트 검사 후 연결 
    private void ConnectSerial()
    {
        for (int i = 0; i < portNames.Length; i++)
        {
            if (portNames[i] != "COM1" && portNames[i] != "COM2")
            {
                // 115200 baud, no parity, 8 data bits, 1 stop bit.
                SerialPort _serialPort = new SerialPort(portNames[i], 115200, Parity.None, 8, StopBits.One);

                try
                {
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.Close();
                    }
                    _serialPort.WriteTimeout = 30;
                    _serialPort.ReadTimeout = 30;
                    _serialPort.Open(); // 시리얼 포트 오픈

                    // WriteLine adds the port's NewLine, "\n" by default, so this sends "Q\n\n"
                    // and then "{Q}\n\n".
                    _serialPort.WriteLine("Q" + '\n');
                    _serialPort.WriteLine("{Q}\n");

                    // Gives the device 30 ms to answer. ReadExisting returns an empty string if
                    // nothing arrived.
                    Thread.Sleep(30);

                    string rData = _serialPort.ReadExisting(); // 재접속후 읽었던 버퍼 소거

                    if (!string.IsNullOrEmpty(rData))
                    {
                        _serialPort.WriteLine("S" + '\n');
                        _serialPort.WriteLine("{S}\n");

                        if (rData.Contains("DEV"))
                        {
                            SerialManager.Instance.isSensorConnect = true;
                        }
                        else if (rData.Contains("ARCADE"))
                        {
                            SerialManager.Instance.isArcadeConnect = true;
                        }


                        // The lambda captures this iteration's port, so each thread reads only its
                        // own port.
                        Thread portThread = new Thread(() => ReadData(_serialPort));
                        portThread.Start();
                        portThread.IsBackground = true;
                        Debug.Log(_serialPort.PortName);

                        listSerialPorts.Add(_serialPort);
                        listReadSerialThread.Add(portThread);
                    }
                    else
                    {
                        if (!listErrorPorts.Contains(_serialPort))
                        {
                            listErrorPorts.Add(_serialPort);
                        }
                        _serialPort.Close();
                    }
                }
                catch (TimeoutException)
                {
                    if (!listErrorPorts.Contains(_serialPort))
                    {
                        listErrorPorts.Add(_serialPort);
                    }
                    _serialPort.Close();
                }
                catch (Exception)
                {
                    if (!listErrorPorts.Contains(_serialPort))
                    {
                        listErrorPorts.Add(_serialPort);
                    }
                    _serialPort.Close();
                }
            }
        }
    }

    private void ReadData(object portObject)
    {
        try
        {
            StringBuilder stringBuilder = new StringBuilder();
            SerialPort _serialPort = (SerialPort)portObject;
            while (true)
            {
                if (threadExit)
                    break;

                if (_serialPort != null)
                {
                    if (_serialPort.IsOpen)
                    {
                        if (_serialPort.BytesToRead > 0)
                        {
                            // Each byte is cast straight to char, so multi-byte text is not
                            // decoded. Example: "DEV1\r\n" is raised as "DEV1" once Trim has run.
                            char _char = (char)_serialPort.ReadByte();
                            stringBuilder.Append(_char);
                            if (_char == '\n')
                            {
                                string str = stringBuilder.ToString().Trim();
                                onCallbackTest.Invoke(str);
                                stringBuilder.Clear();
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // A closed port or an abort ends the loop here, and only the message is logged.
            Debug.Log(ex.Message);
        }
    }


    public void SendCommand(string value)
    {
        // Example: "S" is written as "S\n" and then "{S\n}", with the closing brace after the
        // newline. Write adds no further newline.
        string _sValue = value + "\n";
        string _sValueAir = string.Format("{{{0}}}", _sValue);

        for(int i = 0; i < listSerialPorts.Count; ++i)
        {
            listSerialPorts[i].Write(_sValue);
            listSerialPorts[i].Write(_sValueAir);
        }
    }

    // 시리얼 닫는 함수
    public void SerialExit()
    {
        foreach (var serial in listSerialPorts)
        {
            if (serial.IsOpen)
            {
                serial.Close();
            }
        }

        foreach (var thread in listReadSerialThread)
        {
            // Setting threadExit lets readers leave their loop before the abort. foundPortExit
            // does the same for the watcher.
            threadExit = true;
            thread.Abort();
        }

        listSerialPorts.Clear();
        listReadSerialThread.Clear();
        foundPortExit = true;
        portFound.Abort();
    }

    // 시리얼 재 시작
    public void SerialReconnect()
    {
        // Returns early while a watcher is still alive, so at most one watcher runs. Both exit
        // flags are cleared first so the new loops do not stop at once.
        if (portFound != null && portFound.IsAlive)
        {
            return;
        }
        threadExit = false;
        foundPortExit = false;
        portFound = new Thread(FoundPort);
        portFound.Start();
    }

    #endregion
}
