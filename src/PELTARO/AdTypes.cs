/*
 * Shared types of the ad layer: the ad SDK info with its map from provider names to class
 * prefixes, one enum of providers for each ad type, the interfaces that providers implement, the
 * results they report, and the mediation profile read from JSON. M_Settings uses MapEnum and
 * SDKenum to find a provider class and its SDK, and AdPriority uses the provider enums as
 * dictionary keys and as the names it parses in ResetOrder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// 广告SDK信息
    /// </summary>
    [Serializable]
    public class AdSDKInfo : BaseSDKInfo<AdSDKEnum>
    {
        /// <summary>
        /// Provider enum names whose provider class has another prefix.
        /// </summary>
        static readonly Dictionary<string, string> ProviderClassPrefix = new Dictionary<string, string>
        {
            { "Chance", "ChanceAd" },
        };

        /// <summary>
        /// BaseManager calls this constructor by reflection with (enum, false) when no class is
        /// named after the enum, then fills the fields from JSON.
        /// </summary>
        public AdSDKInfo(AdSDKEnum sdkenum, bool active = false) : base(sdkenum, active)
        {
        }

        /// <summary>
        /// A provider enum's name to the prefix of its provider class (&lt;prefix&gt;Provider).
        /// </summary>
        public static string MapEnum(string providerName)
        {
            // Names not in the table pass through unchanged: "Chance" becomes "ChanceAd", while
            // "Tapjoy" stays "Tapjoy".
            string prefix;
            return ProviderClassPrefix.TryGetValue(providerName, out prefix) ? prefix : providerName;
        }
    }

    /// <summary>
    /// Member names are used as class names and as the keys ResetOrder parses, so renaming one
    /// changes which provider class and which key it matches; reordering members changes what any
    /// number in the profile data stands for.
    /// </summary>
    public enum M_VideoProvider { DummyAd, Chance, Chartboost, UnityAds }
    public enum M_InterstitialProvider { DummyAd, Chance, AdMob, Chartboost, Meizu, WZAd }
    public enum M_WallProvider { DummyAd, Tapjoy }
    public enum M_AdLoadState { Undefined, InProgress, Loaded, Failed }

    public interface AdProviderBase
    {
        /// <summary>
        /// M_Settings reads this from a fresh instance to test whether the provider's SDK is
        /// active.
        /// </summary>
        AdSDKEnum SDKenum { get; }
        List<RuntimePlatform> AvaliablePlatfroms { get; }
        void Init();
    }

    public interface AdProviderVideo : AdProviderBase
    {
        event Action<bool> OnVideoFinished;
        /// <summary>
        /// The provider is passed with the result, so one listener shared by several providers can
        /// tell them apart.
        /// </summary>
        event Action<bool, M_VideoProvider> OnVideoLoadComplete;
        M_VideoProvider VideoProvider { get; }
        bool IsVideoReady { get; }
        void LoadVideo();
        void ShowVideo();
    }

    public interface AdProviderInterstitial : AdProviderBase
    {
        event Action<bool> OnInterstitialFinished;
        event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete;
        M_InterstitialProvider InterstitialProvider { get; }
        bool IsInterstitialReady { get; }
        void LoadInterstitial();
        void ShowInterstitial();
    }

    public interface AdProviderWall : AdProviderBase
    {
        /// <summary>succeeded, currency name, amount</summary>
        event Action<bool, string, int> OnWallFinished;
        event Action<bool, M_WallProvider> OnWallLoadComplete;
        event Action<bool> OnWallRewardDelivered;
        M_WallProvider WallProvider { get; }
        bool IsWallReady { get; }
        void LoadWall();
        void ShowWall();
        void GetWallReward();
        void SpendCurrency(int amount);
    }

    public class M_Error
    {
        public int Code;
        public string Message;

        public M_Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public override string ToString()
        {
            return Code + " " + Message;
        }
    }

    /// <summary>
    /// What a provider reports; no error means it succeeded.
    /// </summary>
    public class M_Result<TProvider>
    {
        public TProvider Provider;
        public M_Error Error;

        /// <summary>
        /// Success depends only on Error being null; the Provider field is set in either case.
        /// </summary>
        public bool IsSucceeded { get { return Error == null; } }

        public M_Result(TProvider provider, M_Error error)
        {
            Provider = provider;
            Error = error;
        }

        public override string ToString()
        {
            // GetType gives the subclass name: a Chance video load result with no error prints
            // "M_VideoLoadResult Chance (no error)", and with M_Error(3, "timeout") it prints
            // "M_VideoLoadResult Chance error 3 timeout".
            return GetType().Name + " " + Provider + (Error == null ? " (no error)" : " error " + Error);
        }
    }

    public class M_VideoLoadResult : M_Result<M_VideoProvider>
    {
        /// <summary>
        /// The error defaults to null, so passing only a provider makes a successful result.
        /// </summary>
        public M_VideoLoadResult(M_VideoProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_VideoFinishResult : M_Result<M_VideoProvider>
    {
        public M_VideoFinishResult(M_VideoProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_VideoLeftApplicationResult : M_Result<M_VideoProvider>
    {
        public M_VideoLeftApplicationResult(M_VideoProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_InterstitialLoadResult : M_Result<M_InterstitialProvider>
    {
        public M_InterstitialLoadResult(M_InterstitialProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_InterstitialFinishResult : M_Result<M_InterstitialProvider>
    {
        public M_InterstitialFinishResult(M_InterstitialProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_InterstitialLeftApplicationResult : M_Result<M_InterstitialProvider>
    {
        public M_InterstitialLeftApplicationResult(M_InterstitialProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_WallLoadResult : M_Result<M_WallProvider>
    {
        public M_WallLoadResult(M_WallProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_WallLeftApplicationResult : M_Result<M_WallProvider>
    {
        public M_WallLeftApplicationResult(M_WallProvider provider, M_Error error = null) : base(provider, error) { }
    }

    public class M_WallFinishResult : M_Result<M_WallProvider>
    {
        /// <summary>currency name</summary>
        public string cName;
        /// <summary>currency amount</summary>
        public int cAmount;

        public M_WallFinishResult(M_WallProvider provider, string currencyName, int currencyQuantity, M_Error error = null) : base(provider, error)
        {
            // The currency is kept even when an error is passed.
            cName = currencyName;
            cAmount = currencyQuantity;
        }

        public override string ToString()
        {
            // Adds the currency to the base text, for example " gold 50".
            return base.ToString() + " " + cName + " " + cAmount;
        }
    }

    /// <summary>
    /// A mediation profile: the providers of each ad type, in priority order, for a platform.
    /// </summary>
    [Serializable]
    public class M_MediationProfile
    {
        public string Id;
        public RuntimePlatform Platform;
        /// <summary>
        /// These lists start empty, so a profile whose JSON leaves out a type still has a list for
        /// the Where calls in LoadProfiles.
        /// </summary>
        public List<M_VideoProvider> VideoProviders = new List<M_VideoProvider>();
        public List<M_InterstitialProvider> InterstitialProviders = new List<M_InterstitialProvider>();
        public List<M_WallProvider> WallProviders = new List<M_WallProvider>();
    }
}
