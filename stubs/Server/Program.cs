// Stand-in for the maker's web services (not available here): device-api / device-service / devices / device-portal /
// contents / contents-server / api / shop / eventserver / notice-server / dashboard / install-report / device-server
// .example, fentador.com, fentador.example and ip-api.com, as one HTTP server on 127.0.0.1. The engine stand-in's
// UNITY_WEB_REDIRECT sends every request here keeping path and query (the original host comes in X-Original-Host).
// Answers are computed from the server's state (State.cs, seeded from seed/*.json): devices by PCB serial with short
// serial and user, the content catalogue with icons and zips, purchases, coupons, attendance, notices, util versions.
// Start: dotnet run --project stubs/Server -- 5055      (GET /_stub/state and /_stub/log print what it holds)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace CallemexServer
{
    public static class StubServer
    {
        public static int Main(string[] args)
        {
            int port = args.Length > 0 && int.TryParse(args[0], out int p) ? p : 5055;
            using var running = Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine($"[Server] Listening on http://127.0.0.1:{port}/ (seed {running.SeedDir}). Ctrl+C stops.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            return 0;
        }

        /// <summary>Starts the server on 127.0.0.1:port with state from the seed folder (default: seed/ beside the program).</summary>
        public static Running Start(int port, string seedDir = null) => new Running(port, seedDir ?? FindSeed());

        /// <summary>A free loopback port for a test's server.</summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string FindSeed()
        {
            foreach (var dir in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(dir); d != null; d = d.Parent)
                    foreach (var c in new[] { Path.Combine(d.FullName, "seed"), Path.Combine(d.FullName, "stubs", "Server", "seed") })
                        if (File.Exists(Path.Combine(c, "catalog.json"))) return c;
            throw new DirectoryNotFoundException("stubs/Server/seed not found");
        }
    }

    public sealed class Running : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Routes routes;
        public ServerState State { get; }
        public string SeedDir { get; }
        public int Port { get; }
        public string BaseAddress => $"http://127.0.0.1:{Port}";

        internal Running(int port, string seedDir)
        {
            Port = port;
            SeedDir = seedDir;
            State = new ServerState(seedDir);
            routes = new Routes(State);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        private void Serve(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            try
            {
                var req = new Req(ctx.Request);
                Resp answer;
                lock (State.Gate) answer = routes.Handle(req);
                string fields = string.Join(" ", req.Form.Where(f => f.Key != "mb_item").Select(f => $"{f.Key}={Short(f.Value)}"));
                Console.WriteLine($"[Server] {req.Method} {req.Host}{req.RawUrl} {fields} -> {answer.Status} {Short(answer.Text ?? $"({answer.Body.Length} bytes)")}");
                answer.Write(res, req.Range);
            }
            catch (Exception e)
            {
                Console.WriteLine($"[Server] {ctx.Request.HttpMethod} {ctx.Request.RawUrl} failed: {e}");
                try { res.StatusCode = 500; res.Close(); } catch (Exception) { }
            }
        }

        private static string Short(string s) => s == null ? "" : (s.Length > 120 ? s.Substring(0, 120) + "..." : s).Replace("\n", " ");

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }

    /// <summary>A request: method, path (unescaped), original host, query and form fields (multipart or urlencoded).</summary>
    public class Req
    {
        public string Method, Path, RawUrl, Host, Range;
        public Dictionary<string, string> Query, Form;

        public Req(HttpListenerRequest r)
        {
            Method = r.HttpMethod;
            RawUrl = r.RawUrl;
            Path = Uri.UnescapeDataString(r.Url.AbsolutePath);
            Host = r.Headers["X-Original-Host"] ?? r.Url.Authority;
            Range = r.Headers["Range"];
            Query = Pairs(r.Url.Query.TrimStart('?'));
            byte[] body;
            using (var ms = new MemoryStream()) { r.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string type = r.ContentType ?? "";
            var boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
            Form = boundary.Success ? Multipart(Encoding.UTF8.GetString(body), boundary.Groups[1].Value)
                : type.StartsWith("application/x-www-form-urlencoded") ? Pairs(Encoding.UTF8.GetString(body))
                : new Dictionary<string, string>();
        }

        public string this[string name] => Form.TryGetValue(name, out var v) ? v : Query.TryGetValue(name, out v) ? v : "";

        private static Dictionary<string, string> Pairs(string s)
        {
            var d = new Dictionary<string, string>();
            foreach (var pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)), v = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                d[k] = v;
            }
            return d;
        }

        // Parts as Unity writes them: CRLF--boundary CRLF headers CRLF CRLF data ... CRLF--boundary--
        private static Dictionary<string, string> Multipart(string body, string boundary)
        {
            var d = new Dictionary<string, string>();
            foreach (var part in body.Split("--" + boundary))
            {
                if (part.StartsWith("--")) break;
                int split = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var name = Regex.Match(split < 0 ? "" : part.Substring(0, split), "name=\"([^\"]*)\"");
                if (!name.Success) continue;
                string value = part.Substring(split + 4);
                d[name.Groups[1].Value] = value.EndsWith("\r\n") ? value.Substring(0, value.Length - 2) : value;
            }
            return d;
        }
    }

    /// <summary>An answer: status, type and body; files honour "Range: bytes=N-[M]" with 206.</summary>
    public class Resp
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public int Status = 200;
        public string Type = "text/html; charset=utf-8";
        public byte[] Body;
        public string Text;
        public bool Ranged;

        public static Resp Of(string text, int status = 200, string type = "text/html; charset=utf-8") =>
            new Resp { Status = status, Type = type, Text = text, Body = Encoding.UTF8.GetBytes(text) };
        public static Resp Json(object value) => Of(JsonSerializer.Serialize(value, JsonOptions), 200, "application/json; charset=utf-8");
        public static Resp File(byte[] data, string type) => new Resp { Type = type, Body = data, Ranged = true };
        public static Resp NotFound(string what) => Of("Not Found: " + what, 404, "text/plain; charset=utf-8");

        public void Write(HttpListenerResponse res, string range)
        {
            byte[] data = Body;
            var m = Ranged && range != null ? Regex.Match(range, @"^bytes=(\d+)-(\d*)$") : Match.Empty;
            res.ContentType = Type;
            if (Ranged) res.AddHeader("Accept-Ranges", "bytes");
            if (m.Success)
            {
                long from = long.Parse(m.Groups[1].Value), to = m.Groups[2].Value.Length > 0 ? Math.Min(long.Parse(m.Groups[2].Value), Body.Length - 1) : Body.Length - 1;
                if (from >= Body.Length || from > to)
                {
                    res.StatusCode = 416;
                    res.AddHeader("Content-Range", $"bytes */{Body.Length}");
                    data = new byte[0];
                }
                else
                {
                    res.StatusCode = 206;
                    res.AddHeader("Content-Range", $"bytes {from}-{to}/{Body.Length}");
                    data = Body.Skip((int)from).Take((int)(to - from + 1)).ToArray();
                }
            }
            else
            {
                res.StatusCode = Status;
            }
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }
    }
}
