using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Info = ContentsDataManager.ContentsInfo;

// The catalogue list merged from the server's all/default/free/buy lists and the installed contents.
public class ContentsMergerTests
{
    private const string All = "{\"package\":[" +
        "{\"name\":\"game1\",\"ver\":\"1.0.3.0\",\"fullname\":\"ZEROING\"}," +
        "{\"name\":\"game4\",\"ver\":\"1.0.2.0\",\"fullname\":\"TARGET\"}," +
        "{\"name\":\"game5\",\"ver\":\"1.0.1.0\",\"fullname\":\"CRIMINAL TARGET\"}," +
        "{\"name\":\"game2000\",\"ver\":\"1.2.0.0\",\"fullname\":\"TRAINING I(SLAVE)\"}," +
        "{\"name\":\"game2001\",\"ver\":\"1.2.0.0\",\"fullname\":\"TRAINING I(MASTER)\"}," +
        "{\"name\":\"game7000\",\"ver\":\"2.0.1.0\",\"fullname\":\"VIRTUAL SWAT\"}," +
        "{\"name\":\"game90000\",\"ver\":\"1.0.0.0\",\"fullname\":\"HIDDEN\"}]}";

    // The merger reads bookmarks from package.bin through ContentsManager, as on the CommandPost.
    private static ContentsManager NewManager()
    {
        TestEngine.NewRun();
        new GameObject("LibAES256").AddComponent<LibAES256>();
        new GameObject("PathManager").AddComponent<PathManager>();
        var manager = new GameObject("ContentsManager").AddComponent<ContentsManager>();
        manager.BinManager.Load();
        manager.DataManager.GetAllContents(All);
        return manager;
    }

    private static string Pkg(params string[] entries) =>
        "{\"package\":[" + string.Join(",", entries.Select(e =>
        {
            var p = e.Split('|');
            return $"{{\"name\":\"{p[0]}\",\"ver\":\"{p[1]}\",\"fullname\":\"{p[2]}\"}}";
        })) + "]}";

    // As PackageBinManager.LoadInstalledContents lists an installed content.
    private static Info Installed(string code, string ver, string name) =>
        new Info { contentCode = code, contentVer = ver, contentName = name, newContents = false, needInstall = false, needBuy = false };

    private static List<Info> Merge(ContentsManager m, List<Info> installed, bool removeSlave = false, bool addMissing = true) =>
        m.Merger.MergeOverlay(m.DataManager.AllContents, m.DataManager.DefaultContents, m.DataManager.FreeContents,
            m.DataManager.BuyContents, installed, removeSlave, addMissing);

    [Fact]
    public void MergeOverlay_BuildsTheCatalogue()
    {
        var m = NewManager();
        m.DataManager.GetDefaultContents(Pkg("game1|1.0.3.0|ZEROING"));
        m.DataManager.GetFreeContents(Pkg("game4|1.0.2.0|TARGET"));
        m.DataManager.GetBuyContents(Pkg("game2000|1.2.0.0|TRAINING I(SLAVE)", "game2001|1.2.0.0|TRAINING I(MASTER)"));

        var merged = Merge(m, new List<Info> { Installed("game1", "1.0.2.0", "ZEROING") });
        m.OnContentsMerged(merged);

        Assert.Equal(new[] { "CRIMINAL TARGET", "TARGET", "TRAINING I(MASTER)", "VIRTUAL SWAT", "ZEROING" },
            m.listCommandPostShow.Select(c => c.contentName).OrderBy(n => n, System.StringComparer.Ordinal));
        Assert.Contains(merged, c => c.contentName == "TRAINING I(SLAVE)");
        var zeroing = merged.Single(c => c.contentCode == "game1");
        Assert.True(zeroing.needUpdate);
        Assert.Equal("1.0.2.0", zeroing.installedVer);
        Assert.Equal(ContentsDataManager.ContentType.freeService, merged.Single(c => c.contentCode == "game4").contentType);
    }

    // Free (default/free service) and bought contents need no purchase; installed ones no install.
    [Theory]
    [InlineData("", false, true, true)]
    [InlineData("default", false, false, true)]
    [InlineData("free", false, false, true)]
    [InlineData("buy", false, false, true)]
    [InlineData("buy", true, false, false)]
    [InlineData("", true, false, false)]
    public void MergeOverlay_FlagsPurchaseAndInstall(string list, bool installed, bool needBuy, bool needInstall)
    {
        var m = NewManager();
        string game5 = Pkg("game5|1.0.1.0|CRIMINAL TARGET");
        if (list == "default") m.DataManager.GetDefaultContents(game5);
        if (list == "free") m.DataManager.GetFreeContents(game5);
        if (list == "buy") m.DataManager.GetBuyContents(game5);

        var info = Merge(m, installed ? new List<Info> { Installed("game5", "1.0.1.0", "CRIMINAL TARGET") } : null)
            .Single(c => c.contentCode == "game5");

        Assert.Equal(needBuy, info.needBuy);
        Assert.Equal(needInstall, info.needInstall);
    }

    // Versions compare number by number, not as text.
    [Theory]
    [InlineData("1.0.2.0", "1.0.3.0", true)]
    [InlineData("1.0.9.0", "1.0.10.0", true)]
    [InlineData("1.0.3.0", "1.0.3.0", false)]
    [InlineData("1.0.3", "1.0.3.0", false)]
    [InlineData("1.1.0.0", "1.0.3.0", false)]
    public void MergeOverlay_UpdateWhenServerIsNewer(string installedVer, string serverVer, bool needUpdate)
    {
        var m = NewManager();
        m.DataManager.GetAllContents(Pkg("game1|" + serverVer + "|ZEROING"));

        var info = Merge(m, new List<Info> { Installed("game1", installedVer, "ZEROING") }).Single();

        Assert.Equal(needUpdate, info.needUpdate);
        Assert.Equal(serverVer, info.contentVer);
    }

    // The default list may carry a newer version than the all list; the newer one is shown, under the all list's name.
    [Theory]
    [InlineData("1.1.0.0", "1.1.0.0")]
    [InlineData("1.0.0.0", "1.0.3.0")]
    public void MergeOverlay_KeepsTheNewerListedVersion(string defaultVer, string shownVer)
    {
        var m = NewManager();
        m.DataManager.GetDefaultContents(Pkg("game1|" + defaultVer + "|zeroing-old"));

        var info = Merge(m, null).Single(c => c.contentCode == "game1");

        Assert.Equal(shownVer, info.contentVer);
        Assert.Equal("ZEROING", info.contentName);
    }

    [Fact]
    public void MergeOverlay_RemoveSlaveHidesOnlySlavesWithAMaster()
    {
        var m = NewManager();
        m.DataManager.GetAllContents(Pkg("game2000|1|TRAINING I(SLAVE)", "game2001|1|TRAINING I(MASTER)", "game3000|1|TRAINING II(SLAVE)"));

        var names = Merge(m, null, removeSlave: true).Select(c => c.contentName);

        Assert.Equal(new[] { "TRAINING I(MASTER)", "TRAINING II(SLAVE)" }, names.OrderBy(n => n));
    }

    // Contents the server's all list lacks (offline or USB installs) are added only with addMissing.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MergeOverlay_AddMissingAddsUnlistedContents(bool addMissing)
    {
        var m = NewManager();
        m.DataManager.GetDefaultContents(Pkg("game8|1.0|NEW FREE"));

        var merged = Merge(m, new List<Info> { Installed("game9", "1.0", "USB GAME") }, addMissing: addMissing);

        Assert.Equal(addMissing, merged.Any(c => c.contentCode == "game8" && c.needInstall && !c.needBuy));
        Assert.Equal(addMissing, merged.Any(c => c.contentCode == "game9" && !c.needInstall && c.installedVer == "1.0"));
    }

    // Bookmarked first, then most played (a master counts its slave's plays too), then by name.
    [Fact]
    public void MergeOverlay_SortsBookmarksThenPlaysThenName()
    {
        var m = NewManager();
        m.ModifiedPackageBinInfo(new Info { contentCode = "game7000", contentName = "VIRTUAL SWAT", contentVer = "2.0.1.0", bookMark = true });
        ContentHistory.Record("game2000");
        ContentHistory.Record("game2000");
        ContentHistory.Record("game2001");
        ContentHistory.Record("game4");
        ContentHistory.Record("game4");

        var merged = Merge(m, null, removeSlave: true);

        Assert.Equal(new[] { "VIRTUAL SWAT", "TRAINING I(MASTER)", "TARGET", "CRIMINAL TARGET", "ZEROING" },
            merged.Select(c => c.contentName));
        Assert.Equal(3, merged[1].playCount);
    }
}
