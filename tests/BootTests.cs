using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The boot as a person sees it: Title, Booting, the language choice, the warning, then the home screen.
public class BootTests
{
    private static string Scene => SceneManager.GetActiveScene().name;

    [Fact]
    public void FirstRunGoesFromTitleThroughLanguageAndWarningToTheHomeScreen()
    {
        TestEngine.NewRun();
        // A kiosk whose board serial key is already kept in ats.bin (language still to choose): TitlePage goes on without the board.
        TestEngine.WriteAts("SGA0032N2401150001", null);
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
