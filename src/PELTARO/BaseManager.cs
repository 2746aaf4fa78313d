using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// Base of the SDK managers. The data file Assets/Resources/&lt;Manager&gt;.json holds the SDK
    /// infos ("SDKInfos", each made as the class named like its enum where there is one, else as
    /// TInfo) and the keys that SaveLoadCustomFunc reads. Calls are handed to each active SDK by
    /// name: &lt;prefix&gt;&lt;SDK name&gt;.
    /// </summary>
    public class BaseManager<TManager, TInfo, TEnum> : SingletonMonoBehaviourClass<TManager>
        where TManager : MonoBehaviour, new()
        where TInfo : BaseSDKInfo<TEnum>
        where TEnum : struct
    {
        const string SDK_INFOS_KEY = "SDKInfos";
        const BindingFlags METHOD_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        List<TInfo> _sdkInfos = new List<TInfo>();

        protected override void Awake()
        {
            base.Awake();
            InitManager();
        }

        /// <summary>
        /// Loads the SDK infos and the custom keys from the data file.
        /// </summary>
        public void InitManager()
        {
            _sdkInfos = new List<TInfo>();
            var asset = Resources.Load(typeof(TManager).Name) as TextAsset;
            if (asset == null)
            {
                Debug.LogWarning(typeof(TManager).Name + " has no data file");
                SaveLoadCustomFunc(null, false);
                return;
            }
            var root = JObject.Parse(asset.text);
            var infos = root[SDK_INFOS_KEY] as JArray;
            if (infos != null)
            {
                foreach (JObject item in infos)
                {
                    TEnum sdkenum;
                    if (!Enum.TryParse((string)item["Name"], out sdkenum))
                    {
                        continue;
                    }
                    TInfo info = CreateSDKInfo(sdkenum);
                    JsonConvert.PopulateObject(item.ToString(), info);
                    _sdkInfos.Add(info);
                }
            }
            root.Remove(SDK_INFOS_KEY);
            SaveLoadCustomFunc(root.ToObject<Dictionary<string, object>>(), false);
        }

        static TInfo CreateSDKInfo(TEnum sdkenum)
        {
            Type named = typeof(TInfo).Assembly.GetType(typeof(TInfo).Namespace + "." + sdkenum);
            if (named != null && typeof(TInfo).IsAssignableFrom(named) && named.GetConstructor(Type.EmptyTypes) != null)
            {
                return (TInfo)Activator.CreateInstance(named);
            }
            return (TInfo)Activator.CreateInstance(typeof(TInfo), sdkenum, false);
        }

        /// <summary>
        /// Writes the SDK infos and the custom keys back to the data file.
        /// </summary>
        public void SaveConfigData()
        {
            var dic = new Dictionary<string, object>();
            dic.Add(SDK_INFOS_KEY, _sdkInfos);
            SaveLoadCustomFunc(dic, true);
            string path = Path.Combine(Application.dataPath, "Resources", typeof(TManager).Name + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(dic, Formatting.Indented));
        }

        /// <summary>
        /// Reads (isSerialize false) or writes (true) the manager's own keys of the data file.
        /// </summary>
        public virtual void SaveLoadCustomFunc(Dictionary<string, object> dic, bool isSerialize)
        {
        }

        public TInfo GetSDKInfo(TEnum sdkenum)
        {
            return _sdkInfos.FirstOrDefault(info => info.Name == sdkenum.ToString());
        }

        public List<TInfo> GetCurrentSDKInfos()
        {
            return _sdkInfos;
        }

        /// <summary>
        /// Calls Init_&lt;Name&gt;(args, callback) of each active SDK.
        /// </summary>
        public void Init(Hashtable args, System.Action<TInfo, ResultEnum, Hashtable> callback)
        {
            DispatchCall("Init_", args, callback);
        }

        /// <summary>
        /// Calls &lt;prefix&gt;&lt;Name&gt;(args) of each active SDK where the manager has that method.
        /// </summary>
        public void DispatchCall(string prefix, params object[] args)
        {
            foreach (var info in _sdkInfos.ToList())
            {
                if (info.IsActive)
                {
                    CallSDK(prefix + info.Name, args);
                }
            }
        }

        protected void CallSDK(string method, object[] args)
        {
            MethodInfo m = GetType().GetMethod(method, METHOD_FLAGS);
            if (m != null && m.GetParameters().Length == args.Length)
            {
                m.Invoke(this, args);
            }
        }
    }
}
