// Stand-in for the game's servers (not rebuilt): one small HTTP server on a loopback address, data
// in memory, answering the project's own client code: IAP verification and the YiJie order sync
// (/iap), accounts, sign-in, profiles and saves, and the Parse REST API (/parse).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend
{
    public class BackendServer
    {
        class Deal
        {
            public string TransactionID;
            public string PayItem;
            [JsonIgnore] public bool Processed;
        }

        readonly HttpListener listener = new HttpListener();
        readonly string baseUrl;
        readonly object gate = new object();
        readonly Dictionary<string, List<Deal>> deals = new Dictionary<string, List<Deal>>();
        readonly Dictionary<string, JObject> accounts = new Dictionary<string, JObject>();
        readonly Dictionary<string, string> sdkUsers = new Dictionary<string, string>();
        readonly Dictionary<string, JObject> profiles = new Dictionary<string, JObject>();
        readonly Dictionary<string, byte[]> blobs = new Dictionary<string, byte[]>();
        readonly Dictionary<string, List<JObject>> parseClasses = new Dictionary<string, List<JObject>>();

        public BackendServer(string address, int port)
        {
            baseUrl = "http://" + address + ":" + port;
            listener.Prefixes.Add(baseUrl + "/");
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Server <loopback address> <port>");
                Environment.Exit(2);
            }
            var server = new BackendServer(args[0], int.Parse(args[1]));
            server.Start();
            Console.WriteLine("backend listening on " + server.baseUrl);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }
            int status = 200;
            byte[] answer;
            try
            {
                byte[] body;
                using (var ms = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(ms);
                    body = ms.ToArray();
                }
                lock (gate)
                {
                    answer = Route(context.Request.HttpMethod, context.Request.Url, body, ref status);
                }
            }
            catch (Exception e)
            {
                status = 400;
                answer = Encoding.UTF8.GetBytes(e.Message);
            }
            Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status);
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        static byte[] Text(string text) { return Encoding.UTF8.GetBytes(text); }
        static byte[] Json(object value) { return Text(JsonConvert.SerializeObject(value)); }
        static string NewId() { return Guid.NewGuid().ToString("N"); }
        static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); }

        byte[] Route(string method, Uri url, byte[] body, ref int status)
        {
            string path = Uri.UnescapeDataString(url.AbsolutePath);
            if (path.StartsWith("/parse/"))
            {
                return Parse(method, path.Substring("/parse".Length), HttpUtility.ParseQueryString(url.Query), body, ref status);
            }
            if (path.StartsWith("/saves/") && blobs.ContainsKey(path))
            {
                return blobs[path];
            }
            var form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            switch (path)
            {
                case "/iap/IAP_Query": return Json(DealsOf(form["clientid"]).Where(d => !d.Processed));
                case "/iap/IAP_Processed":
                    var ids = JsonConvert.DeserializeObject<List<string>>(form["trans"]) ?? new List<string>();
                    foreach (var deal in DealsOf(form["clientid"]).Where(d => ids.Contains(d.TransactionID))) deal.Processed = true;
                    return Text("OK");
                case "/iap/yijie_sync":
                    // The order's info is "sku:userid".
                    var info = form["info"];
                    int split = info.LastIndexOf(':');
                    DealsOf(info.Substring(split + 1)).Add(new Deal { TransactionID = form["orderid"], PayItem = info.Substring(0, split) });
                    return Text("SUCCESS");
                case "/account/create": return CreateAccount(form["name"], form["offset"]);
                case "/account/couchbase_test": return CouchbaseTest(form["accountId"], form["table"]);
                case "/account/signin":
                    string key = form["appId"] + "/" + form["sdk"] + "/" + form["userid"];
                    if (!sdkUsers.ContainsKey(key)) sdkUsers[key] = (string)JObject.Parse(Encoding.UTF8.GetString(CreateAccount(form["userid"], "0")))["AccountId"];
                    return Json(new { result = "OK", AccountID = sdkUsers[key] });
                case "/profile/get":
                    if (!accounts.ContainsKey(form["accountId"])) return Json(new { result = "ER_AccountNotFound" });
                    return Json(new { result = "OK", profile = profiles.ContainsKey(form["accountId"]) ? profiles[form["accountId"]] : null });
                case "/profile/upload": return Upload(form);
            }
            status = 404;
            return Text("not found: " + path);
        }

        List<Deal> DealsOf(string clientid)
        {
            if (!deals.ContainsKey(clientid)) deals[clientid] = new List<Deal>();
            return deals[clientid];
        }

        byte[] CreateAccount(string name, string offset)
        {
            var row = new JObject { ["AccountId"] = NewId(), ["Name"] = name, ["LocalOffset"] = int.Parse(offset), ["ValidatePW"] = NewId().Substring(0, 12) };
            accounts[(string)row["AccountId"]] = row;
            return Json(row);
        }

        byte[] CouchbaseTest(string accountId, string table)
        {
            var clock = Stopwatch.StartNew();
            accounts[accountId] = JObject.Parse(table);
            float stored = (float)clock.Elapsed.TotalMilliseconds;
            clock.Restart();
            var readBack = accounts[accountId].ToString();
            float read = (float)clock.Elapsed.TotalMilliseconds;
            return Json(new { result = readBack == JObject.Parse(table).ToString() ? "success" : "read back differs", floats = new[] { stored, read } });
        }

        byte[] Upload(System.Collections.Specialized.NameValueCollection form)
        {
            string accountId = form["accountId"];
            if (!accounts.ContainsKey(accountId)) return Json(new { result = "ER_AccountNotFound" });
            string blob = "/saves/" + accountId + "/" + NewId();
            blobs[blob] = Convert.FromBase64String(form["save"]);
            var profile = new JObject
            {
                ["AccountId"] = accountId, ["S3_Uni_URL"] = baseUrl + blob, ["Serial"] = long.Parse(form["serial"]),
                ["DeviceId"] = form["deviceId"], ["ProfileToken"] = NewId(),
            };
            profiles[accountId] = profile;
            return Json(new { result = "success", ProfileToken = profile["ProfileToken"] });
        }

        byte[] Parse(string method, string path, System.Collections.Specialized.NameValueCollection query, byte[] body, ref int status)
        {
            var parts = path.Trim('/').Split('/');
            if (parts[0] == "files")
            {
                string file = "/parse/files/" + NewId() + "/" + parts[1];
                if (method == "POST")
                {
                    blobs[file] = body;
                    return Json(new { url = baseUrl + file, name = parts[1] });
                }
                file = "/parse" + path;
                if (blobs.ContainsKey(file)) return blobs[file];
                status = 404;
                return Text("no file");
            }
            if (parts[0] != "classes" || parts.Length < 2)
            {
                status = 404;
                return Text("not found");
            }
            if (!parseClasses.ContainsKey(parts[1])) parseClasses[parts[1]] = new List<JObject>();
            var docs = parseClasses[parts[1]];
            if (parts.Length == 2 && method == "POST")
            {
                var doc = JObject.Parse(Encoding.UTF8.GetString(body));
                doc["objectId"] = NewId();
                doc["createdAt"] = Now();
                docs.Add(doc);
                return Json(new { objectId = doc["objectId"], createdAt = doc["createdAt"] });
            }
            if (parts.Length == 2 && method == "GET")
            {
                return Json(new { results = List(docs, query) });
            }
            var found = parts.Length == 3 ? docs.FirstOrDefault(d => (string)d["objectId"] == parts[2]) : null;
            if (found == null)
            {
                status = 404;
                return Json(new { code = 101, error = "object not found" });
            }
            switch (method)
            {
                case "GET": return Json(found);
                case "PUT":
                    // The body is merged in literally, so a Parse field operation such as
                    // {"__op":"Increment"} is stored as that object, whereas the Parse REST API
                    // applies it.
                    found.Merge(JObject.Parse(Encoding.UTF8.GetString(body)));
                    found["updatedAt"] = Now();
                    return Json(new { updatedAt = found["updatedAt"] });
                case "DELETE":
                    docs.Remove(found);
                    return Json(new { });
            }
            status = 405;
            return Text("method not allowed");
        }

        /// <summary>
        /// where: the documents whose keys all equal the filter's; n1ql: SELECT * FROM `C` [LIMIT n] [OFFSET m].
        /// </summary>
        static IEnumerable<JObject> List(List<JObject> docs, System.Collections.Specialized.NameValueCollection query)
        {
            if (query["where"] != null)
            {
                var where = JObject.Parse(query["where"]);
                // Each filter key must deep-equal the document's value, so Parse constraints such
                // as $gt or $in are not evaluated. For example, {"score":{"$gt":5}} matches only
                // documents whose score is that very object, while Parse compares the numbers.
                return docs.Where(d => where.Properties().All(p => JToken.DeepEquals(d[p.Name], p.Value))).ToList();
            }
            if (query["n1ql"] != null)
            {
                var m = Regex.Match(query["n1ql"], @"^SELECT \* FROM `\w+`(?: LIMIT (\d+))?(?: OFFSET (\d+))?$", RegexOptions.IgnoreCase);
                if (!m.Success) throw new ArgumentException("unsupported n1ql: " + query["n1ql"]);
                IEnumerable<JObject> rows = docs;
                if (m.Groups[2].Success) rows = rows.Skip(int.Parse(m.Groups[2].Value));
                if (m.Groups[1].Success) rows = rows.Take(int.Parse(m.Groups[1].Value));
                return rows.ToList();
            }
            // The limit, skip and order parameters that the Parse REST API honours are never read
            // in this method, so every matching document comes back in insertion order.
            return docs.ToList();
        }
    }
}
