/*
 * Small helpers used around login and saves: a channel setting loaded once from a Resources text
 * asset and then cached, UI text looked up by key, a part-by-part numeric version comparison,
 * BZip2 compression of byte arrays, and a lookup of proxies by name on a single facade instance.
 * The channel and localization lookups both fall back to empty or default values when their asset
 * is missing, instead of throwing.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Hospital
{
    public enum SUBCHANNELS { XiaoMi, HuaWei }

    /// <summary>
    /// The channel this build is published on, from the data file Assets/Resources/GameChannel.json.
    /// </summary>
    public class GameChannelMgr
    {
        static GameChannelMgr sharedInstance;

        public string UMengChannelID;
        public string CurrentSubChannelID;

        public static GameChannelMgr SharedInstance
        {
            get
            {
                // Built on first access only; with no asset the instance has null fields, and
                // later calls never read the file again.
                if (sharedInstance == null)
                {
                    var asset = Resources.Load("GameChannel") as TextAsset;
                    sharedInstance = asset == null ? new GameChannelMgr() : JsonConvert.DeserializeObject<GameChannelMgr>(asset.text);
                }
                return sharedInstance;
            }
        }
    }

    /// <summary>
    /// Text of the game's UI by key, from the data file Assets/Resources/Localization.json.
    /// </summary>
    public static class Localization
    {
        public static string Get(string key, string defaultText)
        {
            var asset = Resources.Load("Localization") as TextAsset;
            // Reloaded and parsed on every call, nothing is cached; a missing asset or a missing
            // key gives defaultText.
            var table = asset == null ? null : JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, string>>(asset.text);
            string text;
            return table != null && table.TryGetValue(key, out text) ? text : defaultText;
        }
    }

    public static class GameUtils
    {
        /// <summary>
        /// True when dotted version a is older than b, part by part as numbers ("1.9" &lt; "1.10").
        /// </summary>
        public static bool IsVersionSmaller(string a, string b)
        {
            var pa = (a ?? string.Empty).Split('.');
            var pb = (b ?? string.Empty).Split('.');
            // Runs over the longer version, and a missing part counts as 0, so "1.0" and "1" are
            // equal; for "1.9" against "1.10" part 0 is 1 and 1, then part 1 is 9 < 10, so the
            // answer is true.
            for (int i = 0; i < System.Math.Max(pa.Length, pb.Length); i++)
            {
                int x = 0, y = 0;
                // A part that is not a number leaves 0, so "1.a" compares equal to "1.0".
                if (i < pa.Length) int.TryParse(pa[i], out x);
                if (i < pb.Length) int.TryParse(pb[i], out y);
                if (x != y)
                {
                    return x < y;
                }
            }
            // Equal versions are not smaller, so the answer is false.
            return false;
        }
    }

    public static class BZip2CompressTool
    {
        public static byte[] Compress(byte[] data, int level)
        {
            using (var output = new System.IO.MemoryStream())
            {
                // The BZip2 stream must be disposed before ToArray so its last block is flushed
                // into output; ToArray still works on a MemoryStream once it is closed.
                using (var bzip = new ICSharpCode.SharpZipLib.BZip2.BZip2OutputStream(output, level))
                {
                    bzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            using (var input = new System.IO.MemoryStream(data))
            using (var output = new System.IO.MemoryStream())
            {
                // The whole input is decompressed into output; corrupt data throws, and
                // DownloadSave catches that.
                ICSharpCode.SharpZipLib.BZip2.BZip2.Decompress(input, output, false);
                return output.ToArray();
            }
        }
    }

    /// <summary>
    /// The game's facade: its proxies by name.
    /// </summary>
    public class GameFacade
    {
        static readonly GameFacade instance = new GameFacade();
        readonly System.Collections.Generic.Dictionary<string, object> proxies = new System.Collections.Generic.Dictionary<string, object>();

        public static GameFacade Instance { get { return instance; } }

        public bool HasProxy(string name)
        {
            return proxies.ContainsKey(name);
        }

        public object RetrieveProxy(string name)
        {
            object proxy;
            // An unknown name gives null rather than an exception.
            return proxies.TryGetValue(name, out proxy) ? proxy : null;
        }
    }

    /// <summary>
    /// Bridge between the login layer and the game; HOSPITAL_CREATE_DONE once play has started.
    /// </summary>
    public class BridgeProxy
    {
        public bool HOSPITAL_CREATE_DONE;
    }
}
