/*
 * Plays short runs on a one-entry track and walks the game's states around them by sending Do
 * commands. Each test checks the status string, the layers, the time scale, the highscore and the
 * credits. PlayStraight and FallOff give every test the same start and end of a run: land on the
 * track, then turn off it and fall to the game over page.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Around a run: pause, game over, play again through the nag, continue with a credit and the
/// rewarded video.
/// </summary>
public class GameFlowTests : GameTest
{
    void PlayStraight()
    {
        // The macro is set before Play, so the run starts on a track built from entry 0 alone.
        main.track.SetMacro(new int[] { 0 });
        Do("Play");
        // 1.6 s is long enough for the player to land, which the next assert checks.
        Do("wait 1.6");
        Assert.True(main.player.onGround);
    }

    /// <summary>
    /// Turns off the straight track and falls to the game over page.
    /// </summary>
    void FallOff()
    {
        Do("press A");
        // The 3 s wait covers the fall and the switch to the game over page.
        Assert.Contains("state=GameoverState page=GameoverPage", Do("wait 3"));
    }

    Vector3 Position { get { return main.player.transform.position; } }

    [Fact]
    public void BackPausesResumeAndBackUnpauseAbortReturnsToTheTitle()
    {
        Boot();
        PlayStraight();
        Do("press Escape");
        Assert.True(main.pauseLayer.gameObject.activeSelf);
        // Pausing stops time entirely, so half a second of waiting leaves the player where it was.
        Assert.Equal(0f, Time.timeScale);
        Vector3 paused = Position;
        Do("wait 0.5");
        Assert.Equal(paused, Position);

        Do("Resume");
        Assert.False(main.pauseLayer.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Do("wait 0.2");
        Assert.NotEqual(paused, Position);
        // Back pauses, and a second Back resumes, just as Resume does.
        Do("Back");
        Assert.Equal(0f, Time.timeScale);
        Do("Back");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(main.pauseLayer.gameObject.activeSelf);

        // This turn scores one point, which is the score=1 shown on the title after the abort; an
        // aborted run leaves the highscore at 0.
        Do("press A");
        Do("Back");
        Assert.Contains("state=TitlePageState page=TitlePage", Do("Abort"));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(main.pauseLayer.gameObject.activeSelf);
        Assert.False(main.player.gameObject.activeSelf);
        Assert.Contains("state=TitlePageState page=TitlePage score=1", Do("wait 1"));
        Assert.Equal(0, main.highscore);

        // After an abort, Play still starts a fresh run that reaches PlayState.
        PlayStraight();
        Do("Back");
        Do("Abort");
        PlayStraight();
        Assert.Contains("state=PlayState", Do("wait 0.5"));
    }

    [Fact]
    public void GameoverKeepsTheBestAndReportsItThenBackToTheTitle()
    {
        Boot();
        // Signing in first makes the score report succeed (ok? True).
        Do("Leaderboard");
        PlayStraight();
        // A score of 5 plus the turn that falls off gives the best of 6.
        main.player.score = 5;
        Do("wait 0.3");
        FallOff();
        int meters = Mathf.RoundToInt(main.player.meters);
        Assert.Equal(6, main.highscore);
        Assert.Equal(meters, main.longestrun);
        Assert.Contains("report score leaderboardId YOUR_HIGHSCORE_LEADERBOARD_ID score 6 ok? True", printed);
        Assert.Contains("state=TitlePageState page=TitlePage", Do("Back"));

        // The second run scores only its fall-off turn and is shorter, so the best stays 6 and is
        // reported again.
        int from = printed.Length;
        PlayStraight();
        FallOff();
        Assert.Equal(1, main.player.score);
        Assert.True(main.player.meters < meters);
        Assert.Equal(6, main.highscore);
        Assert.Equal(meters, main.longestrun);
        Assert.Contains("score 6 ok? True", printed.Substring(from));
    }

    [Fact]
    public void PlayAgainWaitsForTheNagScreenUntilItIsClosed()
    {
        Boot();
        PlayStraight();
        FallOff();
        Assert.Contains("state=WaitForAdUnitToClose", Do("PlayAgain"));
        Assert.True(main.adManager.nagScreens[0].gameObject.activeSelf);
        // The nag buttons cannot be clicked at first: NagAction becomes interactable after about a
        // second, and NagClose only after two more.
        Assert.Equal("no button NagAction to click", Do("click NagAction"));
        Assert.Contains("state=WaitForAdUnitToClose", Do("wait 1.1"));
        Assert.True(scene.FindButton("NagAction").interactable);
        Assert.Equal("no button NagClose to click", Do("click NagClose"));
        Assert.Contains("state=WaitForAdUnitToClose", Do("wait 2"));
        Assert.Contains("state=PlayState page=GameplayPage", Do("click NagClose"));
        Assert.False(main.adManager.nagScreens[0].gameObject.activeSelf);
        // The new run starts at score 0 and lands.
        Assert.Contains("score=0", Do("wait 1.6"));
        Assert.True(main.player.onGround);
    }

    [Fact]
    public void ContinueTakesACreditCountsDownAndRespawnsAboveTheSafePoint()
    {
        Boot();
        PlayStraight();
        Do("wait 0.4");
        FallOff();
        // With no credits, continuing does nothing and the game stays over.
        Assert.Contains("state=GameoverState", Do("ContinuePlaying"));

        main.GiveCredits(1);
        // The safe point is read before continuing, so the respawn can be compared with it.
        Player.SafePosition safe = main.player.GetSafePosition();
        Do("ContinuePlaying");
        Assert.Contains("state=ContinueRunState", Do("wait 0.3"));
        Assert.Equal(0, main.credits);
        Assert.NotNull(GameObject.FindWithTag("ContinueMarker"));
        // The player stays hidden through the countdown and reappears after about three seconds in
        // total.
        Assert.Contains("state=ContinueRunState", Do("wait 2.5"));
        Assert.False(main.player.gameObject.activeSelf);
        Assert.Contains("state=PlayState", Do("wait 0.5"));
        Assert.True(main.player.gameObject.activeSelf);
        // The player respawns more than 30 units above the safe point, at its x and z and facing
        // its direction. It is invulnerable for the landing.
        Assert.True(Position.y > safe.position.y + 30f);
        Assert.Equal(safe.position.x, Position.x, 0);
        Assert.Equal(safe.position.z, Position.z, 0);
        Assert.Equal(safe.direction, main.player.direction);
        Assert.True(main.player.isInvulnerable);

        // The score of 1 is the turn from the earlier fall, kept across the continue.
        Assert.Contains("score=1", Do("wait 1.5"));
        Assert.True(main.player.onGround);

        // A second continue in the same run is refused and the credit stays, matching the
        // MaxContinuesPerRun of 1 from the boot config.
        main.GiveCredits(1);
        FallOff();
        Do("ContinuePlaying");
        Assert.Contains("state=GameoverState", Do("wait 0.3"));
        Assert.Equal(1, main.credits);
    }

    [Fact]
    public void RewardedVideoOffersPlaysAndPaysCredits()
    {
        Boot();
        Do("ShowRewardedVideo");
        Assert.True(main.rewardedVideoManager.prePopup.gameObject.activeSelf);
        // A watched video pays 3 credits; with love set, the same video pays 6.
        Assert.Contains("credits=3", Do("click PrePopupOk"));
        Assert.Contains("[ad] a rewarded video plays", printed);
        Assert.True(main.rewardedVideoManager.postPopup.gameObject.activeSelf);
        Do("click PostPopupOk");
        Assert.False(main.rewardedVideoLayer.gameObject.activeSelf);
        Assert.Equal(3, main.credits);

        main.settings.Set("love", true);
        Do("ShowRewardedVideo");
        Assert.Contains("credits=6", Do("click PrePopupOk"));
    }

    [Fact]
    public void RewardedVideoCancelledOrMissingPaysNothing()
    {
        Boot();
        Do("ShowRewardedVideo");
        Do("click PrePopupCancel");
        Assert.False(main.rewardedVideoLayer.gameObject.activeSelf);
        Assert.False(main.rewardedVideoManager.running);

        // With no video available, the fail popup replaces the offer, and nothing plays or pays.
        AppodealAds.Unity.Api.Appodeal.available = false;
        Do("ShowRewardedVideo");
        Assert.True(main.rewardedVideoManager.failPopup.gameObject.activeSelf);
        Assert.False(main.rewardedVideoManager.prePopup.gameObject.activeSelf);
        Do("click FailPopupOk");
        Assert.False(main.rewardedVideoLayer.gameObject.activeSelf);
        Assert.Equal(0, main.credits);
        Assert.DoesNotContain("[ad] a rewarded video plays", printed);
    }
}
