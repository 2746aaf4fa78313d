/*
 * Tests the ad stack (AdManager, AdDispatcher, OfferWallMgr, AdPriority, AdLoader) by running it
 * under the Host player loop. Each test opens a World in a using block and moves time with
 * world.Seconds or Host.Frame. Placeholder ads are finished by pressing their on-screen buttons by
 * label. Three test providers stand in for or wrap real ones: ProbeVideoProvider counts loads and
 * completes only on demand, FailAtShowProvider fails inside its show call, and DeferredSpendWall
 * holds spends until Confirm. SetProviders puts these into the dispatcher's private loader
 * dictionaries through reflection.
 */
using PELTARO;
using UnityEngine;
using Xunit;

/// <summary>A video provider that loads only when the test says so.</summary>
public class ProbeVideoProvider : AdProviderVideo
{
    /// <summary>
    /// Counts LoadVideo calls; the AdLoader test reads it to see when the loader starts a load or
    /// retries.
    /// </summary>
    public int Loads;
    public event Action<bool> OnVideoFinished = delegate { };
    public event Action<bool, M_VideoProvider> OnVideoLoadComplete = delegate { };
    public AdSDKEnum SDKenum { get { return AdSDKEnum.ChanceAdSDKInfo; } }
    public List<RuntimePlatform> AvaliablePlatfroms { get { return null; } }
    public M_VideoProvider VideoProvider { get { return M_VideoProvider.Chance; } }
    public bool IsVideoReady { get { return false; } }
    public void Init() { }
    public void LoadVideo() { Loads++; }
    public void ShowVideo() { }
    /// <summary>
    /// Raises the load-complete event with the (ok, provider) argument order the loader's handler
    /// takes. The provider argument lets a test send a result under another provider's name.
    /// </summary>
    public void Complete(M_VideoProvider provider, bool ok) { OnVideoLoadComplete(ok, provider); }
}

/// <summary>A video and interstitial provider whose show fails at once, before Show returns.</summary>
public class FailAtShowProvider : AdProviderVideo, AdProviderInterstitial
{
    public event Action<bool> OnVideoFinished = delegate { };
    public event Action<bool, M_VideoProvider> OnVideoLoadComplete = delegate { };
    public event Action<bool> OnInterstitialFinished = delegate { };
    public event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete = delegate { };
    public AdSDKEnum SDKenum { get { return AdSDKEnum.DummyAdSDKInfo; } }
    public List<RuntimePlatform> AvaliablePlatfroms { get { return null; } }
    /// <summary>
    /// Reports DummyAd, so the failure test expects ShowVideo and ShowInterstitial to return
    /// "DummyAd", as with the real placeholder.
    /// </summary>
    public M_VideoProvider VideoProvider { get { return M_VideoProvider.DummyAd; } }
    public M_InterstitialProvider InterstitialProvider { get { return M_InterstitialProvider.DummyAd; } }
    public bool IsVideoReady { get { return true; } }
    public bool IsInterstitialReady { get { return true; } }
    public void Init() { }
    public void LoadVideo() { }
    public void LoadInterstitial() { }
    /// <summary>
    /// Raises the failed finish synchronously, while the manager is still inside its show call.
    /// </summary>
    public void ShowVideo() { OnVideoFinished(false); }
    public void ShowInterstitial() { OnInterstitialFinished(false); }
}

/// <summary>The dispatcher's wall, except that spends are confirmed only when the test says so.</summary>
public class DeferredSpendWall : AdProviderWall
{
    /// <summary>
    /// The wrapped dispatcher wall; every member forwards to it except SpendCurrency.
    /// </summary>
    readonly AdProviderWall wall;
    public DeferredSpendWall(AdProviderWall wall) { this.wall = wall; }
    public event Action<bool, string, int> OnWallFinished { add { wall.OnWallFinished += value; } remove { wall.OnWallFinished -= value; } }
    public event Action<bool, M_WallProvider> OnWallLoadComplete { add { wall.OnWallLoadComplete += value; } remove { wall.OnWallLoadComplete -= value; } }
    public event Action<bool> OnWallRewardDelivered { add { wall.OnWallRewardDelivered += value; } remove { wall.OnWallRewardDelivered -= value; } }
    public AdSDKEnum SDKenum { get { return wall.SDKenum; } }
    public List<RuntimePlatform> AvaliablePlatfroms { get { return wall.AvaliablePlatfroms; } }
    public M_WallProvider WallProvider { get { return wall.WallProvider; } }
    public bool IsWallReady { get { return wall.IsWallReady; } }
    public void Init() { wall.Init(); }
    public void LoadWall() { wall.LoadWall(); }
    public void ShowWall() { wall.ShowWall(); }
    public void GetWallReward() { wall.GetWallReward(); }
    /// <summary>
    /// Swallows the spend, so the reward stays unconfirmed until the test calls Confirm.
    /// </summary>
    public void SpendCurrency(int amount) { }
    /// <summary>
    /// Lets one held spend through by calling the wrapped wall's SpendCurrency, always with 0 as
    /// the amount.
    /// </summary>
    public void Confirm() { wall.SpendCurrency(0); }
}

public class AdTests
{
    static AdManager Ads { get { return AdManager.instance; } }

    /// <summary>Sets the provider of every loader in the dispatcher's named loader dictionary.</summary>
    static void SetProviders(string loaders, Func<object, object> provider)
    {
        // Reads a non-public instance field by name. It must be an IDictionary whose values have
        // an AdProvider property, or this throws. Each provider is replaced by provider(old), so
        // the lambda can wrap or capture the old one.
        var dict = (System.Collections.IDictionary)typeof(AdDispatcher).GetField(loaders, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(AdDispatcher.Instance);
        foreach (var loader in dict.Values)
        {
            var property = loader.GetType().GetProperty("AdProvider");
            property.SetValue(loader, provider(property.GetValue(loader)));
        }
    }

    static void ShowAndPressTheWall(World world)
    {
        // Twelve seconds is the wait the video test shows a reload needs after a show. Calling
        // this back to back relies on the wall reloading as fast.
        world.Seconds(12);
        OfferWallMgr.Instance.ShowOfferWall();
        // Press only finds buttons drawn in the frame it runs, so the shown wall is given one
        // frame to come up first.
        Host.Frame();
        world.Press("Offer Wall");
    }

    [Fact]
    public void Video_LoadsAfterStart_ShowsThePlaceholder_FinishesAndLoadsAgain()
    {
        using var world = new World();
        var finished = new List<M_VideoFinishResult>();
        Ads.OnVideoFinished += finished.Add;
        // Nothing is ready before the first frames have run. Five seconds is 100 frames of 0.05 s.
        Assert.False(Ads.IsVideoReady);
        world.Seconds(5);
        Assert.True(Ads.IsVideoReady);

        // The show returns the provider's name, and readiness drops at once because the loaded ad
        // is used up.
        Assert.Equal("DummyAd", Ads.ShowVideo());
        Assert.False(Ads.IsVideoReady);
        Host.Frame();
        // Press matches by substring, so "Video Ad" only has to be part of the placeholder's
        // button label.
        world.Press("Video Ad");
        Assert.Equal(M_VideoProvider.DummyAd, Assert.Single(finished).Provider);
        Assert.Null(finished[0].Error);

        // The reload after the finish is not done 5 s later but is done by 12 s.
        world.Seconds(5);
        Assert.False(Ads.IsVideoReady);
        world.Seconds(7);
        Assert.True(Ads.IsVideoReady);
    }

    [Fact]
    public void Interstitial_ShowsAndFinishes()
    {
        using var world = new World();
        var finished = new List<M_InterstitialFinishResult>();
        Ads.OnInterstitialFinished += finished.Add;
        world.Seconds(5);
        Assert.Equal("DummyAd", Ads.ShowInterstitial());
        // While the interstitial is up, a video show is refused with null. The video stays ready,
        // as the last assertion shows.
        Assert.Null(Ads.ShowVideo());
        Host.Frame();
        // The text must be part of the label as the placeholder spells it, because Press matches
        // by substring.
        world.Press("Intersititial");
        Assert.True(Assert.Single(finished).IsSucceeded);
        Assert.True(Ads.IsVideoReady);
    }

    [Fact]
    public void OfferWall_RewardIsDeliveredThroughFetchCanCallback()
    {
        using var world = new World();
        var delivered = new List<int>();
        // Set before the press, so the reward is handed to the callback as soon as the wall
        // delivers it.
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        world.Seconds(5);
        Assert.True(OfferWallMgr.Instance.IS_WALL_AVAILABLE);
        OfferWallMgr.Instance.ShowOfferWall();
        Host.Frame();
        world.Press("Offer Wall");
        Assert.Equal(new[] { DummyAdProvider.WALL_CURRENCY_AMOUNT }, delivered);
        // The reward is also logged as "name / amount".
        Assert.Contains(world.Logs, l => l == DummyAdProvider.WALL_CURRENCY_NAME + " / " + DummyAdProvider.WALL_CURRENCY_AMOUNT);
    }

    [Fact]
    public void AShowThatFailsAtOnce_ReportsTheFailureAndLeavesNoAdShowing()
    {
        using var world = new World();
        var finished = new List<bool>();
        Ads.OnVideoFinished += r => finished.Add(r.IsSucceeded);
        Ads.OnInterstitialFinished += r => finished.Add(r.IsSucceeded);
        world.Seconds(5);
        var provider = new FailAtShowProvider();
        // The lambda ignores the old provider, so the video and interstitial loaders share one
        // FailAtShowProvider.
        SetProviders("mVideoLoader", p => provider);
        SetProviders("mInterstitialLoader", p => provider);
        Assert.Equal("DummyAd", Ads.ShowVideo());
        Assert.Equal("DummyAd", Ads.ShowInterstitial());
        // Both shows ended inside their own calls, so no ad may be left marked as showing.
        Assert.False(AdManager.IsShowingAd);
        // Each failure is reported once, in the order of the shows.
        Assert.Equal(new[] { false, false }, finished);
    }

    [Fact]
    public void OfferWall_SpendsAwaitingConfirmationAreAllDelivered_EvenAfterTheCallbackWasCleared()
    {
        using var world = new World();
        var delivered = new List<int>();
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        DeferredSpendWall wall = null;
        // The lambda captures the wrapper; with more than one wall loader, the last one wrapped is
        // the one kept.
        SetProviders("mWallLoader", p => wall = new DeferredSpendWall((AdProviderWall)p));
        ShowAndPressTheWall(world);
        ShowAndPressTheWall(world);
        // Two held spends are confirmed, yet the callback sees one delivery of twice the amount:
        // rewards awaiting confirmation are handed over together.
        wall.Confirm();
        wall.Confirm();
        Assert.Equal(new[] { 2 * DummyAdProvider.WALL_CURRENCY_AMOUNT }, delivered);

        ShowAndPressTheWall(world);
        // A spend confirmed while no callback is set is not lost. It is added to the next one and
        // delivered as one sum of two rewards.
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = null;
        wall.Confirm();
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        ShowAndPressTheWall(world);
        wall.Confirm();
        Assert.Equal(new[] { 2 * DummyAdProvider.WALL_CURRENCY_AMOUNT, 2 * DummyAdProvider.WALL_CURRENCY_AMOUNT }, delivered);
    }

    [Fact]
    public void OfferWall_RewardsWithoutCallbackWaitAndAreSpentAsOneSum()
    {
        using var world = new World();
        // Rewards earned with no callback set wait in the manager.
        ShowAndPressTheWall(world);
        ShowAndPressTheWall(world);
        var delivered = new List<int>();
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        // Assigning the callback pays everything waiting at once, in one call with the summed
        // amount.
        Assert.Equal(new[] { 2 * DummyAdProvider.WALL_CURRENCY_AMOUNT }, delivered);
        // Assigning again pays nothing more, so the waiting sum was cleared when it was paid.
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        Assert.Single(delivered);
    }

    [Fact]
    public void Offline_NothingLoadsOrIsReady()
    {
        using var world = new World();
        // With no network, nothing loads during the five seconds.
        Application.internetReachability = NetworkReachability.NotReachable;
        world.Seconds(5);
        Assert.False(Ads.IsVideoReady || Ads.IsInterstitialReady || Ads.IsWallReady);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Getting the network back does not make a video appear by itself; loading needs later
        // frames.
        Assert.False(AdDispatcher.Instance.HasVideo());
    }

    [Fact]
    public void CarrierSwitches_MatterOnlyOnCarrierData_AndTheManagerPassesThemInItsOrder()
    {
        using var world = new World();
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        // By the assertions below, the arguments mean interstitial, video and wall, in that order.
        // They only take effect on carrier data.
        Ads.SetCarrierEnable(true, false, true);
        world.Seconds(5);
        Assert.True(Ads.IsInterstitialReady);
        Assert.False(Ads.IsVideoReady);
        Assert.True(Ads.IsWallReady);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // The video switch stops mattering on LAN, but the video still has to load over later
        // frames.
        Assert.False(AdDispatcher.Instance.HasVideo());
        world.Seconds(5);
        Assert.True(Ads.IsVideoReady);
    }

    [Fact]
    public void SetAdEnable_StopsAType()
    {
        using var world = new World();
        // By the assertions, the first argument is video: it stops loading while the interstitial
        // still loads.
        Ads.SetAdEnable(false, true, true);
        world.Seconds(5);
        Assert.False(Ads.IsVideoReady);
        Assert.True(Ads.IsInterstitialReady);
    }

    [Fact]
    public void ReorderProviderPriority_DropsAndRestoresAProvider()
    {
        using var world = new World();
        world.Seconds(5);
        // Chance is not an active provider in the profile, so this list leaves video with no
        // provider, and the loaded video no longer counts as ready. The interstitial order is
        // untouched.
        Ads.ReorderProviderPriority(new Dictionary<string, List<Dictionary<string, int>>>
        {
            { "Video", new List<Dictionary<string, int>> { new Dictionary<string, int> { { "Chance", 1 } } } },
        });
        Assert.False(Ads.IsVideoReady);
        Assert.True(Ads.IsInterstitialReady);
        Ads.ReorderProviderPriority(new Dictionary<string, List<Dictionary<string, int>>>
        {
            { "Video", new List<Dictionary<string, int>> { new Dictionary<string, int> { { "DummyAd", 1 } } } },
        });
        // DummyAd is back, and the video counts as ready with no further frames run.
        Assert.True(Ads.IsVideoReady);
    }

    [Fact]
    public void AdPriority_ResetOrderRules_AndPrimeProvider()
    {
        // Built directly, without a World, to test AdPriority on its own.
        var profile = new M_MediationProfile
        {
            VideoProviders = { M_VideoProvider.DummyAd, M_VideoProvider.Chance, M_VideoProvider.UnityAds },
            InterstitialProviders = { M_InterstitialProvider.DummyAd, M_InterstitialProvider.AdMob },
        };
        var priority = new AdPriority(profile);
        var chance = new ProbeVideoProvider();
        var available = new Dictionary<M_VideoProvider, AdProviderVideo> { { M_VideoProvider.Chance, chance }, { M_VideoProvider.UnityAds, new ProbeVideoProvider() } };
        // DummyAd comes first in the profile but has no available provider, so the next in order,
        // Chance, is chosen.
        Assert.Same(chance, priority.GetPrimeAvaiableVideoProvider(available));

        // A key it does not handle, such as "Banner", makes ResetOrder return false.
        Assert.False(priority.ResetOrder(new Dictionary<string, List<Dictionary<string, int>>> { { "Banner", new List<Dictionary<string, int>>() } }));
        // Names not listed (DummyAd) and unknown names ("Nobody", weight 0) drop out. UnityAds,
        // listed with 2, ends up before Chance, listed with 5.
        Assert.True(priority.ResetOrder(new Dictionary<string, List<Dictionary<string, int>>>
        {
            { "Video", new List<Dictionary<string, int>> { new Dictionary<string, int> { { "Chance", 5 }, { "Nobody", 0 } }, new Dictionary<string, int> { { "UnityAds", 2 } } } },
        }));
        Assert.Equal(new[] { M_VideoProvider.UnityAds, M_VideoProvider.Chance }, priority.ActiveVideoProvider);
        // No "Interstitial" key was given, so that order stays as in the profile.
        Assert.Equal(new[] { M_InterstitialProvider.DummyAd, M_InterstitialProvider.AdMob }, priority.ActiveInsterstitialProvider);
        // With no available wall providers, there is no prime one.
        Assert.Null(priority.GetPrimeAvailableWallProvider(new Dictionary<M_WallProvider, AdProviderWall>()));
    }

    [Fact]
    public void Profile_LeavesOutProvidersOfInactiveSDKs()
    {
        using var world = new World();
        Assert.Equal(new[] { M_VideoProvider.DummyAd }, Ads.mPriority.ActiveVideoProvider);
        // Turns the Chance SDK on by editing the resource text; the Replace must match the JSON
        // text exactly or nothing changes. Init then reads the profile again.
        world.WriteResource("AdManager", File.ReadAllText(world.Resource("AdManager")).Replace("\"ChanceAdSDKInfo\", \"IsActive\": false", "\"ChanceAdSDKInfo\", \"IsActive\": true"));
        Ads.Init();
        Assert.Equal(new[] { M_InterstitialProvider.DummyAd, M_InterstitialProvider.Chance }, Ads.mPriority.ActiveInsterstitialProvider);
    }

    [Fact]
    public void AdLoader_TimesOutRetriesAndGivesUpForOneStep()
    {
        // Runs without a scene, so the loader is driven only by the test's own Update calls.
        using var world = new World(scene: false);
        var provider = new ProbeVideoProvider();
        var loader = new AdLoader<M_VideoProvider, ProbeVideoProvider>(M_VideoProvider.Chance, provider);
        // Wired as AdDispatcher.InitLoader wires it.
        provider.OnVideoLoadComplete += (Action<bool, M_VideoProvider>)Delegate.CreateDelegate(typeof(Action<bool, M_VideoProvider>), loader,
            loader.GetType().GetMethod("OnLoadComplete", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
        loader.Init();
        // The first Update starts a load.
        loader.Update();
        Assert.Equal(M_AdLoadState.InProgress, loader.State);
        // After 61 s with no completion, the load counts as failed.
        world.Seconds(61);
        loader.Update();
        Assert.Equal(M_AdLoadState.Failed, loader.State);
        // Five seconds after the failure, no new load has started; by 11 s one has, so the retry
        // wait is between the two.
        world.Seconds(5);
        loader.Update();
        Assert.Equal(1, provider.Loads);
        world.Seconds(6);
        loader.Update();
        Assert.Equal(2, provider.Loads);

        // Four failed completions, each followed by 12 s and an Update, start one load each: 2 + 4
        // = 6.
        for (int i = 0; i < 4; i++)
        {
            provider.Complete(M_VideoProvider.Chance, false);
            world.Seconds(12);
            loader.Update();
        }
        Assert.Equal(6, provider.Loads);
        // After the fifth failure, one Update passes with no load and the next one loads: the
        // loader gives up for one step.
        provider.Complete(M_VideoProvider.Chance, false);
        world.Seconds(12);
        loader.Update();
        Assert.Equal(6, provider.Loads);
        loader.Update();
        Assert.Equal(7, provider.Loads);

        // A completion under another provider's name is ignored.
        provider.Complete(M_VideoProvider.DummyAd, true);
        Assert.False(loader.IsReady());
        provider.Complete(M_VideoProvider.Chance, true);
        Assert.True(loader.IsReady());
    }

    [Fact]
    public void CacheFolder_SizeInMegabytes_AndDeletion()
    {
        using var world = new World();
        var dir = Path.Combine(world.DataPath, "cache");
        Directory.CreateDirectory(dir);
        // 1500000 bytes is 1464 whole kilobytes (1464.84 truncated), which is 1.4297 MB. The
        // second file is exactly 1 MB, so about 2.4297 MB is expected to four places.
        File.WriteAllBytes(Path.Combine(dir, "a"), new byte[1500000]);
        File.WriteAllBytes(Path.Combine(dir, "b"), new byte[1048576]);
        Assert.Equal(1464 / 1024f + 1f, Ads.DebugCacheFileInfo(dir), 4);
        // Deletes the folder itself, not only its files.
        Ads.DeleteCachePath(dir);
        Assert.False(Directory.Exists(dir));
    }
}
