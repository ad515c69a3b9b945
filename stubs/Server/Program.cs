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
                if (req.Path.EndsWith("/net_check.php")) { answer.Write(res, req.Range); return; } // polled twice a second: not printed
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

namespace CallemexServer
{
    /// <summary>Every endpoint the launcher calls, by path (PHP pages by file name: the same page under another host or
    /// under 3.0_Test answers the same). Field names and answer shapes follow the calling code.</summary>
    public class Routes
    {
        private const string ContentsServer = "https://contents-server.example/callemex";
        private readonly ServerState S;

        public Routes(ServerState state) => S = state;

        public Resp Handle(Req r)
        {
            string path = r.Path.StartsWith("/en/") ? r.Path.Substring(3) : r.Path;
            string file = path.Substring(path.LastIndexOf('/') + 1);
            if (S.Files.TryGetValue(path, out var bytes))
                return Resp.File(bytes, path.EndsWith(".png") ? "image/png" : "application/zip");

            switch (file)
            {
                // --- network, time ---
                case "net_check.php": return Resp.Of("web check ok", 200, "text/plain; charset=utf-8");
                case "CALLEMEX.GetTime.php": return Resp.Json(new { result = "ok", time = S.Now });

                // --- product registration, serials, account ---
                case "CALLEMEX.GetProductConnect_ID.php":
                {
                    var d = S.ByPcb(r["pcbSerialkey"]);
                    return Text(d != null && d.Registered ? $"Success, ID : {d.User}" : "Fail");
                }
                case "CALLEMEX.GetShortSerial.php":
                {
                    var d = S.Touch(r["pcbSerial"]);
                    return d == null ? Resp.Of("pcbSerial missing", 400, "text/plain") : Resp.Json(new { ShortSerial = S.AssignShortSerial(d) });
                }
                case "CALLEMEX.SerialVer.php":
                {
                    var d = S.Touch(r["mb_pcbserial"]);
                    if (d == null) return Text("Fail");
                    d.SerialVer = r["mb_serialver"];
                    return Text($"Success, SerialVer : {d.SerialVer}");
                }
                case "CALLEMEX.SerialCheck.php":
                {
                    var d = S.Touch(r["mb_pcbserial"]);
                    if (d == null) return Resp.Json(new { code = 190, txt = "Serial key is empty" });
                    return d.Registered ? Resp.Json(new { code = 1001, txt = $"Registered product, ID : {d.User}" })
                        : Resp.Json(new { code = 103, txt = "Product not registered" });
                }
                case "CALLEMEX.GetSerialCheck.php":
                {
                    // Old boards report only their short serial; the server knows (or now records) the PCB serial behind it.
                    string shortSerial = r["mb_serial"];
                    if (string.IsNullOrEmpty(shortSerial)) return Resp.Json(new { serial = (string)null });
                    var d = S.ByShort(shortSerial);
                    if (d == null)
                    {
                        d = S.Touch($"00OLD{new string(r["mb_type"].Where(char.IsDigit).ToArray()).PadLeft(3, '0')}{shortSerial.ToUpperInvariant()}");
                        d.ShortSerial = shortSerial;
                    }
                    return Resp.Json(new { serial = d.PcbSerial });
                }
                case "CALLEMEX.GetAccountInfo.php":
                {
                    var u = S.UserById(r["mb_id"]);
                    return Resp.Json(new { mb_nation = u?.Nation ?? "", mb_id = u?.Id ?? "", mb_nick = u?.Nick ?? "" });
                }
                case "CALLEMEX.BetaStatus.php": return Resp.Json(new { status = "ok", betaEnded = S.Service.BetaEnded });
                case "CALLEMEX_GetBetaCheck.php":
                {
                    var d = S.ByPcb(r["pcbSerial"]);
                    return Resp.Json(new { betaCheck = d?.BetaCheck ?? 0, noticeShown = d?.NoticeShown ?? 0 });
                }
                case "CALLEMEX_SetBetaNoticeShown.php":
                {
                    var d = S.ByPcb(r["pcbSerial"]);
                    if (d != null) d.NoticeShown = 1;
                    return Resp.Json(new { status = d != null ? "ok" : "fail" });
                }

                // --- coupons, attendance ---
                case "CALLEMEX.GetCoupon.php": return Text((S.UserById(r["mb_id"])?.BetaCoupons ?? 0).ToString());
                case "CALLEMEX.ShopCoupon.php": return Text((S.UserById(r["mb_id"])?.ShopCoupons ?? 0).ToString());
                case "CALLEMEX.EventManage.php": return Text(S.Service.EventActive ? "\"Y\"" : "\"N\"");
                case "CALLEMEX.EventCheck.php": return EventCheck(r);
                case "CALLEMEX.UseCoupon.php": return UseCoupon(S.ByPcb(r["pcbSerial"]), r, beta: true);
                case "CALLEMEX.CouponPurchase.php": return UseCoupon(S.ByShort(r["serial"]), r, beta: false);

                // --- catalogue, purchases ---
                case "CALLEMEX.DefaultCheck.php": return Package(S.Owned(S.ByPcb(r["mb_pcbserial"]), "default"));
                case "CALLEMEX.FreeItemCheck.php": return Package(S.Owned(S.ByPcb(r["mb_pcbserial"]), "free"));
                case "CALLEMEX.BuyCheck.php": return Package(S.Owned(S.ByPcb(r["mb_pcbserial"]), "paid"));
                case "CALLEMEX.GetAllContents.php": return Package(S.Contents);
                case "CALLEMEX.GetItem.php": return GetItem(r["ContentsName"], r["Language"]);
                case "CALLEMEX.GetBuyList.php":
                {
                    var d = S.ByShort(r["mb_pcbserial"]) ?? S.ByPcb(r["mb_pcbserial"]);
                    return Resp.Json((d?.Purchases ?? new List<string>()).Select(it => new { it_id = it, it_name = S.ItemName(it), ct_status = "완료" }));
                }

                // --- versions ---
                case "CALLEMEX.GetUtilVer.php":
                    return Resp.Json(new Dictionary<string, object>
                    {
                        ["Updater"] = new { Ver = S.Service.Updater, File = $"{ContentsServer}/download/util/Updater_{S.Service.Updater}.zip" },
                        ["FactoryReset"] = new { Ver = S.Service.FactoryReset, File = $"{ContentsServer}/download/util/FactoryReset_{S.Service.FactoryReset}.zip" },
                        ["launcher"] = new { Ver = S.Service.Launcher, File = $"{ContentsServer}/download/util/launcher_{S.Service.Launcher}.zip" },
                    });
                case "NewmathDllVer.php":
                    return Resp.Json(new { NewmathDllVer = S.NewMathVersion, DownloadURL = $"https://fentador.example/callemex/core/NewMath/NewMath_{S.NewMathVersion}.zip" });

                // --- reports the server keeps ---
                case "CALLEMEX.Launcher_heartbeat.php":
                {
                    var d = S.Touch(r["mb_pcbserial"]);
                    if (d == null) return Text("Fail");
                    d.LastHeartbeat = S.Now;
                    d.LauncherVersion = r["version"];
                    S.Note($"heartbeat {d.PcbSerial} version {d.LauncherVersion}{(r["mb_id"] != "" ? " user " + r["mb_id"] : "")}");
                    return Text("OK");
                }
                case "CALLEMEX.InstallCheck.php":
                {
                    var d = S.Touch(r["mb_pcbserial"]);
                    if (d == null) return Text("Fail");
                    d.Installed = r["mb_item"];
                    S.Note($"install report {d.PcbSerial}: {d.Installed}");
                    return Text("OK");
                }
                case "CALLEMEX.Log.php":
                    S.Note($"log {(r["mb_pcbserial"] == "" ? "(no serial)" : r["mb_pcbserial"])}: {r["log"]}");
                    return Text("OK");

                // --- notices ---
                case "CALLEMEX.Notice.php": return Notices(r["lang"], activeOnly: true);
                case "CALLEMEX.NoticeAll.php": return Notices(r["lang"], activeOnly: false);

                // --- boot animation (Android 9 kiosks) ---
                case "CALLEMEX.Get_wr_sales.php":
                {
                    var d = S.ByPcb(r["pcbSerialkey"]);
                    return Text(d == null ? "Fail" : $"Success, Whitelist : {d.Brand}");
                }
                case "version.txt" when path.StartsWith("/callemex/device/BootAnim/"):
                    return Text(S.Service.BootAnimation);

                // --- pages opened on a phone from the program's QR codes ---
                case "product_reg.php": return Register(r, r["device"]);
                case "product_reg_ins.php":
                    return r["type"] == "remove" ? Unregister(r["device"], r["mb_id"]) : Register(r, r["device"]);
                case "qr_order.php": return QrOrder(r["it_id"], r["device"], r["mb_id"]);
                case "mypage.php": return MyPage(r["mb_id"] != "" ? r["mb_id"] : S.DefaultUser);
            }

            var m = Regex.Match(path, @"^/callemex/img/apkicons_Ver3/(.+)\.png$");
            if (m.Success && IconNames().Contains(m.Groups[1].Value.Replace('_', ' ')))
                return Resp.File(Png.Make(m.Groups[1].Value.Replace('_', ' '), 256, 256), "image/png");
            m = Regex.Match(path, @"^/callemex/img/contents/(.+)\((Eng|Kor|Cht)\)\.png$");
            if (m.Success && S.Contents.Any(c => c.Name == m.Groups[1].Value || c.ItemName == m.Groups[1].Value))
                return Resp.File(Png.Make(m.Groups[1].Value + m.Groups[2].Value, 640, 360), "image/png");
            m = Regex.Match(path, @"^/callemex/data/item/(\d+)_(en|kr|ch)\.png$");
            if (m.Success && S.ItemName(m.Groups[1].Value) != null)
                return Resp.File(Png.Make(S.ItemName(m.Groups[1].Value) + m.Groups[2].Value, 800, 1200), "image/png");
            m = Regex.Match(path, @"^/callemex/notice/notice_(\d+)_(en|kr|ch)\.png$");
            if (m.Success && S.Notices.Any(n => n.Id.ToString() == m.Groups[1].Value))
                return Resp.File(Png.Make("notice" + m.Value, 800, 450), "image/png");

            if (path == "/json/" || path == "/json") return IpApi(r["fields"]);
            if (path == "/_stub/state") return Resp.Json(new { today = S.Today, devices = S.Devices, users = S.Users, notes = S.Log.Count });
            if (path == "/_stub/log") return Resp.Of(string.Join("\n", S.Log) + "\n", 200, "text/plain; charset=utf-8");
            return Resp.NotFound(r.Host + r.RawUrl);
        }

        private static Resp Text(string s) => Resp.Of(s, 200, "text/plain; charset=utf-8");

        private static Resp Package(IEnumerable<Content> list) =>
            Resp.Json(new { package = list.Select(c => new { name = c.Code, ver = c.Ver, fullname = c.Name }) });

        private HashSet<string> IconNames()
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in S.Contents)
            {
                names.Add(c.Name);
                if (c.Name.Contains("(MASTER)")) { names.Add(c.ItemName + " Network"); names.Add(c.ItemName + "(MASTER) NET"); }
                if (c.Name.Contains("(SLAVE)")) names.Add(c.ItemName + "(SLAVE) NET");
            }
            return names;
        }

        private Resp IpApi(string fields)
        {
            var all = new Dictionary<string, object>
            {
                ["status"] = "success", ["country"] = S.Service.Country, ["countryCode"] = S.Service.CountryCode, ["city"] = S.Service.City,
                ["timezone"] = S.Service.Timezone, ["offset"] = S.Service.Offset, ["query"] = "127.0.0.1",
            };
            if (string.IsNullOrEmpty(fields)) return Resp.Json(all);
            var wanted = fields.Split(',');
            return Resp.Json(all.Where(kv => wanted.Contains(kv.Key)).ToDictionary(kv => kv.Key, kv => kv.Value));
        }

        // Shop detail of the item holding this content; Language comes raw (en/ko/zh-Hant) or as ko|en or kr|en.
        private Resp GetItem(string contentsName, string language)
        {
            string name = Content.BaseName(contentsName);
            string lang = language == "ko" || language == "kr" ? "kr" : language == "zh-Hant" || language == "ch" ? "ch" : "en";
            var c = S.Contents.FirstOrDefault(x => string.Equals(x.ItemName, name, StringComparison.OrdinalIgnoreCase));
            if (c == null) return Resp.Json(new { it_id = "", Price = "0", WebView = "", YoutubeLink = "" });
            int price = c.Kind != "paid" ? 0 : lang == "kr" ? c.PriceKr : c.PriceEn;
            string html = $"<div class=\"item\"><p><img src=\"{ContentsServer}/data/item/{c.Item}_{lang}.png\" alt=\"{WebUtility.HtmlEncode(name)}\"></p><p>{WebUtility.HtmlEncode(name)}</p></div>";
            return Resp.Json(new { it_id = c.Item, it_name = c.ItemName, Price = price.ToString(), WebView = html, YoutubeLink = c.Youtube ?? "" });
        }

        // type = dailyCount | dailyEvent | checkCoupon | useEventCoupon; serial = the short serial.
        private Resp EventCheck(Req r)
        {
            var d = S.ByShort(r["serial"]);
            string type = r["type"];
            if (d == null) return Resp.Json(new { status = "NOT_SERIAL", count = 0, checkedToday = false, coupon = false, hasCoupon = false, used = false, useCoupon = "" });
            bool hasCoupon = d.EventCoupon != null && !d.EventCouponUsed;
            switch (type)
            {
                case "dailyCount":
                    return Resp.Json(new { status = "OK", count = d.Attendance, checkedToday = d.LastAttendance == S.Today });
                case "dailyEvent":
                    if (d.Attendance >= 7) return Resp.Json(new { status = "OVERFLOW", count = d.Attendance, coupon = hasCoupon });
                    if (d.LastAttendance == S.Today) return Resp.Json(new { status = "ALREADY", count = d.Attendance, coupon = false });
                    d.Attendance++;
                    d.LastAttendance = S.Today;
                    if (d.Attendance >= 7 && d.EventCoupon == null)
                        d.EventCoupon = $"EV-{d.ShortSerial}-{S.Today.Replace("-", "")}";
                    S.Note($"attendance {d.ShortSerial} day {d.Attendance}{(d.Attendance >= 7 ? ", event coupon " + d.EventCoupon : "")}");
                    return Resp.Json(new { status = "DAILYCHECK", count = d.Attendance, coupon = d.Attendance >= 7 });
                case "checkCoupon":
                    return Resp.Json(new { status = "OK", count = d.Attendance, hasCoupon, used = d.EventCouponUsed, useCoupon = d.EventCoupon ?? "" });
                case "useEventCoupon":
                {
                    var c = S.ByCode(r["contentCode"]);
                    if (d.EventCoupon == null) return Resp.Json(new { status = "NO_COUPON", useCoupon = "" });
                    if (d.EventCouponUsed) return Resp.Json(new { status = "ALREADY_USED", useCoupon = d.EventCoupon });
                    if (c == null) return Resp.Json(new { status = "NO_CONTENT", useCoupon = "" });
                    d.EventCouponUsed = true;
                    S.Buy(d, c.Item, "event coupon " + d.EventCoupon);
                    return Resp.Json(new { status = "SUCCESS", useCoupon = d.EventCoupon });
                }
            }
            return Resp.Json(new { status = "UNKNOWN_TYPE" });
        }

        // Beta coupon (UseCoupon.php: {status:"added", wr_coupon}) or shop coupon (CouponPurchase.php: {status:"SUCCESS"}),
        // spent by the device's own user on a content the device does not have yet.
        private Resp UseCoupon(Device d, Req r, bool beta)
        {
            var u = S.UserById(r["mb_id"]);
            var c = S.ByCode(r["contentCode"]);
            if (d == null || u == null || c == null || d.User != u.Id) return Resp.Json(new { status = beta ? "fail" : "FAIL", wr_coupon = "" });
            if (d.Purchases.Contains(c.Item)) return Resp.Json(new { status = beta ? "already" : "ALREADY_BOUGHT", wr_coupon = "" });
            if ((beta ? u.BetaCoupons : u.ShopCoupons) <= 0) return Resp.Json(new { status = beta ? "empty" : "NO_COUPON", wr_coupon = "" });
            if (beta) u.BetaCoupons--; else u.ShopCoupons--;
            u.CouponsUsed++;
            string code = $"{(beta ? "BETA" : "SHOP")}-{u.Id}-{u.CouponsUsed}";
            S.Buy(d, c.Item, $"{(beta ? "beta" : "shop")} coupon {code}");
            return Resp.Json(new { status = beta ? "added" : "SUCCESS", wr_coupon = code });
        }

        private Resp Notices(string lang, bool activeOnly)
        {
            lang = lang == "en" || lang == "ch" ? lang : "kr";
            string today = S.Today;
            var list = S.Notices.Where(n => !activeOnly || (string.CompareOrdinal(n.StartDate, today) <= 0 && string.CompareOrdinal(today, n.EndDate) <= 0))
                .Select(n => new
                {
                    id = n.Id, type = n.Type, title = n.Title.GetValueOrDefault(lang, ""), content = n.Content.GetValueOrDefault(lang, ""),
                    startDate = n.StartDate, endDate = n.EndDate, skipOption = n.SkipOption, priority = n.Priority,
                    imageUrl = $"https://notice-server.example/callemex/notice/notice_{n.Id}_{lang}.png",
                }).ToList();
            return Resp.Json(new { success = true, count = list.Count, lang, notices = list });
        }

        private static Resp Page(string title, string body, int status = 200) =>
            Resp.Of($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>\n", status);

        private Resp Register(Req r, string shortSerial)
        {
            var d = S.ByShort(shortSerial);
            if (d == null) return Page("Fail", $"<p>Unknown device {WebUtility.HtmlEncode(shortSerial)}</p>", 404);
            var u = S.EnsureUser(r["mb_id"] != "" ? r["mb_id"] : S.DefaultUser);
            d.User = u.Id;
            S.Note($"registered {d.ShortSerial} ({d.PcbSerial}) to {u.Id}");
            return Page("Success", $"<p>Device {d.ShortSerial} is registered. ID : {u.Id}</p>");
        }

        private Resp Unregister(string shortSerial, string mbId)
        {
            var d = S.ByShort(shortSerial);
            if (d == null || !d.Registered || (mbId != "" && mbId != d.User)) return Text("Fail");
            S.Note($"unregistered {d.ShortSerial} from {d.User}");
            d.User = null;
            return Text("Success");
        }

        private Resp QrOrder(string itemId, string shortSerial, string mbId)
        {
            var d = S.ByShort(shortSerial);
            string name = S.ItemName(itemId);
            if (d == null || name == null) return Page("Fail", $"<p>Unknown device or item ({WebUtility.HtmlEncode(shortSerial)}, {WebUtility.HtmlEncode(itemId)})</p>", 404);
            string user = d.User ?? (mbId != "" ? mbId : S.DefaultUser);
            bool added = S.Buy(d, itemId, "QR order by " + user);
            return Page("Success", $"<p>{WebUtility.HtmlEncode(name)} {(added ? "bought" : "was already bought")} for device {d.ShortSerial}.</p>");
        }

        private Resp MyPage(string mbId)
        {
            var u = S.UserById(mbId);
            if (u == null) return Page("Fail", "<p>Unknown user</p>", 404);
            var devices = S.Devices.Where(d => d.User == u.Id).Select(d => $"<li>{d.ShortSerial}: {string.Join(", ", d.Purchases.Select(S.ItemName))}</li>");
            return Page($"My page: {WebUtility.HtmlEncode(u.Nick)} ({u.Id})",
                $"<p>Coupons: beta {u.BetaCoupons}, shop {u.ShopCoupons}</p><ul>{string.Join("", devices)}</ul>");
        }
    }
}
