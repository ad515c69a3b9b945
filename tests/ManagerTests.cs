using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;

// Settings kept in setting.bin, the launcher's folders, the string tables' load event.
public class ManagerTests
{
    // What Global's Awake sets up before ConfigManager reads the settings.
    private static void StartLauncher()
    {
        new GameObject("LibAES256").AddComponent<LibAES256>();
        new GameObject("PathManager").AddComponent<PathManager>();
        new GameObject("FolderManager").AddComponent<FolderManager>().FolderCheck();
        new GameObject("FileManager").AddComponent<FileManager>();
        new GameObject("SettingManager").AddComponent<SettingManager>();
    }

    [Fact]
    public void SettingManager_SavedSettingsComeBackAtTheNextStart()
    {
        TestEngine.NewRun();
        StartLauncher();
        // First start: ConfigManager hands over the shipped setting.json (no setting.bin yet).
        SettingManager.Instance.settingJObject = JObject.Parse(Global.LoadResourceTextfile("setting.json"));
        SettingManager.Instance.CoroutineInit();
        SettingManager.setting.bgmVolume = 70;
        SettingManager.setting.effectVolume = 10;
        SettingManager.setting.shotPointSize = 30;
        SettingManager.Instance.SaveConfigSetting(SettingManager.setting);

        Engine.Init();
        StartLauncher();
        // Next start: ConfigManager reads setting.bin and hands it over.
        SettingManager.Instance.settingJObject = JObject.Parse(ConfigManager.Read(PathManager.Instance.settingBinPath));
        SettingManager.Instance.CoroutineInit();

        Assert.Equal(70, SettingManager.setting.bgmVolume);
        Assert.Equal(10, SettingManager.setting.effectVolume);
        Assert.Equal(30, SettingManager.setting.shotPointSize);
        Assert.Equal(32, SettingManager.setting.nMoSize);
    }

    // An older or damaged setting.bin falls back to the defaults value by value.
    [Theory]
    [InlineData("{\"type\":1}", 30)]
    [InlineData("{\"bgmVolume\":null}", 30)]
    [InlineData("{\"bgmVolume\":\"loud\"}", 30)]
    public void SettingManager_MissingOrBadValuesGetDefaults(string json, int bgm)
    {
        TestEngine.NewRun();
        StartLauncher();
        SettingManager.Instance.settingJObject = JObject.Parse(json);

        SettingManager.Instance.CoroutineInit();

        Assert.Equal(bgm, SettingManager.setting.bgmVolume);
        Assert.Equal(50, SettingManager.setting.shotPointSize);
    }

    [Fact]
    public void SettingManager_SaveBeforeSettingsAreLoadedWritesNothing()
    {
        TestEngine.NewRun();
        StartLauncher();

        SettingManager.Instance.SaveConfigSetting(new SettingManager.Setting { bgmVolume = 70 });

        Assert.Equal(70, SettingManager.setting.bgmVolume);
        Assert.False(File.Exists(PathManager.Instance.settingBinPath));
    }

    [Fact]
    public void PathManager_FoldersAreMadeUnderTheDataFolder()
    {
        TestEngine.NewRun();
        string root = Application.persistentDataPath;

        StartLauncher();

        var p = PathManager.Instance;
        foreach (var folder in new[] { p.folderOutput, p.foldertemp, p.folderIcon, p.gamesPath, p.folderUpdatePath,
                                       p.folderFactoryReset, p.sensorDllPath, p.atsFolderPath })
        {
            Assert.StartsWith(root, folder);
            Assert.True(Directory.Exists(folder), folder);
        }
        Assert.Equal(p.atsFolderPath, Path.GetDirectoryName(p.settingBinPath));
    }

    // ConfigManager picks the warning file as "{warningFilePath}/{type}"; picking again must not nest.
    [Fact]
    public void PathManager_WarningFileIsPickedInTheAtsFolder()
    {
        TestEngine.NewRun();
        StartLauncher();
        var p = PathManager.Instance;

        p.warningFilePath = $"{p.warningFilePath}/warning_32";
        p.warningFilePath = $"{p.warningFilePath}/warning_50";
        FileManager.Instance.SaveLocalWindowsList(FileManager.BinCheck.Warning, "{\"x\":1}");

        Assert.Equal(Path.Combine(p.atsFolderPath, "warning_50"), Path.GetFullPath(p.warningFilePath));
        Assert.Equal("{\"x\":1}", ConfigManager.Read(p.warningFilePath));
    }

    // Handlers wait for the tables: one added before the manager is up, and ConfigManager.SetLanguage's added after.
    [Fact]
    public void LocalizationManager_LoadCompleteReachesHandlersAddedBeforeAndAfterInit()
    {
        TestEngine.NewRun();
        var go = new GameObject("LocalizationManager");
        go.SetActive(false);
        var localization = go.AddComponent<LocalizationManager>();
        int before = 0;
        localization.LoadCompleteEvent += () => before++;
        go.SetActive(true);
        Assert.True(TestEngine.RunUntil(() => localization.IsLocalizationInitialized, 5));

        new GameObject("ConfigManager").AddComponent<ConfigManager>().SetLanguage("zh-Hant");
        bool changed = TestEngine.RunUntil(() => LocalizationSettings.SelectedLocale.Identifier.Code == "zh-Hant", 5);
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en");

        Assert.True(changed);
        Assert.Equal(1, before);
    }

    // A failing handler does not keep the others from running.
    [Fact]
    public void LocalizationManager_HandlerRunsAfterAFailingOne()
    {
        TestEngine.NewRun();
        var localization = new GameObject("LocalizationManager").AddComponent<LocalizationManager>();
        int runs = 0;
        localization.LoadCompleteEvent += () => throw new InvalidOperationException("page not ready");
        localization.LoadCompleteEvent += () => runs++;

        Assert.True(TestEngine.RunUntil(() => runs == 1, 5));
    }
}
