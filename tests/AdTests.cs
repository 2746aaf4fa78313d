using PELTARO;
using UnityEngine;
using Xunit;

/// <summary>A video provider that loads only when the test says so.</summary>
public class ProbeVideoProvider : AdProviderVideo
{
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
    public void Complete(M_VideoProvider provider, bool ok) { OnVideoLoadComplete(ok, provider); }
}

public class AdTests
{
    static AdManager Ads { get { return AdManager.instance; } }

    [Fact]
    public void Video_LoadsAfterStart_ShowsThePlaceholder_FinishesAndLoadsAgain()
    {
        using var world = new World();
        var finished = new List<M_VideoFinishResult>();
        Ads.OnVideoFinished += finished.Add;
        Assert.False(Ads.IsVideoReady);
        world.Seconds(5);
        Assert.True(Ads.IsVideoReady);

        Assert.Equal("DummyAd", Ads.ShowVideo());
        Assert.False(Ads.IsVideoReady);
        Host.Frame();
        world.Press("Video Ad");
        Assert.Equal(M_VideoProvider.DummyAd, Assert.Single(finished).Provider);
        Assert.Null(finished[0].Error);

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
        Assert.Null(Ads.ShowVideo());
        Host.Frame();
        world.Press("Intersititial");
        Assert.True(Assert.Single(finished).IsSucceeded);
        Assert.True(Ads.IsVideoReady);
    }

    [Fact]
    public void OfferWall_RewardIsDeliveredThroughFetchCanCallback()
    {
        using var world = new World();
        var delivered = new List<int>();
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        world.Seconds(5);
        Assert.True(OfferWallMgr.Instance.IS_WALL_AVAILABLE);
        OfferWallMgr.Instance.ShowOfferWall();
        Host.Frame();
        world.Press("Offer Wall");
        Assert.Equal(new[] { DummyAdProvider.WALL_CURRENCY_AMOUNT }, delivered);
        Assert.Contains(world.Logs, l => l == DummyAdProvider.WALL_CURRENCY_NAME + " / " + DummyAdProvider.WALL_CURRENCY_AMOUNT);
    }

    [Fact]
    public void OfferWall_RewardsWithoutCallbackWaitAndAreSpentAsOneSum()
    {
        using var world = new World();
        for (int i = 0; i < 2; i++)
        {
            world.Seconds(12);
            OfferWallMgr.Instance.ShowOfferWall();
            Host.Frame();
            world.Press("Offer Wall");
        }
        var delivered = new List<int>();
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        Assert.Equal(new[] { 2 * DummyAdProvider.WALL_CURRENCY_AMOUNT }, delivered);
        OfferWallMgr.Instance.FETCH_CAN_CALLBACK = delivered.Add;
        Assert.Single(delivered);
    }

    [Fact]
    public void Offline_NothingLoadsOrIsReady()
    {
        using var world = new World();
        Application.internetReachability = NetworkReachability.NotReachable;
        world.Seconds(5);
        Assert.False(Ads.IsVideoReady || Ads.IsInterstitialReady || Ads.IsWallReady);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.False(AdDispatcher.Instance.HasVideo());
    }

    [Fact]
    public void CarrierSwitches_MatterOnlyOnCarrierData_AndTheManagerPassesThemInItsOrder()
    {
        using var world = new World();
        Application.internetReachability = NetworkReachability.ReachableViaCarrierDataNetwork;
        Ads.SetCarrierEnable(true, false, true);
        world.Seconds(5);
        Assert.True(Ads.IsInterstitialReady);
        Assert.False(Ads.IsVideoReady);
        Assert.True(Ads.IsWallReady);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.False(AdDispatcher.Instance.HasVideo());
        world.Seconds(5);
        Assert.True(Ads.IsVideoReady);
    }

    [Fact]
    public void SetAdEnable_StopsAType()
    {
        using var world = new World();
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
        Assert.True(Ads.IsVideoReady);
    }

    [Fact]
    public void AdPriority_ResetOrderRules_AndPrimeProvider()
    {
        var profile = new M_MediationProfile
        {
            VideoProviders = { M_VideoProvider.DummyAd, M_VideoProvider.Chance, M_VideoProvider.UnityAds },
            InterstitialProviders = { M_InterstitialProvider.DummyAd, M_InterstitialProvider.AdMob },
        };
        var priority = new AdPriority(profile);
        var chance = new ProbeVideoProvider();
        var available = new Dictionary<M_VideoProvider, AdProviderVideo> { { M_VideoProvider.Chance, chance }, { M_VideoProvider.UnityAds, new ProbeVideoProvider() } };
        Assert.Same(chance, priority.GetPrimeAvaiableVideoProvider(available));

        Assert.False(priority.ResetOrder(new Dictionary<string, List<Dictionary<string, int>>> { { "Banner", new List<Dictionary<string, int>>() } }));
        Assert.True(priority.ResetOrder(new Dictionary<string, List<Dictionary<string, int>>>
        {
            { "Video", new List<Dictionary<string, int>> { new Dictionary<string, int> { { "Chance", 5 }, { "Nobody", 0 } }, new Dictionary<string, int> { { "UnityAds", 2 } } } },
        }));
        Assert.Equal(new[] { M_VideoProvider.UnityAds, M_VideoProvider.Chance }, priority.ActiveVideoProvider);
        Assert.Equal(new[] { M_InterstitialProvider.DummyAd, M_InterstitialProvider.AdMob }, priority.ActiveInsterstitialProvider);
        Assert.Null(priority.GetPrimeAvailableWallProvider(new Dictionary<M_WallProvider, AdProviderWall>()));
    }

    [Fact]
    public void Profile_LeavesOutProvidersOfInactiveSDKs()
    {
        using var world = new World();
        Assert.Equal(new[] { M_VideoProvider.DummyAd }, Ads.mPriority.ActiveVideoProvider);
        world.WriteResource("AdManager", File.ReadAllText(world.Resource("AdManager")).Replace("\"ChanceAdSDKInfo\", \"IsActive\": false", "\"ChanceAdSDKInfo\", \"IsActive\": true"));
        Ads.Init();
        Assert.Equal(new[] { M_InterstitialProvider.DummyAd, M_InterstitialProvider.Chance }, Ads.mPriority.ActiveInsterstitialProvider);
    }

    [Fact]
    public void AdLoader_TimesOutRetriesAndGivesUpForOneStep()
    {
        using var world = new World(scene: false);
        var provider = new ProbeVideoProvider();
        var loader = new AdLoader<M_VideoProvider, ProbeVideoProvider>(M_VideoProvider.Chance, provider);
        // Wired as AdDispatcher.InitLoader wires it.
        provider.OnVideoLoadComplete += (Action<bool, M_VideoProvider>)Delegate.CreateDelegate(typeof(Action<bool, M_VideoProvider>), loader,
            loader.GetType().GetMethod("OnLoadComplete", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
        loader.Init();
        loader.Update();
        Assert.Equal(M_AdLoadState.InProgress, loader.State);
        world.Seconds(61);
        loader.Update();
        Assert.Equal(M_AdLoadState.Failed, loader.State);
        world.Seconds(5);
        loader.Update();
        Assert.Equal(1, provider.Loads);
        world.Seconds(6);
        loader.Update();
        Assert.Equal(2, provider.Loads);

        for (int i = 0; i < 4; i++)
        {
            provider.Complete(M_VideoProvider.Chance, false);
            world.Seconds(12);
            loader.Update();
        }
        Assert.Equal(6, provider.Loads);
        provider.Complete(M_VideoProvider.Chance, false);
        world.Seconds(12);
        loader.Update();
        Assert.Equal(6, provider.Loads);
        loader.Update();
        Assert.Equal(7, provider.Loads);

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
        File.WriteAllBytes(Path.Combine(dir, "a"), new byte[1500000]);
        File.WriteAllBytes(Path.Combine(dir, "b"), new byte[1048576]);
        Assert.Equal(1464 / 1024f + 1f, Ads.DebugCacheFileInfo(dir), 4);
        Ads.DeleteCachePath(dir);
        Assert.False(Directory.Exists(dir));
    }
}
