/*
 * Loads the ad mediation profiles and keeps, for each ad type, only the providers whose class can
 * be found and whose SDK is active, then keeps per ad type a priority list from which the first
 * available provider is picked. M_Settings matches providers against SDK infos copied from the ad
 * manager, so CopySDKConfigToMSettings must run before LoadProfiles, or every provider is dropped.
 * AdPriority starts from a profile's lists; ResetOrder can then replace any of them with a ranking
 * given as provider names and numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// Mediation settings: the ad manager's SDK infos and the profiles of the data file
    /// Assets/Resources/AdMediationProfiles.json.
    /// </summary>
    public class M_Settings
    {
        const string PROFILES_FILE = "AdMediationProfiles";

        public static M_Settings Instance
        {
            get { return SingletonClass<M_Settings>.instance; }
        }

        public List<M_MediationProfile> Profiles = new List<M_MediationProfile>();

        List<AdSDKInfo> _sdkInfos = new List<AdSDKInfo>();

        public void CopySDKConfigToMSettings(AdManager manager)
        {
            // A new list, so later changes to the manager's list do not change this one; the info
            // objects themselves are still shared.
            _sdkInfos = new List<AdSDKInfo>(manager.GetCurrentSDKInfos());
        }

        /// <summary>
        /// Reads the profiles, leaving out the providers whose SDK is not active.
        /// </summary>
        public void LoadProfiles()
        {
            var asset = Resources.Load(PROFILES_FILE) as TextAsset;
            // A missing asset gives no profiles.
            Profiles = asset == null ? new List<M_MediationProfile>() : JsonConvert.DeserializeObject<List<M_MediationProfile>>(asset.text);
            foreach (var profile in Profiles)
            {
                // Where keeps the file's order, so the priority order survives the filtering.
                profile.VideoProviders = profile.VideoProviders.Where(IsProviderActive).ToList();
                profile.InterstitialProviders = profile.InterstitialProviders.Where(IsProviderActive).ToList();
                profile.WallProviders = profile.WallProviders.Where(IsProviderActive).ToList();
            }
        }

        bool IsProviderActive<TENUM>(TENUM provider)
        {
            // The class is found by name in the assembly of AdSDKInfo: Chance maps to
            // PELTARO.ChanceAdProvider and UnityAds to PELTARO.UnityAdsProvider; a provider with
            // no such class is dropped.
            Type type = typeof(AdSDKInfo).Assembly.GetType("PELTARO." + AdSDKInfo.MapEnum(provider.ToString()) + "Provider");
            if (type == null)
            {
                return false;
            }
            // An instance is made only to read its SDK enum, so each provider class needs a
            // parameterless constructor or CreateInstance throws.
            var sdkenum = ((AdProviderBase)Activator.CreateInstance(type)).SDKenum;
            // Matched by name against the copied infos; an SDK that is absent or not active drops
            // the provider.
            return _sdkInfos.Any(info => info.Name == sdkenum.ToString() && info.IsActive);
        }
    }

    /// <summary>
    /// 广告供货商优先级: the providers of each ad type in priority order.
    /// </summary>
    public class AdPriority
    {
        public List<M_VideoProvider> ActiveVideoProvider { get; private set; }
        public List<M_InterstitialProvider> ActiveInsterstitialProvider { get; private set; }
        public List<M_WallProvider> ActiveWallProvider { get; private set; }

        public AdPriority(M_MediationProfile profile)
        {
            // Copies, so a later ResetOrder never changes the profile.
            ActiveVideoProvider = new List<M_VideoProvider>(profile.VideoProviders);
            ActiveInsterstitialProvider = new List<M_InterstitialProvider>(profile.InterstitialProviders);
            ActiveWallProvider = new List<M_WallProvider>(profile.WallProviders);
        }

        public AdProviderVideo GetPrimeAvaiableVideoProvider(Dictionary<M_VideoProvider, AdProviderVideo> available)
        {
            return GetPrime(ActiveVideoProvider, available);
        }

        public AdProviderInterstitial GetPrimeAvailableInterstitialProvider(Dictionary<M_InterstitialProvider, AdProviderInterstitial> available)
        {
            return GetPrime(ActiveInsterstitialProvider, available);
        }

        public AdProviderWall GetPrimeAvailableWallProvider(Dictionary<M_WallProvider, AdProviderWall> available)
        {
            return GetPrime(ActiveWallProvider, available);
        }

        /// <summary>
        /// The first provider, in priority order, that the dictionary holds; else null.
        /// </summary>
        static T GetPrime<TENUM, T>(List<TENUM> order, Dictionary<TENUM, T> available) where T : class
        {
            // The order list decides and not the dictionary: with order [Chance, UnityAds] and
            // both available, Chance is returned.
            foreach (var item in order)
            {
                T provider;
                if (available.TryGetValue(item, out provider))
                {
                    return provider;
                }
            }
            return null;
        }

        /// <summary>
        /// Per ad type key ("Video", "Interstitial", "Wall"), a list of {provider name: priority}
        /// entries: that type's list becomes those providers, lowest priority first; unknown names
        /// are skipped and a type not named keeps its order. False when no ad type is named.
        /// </summary>
        public bool ResetOrder(Dictionary<string, List<Dictionary<string, int>>> orderdic)
        {
            if (orderdic == null)
            {
                return false;
            }
            bool named = false;
            List<Dictionary<string, int>> entries;
            // A key whose list is null still counts as named, and Order turns it into an empty
            // list, so that ad type then has no providers.
            if (orderdic.TryGetValue("Video", out entries))
            {
                ActiveVideoProvider = Order<M_VideoProvider>(entries);
                named = true;
            }
            if (orderdic.TryGetValue("Interstitial", out entries))
            {
                ActiveInsterstitialProvider = Order<M_InterstitialProvider>(entries);
                named = true;
            }
            if (orderdic.TryGetValue("Wall", out entries))
            {
                ActiveWallProvider = Order<M_WallProvider>(entries);
                named = true;
            }
            return named;
        }

        static List<TENUM> Order<TENUM>(List<Dictionary<string, int>> entries) where TENUM : struct
        {
            var ranked = new List<KeyValuePair<TENUM, int>>();
            // A null entry list is read as empty.
            foreach (var entry in entries ?? new List<Dictionary<string, int>>())
            {
                foreach (var pair in entry)
                {
                    TENUM provider;
                    // TryParse is case-sensitive and also accepts digits such as "7", which
                    // IsDefined then rejects when no member has that value.
                    if (Enum.TryParse(pair.Key, out provider) && Enum.IsDefined(typeof(TENUM), provider))
                    {
                        ranked.Add(new KeyValuePair<TENUM, int>(provider, pair.Value));
                    }
                }
            }
            // OrderBy keeps input order for equal numbers and Distinct keeps the first of each
            // provider: [{"UnityAds":2},{"Chance":1},{"UnityAds":0}] gives UnityAds, Chance.
            return ranked.OrderBy(p => p.Value).Select(p => p.Key).Distinct().ToList();
        }

        public void PrintInfo()
        {
            // Providers are logged by their enum names.
            AdManager.Log("Video:" + string.Join(",", ActiveVideoProvider));
            AdManager.Log("Interstitial:" + string.Join(",", ActiveInsterstitialProvider));
            AdManager.Log("Wall:" + string.Join(",", ActiveWallProvider));
        }
    }
}
