using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using CallemexServer;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Components;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestEngine;

// Boots once to the home screen against the server stand-in (registered kiosk SGA0032N00099 = CX000001 of demo01,
// Korean), then each test runs one job of the home screen's online panels through the program's own classes and the
// player's click/key commands, in name order: the boot's attendance and notice popups come first.
public sealed class OnlineFixture : ServerFixture
{
    public OnlineFixture() : base("SGA0032N00099", state =>
    {
        // Three more paid contents the kiosk has not bought, for the coupon jobs.
        foreach (var (code, name) in new[] { ("game7101", "SWAT II"), ("game7102", "SWAT III"), ("game7103", "SWAT IV") })
        {
            state.Files[$"/callemex/download/zip/{code}/{code}_1.0.0.0.zip"] = ServerState.Zip(($"{code}/{code}.exe", "stand-in\n"), ($"{code}/version.txt", "1.0.0.0\n"));
            state.Contents.Add(new Content { Code = code, Ver = "1.0.0.0", Name = name, Kind = "paid", Item = "170000" + code.Substring(4), PriceKr = 11000, PriceEn = 9 });
        }
        // Seven notices in all (one out of date): the list has two pages.
        for (int i = 4; i <= 7; i++)
            state.Notices.Add(new Notice { Id = i, Type = "notice", Priority = i, SkipOption = "none", StartDate = "2024-0" + i + "-01", EndDate = "2024-12-31",
                Title = new Dictionary<string, string> { ["kr"] = "지난 공지 " + i }, Content = new Dictionary<string, string> { ["kr"] = "내용 " + i } });
    })
    { }

    public Device Kiosk => Server.State.ByPcb("SGA0032N00099");
    public User Owner => Server.State.UserById("demo01");
}

[TestCaseOrderer("ByName", "tests")]
public class OnlineTests : IClassFixture<OnlineFixture>
{
    private readonly OnlineFixture fx;

    public OnlineTests(OnlineFixture fx)
    {
        this.fx = fx;
        Assert.True(TestEngine.RunUntil(() => SceneManager.GetActiveScene().name == "CommandPost" && CommandPostPage.Instance != null, 60), "boot stuck");
    }

    private static void Run(string command) => Player.Run(command);

    private static T One<T>() where T : Component => Engine.Find<Component>(true).OfType<T>().First();

    private static bool Active<T>() where T : Component => Engine.Find<Component>(true).OfType<T>().Any(c => c.gameObject.activeInHierarchy);

    private static DailyCheckManager Daily => Field<DailyCheckManager>(CommandPostPage.Instance, "dailyCheckManager");

    private static ContentsDetails Detail => One<ContentsDetails>();

    // A new day as the home page's 120 s registration poll sees it (its date check runs with it).
    private static void NextDay()
    {
        var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
        typeof(CommandPostPage).GetField("_lastCheckedDate", flags).SetValue(CommandPostPage.Instance, "2000-01-01");
        typeof(CommandPostPage).GetField("regiCheckTimer", flags).SetValue(CommandPostPage.Instance, 119.9f);
    }

    private static bool Home => CommandPostPage.Instance.transform.parent.gameObject.activeSelf;

    private static string LongKey => Field<LocalizeStringEvent>(Detail, "longButtonTextEvent").StringReference.TableEntryReference.Key;

    private static string Visible(string objectName) =>
        Engine.Find<GameObject>(false).Where(g => g.name == objectName).Select(g => g.GetComponent<TMP_Text>()?.text).LastOrDefault();

    // Waits for the boot to end on the home screen (closing the software update list it may open), panels closed.
    private void ToHome()
    {
        Assert.True(TestEngine.RunUntil(() => Field<bool>(CommandPostPage.Instance, "_bootUpdateCompleted") && !Field<bool>(CommandPostPage.Instance, "_isBootUpdateChecking")
            && !Daily.gameObject.activeSelf && !ServerNoticePanel.Instance.gameObject.activeSelf, 30), "boot did not finish");
        var update = Field<ContentsUpdateDisplay>(CommandPostPage.Instance, "contentsUpdateDisplay");
        if (update.gameObject.activeSelf) update.gameObject.SetActive(false);
        if (NoticePanel.Instance.gameObject.activeSelf) NoticePanel.Instance.Hide();
        if (!Home) Run("click ContentsDetails/Back");
        Assert.True(TestEngine.RunUntil(() => Home, 5));
        // The message list takes the arcade keys until L or R closes it.
        if (Field<DataDisplay>(CommandPostPage.Instance, "dataDisplay").gameObject.activeSelf) Run("key RightArrow");
    }

    private PrefabsContent Card(string name) =>
        Engine.Find<PrefabsContent>(true).First(p => p.transform.parent.name == "Spawn All" && p.ReturnContentsInfo().contentName == name);

    // Opens a content's detail from the All tab (its card's "Info"), waiting for CommandPostCoroutineHelper to finish.
    private void OpenDetail(string name)
    {
        ToHome();
        Run("click AllContents");
        var card = Card(name);
        if (!card.gameObject.activeInHierarchy) Run("click Page Right");
        Assert.True(card.gameObject.activeInHierarchy, name + " not on the list");
        Run($"click {card.name}/Info");
        Assert.True(TestEngine.RunUntil(() => Detail.gameObject.activeSelf && !CommandPostCoroutineHelper.Instance.IsLoading, 20), "detail did not open");
        Assert.Equal(name.Replace("(MASTER)", "").Trim(), Field<TextMeshProUGUI>(Detail, "titleText").text);
    }

    private static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    [Fact]
    public void A1_AttendancePopupAtBootChecksIn()
    {
        Assert.True(TestEngine.RunUntil(() => Daily.gameObject.activeSelf, 60), "no attendance popup");
        Assert.True(TestEngine.RunUntil(() => Visible("Day 3") != null, 5));
        Assert.Null(Visible("Day 4"));
        Run("click Attend");
        Assert.True(TestEngine.RunUntil(() => Visible("krAttendanceComplete") == "출석 완료!", 5));
        Assert.Equal("4일차 출석", Visible("Day 4"));
        Assert.Equal(4, fx.Kiosk.Attendance);
        Assert.True(DailyCheckManager.HasCheckedToday());
        Assert.True(TestEngine.RunUntil(() => !Daily.gameObject.activeSelf, 6), "popup did not close");
    }

    [Fact]
    public void A2_ServerNoticePopupAtBootPagesShowsDetailAndSkipsToday()
    {
        Assert.True(TestEngine.RunUntil(() => Visible("pageText") == "1 / 2", 20), "no notice popup");
        Run("click rightArrowButton");
        Assert.Equal("2 / 2", Visible("pageText"));
        Run("click noticeImage");
        Assert.True(ServerNoticeDetail.Instance.gameObject.activeSelf);
        Assert.Equal("7일 출석 이벤트", Visible("titleText"));
        Assert.NotNull(Field<RawImage>(ServerNoticeDetail.Instance, "contentImage").texture);
        Run("click ServerNoticeDetail/backButton");
        Assert.False(ServerNoticeDetail.Instance.gameObject.activeSelf);
        Run("click skipToggle");
        Assert.Equal("[v]", Visible("checkImage"));
        Run("click closeButton");
        Assert.False(ServerNoticePanel.Instance.gameObject.activeSelf);
        Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), PlayerPrefs.GetString("server_notice_skip_all_today"));
        // Skipped for the rest of the day.
        var load = ServerNoticePanel.Instance.LoadAndShowNotices();
        while (load.MoveNext()) { }
        Assert.False(ServerNoticePanel.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void B_ContentListTabsPagingSortAndBookmark()
    {
        ToHome();
        Run("click AllContents");
        var all = Field<List<GameObject>>(CommandPostPage.Instance, "allContentsPrefabsList");
        Assert.Equal(12, all.Count); // 13 contents, the SLAVE one shown through its MASTER
        var names = all.Select(c => c.GetComponent<PrefabsContent>().ReturnContentsInfo().contentName).ToList();
        Assert.Equal(names.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), names);
        Assert.Equal(7, all.Count(c => c.activeInHierarchy));
        Assert.Equal("1", Visible("currentPageText"));
        Run("click Page Right");
        Assert.Equal(5, all.Count(c => c.activeInHierarchy));
        Assert.Equal("2", Visible("currentPageText"));
        Run("click NotInstall");
        var notInstalled = Field<List<GameObject>>(CommandPostPage.Instance, "notInstallContentsPrefabsList");
        Assert.All(notInstalled, c => Assert.True(c.GetComponent<PrefabsContent>().ReturnContentsInfo().needInstall));
        Assert.Contains(notInstalled, c => c.activeInHierarchy);
        Run("click Install");
        Assert.All(Field<List<GameObject>>(CommandPostPage.Instance, "installContentsPrefabsList"), c => Assert.False(c.GetComponent<PrefabsContent>().ReturnContentsInfo().needInstall));

        // Arcade M on the focused card toggles its bookmark; a bookmarked content sorts first.
        Run("click AllContents");
        Run("key DownArrow");
        var before = all.ToDictionary(c => c, c => c.GetComponent<PrefabsContent>().ReturnContentsInfo().bookMark);
        Run("key LeftControl");
        var changed = all.Where(c => c.GetComponent<PrefabsContent>().ReturnContentsInfo().bookMark != before[c]).ToList();
        Assert.Single(changed);
        var info = changed[0].GetComponent<PrefabsContent>().ReturnContentsInfo();
        Run("click NotInstall");
        Run("click AllContents");
        var first = Field<List<GameObject>>(CommandPostPage.Instance, "allContentsPrefabsList")[0].GetComponent<PrefabsContent>().ReturnContentsInfo();
        if (info.bookMark) Assert.Equal(info.contentCode, first.contentCode);
        Run("key LeftControl"); // back as it was (the focus follows the card)
    }

    [Fact]
    public void C_ContentDetailShowsItemButtonStateScrollAndYouTubeErrorPath()
    {
        OpenDetail("VIRTUAL SWAT");
        Assert.Equal("Install_Key", LongKey); // bought (seeded purchase), not installed
        Assert.Equal("설치하기", Visible("Text"));
        Assert.NotNull(Field<Image>(Detail, "pngImg").sprite); // the shop's icon
        Assert.Equal("CxSwatDemo1", Detail.youTubeVideoId);
        // No YouTube here: the manifest fetch fails and the detail says so in its log, nothing else changes.
        Assert.True(TestEngine.RunUntil(() => fx.Log.Contains("[YT] manifest fetch failed"), 35), "no YouTube error path");
        var scroll = Field<ScrollRect>(Detail, "contentsScrollRect");
        float top = scroll.verticalNormalizedPosition;
        Run("key DownArrow"); // arcade D scrolls the description
        Assert.NotEqual(top, scroll.verticalNormalizedPosition);
        Run("click ContentsDetails/Back");
        Assert.True(Home);
        Assert.False(Detail.gameObject.activeSelf);

        OpenDetail("SWAT II");
        Assert.Equal("Purchase_Key", LongKey);
        Run("click ContentsDetails/Back");
    }

    [Fact]
    public void D_PurchaseByQrWaitsOnTheBuyListThenBuys()
    {
        OpenDetail("TRAINING I(MASTER)");
        Assert.Equal("Purchase_Key", LongKey);
        Run("click Long Button");
        var buy = One<BuyContents_Notice>();
        Assert.True(TestEngine.RunUntil(() => buy.gameObject.activeInHierarchy && Field<Image>(buy, "qrImage").sprite != null, 10), "no purchase QR");
        // The buy list holds nothing for it yet: the notice stays, polling.
        int polls = fx.Server.State.Log.Count;
        TestEngine.RunUntil(() => false, 4);
        Assert.True(buy.gameObject.activeInHierarchy);
        Assert.True(buy.buyContentCheck);
        // The phone opens the QR's shop page: the purchase is recorded, the notice closes and the content is bought.
        using (var http = new HttpClient())
            Assert.Contains("bought", http.GetStringAsync($"{fx.Server.BaseAddress}/shop/qr_order.php?it_id=1700002000&device=CX000001").Result);
        Assert.True(TestEngine.RunUntil(() => !NoticePanel.Instance.gameObject.activeSelf, 8), "purchase not seen");
        Assert.Contains("1700002000", fx.Kiosk.Purchases);
        Assert.False(ContentsManager.Instance.contentsDetailSelect?.needBuy ?? true);
        Run("click ContentsDetails/Back");
    }

    [Fact]
    public void E_AttendanceNextDayAndSeventhDayCoupon()
    {
        ToHome();
        // The next day: the server's last check-in is yesterday (day 6), the kiosk's date check sees a new day.
        fx.Kiosk.Attendance = 6;
        fx.Kiosk.LastAttendance = "2000-01-01";
        PlayerPrefs.SetString("LastAttendanceDate", "2000-01-01");
        NextDay();
        Assert.True(TestEngine.RunUntil(() => Daily.gameObject.activeSelf, 15), "no popup the next day");
        Assert.True(TestEngine.RunUntil(() => Visible("Day 6") != null, 5));
        TestEngine.RunUntil(() => false, 2); // the registration poll that saw the new day also refreshes the coupons
        Run("key Return"); // arcade S on "Attend"
        Assert.True(TestEngine.RunUntil(() => Visible("krCouponIssued") == "7일 출석 쿠폰 발급!", 5), "no coupon on day 7");
        Assert.Equal(7, fx.Kiosk.Attendance);
        Assert.NotNull(fx.Kiosk.EventCoupon);
        Assert.True(Global.Instance.hasEventCoupon);
        Assert.Equal("Coupon", Visible("couponObject")); // the home screen's coupon icon
        Assert.True(TestEngine.RunUntil(() => !Daily.gameObject.activeSelf, 8));

        // "Do not view again today": the popup stays away for the day.
        fx.Kiosk.Attendance = 2;
        fx.Kiosk.LastAttendance = "2000-01-01";
        PlayerPrefs.DeleteKey("LastAttendanceDate");
        NextDay();
        Assert.True(TestEngine.RunUntil(() => Daily.gameObject.activeSelf, 15));
        Run("click Do not view again");
        Assert.True(TestEngine.RunUntil(() => !Daily.gameObject.activeSelf, 3));
        Assert.True(DailyCheckManager.IsDoNotViewToday());
        Assert.False(DailyCheckManager.ShouldShowPopup());
        Assert.Equal(2, fx.Kiosk.Attendance);
    }

    [Fact]
    public void F1_CouponRefusedByTheServerLeavesThePurchase()
    {
        fx.Owner.BetaCoupons = 1;
        OpenDetail("SWAT II");
        Run("click Long Button");
        Assert.True(TestEngine.RunUntil(() => One<Alarm_Notice>().gameObject.activeInHierarchy, 10), "no coupon question");
        Assert.Equal("Alarm_UseCoupon_key", Field<LocalizeStringEvent>(One<Alarm_Notice>(), "infoTextEvent").StringReference.TableEntryReference.Key);
        fx.Owner.BetaCoupons = 0; // spent elsewhere meanwhile
        Run("click Notice Ok Button");
        Assert.True(TestEngine.RunUntil(() => fx.Log.Contains("UseBetaCoupon result: empty"), 5));
        Assert.DoesNotContain("1700007101", fx.Kiosk.Purchases);
        Assert.Equal("Purchase_Key", LongKey);
        Run("click ContentsDetails/Back");
    }

    [Fact]
    public void F2_BetaCouponBuysTheContentAndTheIconFollows()
    {
        fx.Owner.BetaCoupons = 1;
        OpenDetail("SWAT II");
        Run("click Long Button");
        Assert.True(TestEngine.RunUntil(() => One<Alarm_Notice>().gameObject.activeInHierarchy, 10));
        Assert.Equal(1, Global.Instance.couponCount);
        Run("key Return"); // Ok
        Assert.True(TestEngine.RunUntil(() => fx.Kiosk.Purchases.Contains("1700007101"), 5), "beta coupon not used");
        Assert.True(TestEngine.RunUntil(() => LongKey != "Purchase_Key", 5));
        Assert.Equal(0, Global.Instance.couponCount);
        Assert.Equal(0, fx.Owner.BetaCoupons);
        Run("click ContentsDetails/Back");
    }

    [Fact]
    public void F3_EventCouponFromAttendanceBuysTheContent()
    {
        fx.Owner.BetaCoupons = 0;
        if (fx.Kiosk.EventCoupon == null) fx.Kiosk.EventCoupon = "EV-CX000001-TEST";
        fx.Kiosk.EventCouponUsed = false;
        OpenDetail("SWAT III");
        Run("click Long Button");
        Assert.True(TestEngine.RunUntil(() => One<Alarm_Notice>().gameObject.activeInHierarchy, 10));
        Assert.True(Global.Instance.hasEventCoupon);
        Run("click Notice Ok Button");
        Assert.True(TestEngine.RunUntil(() => fx.Kiosk.EventCouponUsed, 5), "event coupon not used");
        Assert.Contains("1700007102", fx.Kiosk.Purchases);
        Assert.True(TestEngine.RunUntil(() => !Global.Instance.hasEventCoupon, 3));
        Run("click ContentsDetails/Back");
    }

    [Fact]
    public void F4_ShopCouponBuysTheContent()
    {
        fx.Owner.ShopCoupons = 1;
        OpenDetail("SWAT IV");
        Run("click Long Button");
        Assert.True(TestEngine.RunUntil(() => One<Alarm_Notice>().gameObject.activeInHierarchy, 10));
        Run("click Notice Ok Button");
        Assert.True(TestEngine.RunUntil(() => fx.Kiosk.Purchases.Contains("1700007103"), 5), "shop coupon not used");
        Assert.Equal(0, fx.Owner.ShopCoupons);
        Run("click ContentsDetails/Back");
    }

    [Fact]
    public void G_NoticeListFailsQuietlyThenPagesAndOpensADetail()
    {
        ToHome();
        // The notice server cannot be reached: the list does not open.
        Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", "http://127.0.0.1:" + StubServer.FreePort());
        try
        {
            Run("click Alarm Button");
            TestEngine.RunUntil(() => false, 1.5);
            Assert.False(ServerNoticeCollection.Instance.gameObject.activeSelf);
        }
        finally
        {
            Environment.SetEnvironmentVariable("UNITY_WEB_REDIRECT", fx.Server.BaseAddress);
        }
        Run("click Alarm Button");
        Assert.True(TestEngine.RunUntil(() => ServerNoticeCollection.Instance.gameObject.activeSelf, 10), "no notice list");
        Assert.Equal("1", Visible("currentPageText"));
        Assert.Equal("2", Visible("totalPageText"));
        Assert.Equal(5, Engine.Find<NoticeListItem>(false).Count(i => i.gameObject.activeInHierarchy));
        Run("click rightArrowBtn");
        Assert.Equal("2", Visible("currentPageText"));
        var items = Engine.Find<NoticeListItem>(false).Where(i => i.gameObject.activeInHierarchy).ToList();
        Assert.Equal(2, items.Count);
        Run("click ServerNotice(Clone)");
        Assert.True(TestEngine.RunUntil(() => ServerNoticeDetail.Instance.gameObject.activeSelf, 10));
        Assert.Equal(items.Last().GetNoticeData().Title, Visible("titleText"));
        Run("click ServerNoticeDetail/backButton");
        Run("click ServerNoticeCollection/backButton");
        Assert.False(ServerNoticeCollection.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void H_MasterContentAsksMasterOrSlaveAndStartsTheChoice()
    {
        if (!fx.Kiosk.Purchases.Contains("1700002000")) fx.Kiosk.Purchases.Add("1700002000");
        OpenDetail("TRAINING I(MASTER)");
        if (LongKey == "Install_Key")
        {
            Run("click Long Button");
            Assert.True(TestEngine.RunUntil(() => LongKey == "Start_Key", 40), "master/slave not installed: " + LongKey);
        }
        Assert.Equal("Start_Key", LongKey);
        Run("click Long Button");
        var masterSlave = Field<MasterSlave>(CommandPostPage.Instance, "masterslave");
        Assert.True(masterSlave.gameObject.activeSelf, "no Master/Slave choice");
        Assert.Equal("TRAINING I", Field<TextMeshProUGUI>(masterSlave, "contentsName").text);
        Run("click Slave");
        Assert.False(masterSlave.gameObject.activeSelf);
        // The slave's program is started (a Windows .exe: here the installer logs that it cannot run it).
        Assert.True(TestEngine.RunUntil(() => fx.Log.Contains("game2000/game2000/game2000.exe"), 5), "slave not started");
        Assert.DoesNotContain("game2001/game2001/game2001.exe", fx.Log);
    }
}
