using System;
using System.Collections.Generic;
using Antares.SI;
using Newtonsoft.Json;
using UnityEngine;

namespace TcpCommunication.Protobuf
{
    /// <summary>
    /// An account row.
    /// </summary>
    public class _accountDBTable_
    {
        public string AccountId;
        public string Name;
        public int LocalOffset;
        public string ValidatePW;
    }

    public class ProtocolHelper
    {
        /// <summary>
        /// The local time zone's offset from UTC at that time, in minutes.
        /// </summary>
        public int GetLocalOffset(DateTime time)
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(time).TotalMinutes;
        }
    }

    /// <summary>
    /// Account calls to the game server.
    /// </summary>
    public class CommonBaseProtocol
    {
        const string VALIDATE_PW_KEY = "ValidatePW";

        /// <summary>
        /// Creates an account; keeps its ValidatePW in PlayerPrefs and answers "success" with the
        /// account row, or the error.
        /// </summary>
        public void AutoCreateAccount(string name, string password, int localOffset, Action<string, _accountDBTable_> callback, MonoBehaviour owner)
        {
            var form = new WWWForm();
            form.AddField("name", name);
            form.AddField("password", password);
            form.AddField("offset", localOffset.ToString());
            ClientProtocolHelper.Post("/account/create", form, (error, answer) =>
            {
                if (error != null)
                {
                    callback(error, null);
                    return;
                }
                var table = answer.ToObject<_accountDBTable_>();
                PlayerPrefs.SetString(VALIDATE_PW_KEY, table.ValidatePW);
                callback("success", table);
            });
        }

        /// <summary>
        /// Has the server store the account row and read it back; answers "success" with the
        /// milliseconds that each step took, or the error.
        /// </summary>
        public void CouchbaseTest(string accountId, _accountDBTable_ table, Action<string, List<float>> callback, MonoBehaviour owner)
        {
            var form = new WWWForm();
            form.AddField("accountId", accountId);
            form.AddField("table", JsonConvert.SerializeObject(table));
            ClientProtocolHelper.Post("/account/couchbase_test", form, (error, answer) =>
            {
                if (error != null)
                {
                    callback(error, null);
                    return;
                }
                callback((string)answer["result"], answer["floats"] == null ? null : answer["floats"].ToObject<List<float>>());
            });
        }
    }
}
