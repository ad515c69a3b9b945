// Stand-in for the maker's web services (not available here): the server's state. Seeded from seed/*.json at start,
// then changed only by requests (short serials, registrations, purchases, coupons, attendance, reports); kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace CallemexServer
{
    public class Content
    {
        public string Code { get; set; }
        public string Ver { get; set; }
        public string Name { get; set; }
        public string Kind { get; set; } // default | free | paid
        public string Item { get; set; }
        public int PriceKr { get; set; }
        public int PriceEn { get; set; }
        public string Youtube { get; set; } // the shop page's YouTube link (GetItem's YoutubeLink), if any

        /// <summary>The shop item's name: the content name without (MASTER)/(SLAVE).</summary>
        public string ItemName => BaseName(Name);

        public static string BaseName(string name) =>
            (name ?? "").Replace("(MASTER)", "").Replace("(SLAVE)", "").Trim();
    }

    public class User
    {
        public string Id { get; set; }
        public string Nick { get; set; }
        public string Nation { get; set; }
        public int BetaCoupons { get; set; }
        public int ShopCoupons { get; set; }
        public int CouponsUsed { get; set; }
    }

    public class Device
    {
        public string PcbSerial { get; set; }
        public string ShortSerial { get; set; }
        public string User { get; set; }
        public string SerialVer { get; set; }
        public string Brand { get; set; } = "callemex";
        public int BetaCheck { get; set; }
        public int NoticeShown { get; set; }
        public int Attendance { get; set; }
        public string LastAttendance { get; set; }
        public string EventCoupon { get; set; }
        public bool EventCouponUsed { get; set; }
        public List<string> Purchases { get; set; } = new List<string>();
        public string LastHeartbeat { get; set; }
        public string LauncherVersion { get; set; }
        public string Installed { get; set; }
        public bool Registered => !string.IsNullOrEmpty(User);
    }

    public class Notice
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public int Priority { get; set; }
        public string SkipOption { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public Dictionary<string, string> Title { get; set; }
        public Dictionary<string, string> Content { get; set; }
    }

    public class Service
    {
        public string Updater { get; set; }
        public string FactoryReset { get; set; }
        public string Launcher { get; set; }
        public string NewMath { get; set; }
        public string BootAnimation { get; set; }
        public bool EventActive { get; set; }
        public bool BetaEnded { get; set; }
        public string Timezone { get; set; }
        public int Offset { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string City { get; set; }
    }

    public class ServerState
    {
        private class CatalogSeed { public List<Content> Contents { get; set; } }
        private class AccountSeed { public string DefaultUser { get; set; } public List<User> Users { get; set; } public List<Device> Devices { get; set; } }
        private class NoticeSeed { public List<Notice> Notices { get; set; } }

        public readonly object Gate = new object();
        public List<Content> Contents { get; }
        public List<User> Users { get; }
        public List<Device> Devices { get; }
        public List<Notice> Notices { get; }
        public Service Service { get; }
        public string DefaultUser { get; }
        /// <summary>What the server was told: heartbeats, install reports, log lines, registrations, purchases.</summary>
        public List<string> Log { get; } = new List<string>();
        /// <summary>Files it serves, by path: content zips, util zips, the NewMath zip, boot animation.</summary>
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public string NewMathVersion { get; }

        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        public ServerState(string seedDir)
        {
            T Read<T>(string name) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(seedDir, name)), Options);
            Contents = Read<CatalogSeed>("catalog.json").Contents;
            var accounts = Read<AccountSeed>("accounts.json");
            Users = accounts.Users ?? new List<User>();
            Devices = accounts.Devices ?? new List<Device>();
            DefaultUser = accounts.DefaultUser ?? Users.FirstOrDefault()?.Id;
            Notices = Read<NoticeSeed>("notices.json").Notices;
            Service = Read<Service>("service.json");

            foreach (var c in Contents)
                Files[$"/callemex/download/zip/{c.Code}/{c.Code}_{c.Ver}.zip"] = Zip(
                    ($"{c.Code}/{c.Code}.exe", Exe(c.Code, c.Ver, $"Stand-in for the content {c.Name} ({c.Code}) {c.Ver}: a Windows program on the real kiosk.")),
                    ($"{c.Code}/version.txt", Encoding.UTF8.GetBytes(c.Ver + "\n")));
            Files[$"/callemex/download/util/Updater_{Service.Updater}.zip"] = Zip(("Updater.exe", Exe("Updater", Service.Updater, $"Stand-in for Updater.exe {Service.Updater}")), ("version.txt", Encoding.UTF8.GetBytes(Service.Updater + "\n")));
            Files[$"/callemex/download/util/FactoryReset_{Service.FactoryReset}.zip"] = Zip(("FactoryReset.exe", Exe("FactoryReset", Service.FactoryReset, $"Stand-in for FactoryReset.exe {Service.FactoryReset}")), ("version.txt", Encoding.UTF8.GetBytes(Service.FactoryReset + "\n")));
            Files[$"/callemex/download/util/launcher_{Service.Launcher}.zip"] = Zip(("launcher.exe", Exe("launcher", Service.Launcher, $"Stand-in for launcher.exe {Service.Launcher}")), ("version.txt", Encoding.UTF8.GetBytes(Service.Launcher + "\n")));

            // NewMath: seed/NewMath.dll (+ DllVer.txt) if dropped there, else the zip the program ships
            // (src/Assets/Resources/NewMath/NewMath_<ver>.bytes, made by stubs/NewMath/make-zip.sh), else a placeholder.
            string dll = Path.Combine(seedDir, "NewMath.dll"), ver = Path.Combine(seedDir, "DllVer.txt");
            string shipped = null;
            for (var d = new DirectoryInfo(seedDir); d != null && shipped == null && !File.Exists(dll); d = d.Parent)
            {
                string res = Path.Combine(d.FullName, "src", "Assets", "Resources", "NewMath");
                shipped = Directory.Exists(res) ? Directory.GetFiles(res, "NewMath_*.bytes").OrderBy(f => f).LastOrDefault() : null;
            }
            NewMathVersion = File.Exists(dll) ? (File.Exists(ver) ? File.ReadAllText(ver).Trim() : Service.NewMath)
                : shipped != null ? Path.GetFileNameWithoutExtension(shipped).Substring("NewMath_".Length) : Service.NewMath;
            Files[$"/callemex/core/NewMath/NewMath_{NewMathVersion}.zip"] = shipped != null ? File.ReadAllBytes(shipped) : Zip(
                ("NewMath.dll", File.Exists(dll) ? File.ReadAllBytes(dll) : Encoding.UTF8.GetBytes("placeholder: put the NewMath stand-in DLL into stubs/Server/seed/\n")),
                ("DllVer.txt", Encoding.UTF8.GetBytes(NewMathVersion)));

            foreach (var brand in Devices.Select(d => d.Brand).Append("callemex").Distinct())
            {
                Files[$"/callemex/device/BootAnim/{brand}/bootanimation.zip"] = Zip(("desc.txt", "1280 800 30\np 0 0 part0\n"));
                Files[$"/callemex/device/BootAnim/{brand}/logo.png"] = Png.Make(brand, 400, 200);
            }
        }

        public string Today => DateTime.UtcNow.AddSeconds(Service.Offset).ToString("yyyy-MM-dd");
        public string Now => DateTime.UtcNow.AddSeconds(Service.Offset).ToString("yyyy-MM-dd HH:mm:ss");

        public void Note(string line)
        {
            lock (Log) Log.Add($"{Now} {line}");
            Console.WriteLine("[Server] " + line);
        }

        public Device ByPcb(string pcb) => string.IsNullOrEmpty(pcb) ? null : Devices.FirstOrDefault(d => d.PcbSerial == pcb);
        public Device ByShort(string shortSerial) => string.IsNullOrEmpty(shortSerial) ? null : Devices.FirstOrDefault(d => string.Equals(d.ShortSerial, shortSerial, StringComparison.OrdinalIgnoreCase));
        public User UserById(string id) => string.IsNullOrEmpty(id) ? null : Users.FirstOrDefault(u => u.Id == id);
        public Content ByCode(string code) => Contents.FirstOrDefault(c => string.Equals(c.Code, code, StringComparison.OrdinalIgnoreCase));

        /// <summary>The device with this PCB serial, added (unregistered, no short serial yet) on first contact.</summary>
        public Device Touch(string pcb)
        {
            if (string.IsNullOrEmpty(pcb)) return null;
            var d = ByPcb(pcb);
            if (d != null) return d;
            d = new Device { PcbSerial = pcb };
            Devices.Add(d);
            Note($"new device {pcb}");
            return d;
        }

        public string AssignShortSerial(Device d)
        {
            if (string.IsNullOrEmpty(d.ShortSerial))
            {
                int next = Devices.Select(x => int.TryParse(x.ShortSerial?.TrimStart('C', 'X'), out int n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                d.ShortSerial = $"CX{next:D6}";
                Note($"short serial {d.ShortSerial} -> {d.PcbSerial}");
            }
            return d.ShortSerial;
        }

        public User EnsureUser(string id)
        {
            var u = UserById(id);
            if (u == null && !string.IsNullOrEmpty(id))
            {
                u = new User { Id = id, Nick = id, Nation = "KR" };
                Users.Add(u);
            }
            return u;
        }

        /// <summary>Contents a device may use: default always, free when registered, paid when bought.</summary>
        public IEnumerable<Content> Owned(Device d, string kind)
        {
            if (kind == "default") return Contents.Where(c => c.Kind == "default");
            if (kind == "free") return d != null && d.Registered ? Contents.Where(c => c.Kind == "free") : Enumerable.Empty<Content>();
            return d == null ? Enumerable.Empty<Content>() : Contents.Where(c => c.Kind == "paid" && d.Purchases.Contains(c.Item));
        }

        /// <summary>Records the purchase of the item that holds this content (or this item id); false if already bought.</summary>
        public bool Buy(Device d, string itemId, string how)
        {
            if (d == null || string.IsNullOrEmpty(itemId) || d.Purchases.Contains(itemId)) return false;
            d.Purchases.Add(itemId);
            Note($"purchase {itemId} ({ItemName(itemId)}) for {d.ShortSerial ?? d.PcbSerial} by {how}");
            return true;
        }

        public string ItemName(string itemId) => Contents.FirstOrDefault(c => c.Item == itemId)?.ItemName;

        /// <summary>A stand-in for a kiosk program (.exe): a small .NET assembly with this file version, since the launcher reads
        /// installed versions from the .exe's file version (FileVersionInfo, which reads an assembly's on every OS).</summary>
        public static byte[] Exe(string name, string ver, string description)
        {
            var ab = new System.Reflection.Emit.PersistedAssemblyBuilder(new System.Reflection.AssemblyName(name), typeof(object).Assembly);
            foreach (var (attr, value) in new[] { (typeof(System.Reflection.AssemblyFileVersionAttribute), ver), (typeof(System.Reflection.AssemblyDescriptionAttribute), description) })
                ab.SetCustomAttribute(new System.Reflection.Emit.CustomAttributeBuilder(attr.GetConstructor(new[] { typeof(string) }), new object[] { value }));
            ab.DefineDynamicModule(name).DefineType("StandIn", System.Reflection.TypeAttributes.Public).CreateType();
            var ms = new MemoryStream();
            ab.Save(ms);
            return ms.ToArray();
        }

        public static byte[] Zip(params (string name, string text)[] entries) =>
            Zip(entries.Select(e => (e.name, Encoding.UTF8.GetBytes(e.text))).ToArray());

        public static byte[] Zip(params (string name, byte[] data)[] entries)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                foreach (var (name, data) in entries)
                {
                    using var s = zip.CreateEntry(name, CompressionLevel.Optimal).Open();
                    s.Write(data, 0, data.Length);
                }
            }
            return ms.ToArray();
        }
    }

    /// <summary>Small generated PNG images (icons, banners, notices): a colour from the name, a lighter frame.</summary>
    public static class Png
    {
        private static readonly uint[] Crc = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static byte[] Make(string name, int w, int h)
        {
            uint hash = 2166136261;
            foreach (char ch in name) hash = (hash ^ ch) * 16777619;
            byte r = (byte)(60 + hash % 160), g = (byte)(60 + (hash >> 8) % 160), b = (byte)(60 + (hash >> 16) % 160);
            var raw = new byte[h * (1 + 3 * w)];
            int border = Math.Max(2, Math.Min(w, h) / 16);
            for (int y = 0, i = 0; y < h; y++)
            {
                raw[i++] = 0;
                for (int x = 0; x < w; x++)
                {
                    bool frame = x < border || y < border || x >= w - border || y >= h - border;
                    raw[i++] = frame ? (byte)(r / 2 + 120) : r;
                    raw[i++] = frame ? (byte)(g / 2 + 120) : g;
                    raw[i++] = frame ? (byte)(b / 2 + 120) : b;
                }
            }
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)w);
            BigEndian(ihdr, 4, (uint)h);
            ihdr[8] = 8; // bit depth
            ihdr[9] = 2; // RGB
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            uint c = 0xFFFFFFFF;
            foreach (byte x in head.Skip(4).Concat(data)) c = Crc[(c ^ x) & 0xFF] ^ (c >> 8);
            var tail = new byte[4];
            BigEndian(tail, 0, c ^ 0xFFFFFFFF);
            s.Write(head);
            s.Write(data);
            s.Write(tail);
        }

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }
    }
}
