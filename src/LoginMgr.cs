/*
 * Runs the account login and save reconciliation for the game. Init registers callbacks with
 * LoginManager, picks a login SDK (a force-login SDK if one is available, otherwise SMS) and must
 * run before OnLogin. OnLogin starts a login guarded by isOnProcessing. OnLoginCallback either
 * finishes at once for non-force platforms or requests the server profile. onGetProfileCallback
 * then chooses between the server save, a per-SDK-user local save and the generic "save_data"
 * slot, uploading or downloading as needed. Each path ends in a message box that either sets
 * loginDone and calls Login.Instance.startLoad, or clears loginDone and re-enables the login
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using System.Security.Cryptography;
using Antares.SI;
using PELTARO;
using Hospital;

/// <summary>
/// Lives across scene loads and is reached as LoginMgr.instance through its generic base class, as
/// onGetProfileCallback does.
/// </summary>
public class LoginMgr : SingletonMonoBehaviourClass<LoginMgr>
{

    /// <summary>
    /// Set true only as the last step of Init and cleared by ResetLogin. GetThirdpartUserId returns
    /// null while it is false.
    /// </summary>
    public bool m_inited = false;

    /// <summary>
    /// Done loging in user token is ready
    /// </summary>
    public bool loginDone = false;


    /// <summary>
    /// Starts as SMS in Init and is replaced by a force-login SDK if one exists. Guest mode sets it
    /// back to SMS. LoginSDKuserId reads it to key local saves.
    /// </summary>
    public LoginSDKEnum loginSDK;
    /// <summary>
    /// Looked up from loginSDK at the end of Init and again when guest mode is entered. ResetLogin
    /// clears it.
    /// </summary>
    public LoginSDKInfo loginSDKInfo;

    /// <summary>
    /// Filled from LoginManager.PreFetchSDKInfoEnum by Init and sorted in place there, with
    /// force-login SDKs first.
    /// </summary>
    public List<LoginSDKEnum> avaiableLoginSDK { get; private set; }
    /// <summary>
    /// Reentrancy guard for the whole login flow. OnLogin sets it, and every dialog callback that
    /// ends the flow clears it. If a path left it set, later OnLogin calls would return at once
    /// until ResetLogin runs.
    /// </summary>
    private bool isOnProcessing = false;

    /// <summary>
    /// Static, so it survives scene changes. LoginInOfflineMode sets it and ResetLogin clears it.
    /// </summary>
    public static bool isGuestMode = false;

    /// <summary>
    /// If the current login sdk is a force platform. It means that after successfully logining
    /// the SDK specific userId will be used to as key for saves
    /// </summary>
    public static bool isForceLoginPlatform = false;

    /// <summary>
    /// DontDestroyOnLoad keeps this object and its login state alive when scenes change.
    /// </summary>
    void Awake()
    {
         GameObject.DontDestroyOnLoad(this.gameObject);
        Log("<Color=Red>Upgrade " + AccountMgr.Inst.IsThirdPartUpgraded + "</Color>");
    }

    /// <summary>
    /// Returns the flags to their pre-Init values. loginSDK and isForceLoginPlatform keep their
    /// last values, so Init must run again before GetThirdpartUserId can return a value.
    /// </summary>
    public void ResetLogin()
    {
        UnityEngine.Debug.Log(">>>>>> reset login");
        loginDone = false;
        isOnProcessing = false;
        loginSDKInfo = null;
        avaiableLoginSDK = null;
        m_inited = false;
        isGuestMode = false;
    }

    /// <summary>
    /// Returns the SDK-specific user id only when all three checks pass: Init has finished,
    /// LoginManager reports a login, and the chosen SDK is force-login. In guest mode
    /// isForceLoginPlatform is false, so the result is null.
    /// </summary>
    public string GetThirdpartUserId()
    {
        if (!m_inited)
        {
            return null;
        }

        if (!LoginManager.instance.IsLogin())
        {
            return null;
        }

        if (!isForceLoginPlatform)
        {
            return null;
        }

        return LoginManager.instance.GetLoginData().GetSDKauthUserId(loginSDK);
    }

    /// <summary>
    /// Called in the datainit load as the first thing.
    /// </summary>
    public void Init()
    {
        // Clears earlier registrations so that calling Init again does not stack duplicate
        // handlers on LoginManager.
        LoginManager.instance.ClearAllDeleagate();
        loginDone = false;
        // SMS is the fallback choice, and it is kept when no available SDK is force-login.
        loginSDK = LoginSDKEnum.SMSLoginSDKInfo;
        avaiableLoginSDK = LoginManager.instance.PreFetchSDKInfoEnum;

        // InitWithSDK takes a set, so any duplicate enum values in the available list collapse
        // into one entry.
        HashSet<LoginSDKEnum> sdkSet = new HashSet<LoginSDKEnum>();
        foreach (var item in avaiableLoginSDK)
        {
            Log("avail:" + item);
            sdkSet.Add(item);
        }

        LoginManager.instance.SetAndroidToaseAcion((string info) =>
        {
            AndroidToast.ShowToastNotification(info);
        });

        // LoginManager gets a predicate for being in game. It is true only when the facade exists,
        // has the "proxy_bridge" proxy, and that BridgeProxy reports HOSPITAL_CREATE_DONE.
        LoginManager.instance.SetCheckInGameAction(() =>
        {
            if (GameFacade.Instance == null)
            {
                return false;
            }
            if (!GameFacade.Instance.HasProxy("proxy_bridge"))
            {
                return false;
            }
            //check if the bridge has started the hospital
            if (!(GameFacade.Instance.RetrieveProxy("proxy_bridge") as BridgeProxy).HOSPITAL_CREATE_DONE)
            {
                return false;
            }
            return true;
        });


        // The callback only logs a failed SDK init. Init does not branch on the result and carries
        // on with the next steps.
        LoginManager.instance.InitWithSDK(null, sdkSet, (LoginSDKInfo info, ResultEnum result, Hashtable data) =>
        {
            if (result == ResultEnum.Failed)
            {

                Debug.LogError(info.Name + "初始化失败");
            }
        }, null);


        // Read after InitWithSDK. An empty or null id leaves ClientProtocol's app id unchanged.
        string appId = LoginManager.instance.AppId;
        Debug.Log(">>>Get Appid:" + appId);
        if (!string.IsNullOrEmpty(appId))
        {
            ClientProtocol.SetAppId(appId);
            Debug.Log("Set AppId done!:" + ClientProtocolHelper.appId);
        }

        // Sorts in descending order of IsSDKForceLogin, because bool.CompareTo ranks true above
        // false and b is compared to a. For example, [SMS(false), X(true)] becomes [X, SMS].
        avaiableLoginSDK.Sort((LoginSDKEnum a, LoginSDKEnum b) =>
        {
            return LoginManager.instance.IsSDKForceLogin(b).CompareTo(LoginManager.instance.IsSDKForceLogin(a));
        });
        // Every force-login SDK overwrites loginSDK, so the last one in sorted order wins.
        // List.Sort is not stable, so when there are several force-login SDKs, which of them ends
        // up last is not fixed.
        foreach (var item in avaiableLoginSDK)
        {
            if (LoginManager.instance.IsSDKForceLogin(item))
            {
                loginSDK = item;
            }
        }

        // Both values are taken from the final choice, and isForceLoginPlatform later decides
        // whether OnLoginCallback syncs the server profile.
        loginSDKInfo = LoginManager.instance.GetSDKInfo(loginSDK);
        isForceLoginPlatform = LoginManager.instance.IsSDKForceLogin(loginSDK);

        //Waiting for user action
        m_inited = true;
    }

    /// <summary>
    /// Detaches itself from SDKautoLogin, so it handles one event per subscription.
    /// </summary>
    void SDKautoLoginCallback(LoginSDKInfo sdkinfo, Hashtable data)
    {
        LoginManager.instance.SDKautoLogin -= SDKautoLoginCallback;
    }

    /// <summary>
    /// Conditional("MSDK") removes every call to this method from builds that do not define MSDK.
    /// The method body itself is still compiled.
    /// </summary>
    [System.Diagnostics.Conditional("MSDK")]
    public void LoginInOfflineMode()
    {
        // Nothing changes unless the player confirms the guest-mode warning dialog.
        Login.Instance.MessageBox("以游客模式登陆，存档可能会发生丢失，是否继续?", () =>
        {
            UnityEngine.Debug.Log("进入离线模式");

            if (LoginManager.instance.IsLogin())
            {
                // A login authed with SMS but not with MSDK keeps its save. Any other logged-in
                // state wipes the account data and logs out before guest play starts.
                if (LoginManager.instance.GetLoginData().IsSDKauthed(LoginSDKEnum.SMSLoginSDKInfo) && !LoginManager.instance.GetLoginData().IsSDKauthed(LoginSDKEnum.MsdkLoginSDKInfo))
                {
                    UnityEngine.Debug.Log("带有sms,同时不带MSDK 不清除存档");
                }
                else
                {
                    AccountMgr.Inst.Clean();
                    UnityEngine.Debug.Log("存在旧存档清理所有数据");
                    LoginManager.instance.Logout(true);
                }
            }
            else
            {
                UnityEngine.Debug.Log("未登陆 纯游客账号 不清存档");
            }
            // Guest state uses SMS with force-login off, so later saves are not keyed by an SDK
            // user id.
            isGuestMode = true;
            loginSDK = LoginSDKEnum.SMSLoginSDKInfo;
            loginSDKInfo = LoginManager.instance.GetSDKInfo(LoginSDKEnum.SMSLoginSDKInfo);
            isForceLoginPlatform = false;
            loginDone = true;
            Login.Instance.startLoad();

        });
    }

    /// <summary>
    /// The platform argument is only written to the log. The request uses loginSDK from Init and an
    /// empty Hashtable.
    /// </summary>
    public void OnLogin(string platform = null)
    {
        // Repeated button clicks are ignored while a login flow is running.
        if (isOnProcessing)
        {
            return;
        }

        isOnProcessing = true;
        UnityEngine.Debug.Log(">>>Login BtnClick: " + platform);
        // The handler is subscribed before Login is called, so the result event cannot be missed.
        // OnLoginCallback removes it again.
        LoginManager.instance.OnLogin += OnLoginCallback;
        Hashtable table = new Hashtable();
        if (!string.IsNullOrEmpty(platform))
        {
        }
        // The button stays disabled until some dialog callback calls SetLoginButtonState(true).
        LoginManager.instance.Login(loginSDK, table);
        //登陆
        Login.Instance.SetLoginButtonState(false);
    }
    /// <summary>
    /// Unsubscribes first, so each OnLogin subscription gets exactly one callback.
    /// </summary>
    void OnLoginCallback(string info, Hashtable data)
    {
        LoginManager.instance.OnLogin -= OnLoginCallback;
        // Only the exact string "success" counts as a successful login. Every other value,
        // including "err_cancel", goes to the failure branch.
        if (info == "success")
        {
            //Check platform login
            if (!isForceLoginPlatform)
            {
                // Without a force-login platform no server profile is fetched. Dismissing the
                // dialog finishes the login directly.
                Login.Instance.MessageBox(Localization.Get("login_15", "登陆成功"), () =>
                {
                    isOnProcessing = false;
                    loginDone = true;
                    Login.Instance.startLoad();
                });
                return;
            }


            // A stored save account id that is non-empty and differs from the current AccountID
            // causes the save to be wiped. For example, a stored "A" with a login as "B" clears
            // the save and the id. An empty stored id keeps the save.
            if (!string.IsNullOrEmpty(AccountMgr.Inst.SaveAccountId) && AccountMgr.Inst.SaveAccountId != LoginManager.instance.AccountID)
            {
                Log("存档id和当前账号id不匹配 清除存档" + AccountMgr.Inst.SaveAccountId);
                AccountMgr.Inst.ClearSave();
                AccountMgr.Inst.SetSaveAccountId(string.Empty);
            }
            Log("强等平台 登陆成功");
            // The flow continues in onGetProfileCallback.
            AccountMgr.Inst.GetProfile(LoginManager.instance.AccountID, onGetProfileCallback);

        }
        else
        {
            // "err_cancel" gets a sub-channel-specific message on one sub-channel and the generic
            // text elsewhere. Any other code gets the localized network message.
            string info_msg = "登陆失败";

            if (info == "err_cancel")
            {
                if (GameChannelMgr.SharedInstance.CurrentSubChannelID == SUBCHANNELS.XiaoMi.ToString())
                {
                    info_msg = "登陆失败，请确认小米游戏App已经安装。";
                }
                else
                {
                    info_msg = "登陆失败";
                }

            }
            else
            {
                info_msg = Localization.Get("login_16", "登陆失败，可能网络不稳定，请稍后再试。");
            }

            Login.Instance.MessageBox(info_msg, () =>
            {
                isOnProcessing = false;
                Login.Instance.SetLoginButtonState(true);
            });
        }
    }

    /// <summary>
    /// Calls GetLoginData on every read and uses the current loginSDK. The result keys the per-user
    /// local save ("save_data" + id) and its "_bak" backup.
    /// </summary>
    string LoginSDKuserId
    {
        get
        {
            return LoginManager.instance.GetLoginData().GetSDKauthUserId(SingletonMonoBehaviourClass<LoginMgr>.instance.loginSDK);

        }
    }

    /// <summary>
    /// Does nothing when the id already matches, so an existing profile token survives a login with
    /// the same account.
    /// </summary>
    void UpdateSaveAccountIdAndProfileToken(string AccountId)
    {
        if (AccountId != AccountMgr.Inst.SaveAccountId)
        {
            //Profile Token need to be cleared, otherwise the accountID have anychange of mismatch and kicks the client
            AccountMgr.Inst.SetProfileToken(string.Empty);
            AccountMgr.Inst.SetSaveAccountId(AccountId);
        }
    }

    /// <summary>
    /// On success with no server profile, the server is seeded from a local save. With a server
    /// profile, the downloaded save is compared with local data. On failure, the player can retry.
    /// Every branch ends in a dialog whose callback clears isOnProcessing, and either starts
    /// loading or re-enables the login button.
    /// </summary>
    void onGetProfileCallback(bool succeed, string info, _profileDBTable_ profile, string error)
    {
        if (succeed)
        {
            if (profile == null)
            {
                UnityEngine.Debug.Log("服务器存档为空");
                UnityEngine.Debug.Log("检测本地用户存档:save_data" + LoginSDKuserId);
                // With no server save, the per-user local slot is tried first, before the generic
                // "save_data" slot.
                byte[] localUserSave = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetByteArray("save_data" + LoginSDKuserId);
                if (localUserSave != null && localUserSave.Length != 0)
                {
                    SaveVerify ls = new SaveVerify(localUserSave);
                    // If SaveVerify cannot process the bytes, the flow stops with a read-error
                    // dialog instead of uploading them.
                    if (ls.isPorcessed)
                    {
                        // The raw per-user save is copied to the "_bak" slot before the upload is
                        // attempted.
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data" + LoginSDKuserId + "_bak", localUserSave);
                        AccountMgr.Inst.SetProfileToken(string.Empty);

                        // The upload sends the compressed bytes together with the serial and
                        // deviceId parsed from them, and the profile token is cleared first.
                        AccountMgr.Inst.UploadProfile(LoginManager.instance.AccountID, Hospital.BZip2CompressTool.Compress(localUserSave, 4), ls.serial, ls.deviceId, (uploadError, uploadInfo) =>
                        {
                            UnityEngine.Debug.Log("存档上传:" + uploadError + "|" + uploadInfo);
                            if (uploadError == "success")
                            {
                                // On success the uploaded bytes become the generic save. The
                                // per-user slot is emptied only inside the dialog callback, after
                                // the player dismisses it.
                                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", localUserSave);
                                Login.Instance.MessageBox("存档升级成功，进入游戏", () =>
                                {
                                    loginDone = true;
                                    Login.Instance.startLoad();
                                    isOnProcessing = false;
                                    CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data" + LoginSDKuserId, new byte[0]);
                                    UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                });
                            }
                            else
                            {
                                Login.Instance.MessageBox("存档升级失败，错误代码:" + uploadError, () =>
                                {
                                    loginDone = false;
                                    isOnProcessing = false;
                                    Login.Instance.SetLoginButtonState(true);
                                });
                            }

                        }, false);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("本地用户存档处理失败");
                        Login.Instance.MessageBox("本地存档读取错误", () =>
                        {
                            loginDone = false;
                            isOnProcessing = false;
                            Login.Instance.SetLoginButtonState(true);
                        });
                    }

                }
                else
                {
                    UnityEngine.Debug.Log("本地用户存档为空");
                    // When AlterSave is false, an existing generic save is reused. When it is
                    // true, the player always starts fresh (the else branch below).
                    if (!LoginManager.instance.GetSDKInfo(LoginMgr.instance.loginSDK).AlterSave)
                    {

                        byte[] saveData = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetByteArray("save_data");
                        // A null or empty generic save means there is nothing to migrate, so the
                        // account starts a new game.
                        if (saveData == null || saveData.Length == 0)
                        {
                            UnityEngine.Debug.Log("新用户");
                            Login.Instance.MessageBox("登陆成功,开始新游戏", () =>
                            {
                                loginDone = true;
                                isOnProcessing = false;
                                UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                Login.Instance.startLoad();
                            });
                        }
                        else
                        {
                            SaveVerify ls = new SaveVerify(saveData);
                            if (ls.isPorcessed)
                            {
                                //可能以游客模式玩过游戏 上传token
                                AccountMgr.Inst.SetProfileToken(string.Empty);
                                // Same upload pattern as the per-user case: the token is cleared
                                // first, and on success the bytes are written back to "save_data".
                                AccountMgr.Inst.UploadProfile(LoginManager.instance.AccountID, Hospital.BZip2CompressTool.Compress(saveData, 4), ls.serial, ls.deviceId, (uploadError, uploadInfo) =>
                                {
                                    UnityEngine.Debug.Log("upload info:" + uploadError + "|" + uploadInfo);
                                    if (uploadError == "success")
                                    {
                                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", saveData);
                                        Login.Instance.MessageBox("存档升级成功", () =>
                                        {
                                            loginDone = true;
                                            isOnProcessing = false;
                                            UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                            Login.Instance.startLoad();
                                        });

                                    }
                                    else
                                    {
                                        Login.Instance.MessageBox("存档升级失败" + uploadError, () =>
                                        {
                                            loginDone = false;
                                            isOnProcessing = false;
                                            Login.Instance.SetLoginButtonState(true);
                                        });
                                    }
                                }, false);
                            }
                            else
                            {
                                Login.Instance.MessageBox("解析存档出错，请联系客服人员。", () =>
                                {
                                    loginDone = false;
                                    isOnProcessing = false;
                                    Login.Instance.SetLoginButtonState(true);
                                });
                            }

                        }
                    }
                    else
                    {
                        UnityEngine.Debug.Log("不使用旧存档");
                        // Writing an empty array wipes the generic save, so the new game does not
                        // load old progress.
                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", new byte[0]);
                        Login.Instance.MessageBox("登陆成功,开始新游戏", () =>
                        {
                            loginDone = true;
                            isOnProcessing = false;
                            UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                            Login.Instance.startLoad();
                        });
                    }
                }
            }
            else
            {
                UnityEngine.Debug.Log("服务器存档不为空 下载远程存档");
                // A server profile exists, so its save is downloaded from the profile URL and
                // compared with local data.
                AccountMgr.Inst.DownloadSave(profile.S3_Uni_URL, (url, downloadError, remoteSave) =>
                {
                    if (string.IsNullOrEmpty(downloadError))
                    {
                        // An empty download error with no bytes is still treated as a failure
                        // ("CODE 1").
                        if (remoteSave == null || remoteSave.Length == 0)
                        {
                            Login.Instance.MessageBox("下载远程存档失败，CODE 1 Info:" + LoginManager.instance.AccountID, () =>
                            {
                                loginDone = false;
                                isOnProcessing = false;
                                Login.Instance.SetLoginButtonState(true);
                            });
                        }
                        else
                        {
                            UnityEngine.Debug.Log("下载远程存档成功");

                            SaveVerify remoteSaveVerify = new SaveVerify(remoteSave);
                            // A remote save that SaveVerify cannot process blocks login ("CODE
                            // 3").
                            if (!remoteSaveVerify.isPorcessed)
                            {
                                Login.Instance.MessageBox("处理存档失败，CODE 3", () =>
                                {
                                    loginDone = false;
                                    isOnProcessing = false;
                                    Login.Instance.SetLoginButtonState(true);
                                });
                            }
                            else
                            {
                                // Always true here, so the next check depends only on whether a
                                // per-user local save exists.
                                bool verifyOldSave = true;
                                byte[] localUserSave = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetByteArray("save_data" + LoginSDKuserId);

                                if (localUserSave != null && localUserSave.Length != 0 && verifyOldSave)
                                {
                                    SaveVerify localUserSaveVerify = new SaveVerify(localUserSave);

                                    UnityEngine.Debug.Log("r:" + remoteSaveVerify.deviceId + " l:" + localUserSaveVerify.deviceId);
                                    // Matching deviceIds mean the per-user save came from the same
                                    // device as the server copy. The server save is applied, and
                                    // the per-user slot is backed up and then emptied.
                                    if (remoteSaveVerify.deviceId == localUserSaveVerify.deviceId)
                                    {
                                        UnityEngine.Debug.Log("存档匹配成功");


                                        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data" + LoginSDKuserId + "_bak", localUserSave);
                                        Login.Instance.MessageBox("存档升级成功", () =>
                                        {
                                            UnityEngine.Debug.Log("应用服务器存档");

                                            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", remoteSave);
                                            loginDone = true;
                                            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data" + LoginSDKuserId, new byte[0]);
                                            UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                            Login.Instance.startLoad();
                                            isOnProcessing = false;
                                        });
                                    }
                                    else
                                    {
                                        // Different deviceIds ask the player to choose. The first
                                        // callback restores the per-user save and uploads it over
                                        // the server copy. The second callback applies the server
                                        // save.
                                        Login.Instance.MessageBox("服务器存档和旧的存档冲突，是否恢复为旧存档?(点击确定可恢复丢失存档)", () =>
                                        {
                                            UnityEngine.Debug.Log("恢复旧存档 强制恢复存档");

                                            AccountMgr.Inst.SetProfileToken(string.Empty);
                                            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data" + LoginSDKuserId + "_bak", localUserSave);

                                            // Adds 300 gems only on one sub-channel. Everywhere
                                            // else, and on any exception, the bytes come back
                                            // unchanged.
                                            localUserSave = fixHuaweSaveUpgrade(localUserSave, 300);

                                            SaveVerify newLocal = new SaveVerify(localUserSave);

                                            // The serial and deviceId come from
                                            // localUserSaveVerify, which was parsed before the gem
                                            // change.
                                            AccountMgr.Inst.UploadProfile(LoginManager.instance.AccountID, Hospital.BZip2CompressTool.Compress(localUserSave, 4), localUserSaveVerify.serial, localUserSaveVerify.deviceId, (uploadError, uploadInfo) =>
                                            {
                                                UnityEngine.Debug.Log("强制恢复存档:" + uploadError + "|" + uploadInfo);
                                                if (uploadError == "success")
                                                {
                                                    CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", localUserSave);

                                                    CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data" + LoginSDKuserId, new byte[0]);
                                                    Login.Instance.MessageBox("恢复存档成功", () =>
                                                    {
                                                        isOnProcessing = false;
                                                        UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                                        Login.Instance.startLoad();
                                                        loginDone = true;
                                                    });

                                                }
                                                else
                                                {
                                                    Login.Instance.MessageBox("恢复存档失败" + uploadError, () =>
                                                    {
                                                        loginDone = false;
                                                        isOnProcessing = false;
                                                        Login.Instance.SetLoginButtonState(true);
                                                    });
                                                }
                                            }, true);
                                        }, () =>
                                        {
                                            UnityEngine.Debug.Log("使用服务器存档");
                                            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", remoteSave);

                                            Login.Instance.MessageBox("登陆成功", () =>
                                            {
                                                loginDone = true;
                                                isOnProcessing = false;
                                                UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                                Login.Instance.startLoad();
                                            });
                                        });
                                    }

                                }
                                else
                                {
                                    // With no per-user save, the downloaded save is compared with
                                    // the generic "save_data" slot.
                                    byte[] localSaveData = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetByteArray("save_data");
                                    // An empty generic slot simply takes the remote save.
                                    if (localSaveData == null || localSaveData.Length == 0)
                                    {
                                        Login.Instance.MessageBox("登陆成功 ID:" + LoginManager.instance.AccountID, () =>
                                        {
                                            UnityEngine.Debug.Log("本地用户存档为空 登陆成功");
                                            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", remoteSave);
                                            loginDone = true;
                                            isOnProcessing = false;
                                            UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                            Login.Instance.startLoad();
                                        });
                                    }
                                    else
                                    {
                                        SaveVerify localSave = new SaveVerify(localSaveData);

                                        // A generic save from a different device is replaced by
                                        // the remote save without asking, and the method returns
                                        // here.
                                        if (localSave.deviceId != remoteSaveVerify.deviceId)
                                        {
                                            Login.Instance.MessageBox("登陆成功 ID:" + LoginManager.instance.AccountID, () =>
                                            {
                                                UnityEngine.Debug.Log("本地用户存档为空 登陆成功");
                                                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", remoteSave);
                                                loginDone = true;
                                                isOnProcessing = false;
                                                UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                                Login.Instance.startLoad();
                                            });
                                            return;
                                        }
                                        else
                                        {
                                            UnityEngine.Debug.Log("存档id 相同");
                                        }

                                        // A remote save whose gameVersion is newer than the
                                        // running Application.version, as judged by
                                        // GameUtils.IsVersionSmaller, blocks login and asks the
                                        // player to upgrade.
                                        if (GameUtils.IsVersionSmaller(Application.version, remoteSaveVerify.gameVersion))
                                        {
                                            Log("服务器存档版本大于本地版本");

                                            Login.Instance.MessageBox(string.Format(Localization.Get("login_19", "客户端版本过低，无法使用该存档存档。请将游戏版本号升级至{0}"), remoteSaveVerify.gameVersion), () =>
                                            {
                                                loginDone = false;
                                                isOnProcessing = false;
                                                Login.Instance.SetLoginButtonState(true);
                                            });
                                        }
                                        else if (localSave.gameTime > remoteSaveVerify.gameTime)
                                        {
                                            // Only a strictly larger local gameTime keeps the
                                            // local save, and ties go to the server. For example,
                                            // local 120 against remote 100 keeps local, while 100
                                            // against 100 applies the remote save.
                                            UnityEngine.Debug.Log("本地存档较新");

                                            //本地存档大于服务器存档
                                            Login.Instance.MessageBox("登陆成功 ID:" + LoginManager.instance.AccountID, () =>
                                            {
                                                // The local bytes are written back as they are.
                                                // Nothing is uploaded on this path.
                                                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", localSaveData);
                                                isOnProcessing = false;
                                                UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                                loginDone = true;
                                                Login.Instance.startLoad();
                                            });

                                        }
                                        else
                                        {
                                            UnityEngine.Debug.Log("服务器存档较新");
                                            //服务器存档大于本地存档
                                            Login.Instance.MessageBox("登陆成功 ID:" + LoginManager.instance.AccountID, () =>
                                            {
                                                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetByteArray("save_data", remoteSave);
                                                isOnProcessing = false;
                                                UpdateSaveAccountIdAndProfileToken(LoginManager.instance.AccountID);
                                                loginDone = true;
                                                Login.Instance.startLoad();
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.Log("下载存档失败");
                        Login.Instance.MessageBox("下载远程存档失败，请重试 " + downloadError, () =>
                        {
                            loginDone = false;
                            isOnProcessing = false;
                            Login.Instance.SetLoginButtonState(true);
                        });
                    }
                });
            }
        }
        else
        {
            // Log has an empty body, so this failure reason is not output. The Debug.Log calls
            // are.
            Log("拉取存档失败:" + info);
            // A validate-time error also logs out, so the next attempt starts from a fresh login.
            if (info == ReturnCode.ER_ValidateTimeError.ToString())
            {
                LoginManager.instance.Logout(true);
                UnityEngine.Debug.Log("validateTimeError 退出登陆");
            }
            Login.Instance.MessageBox("获取存档失败，请重试", () =>
            {
                isOnProcessing = false;
                Login.Instance.SetLoginButtonState(true);
            });
        }
    }

    /// <summary>
    /// Only the matching sub-channel is changed. SaveVerify adds count gems and ApplySave produces
    /// the new bytes. Any exception is logged and the input is returned as it was.
    /// </summary>
    byte[] fixHuaweSaveUpgrade(byte[] savedata, int count)
    {
        if (GameChannelMgr.SharedInstance.CurrentSubChannelID == SUBCHANNELS.HuaWei.ToString())
        {
            try
            {
                SaveVerify s = new SaveVerify(savedata);
                s.AddGem(count);
                return s.ApplySave();
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.Log("add gem error:" + e.Message);
            }
            return savedata;
        }
        else
        {
            UnityEngine.Debug.Log("not huawei");
            return savedata;
        }
    }

    /// <summary>
    /// Has an empty body, so every Log call in this class produces no output.
    /// </summary>
    private void Log(object info)
    {
    }
}
