using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CallemexServer;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Info = ContentsDataManager.ContentsInfo;
using static TestEngine;

// Contents are downloaded, installed, updated, deleted and launched, and the software update installs the
// utilities, through the program's own classes against the server stand-in. Boots once to the home screen (registered
// kiosk SGA0032N00099 of demo01, Korean); the tests then run in name order on that one kiosk.
public sealed class ContentsFixture : ServerFixture
{
    public ContentsFixture() : base("SGA0032N00099") { }
}

[TestCaseOrderer("ByName", "tests")]
public class ContentsTests : IClassFixture<ContentsFixture>
{
    private readonly ContentsFixture fx;
    private static ContentsManager CM => ContentsManager.Instance;

    public ContentsTests(ContentsFixture fx)
    {
        this.fx = fx;
        Assert.True(TestEngine.RunUntil(() => SceneManager.GetActiveScene().name == "CommandPost" && CommandPostPage.Instance != null
            && Field<bool>(CommandPostPage.Instance, "_bootUpdateCompleted") || ServerNoticePanel.Instance != null && ServerNoticePanel.Instance.gameObject.activeSelf, 60), "boot stuck");
        // The boot's popups: the attendance, the server notices, then the software update list it opens.
        var daily = Field<DailyCheckManager>(CommandPostPage.Instance, "dailyCheckManager");
        if (daily.gameObject.activeSelf) daily.gameObject.SetActive(false);
        if (ServerNoticePanel.Instance.gameObject.activeSelf) ServerNoticePanel.Instance.Hide();
        Assert.True(TestEngine.RunUntil(() => Field<bool>(CommandPostPage.Instance, "_bootUpdateCompleted") && !Field<bool>(CommandPostPage.Instance, "_isBootUpdateChecking"), 30), "boot did not finish");
        if (Display.gameObject.activeSelf) Display.gameObject.SetActive(false);
        if (NoticePanel.Instance.gameObject.activeSelf) NoticePanel.Instance.Hide();
        Field<TabController>(CommandPostPage.Instance, "tabController").Show(0);
    }

    private static Info Content(string code) => CM.DataManager.MergeContents.First(c => c.contentCode == code);
    private static ContentsUpdateDisplay Display => Field<ContentsUpdateDisplay>(CommandPostPage.Instance, "contentsUpdateDisplay");
    private static bool Installed(string code) => CM.BinManager.LoadInstalledContents().Any(c => c.contentCode == code);
    private static string InstalledVersion(string code) => FileVersionInfo.GetVersionInfo(Path.Combine(PathManager.Instance.gamesPath, code, code, code + ".exe")).FileVersion;
    // The cards under a tab's spawn point ("All", "Install", "NotInstall").
    private static IEnumerable<Info> Cards(string tab) =>
        GameObject.Find("Spawn " + tab) is GameObject s ? s.GetComponentsInChildren<PrefabsContent>(true).Select(p => p.ReturnContentsInfo()) : Engine.Find<PrefabsContent>(true)
            .Where(p => p.transform.parent.name == "Spawn " + tab).Select(p => p.ReturnContentsInfo());

    private static bool Settled(string code) => !CM.IsPending(code) && !CM.IsDownloadingFor(code) && !CM.IsInstallingFor(code);

    // Download and install from the detail page: the Long Button starts ContentsManager.DownloadContent, the button shows
    // the progress, the installer unpacks into Games/{code}/{code}, package.bin gets the entry, the server the reports,
    // and the card moves to the Install tab; a new PackageBinManager (a restart) still finds it installed.
    [Fact]
    public void A_InstallFromTheDetailPage()
    {
        var aiming = Content("game100");
        Assert.True(aiming.needInstall);
        var texts = new List<string>();
        CM.ContentsDetailsEvent += texts.Add;
        try
        {
            var detail = Engine.Find<ContentsDetails>(true).First();
            Field<TabController>(CommandPostPage.Instance, "tabController").Show(1);
            detail.GetContentDetail(aiming);
            Assert.True(TestEngine.RunUntil(() => Field<GameObject>(detail, "longBtn").activeInHierarchy, 5));
            // The shop's item image (800x1200 here) is shown in the detail.
            Assert.True(TestEngine.RunUntil(() => Field<UnityEngine.UI.Image>(detail, "pngImg").sprite?.texture.height == 1200, 10), "no item image");
            Player.Run("click Long Button");
            Assert.True(TestEngine.RunUntil(() => !aiming.needInstall && Settled("game100"), 20), "not installed");
        }
        finally
        {
            CM.ContentsDetailsEvent -= texts.Add;
        }
        Assert.Contains("0 %", texts);
        Assert.Contains("START", texts);
        Assert.Equal("1.0.0.0", InstalledVersion("game100"));
        Assert.False(File.Exists(aiming.GetZipPath()));
        Assert.True(Installed("game100"));
        Assert.True(TestEngine.RunUntil(() => fx.Server.State.ByPcb("SGA0032N00099").Installed?.Contains("AIMING") == true, 5), "no install report");
        Assert.Contains(Cards("Install"), c => c.contentCode == "game100");
        Assert.Contains(new PackageBinManager().LoadInstalledContents(), c => c.contentCode == "game100" && c.contentVer == "1.0.0.0");
    }

    // A newer version on the server: the boot's check marks the content, UpdateNotice offers it, OK installs it.
    [Fact]
    public void B_UpdateOfferedAndInstalled()
    {
        var flip = Content("game14");
        CM.DownloadContent(flip);
        Assert.True(TestEngine.RunUntil(() => !flip.needInstall && Settled("game14"), 20), "not installed");
        TestEngine.RunUntil(() => false, 0.6); // ContentsManager drops a second install report of one content within 0.5 s
        lock (fx.Server.State.Gate)
        {
            fx.Server.State.ByCode("game14").Ver = "1.0.5.10";
            fx.Server.State.Files["/callemex/download/zip/game14/game14_1.0.5.10.zip"] = ServerState.Zip(("game14/game14.exe", ServerState.Exe("game14", "1.0.5.10", "FLIPFLOP 1.0.5.10")));
        }
        bool done = false;
        CM.StartCoroutine(Done(StartUpManager.Instance.RunOnlineUpdateCheck(SerialManager.Instance.serialKey, null), () => done = true));
        Assert.True(TestEngine.RunUntil(() => done, 20));
        flip = Content("game14");
        Assert.True(flip.needUpdate);
        Assert.Contains(CM.CheckInfoDownloadContents(), c => c.contentCode == "game14" && c.contentVer == "1.0.5.10");

        NoticePanel.Instance.gameObject.SetActive(true);
        NoticePanel.Instance.ChooseCase(NoticePanel.NoticeCase.UpdateNotice);
        NoticePanel.Instance.UpdateNoticeContentNameInput(flip);
        Assert.True(TestEngine.RunUntil(() => Engine.Find<GameObject>(false).Any(g => g.name == "Notice Ok Button"), 5));
        Player.Run("click Notice Ok Button");
        Assert.True(TestEngine.RunUntil(() => InstalledVersion("game14") == "1.0.5.10" && Settled("game14"), 20), "not updated");
        Assert.Contains(CM.BinManager.LoadInstalledContents(), c => c.contentCode == "game14" && c.contentVer == "1.0.5.10");
        // A restart reads the version from the installed exe again, whole.
        Assert.Contains(new PackageBinManager().LoadInstalledContents(), c => c.contentCode == "game14" && c.contentVer == "1.0.5.10");
    }

    private static System.Collections.IEnumerator Done(System.Collections.IEnumerator routine, Action then)
    {
        yield return routine;
        then();
    }

    // Master and slave are downloaded together; deleting the master removes both (files and package.bin), and the
    // cards go back to the NotInstall tab.
    [Fact]
    public void C_DeleteRemovesTheMasterAndItsSlave()
    {
        var master = Content("game2001");
        var slave = Content("game2000");
        Assert.True(master.isMaster);
        CM.DownloadMasterSlave(master, slave);
        Assert.True(TestEngine.RunUntil(() => !master.needInstall && !slave.needInstall && Settled("game2001") && Settled("game2000"), 30), "not installed");
        Assert.True(Installed("game2001") && Installed("game2000"));

        var deleted = new List<string>();
        void OnDeleted(Info i) => deleted.Add(i.contentCode);
        ContentEvents.DeleteCompleted += OnDeleted;
        try
        {
            CM.StartCoroutine(CM.DeleteContent(master));
            Assert.True(TestEngine.RunUntil(() => deleted.Count == 2, 10));
        }
        finally
        {
            ContentEvents.DeleteCompleted -= OnDeleted;
        }
        foreach (var code in new[] { "game2001", "game2000" })
        {
            Assert.False(Directory.Exists(Path.Combine(PathManager.Instance.gamesPath, code)));
            Assert.False(Installed(code));
            Assert.True(Content(code).needInstall);
        }
        Assert.DoesNotContain(Cards("Install"), c => c.contentCode == "game2001");
    }

    // Start: the board is let go, the play count goes up, and LaunchAfterDelay tries the .exe. This machine cannot run a
    // Windows program, so the installer reports LaunchFailed and the loading overlay ends, as the code does for a failure.
    [Fact]
    public void D_StartCountsThePlayAndEndsOnLaunchFailed()
    {
        var aiming = Content("game100");
        Assert.False(aiming.needInstall);
        int before = ContentHistory.GetCount("game100");
        CM.ContentsStart(aiming);
        Assert.True(TestEngine.RunUntil(() => CM.Installer.LaunchFailed, 5));
        Assert.Equal(before + 1, ContentHistory.GetCount("game100"));
        Assert.True(TestEngine.RunUntil(() => !Global.Instance.loading.gameObject.activeSelf, 5));
        Assert.Contains("can only run on Windows", fx.Log);
    }

    // Software update: the list shows the utilities the server has newer (Updater, FactoryReset) and the contents to
    // install; Select All takes the contents off, the Update Button installs the utilities with progress. Opened from
    // Settings (the boot opens the same list over the home panel); Back then returns home.
    [Fact]
    public void E_SoftwareUpdateInstallsTheUtilities()
    {
        Player.Run("click Setup Button");
        Player.Run("click Software Update Btn");
        Assert.True(TestEngine.RunUntil(() => Field<List<GameObject>>(Display, "listUpdate").Count > 0 && Display.transform.Find("Cancel").gameObject.activeInHierarchy, 20));
        var rows = Field<List<GameObject>>(Display, "listUpdate").Select(r => r.GetComponent<PrefabsContentsUpdate>()).ToList();
        Assert.Equal(new[] { "Updater (Required)", "FactoryReset (Required)" }, rows.Where(r => r.isUtility).Select(r => Field<TextMeshProUGUI>(r, "contentName").text));
        Assert.True(rows.Any(r => r.ReturnContentsInfo()?.contentCode == "game1"), string.Join(",", rows.Select(r => r.ReturnContentsInfo()?.contentCode + " " + r.GetDisplayName())));
        Assert.All(rows, r => Assert.True(r.isInstall));
        Player.Run("click Select All");
        Assert.All(rows, r => Assert.Equal(r.isUtility, r.isInstall));

        var page = Field<UpdatePage>(Display, "updatePage");
        var infos = new List<string>();
        Player.Run("click Update Button");
        Assert.True(TestEngine.RunUntil(() =>
        {
            if (page.gameObject.activeSelf) infos.Add(Field<TextMeshProUGUI>(page, "downloadInfo").text);
            return !Display.gameObject.activeSelf;
        }, 30), "update did not end");
        Assert.Contains(infos, t => t.Contains("(v1.0.0.0)")); // FactoryReset's download (the Updater's is replaced within its frame)
        Assert.Contains(UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.GetLocalizedString("UpdatePage", "Content_AllDone"), infos);
        Assert.Equal("1.0.1.0", FileVersionInfo.GetVersionInfo(Path.Combine(PathManager.Instance.folderUpdatePath, "Updater.exe")).FileVersion);
        Assert.True(TestEngine.RunUntil(() => File.Exists(Path.Combine(PathManager.Instance.folderFactoryReset, "FactoryReset.exe")), 5));
        Assert.Equal("1.0.1.0", UtilManager.Instance.getUtilInfo["Updater"]["Ver"].ToString());
        Assert.False(UtilManager.Instance.LastError);
        if (NoticePanel.Instance.gameObject.activeSelf) NoticePanel.Instance.Hide();
        Assert.True(TestEngine.RunUntil(() => !Engine.Find<Loading>(false).Any(), 10), "spinner still on");
        Player.Run("click Back Btn");
        Assert.True(CommandPostPage.Instance.gameObject.activeInHierarchy);
    }

    // The USB path: this machine shows no removable drive, so the list is built from the server; UpdatePage's PC install
    // from a drive's CALLEMEX_UPDATE_DEVPC_ folder copies each <code>_<ver>.zip into temp, installs it (package.bin marks it
    // usbInstalled) and leaves launcher.zip in temp for the Updater.
    [Fact]
    public void F_UsbInstallFromAFolderOfZips()
    {
        Assert.Null(Display.GetUsbRootPath());
        string usb = Path.Combine(Application.temporaryCachePath, "usb", "CALLEMEX_UPDATE_DEVPC_1");
        Directory.CreateDirectory(usb);
        File.WriteAllBytes(Path.Combine(usb, "game5_1.0.1.0.zip"), ServerState.Zip(("game5/game5.exe", ServerState.Exe("game5", "1.0.1.0", "CRIMINAL TARGET"))));
        File.WriteAllBytes(Path.Combine(usb, "launcher_3.0.1.zip"), ServerState.Zip(("launcher.exe", ServerState.Exe("launcher", "3.0.1", "launcher"))));
        var rows = new[] { ("game5", "CRIMINAL TARGET", "1.0.1.0"), ("launcher", "Launcher", "3.0.1") }.Select(r =>
        {
            var row = new GameObject("row").AddComponent<PrefabsContentsUpdate>();
            row.SetUsbContent(r.Item1, r.Item2, r.Item3);
            return row.gameObject;
        }).ToList();
        var page = Field<UpdatePage>(Display, "updatePage");
        Display.gameObject.SetActive(true);
        page.gameObject.SetActive(true);
        bool done = false;
        page.StartCoroutine(Done(page.StartUsbInstallPC(rows, Directory.GetFiles(usb).ToList()), () => done = true));
        Assert.True(TestEngine.RunUntil(() => done, 20));
        page.gameObject.SetActive(false);
        Display.gameObject.SetActive(false);
        Assert.False(page.UsbInstallError, page.UsbInstallErrorMessage);
        Assert.Equal("1.0.1.0", InstalledVersion("game5"));
        Assert.True(File.Exists(Path.Combine(PathManager.Instance.foldertemp, "launcher.zip")));
        Assert.Contains(CM.BinManager.GetEntries(), e => (string)e["package"] == "game5" && (bool?)e["usbInstalled"] == true);
        File.Delete(Path.Combine(PathManager.Instance.foldertemp, "launcher.zip"));
    }

    // Error paths of the download: a file the server does not have, and a file that is not a zip, end in the detail
    // page's ERROR after the retries, with nothing installed; an interrupted download resumes with a Range request.
    [Theory]
    [InlineData("missing")]
    [InlineData("broken")]
    public void G_DownloadErrorsEndInErrorWithoutInstall(string kind)
    {
        var d = CM.Downloader;
        (d.MaxResumeAttempts, d.BaseBackoffSeconds, d.MaxBackoffSeconds) = (2, 0.05f, 0.1f);
        var target = Content("game6");
        var info = new Info { contentCode = target.contentCode, contentName = target.contentName, contentVer = "9.9.9.9", needInstall = true };
        if (kind == "broken")
            lock (fx.Server.State.Gate) fx.Server.State.Files["/callemex/download/zip/game6/game6_9.9.9.9.zip"] = System.Text.Encoding.UTF8.GetBytes("<html>502 Bad Gateway</html>");
        var texts = new List<string>();
        CM.ContentsDetailsEvent += texts.Add;
        CM.contentsDetailSelect = info;
        try
        {
            CM.DownloadContent(info);
            Assert.True(TestEngine.RunUntil(() => texts.Any(t => t.StartsWith("ERROR")) && Settled("game6"), 20), "no error");
        }
        finally
        {
            CM.ContentsDetailsEvent -= texts.Add;
            (d.MaxResumeAttempts, d.BaseBackoffSeconds, d.MaxBackoffSeconds) = (10, 1f, 5f);
            if (NoticePanel.Instance.gameObject.activeSelf) NoticePanel.Instance.Hide();
        }
        Assert.False(Directory.Exists(Path.Combine(PathManager.Instance.gamesPath, "game6")));
        Assert.False(File.Exists(info.GetZipPath()));
        Assert.False(Installed("game6"));
    }

    // A whole file left in temp asks for a range past its end; the server's 416 starts that download again from the start.
    [Theory]
    [InlineData("game7", 2)]
    [InlineData("game4", 1)]
    public void H_InterruptedDownloadResumesWithRange(string code, int part)
    {
        var target = Content(code);
        byte[] zip = fx.Server.State.Files[$"/callemex/download/zip/{code}/{code}_{target.contentVer}.zip"];
        Directory.CreateDirectory(PathManager.Instance.foldertemp);
        File.WriteAllBytes(target.GetZipPath(), zip.Take(zip.Length / part).ToArray());
        CM.DownloadContent(target);
        Assert.True(TestEngine.RunUntil(() => !target.needInstall && Settled(code), 20), "not installed");
        Assert.Contains($"Resume from byte {zip.Length / part} for {code}", fx.Log);
        Assert.Equal(target.contentVer, InstalledVersion(code));
    }
}

// The Updater program (its own scene): launcher.zip in temp replaces the Launcher folder, a broken one puts the old
// launcher back; GameManager ends with the result.
public class UpdaterTests
{
    private static string Launcher => PathManager.Instance.launcherPath;

    private static void RunUpdater(byte[] launcherZip)
    {
        TestEngine.NewRun();
        string root = Application.persistentDataPath;
        Directory.CreateDirectory(Path.Combine(root, "Launcher", "launcher_Data"));
        File.WriteAllText(Path.Combine(root, "Launcher", "launcher.exe"), "old");
        File.WriteAllText(Path.Combine(root, "Launcher", "launcher_Data", "old.txt"), "old");
        Directory.CreateDirectory(Path.Combine(root, "temp"));
        File.WriteAllBytes(Path.Combine(root, "temp", "launcher.zip"), launcherZip);
        SceneManager.LoadNow("Updater");
        Assert.True(TestEngine.RunUntil(() => GameManager.instance != null && GameManager.instance.updaterState == GameManager.UpdaterState.END, 15));
        Assert.False(File.Exists(Path.Combine(root, "temp", "launcher.zip")));
    }

    [Fact]
    public void LauncherZipReplacesTheLauncherFolder()
    {
        RunUpdater(ServerState.Zip(("launcher.exe", "new"), ("launcher_Data/new.txt", "new")));
        Assert.False(GameManager.instance.isUpdateFailed);
        Assert.Equal("new", File.ReadAllText(Path.Combine(Launcher, "launcher.exe")));
        Assert.True(File.Exists(Path.Combine(Launcher, "launcher_Data", "new.txt")));
        Assert.False(File.Exists(Path.Combine(Launcher, "launcher_Data", "old.txt")));
        Assert.True(TestEngine.RunUntil(() => Engine.QuitRequested, 5), "the Updater did not end");
    }

    [Fact]
    public void BrokenLauncherZipRestoresTheBackup()
    {
        RunUpdater(System.Text.Encoding.UTF8.GetBytes("not a zip"));
        Assert.True(GameManager.instance.isUpdateFailed);
        Assert.Equal("old", File.ReadAllText(Path.Combine(Launcher, "launcher.exe")));
        Assert.True(File.Exists(Path.Combine(Launcher, "launcher_Data", "old.txt")));
    }
}
