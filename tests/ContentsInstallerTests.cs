using System.IO;
using System.IO.Compression;
using UnityEngine;
using Xunit;
using Info = ContentsDataManager.ContentsInfo;

// A downloaded foldertemp/{code}.zip is installed to gamesPath/{code}/{code}.
// Success is reported through ContentsManager.ApkDownloadComplete, which needs the booted program
// (Global); here the installer runs alone and the tests look at the files and at InstallFailed.
public class ContentsInstallerTests
{
    private string failReason;

    private ContentsInstaller NewInstaller()
    {
        TestEngine.NewRun();
        new GameObject("PathManager").AddComponent<PathManager>();
        Directory.CreateDirectory(PathManager.Instance.foldertemp);
        return new GameObject("Installer").AddComponent<ContentsInstaller>();
    }

    private static Info Game1 => new Info { contentCode = "game1", contentName = "ZEROING", contentVer = "1.0.3.0" };

    private static void WriteZip(string path, params string[] entries)
    {
        using var archive = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var entry in entries)
        {
            using var writer = new StreamWriter(archive.CreateEntry(entry).Open());
            writer.Write("content of " + entry);
        }
    }

    private void Install(ContentsInstaller installer, Info info)
    {
        void OnFailed(Info i, string reason) => failReason = reason ?? "";
        ContentEvents.InstallFailed += OnFailed;
        try
        {
            installer.Enqueue(info);
            Assert.True(TestEngine.RunUntil(() => !installer.IsInstallingFor(info.contentCode), 20));
        }
        finally
        {
            ContentEvents.InstallFailed -= OnFailed;
        }
    }

    [Fact]
    public void Install_PutsTheZipIntoTheInstallPath()
    {
        var installer = NewInstaller();
        string zip = Path.Combine(PathManager.Instance.foldertemp, "game1.zip");
        WriteZip(zip, "game1.exe", "game1_Data/level0");

        Install(installer, Game1);

        Assert.Null(failReason);
        string final = Path.Combine(PathManager.Instance.gamesPath, "game1", "game1");
        Assert.True(File.Exists(Path.Combine(final, "game1.exe")));
        Assert.True(File.Exists(Path.Combine(final, "game1_Data", "level0")));
        Assert.False(File.Exists(zip));
        Assert.Empty(Directory.GetFileSystemEntries(PathManager.Instance.foldertemp));
    }

    // The content folder is where {code}.exe is, else inside folders that only wrap one folder.
    [Theory]
    [InlineData("game1/game1.exe", "game1.exe")]
    [InlineData("Build/Win64/game1.exe", "game1.exe")]
    [InlineData("Build/Win64/data.txt", "data.txt")]
    public void Install_FindsTheContentFolderInTheZip(string entry, string expected)
    {
        var installer = NewInstaller();
        WriteZip(Game1.GetZipPath(), entry);

        Install(installer, Game1);

        Assert.Null(failReason);
        Assert.True(File.Exists(Path.Combine(Game1.GetFinalInstallPath(), expected)));
    }

    [Fact]
    public void Install_UpdateReplacesTheOldInstall()
    {
        var installer = NewInstaller();
        Directory.CreateDirectory(Game1.GetFinalInstallPath());
        File.WriteAllText(Path.Combine(Game1.GetFinalInstallPath(), "old.txt"), "old");
        WriteZip(Game1.GetZipPath(), "game1.exe");

        Install(installer, Game1);

        Assert.Null(failReason);
        Assert.False(File.Exists(Path.Combine(Game1.GetFinalInstallPath(), "old.txt")));
        Assert.True(File.Exists(Path.Combine(Game1.GetFinalInstallPath(), "game1.exe")));
        Assert.Equal(new[] { Game1.GetFinalInstallPath() }, Directory.GetDirectories(Game1.GetInstallRoot()));
    }

    // A broken or missing zip is reported as InstallFailed and leaves the installed version alone.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Install_BadZipReportsFailureAndKeepsTheOldInstall(bool zipPresent)
    {
        var installer = NewInstaller();
        Directory.CreateDirectory(Game1.GetFinalInstallPath());
        File.WriteAllText(Path.Combine(Game1.GetFinalInstallPath(), "game1.exe"), "old");
        if (zipPresent) File.WriteAllText(Game1.GetZipPath(), "<html>502 Bad Gateway</html>");

        Install(installer, Game1);

        Assert.False(string.IsNullOrEmpty(failReason));
        Assert.Equal("old", File.ReadAllText(Path.Combine(Game1.GetFinalInstallPath(), "game1.exe")));
        Assert.False(Directory.Exists(Game1.GetExtractRoot()));
    }
}
