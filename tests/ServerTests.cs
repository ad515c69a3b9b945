using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using CallemexServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestEngine;

// The online jobs against the server stand-in, started here on a free loopback port. One kiosk boots once (Title,
// Booting, home screen) and the tests then follow one owner in name order: the boot's services, the registration
// notice's QR link, account info, unregistration, the pages' periodic product checks. Offline: ServerDownTests.
public sealed class ServerKiosk : ServerFixture
{
    public const string Serial = "SGA0032N00042";
    public GameObject Registration => Field<Component>(NoticePanel.Instance, "registrationNotice").gameObject;

    // A kiosk that still believes it is registered (the server says otherwise) and has its board version kept.
    public ServerKiosk() : base(Serial, state =>
    {
        lock (state.Gate)
        {
            // No utility on offer, no attendance event, no notices: the boot ends on the registration notice.
            var s = state.Service;
            s.Updater = s.FactoryReset = "";
            s.EventActive = false;
            state.Notices.Clear();
            s.Timezone = "America/New_York";
            s.Offset = -5 * 3600;
            state.Devices.Add(new Device { PcbSerial = Serial, BetaCheck = 1 });
        }
    }, "\"UserID\": \"ghost\"", "\"Registration\": \"Success\"", "\"SerialVer\": \"425\"")
    {
        TestEngine.RunUntil(() => SceneManager.GetActiveScene().name == "CommandPost" && NoticePanel.Instance.gameObject.activeInHierarchy
            && Registration.activeInHierarchy && Field<TextMeshProUGUI>(Registration.GetComponent<Registration_Notice>(), "shortSerialText").text != "", 75);
    }
}

[TestCaseOrderer("ByName", "tests")]
public class ServerTests : IClassFixture<ServerKiosk>
{
    private readonly ServerKiosk fx;
    private Device Device => fx.Server.State.ByPcb(ServerKiosk.Serial);
    private static string Ats(ConfigManager.ATSValue v) => ConfigManager.Instance.ReturnAtsValue(v);
    private static GameObject Named(string name) => Engine.Find<GameObject>(true).First(g => g.name == name);
    private static SettingPage Setting => UnityEngine.Object.FindObjectOfType<SettingPage>();
    private static AccountInfo Account => Field<AccountInfo>(Setting, "accountInfoObj");

    public ServerTests(ServerKiosk fx) => this.fx = fx;

    [Fact]
    public void A_OnlineBootRunsEveryServiceAgainstTheServer()
    {
        Assert.Equal("CommandPost", SceneManager.GetActiveScene().name);
        Assert.True(Global.Instance.isInternet, "NetworkChecker's web check");
        Assert.Equal("America/New_York", TimeSyncManager.Instance.DetectedTimezoneName);
        Assert.Equal(-5f, TimeSyncManager.Instance.DetectedUtcOffsetHours);
        // ProductService: short serial, beta; BootPage: serial version; ContentService: heartbeat.
        var d = Device;
        Assert.Equal(d.ShortSerial, Ats(ConfigManager.ATSValue.ShortSerial));
        Assert.True(StartUpManager.Instance.productService.isBetaParticipant);
        Assert.Equal("425", d.SerialVer);
        Assert.Equal("3.0.0", d.LauncherVersion);
        var log = fx.Server.State.Log;
        lock (log) Assert.Contains(log, l => l.EndsWith($" log {ServerKiosk.Serial}: Launcher Boot. Ver : 3.0.0")); // CALLEMEXLog
        foreach (var page in new[] { "CALLEMEX.DefaultCheck.php", "CALLEMEX.FreeItemCheck.php", "CALLEMEX.BuyCheck.php", "CALLEMEX.GetAllContents.php",
            "CALLEMEX.GetUtilVer.php", "CALLEMEX.BetaStatus.php", "CALLEMEX_GetBetaCheck.php" })
        {
            Assert.Contains("/" + page, fx.Log);
        }
        // The merged list holds the server's whole catalogue; the icons came from it (the server's 256x256 images).
        var merged = ContentsManager.Instance.DataManager.MergeContents.Select(c => c.contentCode).ToList();
        Assert.All(fx.Server.State.Contents, c => Assert.Contains(c.Code, merged));
        var icons = Directory.GetFiles(PathManager.Instance.folderIcon, "*.png");
        Assert.Contains(icons, f => Path.GetFileNameWithoutExtension(f).Replace('_', ' ') == "SHOT TIMER");
        Assert.All(icons, f => Assert.Equal(256, Png(File.ReadAllBytes(f)).w));
    }

    [Fact]
    public void B_FailAnswerClearsTheKeptRegistration()
    {
        Assert.False(Device.Registered);
        Assert.Equal("", Ats(ConfigManager.ATSValue.UserID));
        Assert.Equal("", Ats(ConfigManager.ATSValue.Registration));
        Assert.NotEqual("Success", Global.Instance.CheckRegistration);
        Assert.True(Named("NotRegi Button").activeInHierarchy);
    }

    [Fact]
    public void C_RegistrationNoticeQrLinkRegistersTheDevice()
    {
        var notice = fx.Registration.GetComponent<Registration_Notice>();
        Assert.True(notice.gameObject.activeInHierarchy);
        Assert.Equal(Device.ShortSerial, Field<TextMeshProUGUI>(notice, "shortSerialText").text);
        var link = new Uri(Qr(Field<UnityEngine.UI.Image>(notice, "qrImage")));
        Assert.Equal($"/bbs/product_reg.php?device_go=1&device={Device.ShortSerial}", link.PathAndQuery);

        // The owner opens the link on a phone; the notice's polling notices it.
        Assert.Contains("Success", Phone(link.PathAndQuery));
        Assert.True(TestEngine.RunUntil(() => !notice.gameObject.activeInHierarchy, 10), "the notice stayed open");
        Assert.Equal("Success", Global.Instance.CheckRegistration);
        Assert.Equal("kiosk01", Ats(ConfigManager.ATSValue.UserID));
        Assert.Equal("Success", Ats(ConfigManager.ATSValue.Registration));
        Assert.False(Named("NotRegi Button").activeInHierarchy);
    }

    [Fact]
    public void D_AccountInfoShowsTheUser()
    {
        Player.Run("click Setup Button");
        Assert.True(TestEngine.RunUntil(() => Setting.gameObject.activeInHierarchy, 5));
        Player.Run("click " + Field<GameObject>(Setting, "accountInfoBtn").name);
        Assert.True(TestEngine.RunUntil(() => Account.gameObject.activeInHierarchy && Field<TextMeshProUGUI>(Account, "couponText").text != "", 10), "no account info");

        Assert.Equal("kiosk01", Field<TextMeshProUGUI>(Account, "id").text);
        Assert.Equal("Kiosk Owner", Field<TextMeshProUGUI>(Account, "nickName").text);
        Assert.Equal((1, 1), (Global.Instance.couponCount, Global.Instance.shopCouponCount)); // ProductService: the user's beta and shop coupons
        Assert.Equal("쿠폰 2장", Field<TextMeshProUGUI>(Account, "couponText").text);
        Assert.Equal("https://device-portal.example/shop/mypage.php", Qr(Field<UnityEngine.UI.Image>(Account, "qrImage")));
    }

    [Fact]
    public void E_UnregistrationRemovesIt()
    {
        if (!Account.gameObject.activeInHierarchy) D_AccountInfoShowsTheUser();
        Player.Run("click Unregister Device Button");
        var notice = Field<UnRegistration_Notice>(NoticePanel.Instance, "unRegistration_Notice");
        Assert.True(TestEngine.RunUntil(() => notice.gameObject.activeInHierarchy, 5));
        Player.Run("click Unregister Button");

        Assert.True(TestEngine.RunUntil(() => !Account.gameObject.activeInHierarchy, 10), "account info stayed open");
        Assert.False(Device.Registered);
        Assert.Equal("", Ats(ConfigManager.ATSValue.UserID));
        Assert.NotEqual("Success", Global.Instance.CheckRegistration);
        Assert.True(Field<GameObject>(Setting, "needProductRegiBtn").activeSelf);
    }

    [Fact]
    public void F_PeriodicProductChecksFollowTheServer()
    {
        // Settings open: registered elsewhere (the QR page on a phone), SettingPage's periodic check picks it up.
        Assert.True(Setting.gameObject.activeInHierarchy);
        Phone($"/bbs/product_reg.php?device_go=1&device={Device.ShortSerial}");
        Assert.True(TestEngine.RunUntil(() => Field<GameObject>(Setting, "accountInfoBtn").activeSelf, 8), "SettingPage did not follow");
        Assert.Equal("kiosk01", Ats(ConfigManager.ATSValue.UserID));

        // Removed on the server meanwhile: back on the home screen, CommandPostPage's check shows "not registered" again.
        lock (fx.Server.State.Gate) Device.User = null;
        Player.Run("click " + Field<GameObject>(Setting, "backBtn").name);
        Assert.True(TestEngine.RunUntil(() => Named("NotRegi Button").activeInHierarchy, 8), "CommandPostPage did not follow the removal");
        Assert.Equal("", Ats(ConfigManager.ATSValue.Registration));

        // Registered again from a phone while the home screen shows: its 5 s check hides the icon.
        Phone($"/bbs/product_reg.php?device_go=1&device={Device.ShortSerial}");
        Assert.True(TestEngine.RunUntil(() => !Named("NotRegi Button").activeInHierarchy, 8), "CommandPostPage did not follow the registration");
        Assert.Equal("Success", Global.Instance.CheckRegistration);
    }

    private string Phone(string pathAndQuery)
    {
        using (var phone = new HttpClient()) return phone.GetStringAsync(fx.Server.BaseAddress + pathAndQuery).Result;
    }

    // ---- helpers ----

    // The text of the QR code an Image shows (as a phone's camera reads it).
    private static string Qr(UnityEngine.UI.Image image)
    {
        var (w, h, lum) = Png(image.sprite.texture.EncodeToPNG());
        var source = new ZXing.RGBLuminanceSource(lum, w, h, ZXing.RGBLuminanceSource.BitmapFormat.Gray8);
        var result = new ZXing.QrCode.QRCodeReader().decode(new ZXing.BinaryBitmap(new ZXing.Common.HybridBinarizer(source)));
        Assert.NotNull(result);
        return result.Text;
    }

    // A PNG's size and grey levels (unfiltered scanlines, as QRCoder and the server write them).
    private static (int w, int h, byte[] lum) Png(byte[] png)
    {
        int w = 0, h = 0, depth = 0, type = 0;
        var palette = new List<byte>();
        var idat = new MemoryStream();
        for (int i = 8; i < png.Length;)
        {
            int len = (png[i] << 24) | (png[i + 1] << 16) | (png[i + 2] << 8) | png[i + 3];
            string kind = System.Text.Encoding.ASCII.GetString(png, i + 4, 4);
            int d = i + 8;
            if (kind == "IHDR")
            {
                w = (png[d] << 24) | (png[d + 1] << 16) | (png[d + 2] << 8) | png[d + 3];
                h = (png[d + 4] << 24) | (png[d + 5] << 16) | (png[d + 6] << 8) | png[d + 7];
                depth = png[d + 8];
                type = png[d + 9];
            }
            else if (kind == "PLTE") for (int p = 0; p < len; p += 3) palette.Add((byte)((png[d + p] + png[d + p + 1] + png[d + p + 2]) / 3));
            else if (kind == "IDAT") idat.Write(png, d, len);
            i = d + len + 4;
        }
        var raw = new MemoryStream();
        using (var z = new ZLibStream(new MemoryStream(idat.ToArray()), CompressionMode.Decompress)) z.CopyTo(raw);
        byte[] data = raw.ToArray();
        int channels = type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 1;
        int stride = (w * channels * depth + 7) / 8 + 1;
        var lum = new byte[w * h];
        for (int y = 0; y < h; y++)
        {
            Assert.Equal(0, data[y * stride]);
            for (int x = 0; x < w; x++)
            {
                int bit = x * channels * depth, at = y * stride + 1 + bit / 8;
                int v = depth == 8 ? data[at] : (data[at] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
                lum[y * w + x] = type == 3 ? palette[v] : depth == 8 ? (byte)v : (byte)(v * 255 / ((1 << depth) - 1));
            }
        }
        return (w, h, lum);
    }
}

// Server down: the same start takes the offline branch (no web check, the kept list, the offline notice).
public class ServerDownTests
{
    [Fact]
    public void ServerDownTakesTheOfflineBranch()
    {
        string old = Environment.GetEnvironmentVariable("UNITY_WEB_REDIRECT");
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + StubServer.FreePort());
        try
        {
            TestEngine.NewRun();
            TestEngine.SeedAts(ServerKiosk.Serial);
            SceneManager.LoadNow("Title");
            Assert.True(TestEngine.RunUntil(() => SceneManager.GetActiveScene().name == "CommandPost" && NoticePanel.Instance.gameObject.activeInHierarchy, 75),
                "stuck in " + SceneManager.GetActiveScene().name);
            Assert.False(Global.Instance.isInternet);
            Assert.False(TimeSyncManager.Instance.IsTimezoneDetected);
            Assert.Equal(NoticePanel.NoticeCase.Alarm, NoticePanel.Instance.noticeCase);
            var alarm = Field<Alarm_Notice>(NoticePanel.Instance, "alarm_Notice");
            Assert.Equal(Alarm_Notice.AlarmCode.OfflineRegiPromotion, Field<Alarm_Notice.AlarmCode>(alarm, "alarmCode"));
            Assert.Equal("", ConfigManager.Instance.ReturnAtsValue(ConfigManager.ATSValue.ShortSerial));
            Assert.NotEmpty(ContentsManager.Instance.DataManager.MergeContents);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", old);
            Engine.Init();
        }
    }
}
