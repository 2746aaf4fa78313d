/*
 * Signs the player in through a login SDK, whose user id is posted to the game server. The
 * server's AccountID and each SDK's user id are kept in PlayerPrefs, which LoginData reads and
 * Logout deletes. Init and Login dispatch to private per-SDK methods whose names are built from
 * the LoginSDKEnum text. Each Login_ method waits for its SDK's SignIn callback, and
 * SignInAtServer then reports the outcome through the OnLogin event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Antares.SI;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// 登陆SDK信息
    /// </summary>
    [Serializable]
    public class LoginSDKInfo : BaseSDKInfo<LoginSDKEnum>
    {
        /// <summary>A force-login SDK's user id keys the saves.</summary>
        public bool ForceLogin;
        /// <summary>The SDK does not carry over old saves: a new user starts a new game.</summary>
        public bool AlterSave;

        public LoginSDKInfo(LoginSDKEnum sdkenum, bool active = false) : base(sdkenum, active)
        {
        }
    }

    /// <summary>
    /// Who is signed in: the user id of each SDK, kept in PlayerPrefs.
    /// </summary>
    public class LoginData
    {
        public string GetSDKauthUserId(LoginSDKEnum sdk)
        {
            // The key joins AUTH_KEY and the enum text, e.g. Login_Auth_MsdkLoginSDKInfo. An SDK
            // that was never signed in gives the null default, which IsSDKauthed counts as not
            // authed.
            return PlayerPrefs.GetString(LoginManager.AUTH_KEY + sdk, null);
        }

        public bool IsSDKauthed(LoginSDKEnum sdk)
        {
            return !string.IsNullOrEmpty(GetSDKauthUserId(sdk));
        }
    }

    /// <summary>
    /// 登陆管理: sign-in through the login SDKs, then at the game server, which answers the
    /// AccountID. The login state outlives a run.
    /// </summary>
    [Serializable]
    public class LoginManager : BaseManager<LoginManager, LoginSDKInfo, LoginSDKEnum>
    {
        internal const string AUTH_KEY = "Login_Auth_";
        const string ACCOUNT_ID_KEY = "Login_AccountID";

        public string AppId;

        public event Action<string, Hashtable> OnLogin;
        public event Action<LoginSDKInfo, Hashtable> SDKautoLogin;

        Action<string> _androidToastAction;
        Func<bool> _checkInGameAction;
        readonly LoginData _loginData = new LoginData();

        /// <summary>The active SDKs.</summary>
        public List<LoginSDKEnum> PreFetchSDKInfoEnum
        {
            get
            {
                // Enum.Parse turns each Name back into its member and throws if a Name matches
                // none.
                return GetCurrentSDKInfos().Where(info => info.IsActive)
                    .Select(info => (LoginSDKEnum)Enum.Parse(typeof(LoginSDKEnum), info.Name)).ToList();
            }
        }

        public string AccountID
        {
            // An empty string means signed out, and IsLogin tests only this value.
            get { return PlayerPrefs.GetString(ACCOUNT_ID_KEY, string.Empty); }
        }

        public override void SaveLoadCustomFunc(Dictionary<string, object> dic, bool isSerialize)
        {
            // Saving writes AppId. Loading sets it only when the dictionary holds the key, so a
            // null dictionary or a missing key leaves AppId as it was.
            if (isSerialize)
            {
                dic["AppId"] = AppId;
            }
            else if (dic != null && dic.ContainsKey("AppId"))
            {
                AppId = (string)dic["AppId"];
            }
        }

        /// <summary>
        /// Calls Init_&lt;Name&gt;(args, callback) of each SDK given; done is called after them.
        /// </summary>
        public void InitWithSDK(Hashtable args, HashSet<LoginSDKEnum> sdks, Action<LoginSDKInfo, ResultEnum, Hashtable> callback, Action done)
        {
            foreach (var sdk in sdks)
            {
                // The enum text completes the method name, e.g. SMSLoginSDKInfo leads to
                // Init_SMSLoginSDKInfo, so each LoginSDKEnum member needs its own Init_ method
                // below.
                CallSDK("Init_" + sdk, new object[] { args, callback });
            }
            // done runs as soon as the loop ends, not when the callbacks arrive. Both Init_
            // methods below answer synchronously, so here each callback comes before done.
            if (done != null)
            {
                done();
            }
        }

        public bool IsSDKForceLogin(LoginSDKEnum sdk)
        {
            var info = GetSDKInfo(sdk);
            // An SDK with no info counts as not force-login.
            return info != null && info.ForceLogin;
        }

        public bool IsLogin()
        {
            return !string.IsNullOrEmpty(AccountID);
        }

        public LoginData GetLoginData()
        {
            return _loginData;
        }

        /// <summary>
        /// Signs in with the SDK, then at the game server; raises OnLogin with "success", or with
        /// "err_cancel" or the error.
        /// </summary>
        public void Login(LoginSDKEnum sdk, Hashtable table)
        {
            CallSDK("Login_" + sdk, new object[] { table });
        }

        public void Logout(bool clearAuth)
        {
            // Deleting only the account id makes IsLogin false but keeps the SDK user ids. With
            // clearAuth set, the user ids are also removed for every LoginSDKEnum member.
            PlayerPrefs.DeleteKey(ACCOUNT_ID_KEY);
            if (clearAuth)
            {
                foreach (LoginSDKEnum sdk in Enum.GetValues(typeof(LoginSDKEnum)))
                {
                    PlayerPrefs.DeleteKey(AUTH_KEY + sdk);
                }
            }
        }

        public void ClearAllDeleagate()
        {
            // Setting the events to null removes every subscriber at once.
            OnLogin = null;
            SDKautoLogin = null;
        }

        public void SetAndroidToaseAcion(Action<string> action)
        {
            _androidToastAction = action;
        }

        public void SetCheckInGameAction(Func<bool> action)
        {
            _checkInGameAction = action;
        }

        void Init_SMSLoginSDKInfo(Hashtable args, Action<LoginSDKInfo, ResultEnum, Hashtable> callback)
        {
            InitDone(LoginSDKEnum.SMSLoginSDKInfo, args, callback);
        }

        void Init_MsdkLoginSDKInfo(Hashtable args, Action<LoginSDKInfo, ResultEnum, Hashtable> callback)
        {
            InitDone(LoginSDKEnum.MsdkLoginSDKInfo, args, callback);
        }

        void InitDone(LoginSDKEnum sdk, Hashtable args, Action<LoginSDKInfo, ResultEnum, Hashtable> callback)
        {
            if (callback != null)
            {
                callback(GetSDKInfo(sdk), ResultEnum.Ok, args);
            }
        }

        void Login_SMSLoginSDKInfo(Hashtable table)
        {
            // SignIn answers later, and the lambda carries the SDK and the caller's table on to
            // the server step.
            SMSLoginSDK.SignIn(userId => SignInAtServer(LoginSDKEnum.SMSLoginSDKInfo, userId, table));
        }

        void Login_MsdkLoginSDKInfo(Hashtable table)
        {
            MsdkLoginSDK.SignIn(userId => SignInAtServer(LoginSDKEnum.MsdkLoginSDKInfo, userId, table));
        }

        void SignInAtServer(LoginSDKEnum sdk, string userId, Hashtable table)
        {
            // A null or empty user id from the SDK means the sign-in was cancelled: OnLogin gets
            // "err_cancel" and the server is not called.
            if (string.IsNullOrEmpty(userId))
            {
                RaiseLogin("err_cancel", table);
                return;
            }
            var form = new WWWForm();
            form.AddField("sdk", sdk.ToString());
            form.AddField("userid", userId);
            ClientProtocolHelper.Post("/account/signin", form, (error, answer) =>
            {
                if (error != null)
                {
                    // On a server error, the toast action, if set, shows the message before
                    // OnLogin receives it.
                    if (_androidToastAction != null)
                    {
                        _androidToastAction(error);
                    }
                    RaiseLogin(error, table);
                    return;
                }
                // The user id and AccountID are stored only after the server answers, so a failed
                // sign-in leaves the earlier login state in place.
                PlayerPrefs.SetString(AUTH_KEY + sdk, userId);
                PlayerPrefs.SetString(ACCOUNT_ID_KEY, (string)answer["AccountID"]);
                // The caller's table is changed in place, so OnLogin listeners find the AccountID
                // in it, read back from the PlayerPrefs value just written.
                table["AccountID"] = AccountID;
                RaiseLogin("success", table);
            });
        }

        void RaiseLogin(string info, Hashtable table)
        {
            // With no subscriber the result is dropped.
            if (OnLogin != null)
            {
                OnLogin(info, table);
            }
        }
    }
}
