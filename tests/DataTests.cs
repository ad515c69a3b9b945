using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The AES files, the shipped Config resources, the server package lists, downloaded zips.
public class DataTests
{
    private static LibAES256 NewAes()
    {
        TestEngine.NewRun();
        return new GameObject("LibAES256").AddComponent<LibAES256>();
    }

    [Fact]
    public void LibAES256_WritesAFileAndReadsItBack()
    {
        NewAes();
        var json = new JObject { ["Language"] = "ko", ["UserID"] = "사용자", ["OfflineContent"] = new JArray("game1") };
        string path = Path.Combine(Application.persistentDataPath, "ATS", "ats.bin");

        LibAES256.Instance.Write(path, json.ToString());

        Assert.DoesNotContain("사용자", File.ReadAllText(path));
        Assert.True(JToken.DeepEquals(json, JObject.Parse(LibAES256.Instance.Read(path))));
    }

    public static IEnumerable<object[]> ConfigSources() =>
        Directory.GetFiles(Path.Combine(RepoRoot(), "src", "Assets", "Config"), "*.json")
            .Select(f => new object[] { Path.GetFileName(f) });

    // Every shipped Config resource (setting.json, ATSCheck.json, warning_*...) decrypts to its source JSON
    // (the trimming of trailing zero bytes must not cut the cipher text).
    [Theory]
    [MemberData(nameof(ConfigSources))]
    public void LoadResourceTextfile_EachResourceMatchesItsSource(string name)
    {
        NewAes();
        var source = JObject.Parse(File.ReadAllText(Path.Combine(RepoRoot(), "src", "Assets", "Config", name)));

        Assert.True(JToken.DeepEquals(source, JObject.Parse(Global.LoadResourceTextfile(name))));
    }

    [Fact]
    public void LoadResourceTextfile_MissingResourceIsNull()
    {
        NewAes();

        Assert.Null(Global.LoadResourceTextfile("nosuch.json"));
    }

    [Fact]
    public void ContentsDataManager_ParsesAServerPackageList()
    {
        var data = new ContentsDataManager();

        data.GetAllContents("{\"package\":[{\"name\":\"game1\",\"ver\":\"1.0.3.0\",\"fullname\":\"ZEROING\"}," +
                            "{\"name\":\"game4\",\"ver\":\"1.0.2.0\",\"fullname\":\"TARGET\"}]}");

        Assert.Equal(new[] { "game1", "game4" }, data.AllContents.Select(c => c.contentCode));
        Assert.Equal("1.0.3.0", data.AllContents[0].contentVer);
        Assert.Equal("ZEROING", data.AllContents[0].contentName);
    }

    // Which list a content comes from decides its type (the merger carries it into the catalogue).
    [Theory]
    [InlineData("default", ContentsDataManager.ContentType.free)]
    [InlineData("free", ContentsDataManager.ContentType.freeService)]
    [InlineData("buy", ContentsDataManager.ContentType.paid)]
    [InlineData("all", ContentsDataManager.ContentType.paid)]
    public void ContentsDataManager_ListDecidesTheType(string list, ContentsDataManager.ContentType type)
    {
        var data = new ContentsDataManager();
        var got = Parse(data, list, "{\"package\":[{\"name\":\"game1\",\"ver\":\"1.0\",\"fullname\":\"ZEROING\"}]}");

        Assert.Equal(type, got.Single().contentType);
    }

    // A broken answer leaves an empty list, not the previous one.
    [Theory]
    [InlineData("default", "<html>error</html>")]
    [InlineData("free", "{\"result\":\"fail\"}")]
    [InlineData("buy", "not json")]
    [InlineData("all", "")]
    public void ContentsDataManager_BrokenAnswerEmptiesTheList(string list, string answer)
    {
        var data = new ContentsDataManager();
        Parse(data, list, "{\"package\":[{\"name\":\"game1\",\"ver\":\"1.0\",\"fullname\":\"ZEROING\"}]}");

        Assert.Empty(Parse(data, list, answer));
    }

    private static List<ContentsDataManager.ContentsInfo> Parse(ContentsDataManager data, string list, string json)
    {
        switch (list)
        {
            case "default": data.GetDefaultContents(json); return data.DefaultContents;
            case "free": data.GetFreeContents(json); return data.FreeContents;
            case "buy": data.GetBuyContents(json); return data.BuyContents;
            default: data.GetAllContents(json); return data.AllContents;
        }
    }

    [Fact]
    public void ValidateDownloadedFile_AcceptsARealZip()
    {
        string zip = Path.Combine(TestEngine.NewRun(), "game1.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using var writer = new StreamWriter(archive.CreateEntry("game1/game1.exe").Open());
            writer.Write("MZ");
        }

        Assert.True(FileUtils.ValidateDownloadedFile(zip, out string reason), reason);
    }

    [Theory]
    [InlineData("missing", "not found")]
    [InlineData("empty", "empty")]
    [InlineData("garbage", "exception")]
    [InlineData("no entries", "no entries")]
    public void ValidateDownloadedFile_RejectsABadFile(string kind, string reasonPart)
    {
        string path = Path.Combine(TestEngine.NewRun(), "game1.zip");
        if (kind == "empty") File.WriteAllBytes(path, new byte[0]);
        if (kind == "garbage") File.WriteAllText(path, "<html>404 Not Found</html>");
        if (kind == "no entries") ZipFile.Open(path, ZipArchiveMode.Create).Dispose();

        Assert.False(FileUtils.ValidateDownloadedFile(path, out string reason));
        Assert.Contains(reasonPart, reason);
    }

    internal static string RepoRoot()
    {
        var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Program.sln"))) dir = dir.Parent;
        return dir.FullName;
    }
}
