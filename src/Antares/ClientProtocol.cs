using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Antares.SI
{
    /// <summary>
    /// The game server's answer codes.
    /// </summary>
    public enum ReturnCode { OK, ER_ValidateTimeError, ER_AccountNotFound }

    /// <summary>
    /// A player's profile row; S3_Uni_URL serves its save.
    /// </summary>
    public class _profileDBTable_
    {
        public string S3_Uni_URL;
    }

    public static class ClientProtocol
    {
        public static void SetAppId(string appId)
        {
            ClientProtocolHelper.appId = appId;
        }
    }

    /// <summary>
    /// Reaches the game server at the address of the settings data file
    /// (Assets/Resources/ServerSettings.json, GameServerURL): form posts answered with JSON.
    /// </summary>
    public static class ClientProtocolHelper
    {
        public static string appId;

        public static string ServerURL
        {
            get { return (string)JObject.Parse(((TextAsset)Resources.Load("ServerSettings")).text)["GameServerURL"]; }
        }

        /// <summary>
        /// Posts the form with the app id; the callback gets the answer, or the error and null.
        /// </summary>
        public static void Post(string path, WWWForm form, Action<string, JObject> callback)
        {
            form.AddField("appId", appId);
            HTTP.UniWeb.Instance.Send(new HTTP.Request(ServerURL + path, form), response =>
            {
                if (response.exception != null)
                {
                    callback(response.exception.Message, null);
                    return;
                }
                try
                {
                    callback(null, JObject.Parse(response.Text));
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    callback("HTTP " + response.status + " " + response.Text, null);
                }
            });
        }
    }
}
