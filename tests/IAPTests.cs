/*
 * Runs the scene's IAPTest actions against the local backend. The tests cover initialisation,
 * unpaid and paid purchases, the listing of deals the backend recorded, and a server answer that
 * cannot be read. RecordDeal creates a recorded deal by posting the sync form directly, without
 * going through any purchase.
 */
using PELTARO;
using Xunit;

public class IAPTests
{
    static IAPManager IAP { get { return SingletonMonoBehaviourClass<IAPManager>.instance; } }

    /// <summary>
    /// Posts a form with the order id, a price and an info field of the form "sku:deviceId". The
    /// test fails here unless the backend answers exactly "SUCCESS".
    /// </summary>
    static void RecordDeal(World world, string orderId, string sku)
    {
        using var http = new HttpClient();
        var answer = http.PostAsync(world.Url("/iap/yijie_sync"), new FormUrlEncodedContent(new Dictionary<string, string>
        {
            { "orderid", orderId }, { "price", "100" }, { "info", sku + ":" + YiJieSDKMgr._deviceID },
        })).Result.Content.ReadAsStringAsync().Result;
        Assert.Equal("SUCCESS", answer);
    }

    [Fact]
    public void InitGiftPack1_IsOk_AndAnUnpaidPurchaseFails()
    {
        using var world = new World();
        world.Call("IAPTest", "InitGiftPack1");
        // Initialisation logs its result at once, but the deal processing that follows needs the
        // host time below.
        Assert.True(world.Logged("SDK:YiJieIAPSDKInfo init is Ok"));
        world.Seconds(0.2f);
        Assert.True(world.Logged("ProcessDeals OK"));
        world.Call("IAPTest", "BuyButtonClicked");
        // Just after the click nothing has failed yet, because the failure only arrives once the
        // host runs.
        Assert.False(world.Logged("IAP test failed"));
        world.Seconds(0.2f);
        // The unpaid purchase must be reported as failed exactly once.
        Assert.Equal(1, world.Count("IAP test failed:Failed"));
    }

    [Fact]
    public void RecordedDeal_IsListedOnce_ThenMarkedProcessed()
    {
        using var world = new World();
        world.Call("IAPTest", "InitGiftPack1");
        world.Seconds(0.2f);
        RecordDeal(world, "order-1", "com.peltaro.ch.giftpack1");
        world.Call("IAPTest", "InitGiftPack1");
        world.Seconds(0.2f);
        // The second init must list the recorded order once, together with its product.
        Assert.Equal(1, world.Count("IAP TransactionID:order-1,PayItem:com.peltaro.ch.giftpack1"));
        world.Call("IAPTest", "InitGiftPack1");
        world.Seconds(0.2f);
        // A third init must not list the order again, which shows the earlier listing marked it
        // processed.
        Assert.Equal(1, world.Count("IAP TransactionID:order-1"));
    }

    [Fact]
    public void PaidPurchase_AfterTwoInits_ReachesTheCallbackOnce()
    {
        using var world = new World();
        world.Call("IAPTest", "InitGiftPack1");
        // Two inits in a row must not make one purchase reach the callback twice.
        world.Call("IAPTest", "InitGiftPack3");
        world.Seconds(0.2f);
        // Makes the next purchase paid; without this call, as in the first test, the purchase
        // fails.
        YiJieSDKMgr.PayNextPurchase();
        world.Call("IAPTest", "BuyAnotherButtonClicked");
        world.Seconds(0.2f);
        Assert.Equal(1, world.Count("IAP TransactionID:"));
        Assert.Contains(world.Logs, l => l.StartsWith("IAP TransactionID:") && l.EndsWith(",PayItem:com.peltaro.ch.giftpack3"));
        Assert.False(world.Logged("IAP test failed"));
    }

    [Fact]
    public void PurchaseOfAProductNotInTheTable_FailsAtOnce()
    {
        using var world = new World();
        world.Call("IAPTest", "InitGiftPack1");
        YiJieSDKMgr.PayNextPurchase();
        world.Call("IAPTest", "BuyAnotherButtonClicked");
        // No host time runs before this assert, so the failure must be reported during the click
        // itself. The product bought is giftpack3, but only giftpack1 was initialised.
        Assert.True(world.Logged("IAP test failed:Failed"));
    }

    [Fact]
    public void QueryUnprocessedPurchase_AnswersFailed_WhenTheServerAnswerCannotBeRead()
    {
        using var world = new World();
        world.Call("IAPTest", "InitGiftPack1");
        world.Seconds(0.2f);
        // Verification is pointed at a path the backend doesn't serve, so the answer cannot be
        // read as deal data.
        IAP.IAPVerify_URL = world.Url("/nowhere");
        string result = null;
        IAP.QueryUnprocessedPurchase((r, user, list) => result = r);
        world.Seconds(0.2f);
        Assert.Equal("Failed", result);
    }

    [Fact]
    public void HashString_Gives16SymbolsFromDigitsAndCapitals_ByInput()
    {
        // The hash must be 16 characters from 0-9 and A-Z, the same for the same input and
        // different for another input.
        var hash = IAPManager.HashString("PELTARO-TEST-USER-ID");
        Assert.Matches("^[0-9A-Z]{16}$", hash);
        Assert.Equal(hash, IAPManager.HashString("PELTARO-TEST-USER-ID"));
        Assert.NotEqual(hash, IAPManager.HashString("another user"));
    }
}
