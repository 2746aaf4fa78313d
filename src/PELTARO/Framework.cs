/*
 * Shared groundwork for the game's managers: two generic singleton bases, an attribute that names
 * a scripting symbol, the enums of results, platforms and SDKs, and BaseSDKInfo, the serializable
 * settings record that SDK-specific info classes such as LoginSDKInfo extend.
 */
using System;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// Scene singleton: the scene's T, else a new object carrying T.
    /// </summary>
    public class SingletonMonoBehaviourClass<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        /// <summary>
        /// Static fields of a generic class are separate for each closed type, so each T keeps its
        /// own instance.
        /// </summary>
        static T _instance;

        public static T instance
        {
            get
            {
                // Unity's overloaded == makes a destroyed component compare equal to null, so
                // after the instance is destroyed the next read searches or creates again.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Awake claims the slot only when it is empty, so with two T in the scene the one cached
        /// first stays the instance, and the other is not destroyed here.
        /// </summary>
        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
            }
        }
    }

    /// <summary>
    /// Plain singleton, made on first use.
    /// </summary>
    public class SingletonClass<T> where T : class, new()
    {
        static T _instance;

        public static T instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new T();
                }
                return _instance;
            }
        }
    }

    /// <summary>
    /// Names the scripting symbol that switches a class's logging on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MacroDependencyAttribute : Attribute
    {
        public string Macro;

        public MacroDependencyAttribute(string macro)
        {
            Macro = macro;
        }
    }

    public enum ResultEnum { Ok, Failed }

    /// <summary>
    /// The values are powers of two, so an SDK that runs on both platforms stores iOS | Android,
    /// which is 3, in AvailablePlatform.
    /// </summary>
    [Flags]
    public enum PlatformType { iOS = 1, Android = 2 }

    public enum ObtainMethodType { Download }

    public enum IAPProductType { Consumable }

    public enum IAPSDKEnum
    {
        DummyIAPSDKInfo, HuaWeiIAPSDKInfo, YiJieIAPSDKInfo, UnityIAPSDKInfo, JinLiIAPSDKInfo,
        OppoIAPSDKInfo, VivoIAPSDKInfo, MeiZuIAPSDKInfo, UCIAPSDKInfo, WDJIAPSDKInfo
    }

    public enum HotUpdateSDKEnum { DummyHotUpdateSDKInfo, LeBianHotUpdateSDKInfo }

    public enum AdSDKEnum
    {
        DummyAdSDKInfo, ChanceAdSDKInfo, TapjoyAdSDKInfo, AdMobAdSDKInfo, ChartboostAdSDKInfo,
        MeiZuAdSDKInfo, UnityAdsAdSDKInfo, WZAdSDKInfo
    }

    public enum LoginSDKEnum { SMSLoginSDKInfo, MsdkLoginSDKInfo }

    public enum LeBianApplicationEnum { Default }

    /// <summary>
    /// One SDK's configuration: its enum's name, whether it is switched on, and where it runs.
    /// </summary>
    [Serializable]
    public class BaseSDKInfo<TEnum> where TEnum : struct
    {
        public string Name;
        public bool IsActive;
        /// <summary>PlatformType flags</summary>
        public int AvailablePlatform;
        /// <summary>ObtainMethodType</summary>
        public int AvailableType;

        public BaseSDKInfo(TEnum sdkenum, bool active = false)
        {
            // Name keeps the member's text, e.g. LoginSDKEnum.SMSLoginSDKInfo gives
            // "SMSLoginSDKInfo", which LoginManager turns back into the enum with Enum.Parse.
            Name = sdkenum.ToString();
            IsActive = active;
        }
    }
}
