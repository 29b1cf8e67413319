/*
 * Purchase tests buy the 60-coin bundle on Android through the OneSDK payment and on iPhone
 * through Unity IAP, and a static flag makes each paid or unpaid. server.MarkPaid decides whether
 * the server confirms order ORD-1. An order paid in the store but not confirmed is kept under the
 * LostOrder pref and offered for retry on the next buy. The account starts at 120 coins, so a
 * credited bundle brings it to 180.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests : GameTest
{
    private const string Alert = "UI/Alert/messageText: ";
    /// <summary>
    /// This collects every logged message; each test has its own instance, so the list starts
    /// empty.
    /// </summary>
    private readonly List<string> logs = new List<string>();

    public PurchaseTests()
    {
        // This runs after the GameTest constructor, so the callback is registered on the reset
        // engine.
        Application.RegisterLogCallback((message, stack, type) => logs.Add(message));
    }

    private static bool BgmPlaying
    {
        // This reads the private bgm field; the music is expected to play again after the payment
        // alert.
        get { return ((AudioSource)Host.Get(SoundManager.Instance, "bgm")).isPlaying; }
    }

    [Fact]
    public void AndroidUnpaidBuyShowsTheSdkAnswer()
    {
        Start();
        string screen = Do("buy coin_60");

        // ORD-1 is the first order number the server gives, and the SDK log shows a price of 6 for
        // the bundle.
        Assert.Contains(Alert + "Order ORD-1 was not paid(1)\n", screen);
        Assert.DoesNotContain("Loading", screen);
        Assert.Contains("OneSDKManager.Pay: 6 for 60 coins", logs);
        Assert.True(BgmPlaying);
        Assert.Equal("", PlayerPrefs.GetString("LostOrder"));
        Assert.Equal(120, ServerNetworkManager.Instance.Coin);
    }

    [Fact]
    public void IosUnpaidBuyShowsTheDeclinedReason()
    {
        Start(RuntimePlatform.IPhonePlayer);
        Assert.True(PurchaseManager.Instance.IsInited);
        string screen = Do("buy coin_60");

        // Unpaid purchases on this side are declined with PaymentDeclined, and nothing is
        // confirmed with the store.
        Assert.Contains(Alert + "Purchase of coin_60 failed: PaymentDeclined\n", screen);
        Assert.DoesNotContain("Loading", screen);
        Assert.Empty(UnityPurchasing.confirmed);
        Assert.Equal("", PlayerPrefs.GetString("LostOrder"));
        Assert.Equal(120, ServerNetworkManager.Instance.Coin);
    }

    [Fact]
    public void AndroidPaidBuyCreditsTheBundleOnce()
    {
        OneSDKManager.paid = true;
        AssertCredited(RuntimePlatform.Android);
    }

    [Fact]
    public void IosPaidBuyCreditsTheBundleOnceAndConfirms()
    {
        UnityPurchasing.paid = true;
        AssertCredited(RuntimePlatform.IPhonePlayer);
        Assert.Equal("coin_60", Assert.Single(UnityPurchasing.confirmed).definition.id);
    }

    private void AssertCredited(RuntimePlatform platform)
    {
        Start(platform);
        // The order is marked paid before the buy, so the server confirms it at once and adds 60
        // to 120.
        server.MarkPaid("ORD-1");
        string screen = Do("buy coin_60");

        Assert.Contains(Alert + "You got 60 coins!\n", screen);
        Assert.Contains("Main View/coinText: 180\n", screen);
        Assert.Equal(180, (int)server.State["coins"]);
        Assert.Equal("", PlayerPrefs.GetString("LostOrder"));
    }

    [Fact]
    public void AndroidRetriedLostOrderIsCredited()
    {
        OneSDKManager.paid = true;
        Assert.Contains(Alert + "The previous purchase was confirmed.\n", RetryLostOrder(RuntimePlatform.Android, true));
        Assert.Equal(180, (int)server.State["coins"]);
        Assert.Equal("", PlayerPrefs.GetString("LostOrder"));
    }

    [Fact]
    public void IosRetriedLostOrderIsCreditedAndShown()
    {
        UnityPurchasing.paid = true;
        string screen = RetryLostOrder(RuntimePlatform.IPhonePlayer, true);

        Assert.Contains(Alert + "The previous purchase was confirmed.\n", screen);
        Assert.Contains("Main View/coinText: 180\n", screen);
        Assert.Single(UnityPurchasing.confirmed);
        Assert.Equal("", PlayerPrefs.GetString("LostOrder"));
    }

    [Fact]
    public void AndroidFailedRetryDropsTheLostOrderOnOk()
    {
        OneSDKManager.paid = true;
        AssertRetryFails(RuntimePlatform.Android);
    }

    [Fact]
    public void IosFailedRetryDropsTheLostOrderOnOk()
    {
        UnityPurchasing.paid = true;
        AssertRetryFails(RuntimePlatform.IPhonePlayer);
    }

    private void AssertRetryFails(RuntimePlatform platform)
    {
        Assert.Contains(Alert + "Order ORD-1 could not be confirmed. | payment not confirmed\n", RetryLostOrder(platform, false));
        // After a failed retry the lost order is kept until OK is pressed, and no coins are added.
        Assert.NotEqual("", PlayerPrefs.GetString("LostOrder"));
        Do("ok");
        Assert.Equal("", PlayerPrefs.GetString("LostOrder"));
        Assert.Equal(120, (int)server.State["coins"]);
    }

    private string RetryLostOrder(RuntimePlatform platform, bool markPaid)
    {
        Start(platform);
        Assert.Contains(Alert + "The purchase could not be confirmed. | payment not confirmed\n", Do("buy coin_60"));
        // The order is paid in the store but not confirmed by the server, so it is saved under
        // LostOrder, and the next buy offers to retry it instead of starting a new order. markPaid
        // decides whether that retry succeeds.
        Assert.Contains("\"ORD-1\"", PlayerPrefs.GetString("LostOrder"));
        Do("ok");
        Assert.Contains(Alert + "A previous purchase was not confirmed. Try to confirm it now?\n", Do("buy coin_60"));
        if (markPaid)
        {
            server.MarkPaid("ORD-1");
        }
        return Do("ok");
    }

    [Fact]
    public void SdkCode42ShowsNoAlert()
    {
        Start();
        OneSDKDataUtils.getInstance().PurchaseEnd(false, 42, "x");

        // SDK code 42 ends the purchase without any alert.
        Assert.DoesNotContain("Alert", Do("frames 5"));
    }

    [Fact]
    public void AppChannelFallsBackAndAppendsTheParam()
    {
        Start();
        OneSDKDataUtils sdk = OneSDKDataUtils.getInstance();
        // By default the channel is "OneSDK Channel". A custom param is appended after "|", and a
        // set sdkChannel takes the place of the default.
        Assert.Equal("OneSDK Channel", sdk.GetAppChannel());
        Host.Set(OneSDKManager.instance, "customParam", "p");
        Assert.Equal("OneSDK Channel|p", sdk.GetAppChannel());
        Host.Set(OneSDKManager.instance, "sdkChannel", "c");
        Assert.Equal("c|p", sdk.GetAppChannel());
    }

    [Fact]
    public void BuyingAnUnknownBundleOnlyLogs()
    {
        string before = Start();

        Assert.Equal(before, Do("buy nosuch"));
        Assert.Contains("Coin Bundle is missing.", logs);
        // The unknown bundle changed nothing on screen and placed no order, since the next buy
        // still gets ORD-1.
        Assert.Contains(Alert + "Order ORD-1 was not paid(1)\n", Do("buy coin_60"));
    }

    [Fact]
    public void IosPurchaseOutsideOutgameIsPending()
    {
        Start(RuntimePlatform.IPhonePlayer);
        Do("play");

        // Once the player is in a battle, ProcessPurchase answers Pending; the event args here
        // carry no product.
        Assert.Equal(PurchaseProcessingResult.Pending, PurchaseManager.Instance.ProcessPurchase(new PurchaseEventArgs()));
    }
}
