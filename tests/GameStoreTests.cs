/*
 * Drives the game through Boot and typed commands. RemoveAds must fail until OpenIAB is told the
 * next purchase succeeds; a successful purchase sets the "love" setting and turns ads off. After a
 * fresh boot, consuming "premium" clears both again.
 */
using OnePF;
using UnityEngine;
using Xunit;

public class GameStoreTests : GameTest
{
    [Fact]
    public void RemoveAdsIsRefusedUnlessPaidAndAConsumeTakesItBack()
    {
        Boot();
        Do("RemoveAds");
        // The purchase result is checked only after 0.1 s of engine time has run.
        Engine.Run(0.1f);
        Assert.Contains("[i] Purchase failed, sku: premium", printed);
        Assert.False(main.settings.Get<bool>("love", false));

        OpenIAB.nextPurchaseSucceeds = true;
        Do("RemoveAds");
        Engine.Run(0.1f);
        Assert.True(main.settings.Get<bool>("love", false));
        Assert.False(main.adManager.haveAds);

        // The next boot's inventory holds the purchase, which a consume takes back.
        Boot();
        Engine.Run(0.1f);
        Assert.True(main.iabManager.HasPurchase("premium"));
        main.iabManager.Consume("premium");
        Engine.Run(0.1f);
        Assert.False(main.settings.Get<bool>("love", false));
        Assert.True(main.adManager.haveAds);
    }
}
