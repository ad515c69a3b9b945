// Stand-in for the cabinet's serial board (not available here): the gun-sensor board with its arcade buttons,
// on a pseudo-terminal (Linux). It prints the pty's path and answers what Serial_PC and SerialManager send:
//   Q -> {"DEV":<version>}   {Q} -> {ARCADE}   S -> {"KEY":"<key>"} (none from an old board, version < 424)
//   ({"ERR":"KEY"} with --key "")   X -> {"X":"OK"}   HC -> {"HC":<detection count>}   anything else is only printed
// Standard input, one command a line, lets a person use the cabinet:
//   key U|D|L|R|S|M|SM       an arcade key                         -> {U}
//   shot X Y [MASK]          a shot at screen pixel X,Y (from the top-left); MASK: the sensors that hear it
//                            (bit 0 = sensor 1 ... bit 3 = sensor 4, default 15 = all)
//                                                                  -> {"E1":[a,b,c,d,temperature],"EC":MASK}
//   raw A B C D [MASK]       a shot given as the four sensor values (microseconds from the impact)
//   temp DEGREES             the temperature sent with each shot (default 25)
//   count N                  sets the detection count
//   send TEXT                sends a line as it is
//   quit
// Usage: Board [--version 425] [--key SGA0032N00001] [--warning src/Assets/Config/warning_32.json] [--link /dev/ttyUSB0]
//   --link makes a symbolic link to the pty (removed when the board stops); README shows how the player sees it.
// A shot's sensor values come from the same geometry the sensor-math stand-in (stubs/NewMath) inverts:
// sensors at the corners of the sensor frame (1 top-left, 2 top-right, 3 bottom-left, 4 bottom-right),
// the screen in its middle, sound at soundSpeed.atZeroC + perDegreeC * temperature.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;

public static class Board
{
    const int O_RDWR = 2, O_NOCTTY = 0x100, EIO = 5;

    [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
    [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
    [DllImport("libc", SetLastError = true)] static extern int ptsname_r(int fd, byte[] buf, UIntPtr len);
    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
    [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int when, byte[] termios);
    [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
    [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, UIntPtr count);
    [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, UIntPtr count);

    static int master;
    static readonly List<PosixSignalRegistration> signals = new List<PosixSignalRegistration>();
    static readonly object writeLock = new object();

    static int version = 425;
    static string key = "SGA0032N00001";
    static int detectionCount;
    static double temperature = 25;

    // Calibration (warning_32.json unless --warning names another file)
    static double widthPx = 1920, heightPx = 1080, widthMm = 708.4, heightMm = 398.5;
    static double spanXMm = 748.4, spanYMm = 438.5, offsetXMm, offsetYMm, soundAtZeroC = 331.3, soundPerDegreeC = 0.606;

    public static int Main(string[] args)
    {
        string link = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--version": version = int.Parse(args[i + 1]); break;
                case "--key": key = args[i + 1]; break;
                case "--warning": LoadWarning(args[i + 1]); break;
                case "--link": link = args[i + 1]; break;
                default: Console.Error.WriteLine($"[board] unknown option {args[i]}"); return 2;
            }
        }

        string slavePath = OpenPty();
        Console.WriteLine($"[board] pty {slavePath}");
        Console.WriteLine($"[board] sensor board version {version}" + (version < 424 ? " (old board: no serial key)" : $", serial key {key}"));
        if (link != null)
        {
            if (new FileInfo(link).LinkTarget != null) File.Delete(link);
            else if (File.Exists(link) || Directory.Exists(link))
            {
                Console.Error.WriteLine($"[board] {link} exists and is not a link: not replaced");
                return 2;
            }
            File.CreateSymbolicLink(link, slavePath);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => File.Delete(link);
            foreach (var signal in new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM, PosixSignal.SIGHUP })
            {
                signals.Add(PosixSignalRegistration.Create(signal, c => File.Delete(link)));
            }
            Console.WriteLine($"[board] {link} -> {slavePath}");
        }

        new Thread(ReadPort) { IsBackground = true }.Start();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Command(line.Trim())) return 0;
        }
        Console.WriteLine("[board] end of input: serving the port until stopped");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }

    static string OpenPty()
    {
        master = posix_openpt(O_RDWR | O_NOCTTY);
        if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0) throw new IOException("no pseudo-terminal: errno " + Marshal.GetLastWin32Error());
        var name = new byte[256];
        if (ptsname_r(master, name, (UIntPtr)name.Length) != 0) throw new IOException("ptsname failed");
        string slavePath = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

        // The board keeps its own end of the line open (raw, no echo), so the line stays up while
        // the program closes and reopens the port.
        int slave = open(slavePath, O_RDWR | O_NOCTTY);
        var termios = new byte[256];
        if (slave < 0 || tcgetattr(slave, termios) != 0) throw new IOException("cannot open " + slavePath);
        cfmakeraw(termios);
        tcsetattr(slave, 0, termios);
        return slavePath;
    }

    static void LoadWarning(string path)
    {
        using var doc = JsonDocument.Parse(File.ReadAllText(path));
        JsonElement root = doc.RootElement, screen = root.GetProperty("screen"), sensor = root.GetProperty("sensor"), sound = root.GetProperty("soundSpeed");
        widthPx = screen.GetProperty("widthPx").GetDouble();
        heightPx = screen.GetProperty("heightPx").GetDouble();
        widthMm = screen.GetProperty("widthMm").GetDouble();
        heightMm = screen.GetProperty("heightMm").GetDouble();
        spanXMm = sensor.GetProperty("spanXMm").GetDouble();
        spanYMm = sensor.GetProperty("spanYMm").GetDouble();
        offsetXMm = sensor.GetProperty("offsetXMm").GetDouble();
        offsetYMm = sensor.GetProperty("offsetYMm").GetDouble();
        soundAtZeroC = sound.GetProperty("atZeroC").GetDouble();
        soundPerDegreeC = sound.GetProperty("perDegreeC").GetDouble();
    }

    // The program's side of the line: one request a line; the arcade form is framed in braces ({Q}, {value\n}).
    static void ReadPort()
    {
        var buf = new byte[256];
        var pending = new StringBuilder();
        while (true)
        {
            long n = (long)read(master, buf, (UIntPtr)buf.Length);
            if (n <= 0)
            {
                if (n < 0 && Marshal.GetLastWin32Error() != EIO) return;
                Thread.Sleep(50);
                continue;
            }
            foreach (char ch in Encoding.ASCII.GetString(buf, 0, (int)n))
            {
                if (ch != '\n')
                {
                    pending.Append(ch);
                    continue;
                }
                string request = pending.ToString().Trim();
                pending.Clear();
                if (request.Length > 0) Answer(request);
            }
        }
    }

    static void Answer(string request)
    {
        bool arcade = request.StartsWith("{");
        string command = request.Trim('{', '}', ' ', '\r');
        Console.WriteLine($"[board] < {request}");
        if (command == "Q") Send(arcade ? "{ARCADE}" : $"{{\"DEV\":{version}}}");
        else if (command == "S" && version >= 424) Send(string.IsNullOrEmpty(key) ? "{\"ERR\":\"KEY\"}" : $"{{\"KEY\":\"{key}\"}}");
        else if (command == "X") Send("{\"X\":\"OK\"}");
        else if (command == "HC") Send($"{{\"HC\":{detectionCount}}}");
    }

    static void Send(string line)
    {
        byte[] data = Encoding.ASCII.GetBytes(line + "\n");
        lock (writeLock) write(master, data, (UIntPtr)data.Length);
        Console.WriteLine($"[board] > {line}");
    }

    // One command from standard input; false ends the board.
    static bool Command(string line)
    {
        string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (p.Length == 0) return true;
        try
        {
            switch (p[0])
            {
                case "key":
                    Send("{" + p[1].ToUpperInvariant() + "}");
                    break;
                case "shot":
                    int[] values = SensorValues(Num(p[1]), Num(p[2]));
                    Shot(values, p.Length > 3 ? int.Parse(p[3]) : 15);
                    break;
                case "raw":
                    Shot(new[] { int.Parse(p[1]), int.Parse(p[2]), int.Parse(p[3]), int.Parse(p[4]) }, p.Length > 5 ? int.Parse(p[5]) : 15);
                    break;
                case "temp":
                    temperature = Num(p[1]);
                    break;
                case "count":
                    detectionCount = int.Parse(p[1]);
                    break;
                case "send":
                    Send(line.Substring(5));
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("[board] commands: key U|D|L|R|S|M|SM, shot X Y [MASK], raw A B C D [MASK], temp DEGREES, count N, send TEXT, quit");
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
        {
            Console.WriteLine($"[board] bad command: {line}");
        }
        return true;
    }

    static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

    static void Shot(int[] values, int mask)
    {
        for (int i = 0; i < 4; i++)
        {
            if ((mask & (1 << i)) == 0) values[i] = 0;
        }
        detectionCount++;
        Send($"{{\"E1\":[{values[0]},{values[1]},{values[2]},{values[3]},{temperature.ToString("0.0", CultureInfo.InvariantCulture)}],\"EC\":{mask}}}");
    }

    // Microseconds from an impact at screen pixel (x, y) to each corner sensor.
    static int[] SensorValues(double x, double y)
    {
        double mmX = x * widthMm / widthPx + (spanXMm - widthMm) / 2 - offsetXMm;
        double mmY = y * heightMm / heightPx + (spanYMm - heightMm) / 2 - offsetYMm;
        double speed = (soundAtZeroC + soundPerDegreeC * temperature) / 1000.0;
        double[,] corners = { { 0, 0 }, { spanXMm, 0 }, { 0, spanYMm }, { spanXMm, spanYMm } };
        var values = new int[4];
        for (int i = 0; i < 4; i++)
        {
            double dx = mmX - corners[i, 0], dy = mmY - corners[i, 1];
            values[i] = (int)Math.Round(Math.Sqrt(dx * dx + dy * dy) / speed);
        }
        return values;
    }
}
