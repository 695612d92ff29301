/*
 * Before each test, starts a local coupon server on a free loopback port, with three codes written
 * to a temporary file. It then boots the game, points the redeem URL at that server and opens the
 * coupons page. Redeem types a code and polls until the request finishes, and the page label then
 * reports each outcome. Dispose stops the server and removes the file before the base class checks
 * that no game message threw.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

public class GameCouponTests : GameTest
{
    readonly string _codes = Path.GetTempFileName();
    readonly CouponServer.Server _server;
    readonly int _port = FreePort();

    public GameCouponTests()
    {
        File.WriteAllText(_codes, "GIFT remove-ads - 2\nTHANKS thanks\nOLD remove-ads 2020-01-01\n");
        _server = new CouponServer.Server(_port, _codes);
        _server.Start();
        Boot();
        main.config.Set("Coupons.RedeemUrl", "http://127.0.0.1:" + _port + "/redeem");
        Do("RedeemCoupon");
        Do("wait 0.5");
    }

    public override void Dispose()
    {
        _server.Stop();
        File.Delete(_codes);
        base.Dispose();
    }

    /// <summary>
    /// Types and redeems a code, then runs frames until the answer is back on the coupons page.
    /// </summary>
    string Redeem(string code)
    {
        Do("type " + code);
        Do("RedeemCoupon");
        // The server answers on its own thread, so frames alone may not see the reply. Sleeping 10
        // ms between polls, for up to 500 polls, gives it about five seconds.
        for (int i = 0; i < 500 && Do("").Contains("RedeemState"); i++)
        {
            Thread.Sleep(10);
        }
        Assert.Contains("state=CouponsPageState", Do(""));
        return main.couponsPageLabel.text;
    }

    [Fact]
    public void ACouponRemovesAdsOnce()
    {
        Assert.Equal("Ads removed, thank you!", Redeem("GIFT"));
        Assert.True(main.settings.Get<bool>("love", false));
        Assert.False(main.adManager.haveAds);
        Assert.Equal("This coupon was already redeemed", Redeem("GIFT"));
    }

    [Fact]
    public void CouponErrorsShowOnThePage()
    {
        Do("GetCoupon");
        Assert.Contains("[url] http://127.0.0.1:8787/", printed);
        Assert.Equal("Enter your coupon code", Redeem(""));
        Assert.Equal("Coupon redeemed", Redeem("THANKS"));
        Assert.Equal("This coupon code is not valid", Redeem("NOPE"));
        Assert.Equal("This coupon has expired", Redeem("OLD"));
        main.coupons.ConsumeAllCoupons();
        Assert.Equal("This coupon was already redeemed", Redeem("THANKS"));
        // With the server stopped, the request fails with the error text and the reward is not
        // granted.
        _server.Stop();
        Assert.Equal("Can't reach the coupon server, try again later", Redeem("GIFT"));
        Assert.False(main.settings.Get<bool>("love", false));
    }
}
