using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The boot as a person sees it: Title, Booting, the language choice, the warning, then the home screen.
public class BootTests
{
    private static string Scene => SceneManager.GetActiveScene().name;

    // A kiosk whose board serial key is already kept in ats.bin: TitlePage goes on without the board.
    private static void SeedSerialKey()
    {
        var aes = new GameObject("aes").AddComponent<LibAES256>();
        string json = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "..", "..", "..", "..", "src", "Assets", "Config", "ATSCheck.json"))
            .Replace("\"SerialNumber\": \"\"", "\"SerialNumber\": \"SGA0032N2401150001\"");
        aes.Write(Path.Combine(Application.persistentDataPath, "ATS", "ats.bin"), json);
        Object.DestroyImmediate(aes.gameObject);
    }

    [Fact]
    public void FirstRunGoesFromTitleThroughLanguageAndWarningToTheHomeScreen()
    {
        TestEngine.NewRun();
        SeedSerialKey();
        SceneManager.LoadNow("Title");
        Assert.True(TestEngine.RunUntil(() => Scene == "LanguageSelect", 90), "stuck in " + Scene);

        Player.Run("click KorText");
        Player.Run("click Next");
        Assert.True(TestEngine.RunUntil(() => Scene == "Warning", 10), "stuck in " + Scene);
        Assert.Equal("ko", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);

        Assert.True(TestEngine.RunUntil(() => { Player.Run("click Agree"); return Scene == "CommandPost"; }, 20), "stuck in " + Scene);
        Assert.False(WarningPage.ShouldShowWarning());
    }
}
