/*
 * Checks the start-up wiring and the BaseManager machinery. Analytics sessions must follow the
 * host's pause and resume, a manager's settings must be written to its Resources JSON and read
 * back from it, and DispatchCall must route a named call to the methods of the active SDK entries.
 * ProbeManager makes that dispatch visible through the calls it records.
 */
using PELTARO;
using UnityEngine;
using Xunit;

/// <summary>A manager of the tests' own, to watch how BaseManager hands calls to its SDKs.</summary>
public class ProbeManager : BaseManager<ProbeManager, HotUpdateSDKInfo, HotUpdateSDKEnum>
{
    /// <summary>
    /// The Ping_ methods below fill this list in call order, so the test can see which SDK entries
    /// were reached and with which arguments.
    /// </summary>
    public readonly List<string> Calls = new List<string>();
    /// <summary>
    /// The method name is the prefix followed by the SDK info type name, which is the name
    /// DispatchCall must find for the Dummy entry.
    /// </summary>
    void Ping_DummyHotUpdateSDKInfo(string text, int number) { Calls.Add("Dummy " + text + " " + number); }
    void Ping_LeBianHotUpdateSDKInfo(string text, int number) { Calls.Add("LeBian " + text + " " + number); }
}

public class FrameworkTests
{
    [Fact]
    public void Bootstrap_StartsAnalyticsWithTheChannel_EndsOnPauseAndStartsOnResume()
    {
        using var world = new World();
        Assert.True(ThirdPartSdkMgr.m_loaded);
        Assert.Equal("peltaro-test", UMeng.UMengAnalytics.Channel);
        // Pausing must end the analytics session and resuming must start another, which gives the
        // start, end, start sequence.
        Host.Pause(true);
        Assert.False(UMeng.UMengAnalytics.InSession);
        Host.Pause(false);
        Assert.Equal(new[] { "start", "end", "start" }, UMeng.UMengAnalytics.Sessions);
    }

    [Fact]
    public void ApplyGlobalConfig_RewritesTheDataFile_AndAFreshManagerReadsItBack()
    {
        // With scene: false no scene is built, so the only managers are the ones the test creates
        // itself.
        using var world = new World(scene: false);
        var config = new IAPManagerGlobalConfig { IAPVerify_URL = "http://127.0.0.1:1/verify" };
        // ApplyGlobalConfig writes into this World's temp copy of the IAPManager resource, not
        // into the original Assets folder.
        config.ApplyGlobalConfig();
        Assert.Contains("http://127.0.0.1:1/verify", File.ReadAllText(world.Resource("IAPManager")));

        // A newly added IAPManager loads its settings, so it reads the file that was just
        // rewritten.
        var fresh = new GameObject("fresh").AddComponent<IAPManager>();
        Assert.Equal("http://127.0.0.1:1/verify", fresh.IAPVerify_URL);
        var yijie = (YiJieIAPSDKInfo)fresh.GetSDKInfo(IAPSDKEnum.YiJieIAPSDKInfo);
        Assert.True(yijie.IsActive);
        // The sync URL points at this World's port because CopyAssets rewrote the loopback address
        // in every JSON file.
        Assert.Equal(world.Url("/iap/yijie_sync"), yijie.syncURL);
    }

    [Fact]
    public void IsUsingSDKExit_IsTrueWithOppoActive_FalseWithYiJieAlone()
    {
        using var world = new World(scene: false);
        Assert.False(SingletonMonoBehaviourClass<IAPManager>.instance.IsUsingSDKExit());

        // Turns the OppoIAPSDKInfo entry on by exact text replacement, which only works if the
        // resource's spacing matches this text exactly.
        world.WriteResource("IAPManager", File.ReadAllText(world.Resource("IAPManager"))
            .Replace("\"OppoIAPSDKInfo\", \"IsActive\": false", "\"OppoIAPSDKInfo\", \"IsActive\": true"));
        var manager = new GameObject("fresh").AddComponent<IAPManager>();
        Assert.True(manager.IsUsingSDKExit());
        Assert.IsType<OppoIAPSDKInfo>(manager.GetSDKInfo(IAPSDKEnum.OppoIAPSDKInfo));
    }

    [Fact]
    public void DispatchCall_ReachesActiveSDKsWithTheArguments_SkipsInactiveOnesAndMissingMethods()
    {
        using var world = new World(scene: false);
        // One entry is active and one is inactive, so the LeBian Ping_ method must not run.
        world.WriteResource("ProbeManager", "{ \"SDKInfos\": [ { \"Name\": \"DummyHotUpdateSDKInfo\", \"IsActive\": true }, { \"Name\": \"LeBianHotUpdateSDKInfo\", \"IsActive\": false } ] }");
        var probe = new GameObject("probe").AddComponent<ProbeManager>();
        probe.DispatchCall("Ping_", "hello", 7);
        // No method has this prefix, so the call must pass without an error and without recording
        // anything.
        probe.DispatchCall("Missing_", "hello", 7);
        Assert.Equal(new[] { "Dummy hello 7" }, probe.Calls);
        Assert.IsType<DummyHotUpdateSDKInfo>(probe.GetSDKInfo(HotUpdateSDKEnum.DummyHotUpdateSDKInfo));
    }
}
