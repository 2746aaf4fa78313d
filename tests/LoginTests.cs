/*
 * Walks the login flow through the on-screen dialogs. The tests check which login SDK Init picks,
 * what each sign-in result shows, and how the local saves and the server profile are reconciled
 * before the game loads. Local saves live under the ObscuredPrefs keys "save_data" and "save_data"
 * plus the user name. Results are read back from the label and button lines in Host.OnScreen and
 * from the "startLoad: " log line, whose JSON Loaded parses.
 */
using System.Text;
using Antares.SI;
using CodeStage.AntiCheat.ObscuredTypes;
using Hospital;
using PELTARO;
using UnityEngine;
using Xunit;

public class LoginTests
{
    const string User = "alice";

    /// <summary>
    /// The user has to be set inside before, because World clears MSDK_LOGIN_USER before it calls
    /// before and then builds the scene.
    /// </summary>
    static World MsdkWorld(Action<World> before = null)
    {
        return new World(before: w =>
        {
            Environment.SetEnvironmentVariable("MSDK_LOGIN_USER", User);
            before?.Invoke(w);
        });
    }

    /// <summary>
    /// Builds a minimal save JSON. Whole-number game times such as 100 or 500 are written as plain
    /// digits.
    /// </summary>
    static byte[] Save(string device, double gameTime, string version = "1.0.0", int gem = 5)
    {
        return Encoding.UTF8.GetBytes("{\"serial\":1,\"deviceId\":\"" + device + "\",\"gameVersion\":\"" + version + "\",\"gameTime\":" + gameTime + ",\"gem\":" + gem + "}");
    }

    static void Shows(string text)
    {
        // Labels appear in OnScreen with the prefix "label: ".
        Assert.Contains("label: " + text, Host.OnScreen);
    }

    /// <summary>The save that startLoad loaded last.</summary>
    static SaveVerify Loaded(World world)
    {
        // Takes the last line, so after several reloads in one test the most recent load is the
        // one checked.
        var line = world.Logs.Last(l => l.StartsWith("startLoad: "));
        return new SaveVerify(Encoding.UTF8.GetBytes(line.Substring("startLoad: ".Length)));
    }

    /// <summary>Signs in again (as the login button does) and waits for the answers.</summary>
    static void Relogin(World world)
    {
        // Clearing the logs first means Last and DoesNotContain only see the lines from this
        // sign-in.
        world.ClearLogs();
        LoginMgr.instance.OnLogin();
        world.Seconds(0.3f);
    }

    /// <summary>A first sign-in of a new user, whose server save is then the one given.</summary>
    static void WithServerSave(World world, byte[] save)
    {
        // The first sign-in finds no server profile, so a new game starts. Confirming the dialog
        // ends that step.
        world.Press("登陆");
        world.Seconds(0.3f);
        world.Press("确定");
        // The upload replaces the new game's profile with the given save, and the callback
        // requires the server to answer "success".
        AccountMgr.Inst.UploadProfile(LoginManager.instance.AccountID, BZip2CompressTool.Compress(save, 4), 1, "x", (e, i) => Assert.Equal("success", e), true);
        world.Seconds(0.2f);
    }

    [Fact]
    public void Init_ChoosesTheForceLoginSDK_SetsTheAppId_AndResetLoginForgetsTheUser()
    {
        using var world = MsdkWorld();
        // With the MSDK entry active, Init picks it and makes login forced. Before sign-in there
        // is no third-party user id.
        Assert.Equal(LoginSDKEnum.MsdkLoginSDKInfo, LoginMgr.instance.loginSDK);
        Assert.True(LoginMgr.isForceLoginPlatform);
        Assert.Equal("peltaro-test-app", ClientProtocolHelper.appId);
        Assert.Null(LoginMgr.instance.GetThirdpartUserId());

        world.Press("登陆");
        world.Seconds(0.3f);
        Shows("登陆成功,开始新游戏");
        world.Press("确定");
        // A user with no save anywhere gets "new game" as the loaded data.
        Assert.Equal("startLoad: new game", world.Logs.Last());
        Assert.True(LoginMgr.instance.loginDone);
        Assert.Equal(LoginManager.instance.AccountID, AccountMgr.Inst.SaveAccountId);
        Assert.Equal(User, LoginMgr.instance.GetThirdpartUserId());

        // ResetLogin must forget the third-party user.
        LoginMgr.instance.ResetLogin();
        Assert.Null(LoginMgr.instance.GetThirdpartUserId());
    }

    [Fact]
    public void NotForceLogin_SuccessLoadsAtOnce_FailuresShowTheirMessage()
    {
        // smsOnly turns the MSDK entry off by text replacement, so login is no longer forced.
        Action<World> smsOnly = w => w.WriteResource("LoginManager", File.ReadAllText(w.Resource("LoginManager")).Replace("\"MsdkLoginSDKInfo\", \"IsActive\": true", "\"MsdkLoginSDKInfo\", \"IsActive\": false"));
        // Four worlds run in turn: a user is set (success), no user is set (failure), a
        // sub-channel is named (its own failure message), and the server is stopped (network
        // failure plus a toast).
        using (var world = new World(before: w => { smsOnly(w); Environment.SetEnvironmentVariable("SMS_LOGIN_USER", "bob"); }))
        {
            Assert.False(LoginMgr.isForceLoginPlatform);
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("登陆成功");
            world.Press("确定");
            Assert.StartsWith("startLoad: ", world.Logs.Last());
        }
        // No SMS_LOGIN_USER is set here, so sign-in fails, and confirming the message returns to
        // the login button.
        using (var world = new World(before: smsOnly))
        {
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("登陆失败");
            world.Press("确定");
            Assert.Contains("button: 登陆", Host.OnScreen);
        }
        // Rewriting the GameChannel resource changes only which failure message is shown.
        using (var world = new World(before: w => { smsOnly(w); w.WriteResource("GameChannel", "{ \"UMengChannelID\": \"x\", \"CurrentSubChannelID\": \"XiaoMi\" }"); }))
        {
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("登陆失败，请确认小米游戏App已经安装。");
        }
        using (var world = new World(before: w => { smsOnly(w); Environment.SetEnvironmentVariable("SMS_LOGIN_USER", "bob"); }))
        {
            // The server stops after the scene is built, so the login request itself fails.
            world.Server.Stop();
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("登陆失败，可能网络不稳定，请稍后再试。");
            Assert.Contains(world.Logs, l => l.StartsWith("[toast] "));
        }
    }

    [Fact]
    public void NoServerProfile_UploadsTheUserOrSharedSave_OrStartsANewGameWithAlterSave()
    {
        // A user save with no server profile is uploaded. The loaded game time is the local 100,
        // the user key is emptied, and a copy is kept under the _bak key.
        using (var world = MsdkWorld(w => ObscuredPrefs.SetByteArray("save_data" + User, Save("devA", 100))))
        {
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("存档升级成功，进入游戏");
            world.Press("确定");
            Assert.Equal(100, Loaded(world).gameTime);
            Assert.Empty(ObscuredPrefs.GetByteArray("save_data" + User));
            Assert.NotEmpty(ObscuredPrefs.GetByteArray("save_data" + User + "_bak"));
            Assert.Equal(LoginManager.instance.AccountID, AccountMgr.Inst.SaveAccountId);
        }
        // A user save that can't be read shows the local read error and returns to the login
        // button.
        using (var world = MsdkWorld(w => ObscuredPrefs.SetByteArray("save_data" + User, Encoding.UTF8.GetBytes("not a save"))))
        {
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("本地存档读取错误");
            world.Press("确定");
            Assert.Contains("button: 登陆", Host.OnScreen);
        }
        // When there is no user save, the shared save is uploaded in the same way.
        using (var world = MsdkWorld(w => ObscuredPrefs.SetByteArray("save_data", Save("devA", 100))))
        {
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("存档升级成功");
            world.Press("确定");
            Assert.Equal("devA", Loaded(world).deviceId);
        }
        using (var world = MsdkWorld(w =>
        {
            ObscuredPrefs.SetByteArray("save_data", Save("devA", 100));
            // With AlterSave set to true, the shared save is ignored and a new game starts.
            w.WriteResource("LoginManager", File.ReadAllText(w.Resource("LoginManager")).Replace("\"ForceLogin\": true, \"AlterSave\": false", "\"ForceLogin\": true, \"AlterSave\": true"));
        }))
        {
            world.Press("登陆");
            world.Seconds(0.3f);
            Shows("登陆成功,开始新游戏");
            world.Press("确定");
            Assert.Equal("startLoad: new game", world.Logs.Last());
        }
    }

    [Fact]
    public void ServerProfile_SharedSave_AnotherDeviceOrOlderGameTimeLoadsTheServers_ANewerVersionIsRefused()
    {
        using var world = MsdkWorld();
        // The server now holds a devA save with game time 100. Each relogin below changes only the
        // shared local save.
        WithServerSave(world, Save("devA", 100));

        // The local save comes from another device, so the server's save loads even though the
        // local game time of 500 is higher.
        ObscuredPrefs.SetByteArray("save_data", Save("devB", 500));
        Relogin(world);
        world.Press("确定");
        Assert.Equal("devA", Loaded(world).deviceId);

        // Same device with more game time (200 against 100), so the local save loads.
        ObscuredPrefs.SetByteArray("save_data", Save("devA", 200));
        Relogin(world);
        world.Press("确定");
        Assert.Equal(200, Loaded(world).gameTime);

        // Same device with less game time (50 against 100), so the server's 100 loads.
        ObscuredPrefs.SetByteArray("save_data", Save("devA", 50));
        Relogin(world);
        world.Press("确定");
        Assert.Equal(100, Loaded(world).gameTime);

        // The shared save is empty, so the server's save loads.
        ObscuredPrefs.SetByteArray("save_data", new byte[0]);
        Relogin(world);
        world.Press("确定");
        Assert.Equal(100, Loaded(world).gameTime);

        // The server save now requires version 1.10.0 while the client reports 1.9.0. Because 9 is
        // less than 10 as a number, the save is refused and nothing loads.
        AccountMgr.Inst.UploadProfile(LoginManager.instance.AccountID, BZip2CompressTool.Compress(Save("devA", 100, "1.10.0"), 4), 1, "devA", (e, i) => { }, true);
        world.Seconds(0.2f);
        Environment.SetEnvironmentVariable("GAME_VERSION", "1.9.0");
        Relogin(world);
        Shows("客户端版本过低，无法使用该存档存档。请将游戏版本号升级至1.10.0");
        world.Press("确定");
        Assert.DoesNotContain(world.Logs, l => l.StartsWith("startLoad"));
        Assert.Contains("button: 登陆", Host.OnScreen);
    }

    [Fact]
    public void ServerProfile_UnreadableSave_IsRefused()
    {
        using var world = MsdkWorld();
        // The server profile holds bytes that aren't a save, so processing fails with code 3.
        WithServerSave(world, Encoding.UTF8.GetBytes("not a save"));
        Relogin(world);
        Shows("处理存档失败，CODE 3");
        world.Press("确定");
        Assert.Contains("button: 登陆", Host.OnScreen);
    }

    [Fact]
    public void ServerProfile_UserSave_SameDeviceAppliesTheServers_ConflictAsksAndEachAnswerLoads()
    {
        using var world = MsdkWorld();
        WithServerSave(world, Save("devA", 100, gem: 5));

        // The user save comes from the same device, so the server's save is applied (game time
        // 100, not the local 300) and the user key is emptied.
        ObscuredPrefs.SetByteArray("save_data" + User, Save("devA", 300));
        Relogin(world);
        Shows("存档升级成功");
        world.Press("确定");
        Assert.Equal(100, Loaded(world).gameTime);
        Assert.Empty(ObscuredPrefs.GetByteArray("save_data" + User));

        // The user save comes from another device, which raises the conflict dialog. Cancelling
        // keeps the server's devA save.
        ObscuredPrefs.SetByteArray("save_data" + User, Save("devB", 300, gem: 7));
        Relogin(world);
        Shows("服务器存档和旧的存档冲突，是否恢复为旧存档?(点击确定可恢复丢失存档)");
        world.Press("取消");
        Shows("登陆成功");
        world.Press("确定");
        Assert.Equal("devA", Loaded(world).deviceId);

        // The user save is still present, so the conflict dialog appears again and this time it is
        // confirmed. The restored game must have 307 gems, and the user key is emptied.
        Relogin(world);
        world.Press("确定");
        world.Seconds(0.2f);
        Shows("恢复存档成功");
        world.Press("确定");
        Assert.Equal(7 + 300, Loaded(world).gem);
        Assert.Empty(ObscuredPrefs.GetByteArray("save_data" + User));

        // Both local saves are now empty, so the next load must come from the server and still
        // show 307.
        ObscuredPrefs.SetByteArray("save_data", new byte[0]);
        Relogin(world);
        world.Press("确定");
        Assert.Equal(307, Loaded(world).gem);
    }

    [Fact]
    public void LoginInOfflineMode_AsksThenStartsGuestPlay_ClearingAnMsdkAccount()
    {
        using var world = MsdkWorld();
        world.Call("LoginMgr", "LoginInOfflineMode");
        // One frame is enough for the confirmation dialog to appear.
        Host.Frame();
        Shows("以游客模式登陆，存档可能会发生丢失，是否继续?");
        world.Press("确定");
        Assert.True(world.Logged("未登陆 纯游客账号 不清存档"));
        Assert.True(LoginMgr.isGuestMode);
        Assert.Null(LoginMgr.instance.GetThirdpartUserId());
        Assert.StartsWith("startLoad: ", world.Logs.Last());

        // Second half of the test: sign in with MSDK again, put a shared save in place, then
        // switch to offline mode. The account must be logged out and a new game must start,
        // ignoring the shared save.
        LoginMgr.instance.Init();
        world.Press("登陆");
        world.Seconds(0.3f);
        world.Press("确定");
        ObscuredPrefs.SetByteArray("save_data", Save("devA", 1));
        world.Call("LoginMgr", "LoginInOfflineMode");
        Host.Frame();
        world.Press("确定");
        Assert.False(LoginManager.instance.IsLogin());
        Assert.Equal("startLoad: new game", world.Logs.Last());
    }

    [Fact]
    public void IsVersionSmaller_ComparesPartsAsNumbers()
    {
        // Parts are compared as numbers, so 9 is less than 10. A missing trailing part doesn't
        // make "1.2" smaller than "1.2.0", but it is smaller than "1.2.1".
        Assert.True(GameUtils.IsVersionSmaller("1.9.0", "1.10.0"));
        Assert.False(GameUtils.IsVersionSmaller("1.10", "1.9.9"));
        Assert.False(GameUtils.IsVersionSmaller("1.2", "1.2.0"));
        Assert.True(GameUtils.IsVersionSmaller("1.2", "1.2.1"));
    }
}
