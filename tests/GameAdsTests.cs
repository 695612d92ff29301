/*
 * Drives the ad manager directly: the constructor boots, then each test configures locations from
 * inline XML or uses the booted configuration. Each test checks which calls to Hit show an ad,
 * what is printed and which wait state follows. Impressions replays many hits with one frame
 * between them, so rules that depend on elapsed time see time pass. A location id not present in
 * the configuration simply returns false.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Fenvaria;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameAdsTests : GameTest
{
    public GameAdsTests()
    {
        Boot();
    }

    /// <summary>
    /// The hits, one frame apart, on which the location showed an ad.
    /// </summary>
    List<int> Impressions(string location, int hits)
    {
        // Hit numbers are 1-based, so a result of [5, 8] means the fifth and eighth calls showed
        // an ad.
        List<int> shown = new List<int>();
        for (int i = 1; i <= hits; i++)
        {
            if (main.adManager.Hit(location))
            {
                shown.Add(i);
            }
            // The 0.02 s step between hits is what the interval rule measures; without it every
            // hit would land at the same moment.
            Engine.Step(0.02f);
        }
        return shown;
    }

    [Fact]
    public void LocationsFollowSkipPeriodPhaseMaxIntervalAndProbability()
    {
        main.adManager.Configure(XElement.Parse(@"<admanager><config>
            <location id='skip' skip='2' period='3' max='2'><ad type='interstitial' /></location>
            <location id='phase' period='3' phase='1'><ad type='interstitial' /></location>
            <location id='interval' interval='10'><ad type='interstitial' /></location>
            <location id='never' probability='0'><ad type='interstitial' /></location>
            <location id='turns'><ad id='n' type='nag' period='2' /><ad id='i' type='interstitial' /></location>
        </config></admanager>"));
        // With skip 2, period 3 and max 2, the expected shows are hits 5 and 8, and no third show
        // comes at hit 11. With period 3 and phase 1, the shows move to hits 2, 5 and 8.
        Assert.Equal(new[] { 5, 8 }, Impressions("skip", 12));
        Assert.Equal(new[] { 2, 5, 8 }, Impressions("phase", 9));
        // With interval 10, no show happens right after boot. After ten simulated seconds the
        // first hit shows, and the next two, only 0.02 s later, do not.
        Assert.Empty(Impressions("interval", 1));
        Engine.Run(10f);
        Assert.Equal(new[] { 1 }, Impressions("interval", 3));
        Assert.Empty(Impressions("never", 5));
        Assert.False(main.adManager.Hit("missing"));

        // The first hit on 'turns' plays an interstitial, which is printed after one step and
        // leaves the manager idle again.
        Assert.True(main.adManager.Hit("turns"));
        Engine.Step(0.02f);
        Assert.Contains("[ad] an interstitial plays", printed);
        Assert.True(main.adManager.isIdle);

        // With no ad available, the hit still returns true but the manager waits for a load, and a
        // further hit returns false while it waits.
        AppodealAds.Unity.Api.Appodeal.available = false;
        Assert.True(main.adManager.Hit("turns"));
        Assert.True(main.adManager.isWaitingForAdToLoad);
        Assert.False(main.adManager.Hit("turns"));
    }

    [Fact]
    public void NagScreenShowsTheScreenTheAdNamesAndWaitsForItsButtons()
    {
        NagScreen second = Object.Instantiate(main.adManager.nagScreens[0]);
        main.adManager.nagScreens = new NagScreen[] { main.adManager.nagScreens[0], second };
        Button close = second.closeButton;
        close.onClick.AddListener(() => second.ButtonClicked(false));
        main.adManager.Configure(XElement.Parse("<admanager><config><location id='nag'><ad type='nag' nag='1' /></location></config></admanager>"));

        Assert.True(main.adManager.Hit("nag"));
        Engine.Run(2f);
        Assert.True(second.gameObject.activeSelf);
        Assert.False(main.adManager.nagScreens[0].gameObject.activeSelf);
        Assert.True(main.adManager.isShowingAd);
        Assert.True(second.actionButton.interactable);
        Assert.False(close.interactable);
        Engine.Run(1.5f);
        Assert.True(close.interactable);
        close.Click();
        Assert.False(second.gameObject.activeSelf);
        Assert.True(main.adManager.isIdle);
    }

    [Fact]
    public void AConfigChangeOfTheAdConfigurationIsApplied()
    {
        main.config.Set("admanager", XElement.Parse("<admanager><config><location id='new'><ad type='interstitial' /></location></config></admanager>"));
        Assert.True(main.adManager.Hit("new"));
    }

    [Fact]
    public void ACancelledRewardedVideoLeavesLaterAdsAlone()
    {
        Do("ShowRewardedVideo");
        Do("click PrePopupCancel");
        Assert.True(main.adManager.Hit("titlescreen"));
        Engine.Step(0.02f);
        Assert.False(main.rewardedVideoManager.failPopup.gameObject.activeSelf);
    }
}
