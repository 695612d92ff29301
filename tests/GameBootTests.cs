/*
 * Checks the boot against a fresh PlayerPrefs file per test: stored config, the version upgrade,
 * the title page, and saved data that survives later boots. Reboot quits and boots again on the
 * same PlayerPrefs, so a test can observe a second or third start. Reboot returns the length of
 * the output so far, so assertions can look only at the newest boot's lines. Options, quit
 * confirmation, links and sign-in are driven with Do commands and checked through settings,
 * session values and printed lines.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// The boot to the title page, saved data across boots, options, quitting, links and sign-in.
/// </summary>
public class GameBootTests : GameTest
{
    /// <summary>
    /// Quits (saving the settings) and boots again on the same PlayerPrefs; returns what the new
    /// boot printed from here on.
    /// </summary>
    int Reboot()
    {
        // Quitting comes first because the new boot reads back whatever was saved here; without
        // it, changes made during the test would not reach the next boot.
        Application.Quit();
        // Taking the length before Boot makes printed.Substring(from) hold only what the new boot
        // printed.
        int from = printed.Length;
        Boot();
        return from;
    }

    [Fact]
    public void BootLoadsStoresUpgradesAppliesConfigAndShowsTheTitle()
    {
        Boot();
        Assert.Equal(1, main.config.Get<int>("MaxContinuesPerRun"));
        Assert.Equal(202, main.settings.Get<int>("app.version"));
        // On a first boot the stored version is 0, so the upgrade runs and stores 202.
        Assert.Contains("[u] Upgrading from version 0 to 202", printed);
        Assert.True(main.colorManager.changeDaily);
        Assert.Equal(250f, main.colorManager.changeDistance);
        Assert.True(main.adManager.haveAds);
        Assert.Contains("state=TitlePageState page=TitlePage", Program.Status(scene));
        Assert.True(main.titlePage.gameObject.activeSelf);

        // A config change after boot reaches the colour manager without a reboot.
        main.config.Set("ColorManager.offset", 2);
        Assert.Equal(2, main.colorManager.offset);
    }

    [Fact]
    public void SavedSettingsSurviveAndOnlyVersionsBelow200Upgrade()
    {
        Boot();
        // 201 is at or above 200, so the next boot leaves the version and the settings set here
        // untouched.
        main.settings.Set("app.version", 201);
        main.settings.Set("controlsFullscreen", true);
        main.settings.Set("highscore", 7);
        int from = Reboot();
        Assert.Contains("[u] App has not been updated", printed.Substring(from));
        Assert.Equal(201, main.settings.Get<int>("app.version"));
        Assert.True(main.settings.Get<bool>("controlsFullscreen"));
        Assert.Contains("highscore=7", Program.Status(scene));

        // 150 forces the upgrade: the version becomes 202, controlsFullscreen goes back to false,
        // and the highscore of 7 is kept.
        main.settings.Set("app.version", 150);
        from = Reboot();
        Assert.Contains("[u] Upgrading from version 150 to 202", printed.Substring(from));
        Assert.Equal(202, main.settings.Get<int>("app.version"));
        Assert.False(main.settings.Get<bool>("controlsFullscreen"));
        Assert.Equal(7, main.highscore);
    }

    [Fact]
    public void OwnedPremiumIsRestoredAndAGrantedOneKept()
    {
        // The store's inventory already holds premium when the game boots.
        OnePF.OpenIAB.owned.Add(new OnePF.Purchase { Sku = "premium" });
        Boot();
        Assert.True(main.settings.Get<bool>("love"));
        Assert.False(main.adManager.haveAds);

        // Clearing the store inventory shows that the second boot keeps premium from the saved
        // love setting alone.
        OnePF.OpenIAB.Reset();
        Reboot();
        Assert.True(main.settings.Get<bool>("love"));
        Assert.False(main.adManager.haveAds);
        Assert.Contains("premium=True", Program.Status(scene));
    }

    [Fact]
    public void OptionsToggleSettingsMuteEffectsAndPersist()
    {
        Boot();
        // Music is off on a fresh boot, so the listener volume starts at 0.
        Assert.Equal(0f, AudioListener.volume);
        Do("Options");
        // The wait lets the options page finish opening before its toggles are clicked.
        Assert.Contains("page=OptionsPage", Do("wait 0.3"));
        // hasRecReplay is set so the test can see ToggleRecReplay clear it.
        main.session.Set("hasRecReplay", true);
        foreach (string toggle in new[] { "ToggleMusic", "ToggleEffects", "ToggleControlsRighthanded", "ToggleRecReplay", "ToggleControlsFullscreen" })
        {
            Do(toggle);
        }
        string[] keys = { "music", "effects", "controlsRighthanded", "recReplay", "controlsFullscreen" };
        Assert.All(keys, key => Assert.True(main.settings.Get<bool>(key), key));
        Assert.False(main.session.Get<bool>("hasRecReplay"));
        Assert.Equal(1f, AudioListener.volume);
        Assert.Contains("page=TitlePage", Do("Back"));

        Reboot();
        Assert.All(keys, key => Assert.True(main.settings.Get<bool>(key), key));
        Do("Options");
        Do("wait 0.3");
        // Turning effects and music off again brings the volume back to 0.
        Do("ToggleEffects");
        Do("ToggleMusic");
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(main.settings.Get<bool>("music"));
    }

    [Fact]
    public void BackAsksToQuitCancelReturnsConfirmSavesAndQuits()
    {
        Boot();
        Assert.Contains("state=ConfirmQuitState", Do("press Escape"));
        Assert.True(main.quitLayer.gameObject.activeSelf);
        Assert.Contains("state=TitlePageState", Do("CancelQuit"));
        Assert.False(main.quitLayer.gameObject.activeSelf);
        Assert.False(Engine.quitRequested);

        // Back on the title page asks to quit again, just as Escape did.
        Do("Back");
        // Each test's PlayerPrefs file starts empty, so no settings key exists until ConfirmQuit
        // saves.
        Assert.False(PlayerPrefs.HasKey("settings"));
        Do("ConfirmQuit");
        Assert.True(PlayerPrefs.HasKey("settings"));
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void LinksOpenTheirUrls()
    {
        Boot();
        foreach (string link in new[] { "RateApp", "facebook", "twitter", "googleplus", "ShowSite" })
        {
            Do(link);
        }
        Assert.Contains("[url] market://details?id=", printed);
        // The trailing newline makes sure the printed URL ends right after the page name.
        Assert.Contains("[url] http://www.facebook.com/" + SocialNetworksUtils.facebookName + "\n", printed);
        Assert.Contains("[url] http://www.twitter.com/" + SocialNetworksUtils.twitterName + "\n", printed);
        Assert.Contains("[url] http://google.com/+", printed);
        // Split yields one more piece than there are matches, so 6 pieces means exactly five URLs
        // were opened, one per link.
        Assert.Equal(6, printed.Split("[url] ").Length);
        Assert.Contains("state=TitlePageState", Program.Status(scene));
    }

    [Fact]
    public void PlayGamesSignsInForItsScreensSignsOutAndIsRememberedAtStart()
    {
        Boot();
        main.UpdateHighscore(7);
        Assert.False(main.session.Get<bool>("gpgConnected"));
        // Opening the leaderboard signs in and shows the highscore of 7 set just above.
        Do("Leaderboard");
        Assert.True(main.session.Get<bool>("gpgConnected"));
        Assert.Contains("[leaderboards] YOUR_HIGHSCORE_LEADERBOARD_ID best 7", printed);

        Do("SignOutFromGooglePlayGames");
        Assert.False(main.session.Get<bool>("gpgConnected"));
        // While signed out, the achievement report is still made but returns false.
        main.achievementsManager.Trigger("run-1k");
        Assert.Contains("report progress achievementId YOUR_ACHIEVEMENT_ID_RUN_1000 progress 100 ok? False", printed);
        // After a sign-out, the next boot does not sign in by itself. Opening achievements signs
        // in again, and the boot after that signs in at start.
        int from = Reboot();
        Assert.DoesNotContain("[play games] signed in", printed.Substring(from));
        Do("Achievements");
        Assert.True(main.session.Get<bool>("gpgConnected"));
        Assert.Contains("[achievements] YOUR_ACHIEVEMENT_ID_RUN_1000 progress 100", printed);

        from = Reboot();
        Assert.Contains("[play games] signed in", printed.Substring(from));
        Assert.True(main.session.Get<bool>("gpgConnected"));
    }
}
