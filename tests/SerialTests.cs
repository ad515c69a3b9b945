using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The cabinet's serial board: SerialManager's parsing of the board's lines, and SerialManager with Serial_PC
// talking to the board stand-in over a pseudo-terminal.
public class SerialTests
{
    // The Title scene with every manager, and no board answering.
    private static void StartTitle()
    {
        TestEngine.NewRun();
        SceneManager.LoadNow("Title");
        Assert.True(TestEngine.RunUntil(() => Global.Instance != null && SerialManager.Instance != null, 5));
    }

    [Fact]
    public void NoBoard_TitleWaitsThenArcadeSkipReachesGlobal()
    {
        StartTitle();
        string pushed = null;
        Global.Instance.PassOnArcadeEvent += keys => pushed = keys;

        TestEngine.RunUntil(() => false, 5.5);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Assert.False(SerialManager.Instance.isSerialConnect);

        SerialManager.Instance.DataParsing("{S}");
        Assert.Equal("S", pushed);
        Assert.True(Global.Instance.skipErrorSerial);
        Assert.True(TestEngine.RunUntil(() => SceneManager.GetActiveScene().name == "Boot", 3));
    }

    [Fact]
    public void Shot_TouchAtTheSensorMathPosition()
    {
        StartTitle();
        SerialManager.Instance.DataParsing("{\"DEV\":425}");
        SerialManager.Instance.DataParsing("{\"KEY\":\"SGA0032N00001\"}");
        Assert.Equal("32N", SerialManager.Instance.inch);

        // The key lets Global's boot go on: DllUpdateService unpacks the sensor math from Resources and NewMath loads it.
        Assert.True(TestEngine.RunUntil(() => File.Exists(PathManager.Instance.newMathPath)
            && NewMath.Instance.PositionXY(1, 1, 1, 1, 25, 0, 0) != null, 10));

        float x = float.NaN, y = float.NaN;
        bool isMouse = true;
        SerialManager.Instance.SetCallbackTouchEnded((px, py, mouse) => { x = px; y = py; isMouse = mouse; });

        SerialManager.Instance.DataParsing("{\"E1\":[1000,1000,1000,1000,25.0],\"EC\":15}");
        Assert.InRange(x, 959, 961);
        Assert.InRange(y, -541, -539);
        Assert.False(isMouse);

        // What the board sends for "shot 540 960".
        SerialManager.Instance.DataParsing("{\"E1\":[1252,1871,659,1539,25.0],\"EC\":15}");
        Assert.InRange(x, 538, 542);
        Assert.InRange(y, -962, -958);
    }

    [Fact]
    public void ErrorCodeAndDetectionCount_ReachTheirCallbacks()
    {
        StartTitle();
        int errorCode = 0, detection = -1;
        bool touched = false;
        SerialManager.Instance.SetCallbackErrorCode(code => errorCode = code);
        SerialManager.Instance.SetCallbackTouchEnded((px, py, mouse) => touched = true);
        Global.Instance.DetectionEvent += count => detection = count;

        // Sensor 2 did not hear the shot: an error code, and no touch.
        SerialManager.Instance.DataParsing("{\"E1\":[317,0,1008,2230,25.0],\"EC\":13}");
        Assert.Equal(13, errorCode);
        Assert.False(touched);

        SerialManager.Instance.DataParsing("{\"HC\":1234}");
        Assert.Equal(1234, detection);
        Assert.Equal(1234, SerialManager.Instance.detectionCount);
    }

    [Fact]
    public void OldBoardVersion_IsOldSerial()
    {
        StartTitle();
        SerialManager.Instance.DataParsing("{\"DEV\":423}");
        Assert.True(SerialManager.Instance.isOldSerial);
        Assert.True(SerialManager.Instance.isSensorConnect);
        Assert.Equal("423", SerialManager.Instance.serialVer);
    }

    // ---- Serial_PC and the board stand-in over a pty ----

    [DllImport("libc", SetLastError = true)] private static extern int unshare(int flags);
    [DllImport("libc", SetLastError = true)] private static extern int mount(string source, string target, string type, ulong flags, IntPtr data);
    [DllImport("libc")] private static extern uint geteuid();

    // Makes the calling thread, and the threads it starts, see the pty as /dev/ttyUSB0 and
    // /sys/class/tty/ttyUSB0/device/tty, which is what SerialPort.GetPortNames lists on Linux.
    private static bool ShowPtyAsSerialPort(string pty)
    {
        const int CLONE_NEWNS = 0x20000;
        const ulong MS_BIND = 4096, MS_REC = 16384, MS_PRIVATE = 1 << 18;
        if (unshare(CLONE_NEWNS) != 0 || mount(null, "/", null, MS_REC | MS_PRIVATE, IntPtr.Zero) != 0) return false;
        if (mount("tmpfs", "/sys/class", "tmpfs", 0, IntPtr.Zero) != 0) return false;
        Directory.CreateDirectory("/sys/class/tty/ttyUSB0/device/tty");
        File.WriteAllText("/sys/class/board", "");
        if (mount(pty, "/sys/class/board", null, MS_BIND, IntPtr.Zero) != 0) return false;
        if (mount("tmpfs", "/dev", "tmpfs", 0, IntPtr.Zero) != 0) return false;
        File.WriteAllText("/dev/ttyUSB0", "");
        return mount("/sys/class/board", "/dev/ttyUSB0", null, MS_BIND, IntPtr.Zero) == 0;
    }

    private static string BoardDll()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        string configuration = dir.Parent.Name;
        var root = dir;
        while (root != null && !File.Exists(Path.Combine(root.FullName, "Program.sln"))) root = root.Parent;
        return root == null ? null : Path.Combine(root.FullName, "stubs", "Board", "bin", configuration, "net10.0", "Board.dll");
    }

    [Theory]
    [InlineData(425)]
    [InlineData(423)]
    public void BoardOnPty_HandshakeBootsAndKeysReachGlobal(int version)
    {
        string boardDll = BoardDll();
        if (!OperatingSystem.IsLinux() || geteuid() != 0 || !File.Exists("/dev/ptmx") || !File.Exists(boardDll))
        {
            Console.WriteLine("[SerialTests] skipped: needs Linux, root, /dev/ptmx and the built board stand-in");
            return;
        }

        var lines = new BlockingCollection<string>();
        var seen = new ConcurrentQueue<string>();
        var psi = new ProcessStartInfo("dotnet", $"\"{boardDll}\" --version {version} --key SGA0032N00001")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var board = Process.Start(psi);
        board.OutputDataReceived += (s, e) =>
        {
            if (e.Data == null) return;
            lines.Add(e.Data);
            seen.Enqueue(e.Data);
        };
        board.BeginOutputReadLine();
        try
        {
            Assert.True(lines.TryTake(out string first, 10000));
            string pty = first.Replace("[board] pty ", "");

            StartTitle();
            SerialManager.Instance.Disconnect();
            bool visible = false;
            var portThread = new Thread(() =>
            {
                visible = ShowPtyAsSerialPort(pty);
                if (visible) SerialManager.Instance.SafeReconnect();
            });
            portThread.Start();
            portThread.Join();
            if (!visible)
            {
                Console.WriteLine("[SerialTests] skipped: no private mount namespace here");
                return;
            }

            Assert.True(TestEngine.RunUntil(() => SceneManager.GetActiveScene().name == "Booting", 10));
            var serial = SerialManager.Instance;
            Assert.True(serial.isSerialConnect);
            Assert.True(TestEngine.RunUntil(() => serial.serialVer == version.ToString(), 3));
            if (version < 424)
            {
                Assert.True(serial.isOldSerial);
                Assert.False(serial.isGetSerialKey);
                Assert.DoesNotContain("[board] < S", seen);
            }
            else
            {
                Assert.False(serial.isOldSerial);
                Assert.True(serial.isSensorConnect && serial.isGetSerialKey);
                Assert.Equal("SGA0032N00001", serial.serialKey);
                Assert.Equal("32N", serial.inch);
            }

            string pushed = null;
            Global.Instance.PassOnArcadeEvent += keys => pushed = keys;
            board.StandardInput.WriteLine("key U");
            Assert.True(TestEngine.RunUntil(() => pushed == "U", 5));
        }
        finally
        {
            board.Kill();
        }
    }
}
