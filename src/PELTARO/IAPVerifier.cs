/*
 * Talks to the verification server over HTTP to list a user's unprocessed deals and to mark deals
 * processed. Init stores the server URL and the client id in static fields shared by every caller,
 * and both requests read them; IAPManager calls Init before each request. Responses come back
 * asynchronously through the callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// 交易資料
    /// </summary>
    public class IAPDeal
    {
        /// <summary>
        /// 交易號碼
        /// </summary>
        public string TransactionID;

        /// <summary>
        /// 購買項目
        /// </summary>
        public string PayItem;        
    }

    /// <summary>
    /// IAP驗證
    /// </summary>
    public class IAPVerifier
    {
        /// <summary>
        /// 交易機構URL
        /// </summary>
        private static string _url;

        /// <summary>
        /// 購買者ID
        /// </summary>
        private static string _clientid;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="url">服務使用URL</param>
        /// <param name="id">購買者ID</param>
        public static void Init(string url, string id)
        {
            // Null or empty arguments keep the earlier value, so a later Init with an empty id
            // does not clear a stored one.
            if (!string.IsNullOrEmpty(url)) _url = url;
            if (!string.IsNullOrEmpty(id)) _clientid = id;
        }
        
        /// <summary>
        /// 取得未完成交易
        /// </summary>
        /// <param name="callback">callback內容</param>
        public static void GetUnprocessedDeals(System.Action<List<IAPDeal>> callback)
        {
            // Without both values, the method returns at once and the callback is never invoked,
            // so callers waiting on it get no reply.
            if (string.IsNullOrEmpty(_url) || string.IsNullOrEmpty(_clientid))
                return;            

            WWWForm form = new WWWForm();
            form.AddField("clientid", _clientid);          
            HTTP.Request request = new HTTP.Request(_url + "/IAP_Query", form);

            HTTP.UniWeb.Instance.Send(request, response =>
            {
                try
                {
                    // The body is parsed as a JSON array of deals. A parse error ends in the catch
                    // below, and a literal null body yields a null list.
                    var query = Newtonsoft.Json.JsonConvert.DeserializeObject<List<IAPDeal>>(response.Text);
                    if (callback != null) callback(query);
                }
                catch (Exception ex)
                {
                    Debug.Log("GetUnprocessedDeals error:" + ex.Message);
                    // A null list is the failure signal that IAPManager turns into "Failed".
                    if (callback != null) callback(null);
                }
            });
        }

        /// <summary>
        /// 處理交易
        /// </summary>
        /// <param name="transids">交易號碼</param>
        /// <param name="callback">callback內容</param>
        public static void ProcessDeals(List<string> transids, System.Action<string> callback)
        {
            if (string.IsNullOrEmpty(_url) || string.IsNullOrEmpty(_clientid))
                return;

            // The ids go out as one JSON array in the trans field, e.g. ["t1","t2"].
            var transjson = Newtonsoft.Json.JsonConvert.SerializeObject(transids);
            WWWForm form = new WWWForm();
            form.AddField("clientid", _clientid);
            form.AddField("trans", transjson);
            HTTP.Request request = new HTTP.Request(_url + "/IAP_Processed", form);

            HTTP.UniWeb.Instance.Send(request, response =>
            {
                if (response.Text == "OK") Debug.Log("ProcessDeals OK");
                else Debug.Log("ProcessDeals failed");
                // The raw response text is handed back whether or not it was "OK".
                if (callback != null) callback(response.Text);
            });
        }
    }
}
