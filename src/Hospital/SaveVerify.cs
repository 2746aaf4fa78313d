using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Hospital
{
    /// <summary>
    /// Reads a save (JSON: serial, deviceId, gameVersion, gameTime, gem). isPorcessed is false when
    /// the bytes are not such a save.
    /// </summary>
    public class SaveVerify
    {
        readonly JObject save;

        public bool isPorcessed { get; private set; }
        public long serial { get; private set; }
        public string deviceId { get; private set; }
        public string gameVersion { get; private set; }
        public double gameTime { get; private set; }
        public int gem { get; private set; }

        public SaveVerify(byte[] data)
        {
            try
            {
                save = JObject.Parse(Encoding.UTF8.GetString(data));
                serial = (long)save["serial"];
                deviceId = (string)save["deviceId"];
                gameVersion = (string)save["gameVersion"];
                gameTime = (double)save["gameTime"];
                gem = (int)save["gem"];
                isPorcessed = true;
            }
            catch (Exception)
            {
                isPorcessed = false;
            }
        }

        public void AddGem(int count)
        {
            gem += count;
        }

        /// <summary>The save's bytes with the changes made.</summary>
        public byte[] ApplySave()
        {
            save["gem"] = gem;
            return Encoding.UTF8.GetBytes(save.ToString(Newtonsoft.Json.Formatting.None));
        }
    }
}
