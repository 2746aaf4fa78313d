using System;
using Antares.SI;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace Hospital
{
    /// <summary>
    /// The local account state (which account owns the local save, the profile token) and the
    /// profile and save calls to the game server.
    /// </summary>
    public class AccountMgr
    {
        const string SAVE_ACCOUNT_ID_KEY = "SaveAccountId";
        const string PROFILE_TOKEN_KEY = "ProfileToken";
        const string SAVE_KEY = "save_data";

        public static AccountMgr Inst
        {
            get { return PELTARO.SingletonClass<AccountMgr>.instance; }
        }

        /// <summary>The account that the local save belongs to; empty when none.</summary>
        public string SaveAccountId
        {
            get { return PlayerPrefs.GetString(SAVE_ACCOUNT_ID_KEY, string.Empty); }
        }

        public string ProfileToken
        {
            get { return PlayerPrefs.GetString(PROFILE_TOKEN_KEY, string.Empty); }
        }

        /// <summary>True once the local save has been tied to a third-party account.</summary>
        public bool IsThirdPartUpgraded
        {
            get { return !string.IsNullOrEmpty(SaveAccountId); }
        }

        public void SetSaveAccountId(string accountId)
        {
            PlayerPrefs.SetString(SAVE_ACCOUNT_ID_KEY, accountId);
        }

        public void SetProfileToken(string token)
        {
            PlayerPrefs.SetString(PROFILE_TOKEN_KEY, token);
        }

        public void ClearSave()
        {
            ObscuredPrefs.SetByteArray(SAVE_KEY, new byte[0]);
        }

        /// <summary>Clears the save and the account state.</summary>
        public void Clean()
        {
            ClearSave();
            SetSaveAccountId(string.Empty);
            SetProfileToken(string.Empty);
        }

        /// <summary>
        /// Answers (succeed, info, profile, error); the profile is null while the account has no
        /// save on the server.
        /// </summary>
        public void GetProfile(string accountId, Action<bool, string, _profileDBTable_, string> callback)
        {
            var form = new WWWForm();
            form.AddField("accountId", accountId);
            ClientProtocolHelper.Post("/profile/get", form, (error, answer) =>
            {
                if (error != null)
                {
                    callback(false, error, null, error);
                    return;
                }
                string result = (string)answer["result"];
                if (result != ReturnCode.OK.ToString())
                {
                    callback(false, result, null, result);
                    return;
                }
                var profile = answer["profile"];
                callback(true, result, profile == null || profile.Type == Newtonsoft.Json.Linq.JTokenType.Null ? null : profile.ToObject<_profileDBTable_>(), null);
            });
        }

        /// <summary>
        /// Uploads the compressed save; answers ("success", new token) and keeps the token, or
        /// (error, info).
        /// </summary>
        public void UploadProfile(string accountId, byte[] compressedSave, long serial, string deviceId, Action<string, string> callback, bool force)
        {
            var form = new WWWForm();
            form.AddField("accountId", accountId);
            form.AddField("save", Convert.ToBase64String(compressedSave));
            form.AddField("serial", serial.ToString());
            form.AddField("deviceId", deviceId);
            form.AddField("token", ProfileToken);
            form.AddField("force", force.ToString());
            ClientProtocolHelper.Post("/profile/upload", form, (error, answer) =>
            {
                if (error != null)
                {
                    callback(error, null);
                    return;
                }
                string result = (string)answer["result"];
                if (result == "success")
                {
                    SetProfileToken((string)answer["ProfileToken"]);
                }
                callback(result, (string)answer["ProfileToken"]);
            });
        }

        /// <summary>
        /// Answers (url, error, save): the save decompressed, or the error and null.
        /// </summary>
        public void DownloadSave(string url, Action<string, string, byte[]> callback)
        {
            HTTP.UniWeb.Instance.Send(new HTTP.Request("GET", url), response =>
            {
                if (response.exception != null || response.status != 200)
                {
                    callback(url, response.exception != null ? response.exception.Message : "HTTP " + response.status, null);
                    return;
                }
                try
                {
                    callback(url, null, BZip2CompressTool.Decompress(response.Bytes));
                }
                catch (Exception e)
                {
                    callback(url, e.Message, null);
                }
            });
        }
    }
}
