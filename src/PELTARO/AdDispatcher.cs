/*
 * Keeps one ad loader per provider for each of three ad kinds (video, interstitial and wall) and
 * drives them all from a per-frame Step call. Init builds the three loader tables from an
 * AdPriority. It keeps only providers that can be created and whose SDK info from AdManager is
 * present and active, then wires each provider's load-complete event to its loader and each
 * loader's event back to this class. Step advances the loaders when the network and the enable
 * flags allow, and the Has and Available members report loaders that have finished loading.
 * ApplyAdPriority later switches loaders on or off and adds new ones, and the Finish methods mark
 * a shown ad as used so it loads again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

namespace PELTARO
{
    public class AdDispatcher
    {
        public const float LOAD_TIMEOUT = 20.0f;
        public const float LOAD_FAILTIMEOUT = 5.0f;

        /// <summary>
        /// Set only at the end of Init. Until then Step and ApplyAdPriority do nothing and HasWall
        /// returns false.
        /// </summary>
        public bool Inited = false;

        private static AdDispatcher m_instance = null;

        /// <summary>
        /// Tables keyed by provider enum, one loader per provider. They stay null until Init runs,
        /// so every member that iterates them needs Init to have run first.
        /// </summary>
        private Dictionary<M_VideoProvider, AdLoader<M_VideoProvider, AdProviderVideo>> mVideoLoader;
        private Dictionary<M_InterstitialProvider, AdLoader<M_InterstitialProvider, AdProviderInterstitial>> mInterstitialLoader;
        private Dictionary<M_WallProvider, AdLoader<M_WallProvider, AdProviderWall>> mWallLoader;
        /// <summary>
        /// Master switch per ad kind, set by SetAdEnable. False stops Step from updating those
        /// loaders and makes the matching Has method return false.
        /// </summary>
        private bool mVideoEnable = true;
        private bool mInterstitialEnable = true;
        private bool mWallEnable = true;

        /// <summary>
        /// Extra switches that matter only while the device is on carrier data. There the master
        /// flag and this flag must both be true.
        /// </summary>
        private bool mVideoCarrierEnable = true;
        private bool mInterstitialCarrierEnable = true;
        private bool mWallCarrierEnable = true;

        public static AdDispatcher Instance
        {
            get
            {
                // Created on the first read of Instance and returned on every later read.
                if (m_instance == null)
                {
                    m_instance = new AdDispatcher();
                }
                return m_instance;
            }
        }

        public void SetAdEnable(bool video, bool interstitial, bool wall)
        {
            mVideoEnable = video;
            mInterstitialEnable = interstitial;
            mWallEnable = wall;
        }

        public void SetCarrierEnable(bool video, bool interstitial, bool wall)
        {
            mVideoCarrierEnable = video;
            mInterstitialCarrierEnable = interstitial;
            mWallCarrierEnable = wall;
        }

        public Dictionary<M_VideoProvider, AdProviderVideo> AvailableVideoDict
        {
            get
            {
                // Builds a new dictionary on every read, holding only loaders that are enabled and
                // in the Loaded state. Unlike HasVideo, it does not look at the enable or carrier
                // flags, and editing the result does not touch the loaders.
                Dictionary<M_VideoProvider, AdProviderVideo> dict = new Dictionary<M_VideoProvider, AdProviderVideo>();
                foreach (var item in mVideoLoader)
                {
                    if (item.Value.IsReady())
                    {
                        dict.Add(item.Key, item.Value.AdProvider);
                    }
                }
                return dict;
            }
        }

        public Dictionary<M_InterstitialProvider, AdProviderInterstitial> AvailableInterstitialDict
        {
            get
            {
                // Same filtering as AvailableVideoDict, applied to the interstitial loaders.
                Dictionary<M_InterstitialProvider, AdProviderInterstitial> dict = new Dictionary<M_InterstitialProvider, AdProviderInterstitial>();
                foreach (var item in mInterstitialLoader)
                {
                    if (item.Value.IsReady())
                    {
                        dict.Add(item.Key, item.Value.AdProvider);
                    }
                }
                return dict;
            }
        }

        public Dictionary<M_WallProvider, AdProviderWall> AvailableWallDict
        {
            get
            {
                // Same filtering as AvailableVideoDict, applied to the wall loaders.
                Dictionary<M_WallProvider, AdProviderWall> dict = new Dictionary<M_WallProvider, AdProviderWall>();
                foreach (var item in mWallLoader)
                {
                    if (item.Value.IsReady())
                    {
                        dict.Add(item.Key, item.Value.AdProvider);
                    }
                }
                return dict;
            }
        }

        public bool Init(AdPriority priority)
        {
            // New tables are created on each call, so a second Init starts from empty tables
            // rather than adding to the old ones.
            mInterstitialLoader = new Dictionary<M_InterstitialProvider, AdLoader<M_InterstitialProvider, AdProviderInterstitial>>();
            mVideoLoader = new Dictionary<M_VideoProvider, AdLoader<M_VideoProvider, AdProviderVideo>>();
            mWallLoader = new Dictionary<M_WallProvider, AdLoader<M_WallProvider, AdProviderWall>>();

            // A provider is skipped when reflection finds no class for it, when AdManager has no
            // SDK info for it, or when that SDK is marked inactive. A provider listed twice makes
            // Dictionary.Add throw.
            foreach (var item in priority.ActiveInsterstitialProvider)
            {
                AdProviderInterstitial provider = AdLoader<M_InterstitialProvider, AdProviderInterstitial>.GetProvider(item);
                
                if (provider == null)
                    continue;

                AdSDKInfo info = AdManager.instance.GetSDKInfo(provider.SDKenum);

                if (info == null)
                    continue;
                if (!info.IsActive)
                    continue;

                mInterstitialLoader.Add(item, new AdLoader<M_InterstitialProvider, AdProviderInterstitial>(item, provider));
            }

            foreach (var item in priority.ActiveVideoProvider)
            {
                AdProviderVideo provider = AdLoader<M_VideoProvider, AdProviderVideo>.GetProvider(item);
                if (provider == null)
                    continue;

                AdSDKInfo info = AdManager.instance.GetSDKInfo(provider.SDKenum);

                if (info == null)
                    continue;
                if (!info.IsActive)
                    continue;

                mVideoLoader.Add(item, new AdLoader<M_VideoProvider, AdProviderVideo>(item, provider));
            }

            foreach (var item in priority.ActiveWallProvider)
            {
                AdProviderWall provider = AdLoader<M_WallProvider, AdProviderWall>.GetProvider(item);

                if (provider == null)
                    continue;

                AdSDKInfo info = AdManager.instance.GetSDKInfo(provider.SDKenum);

                if (info == null)
                    continue;
                if (!info.IsActive)
                    continue;

                mWallLoader.Add(item, new AdLoader<M_WallProvider, AdProviderWall>(item, provider));
            }

            // Events are wired and loaders initialised only after all three tables are filled.
            // Inited is set last, so Step skips the loaders until setup is done.
            InitLoader();

            Inited = true;
            // Returns true even when every provider was skipped; skipped providers are not
            // reported.
            return true;
        }

        public bool ApplyAdPriority(AdPriority priority)
        {
            // Loaders are never removed. Every existing loader is disabled first, and then only
            // those named in the new priority are enabled again, so a dropped provider keeps its
            // state while IsReady returns false and its completions are not forwarded.
            if (!Inited)
                return false;

            // Example: tables built from A and B, new priority lists B and C. A is disabled, B is
            // re-enabled, and C is created and added, enabled by default.
            foreach (var item in mInterstitialLoader)
            {
                item.Value.Enable = false;
            }
            foreach (var item in priority.ActiveInsterstitialProvider)
            {
                if (mInterstitialLoader.ContainsKey(item))
                {
                    mInterstitialLoader[item].Enable = true;
                }
                else
                {
                    // A provider that is new since Init passes the same three checks as in Init
                    // and is wired as InitLoader does it. Here the provider's own Init is called
                    // rather than the loader's.
                    AdProviderInterstitial provider = AdLoader<M_InterstitialProvider, AdProviderInterstitial>.GetProvider(item);

                    if (provider == null)
                        continue;

                    AdSDKInfo info = AdManager.instance.GetSDKInfo(provider.SDKenum);

                    if (info == null)
                        continue;
                    if (!info.IsActive)
                        continue;

                    AdLoader<M_InterstitialProvider, AdProviderInterstitial> loader = new AdLoader<M_InterstitialProvider, AdProviderInterstitial>(item, provider);
                    mInterstitialLoader.Add(item, loader);
                    loader.AdProvider.OnInterstitialLoadComplete += loader.OnLoadComplete;
                    loader.onLoadCompleteHandler += OnLoadInterstitialComplete;
                    loader.AdProvider.Init();
                }
            }

            foreach (var item in mVideoLoader)
            {
                item.Value.Enable = false;
            }
            foreach (var item in priority.ActiveVideoProvider)
            {
                if (mVideoLoader.ContainsKey(item))
                {
                    mVideoLoader[item].Enable = true;
                }
                else
                {
                    AdProviderVideo provider = AdLoader<M_VideoProvider, AdProviderVideo>.GetProvider(item);
                    if (provider == null)
                        continue;

                    AdSDKInfo info = AdManager.instance.GetSDKInfo(provider.SDKenum);

                    if (info == null)
                        continue;
                    if (!info.IsActive)
                        continue;

                    AdLoader<M_VideoProvider, AdProviderVideo> loader = new AdLoader<M_VideoProvider, AdProviderVideo>(item, provider);
                    mVideoLoader.Add(item, loader);
                    loader.AdProvider.OnVideoLoadComplete += loader.OnLoadComplete;
                    loader.onLoadCompleteHandler += OnLoadVideoComplete;
                    loader.AdProvider.Init();
                }
            }

            foreach (var item in mWallLoader)
            {
                item.Value.Enable = false;
            }
            foreach (var item in priority.ActiveWallProvider)
            {
                if (mWallLoader.ContainsKey(item))
                {
                    mWallLoader[item].Enable = true;
                }
                else
                {
                    AdProviderWall provider = AdLoader<M_WallProvider, AdProviderWall>.GetProvider(item);

                    if (provider == null)
                        continue;

                    AdSDKInfo info = AdManager.instance.GetSDKInfo(provider.SDKenum);

                    if (info == null)
                        continue;
                    if (!info.IsActive)
                        continue;

                    AdLoader<M_WallProvider, AdProviderWall> loader = new AdLoader<M_WallProvider, AdProviderWall>(item, provider);
                    mWallLoader.Add(item, loader);
                    loader.AdProvider.OnWallLoadComplete += loader.OnLoadComplete;
                    loader.onLoadCompleteHandler += OnLoadWallComplete;
                    loader.AdProvider.Init();
                }
            }

            // Logs the keys of all three tables. These include disabled loaders, since none are
            // ever removed.
            StringBuilder sb = new StringBuilder();
            sb.Append("Video:");
            foreach (var item in mVideoLoader.Keys)
            {
                sb.Append(item.ToString() + " ");
            }
            sb.Append("\n Institial:");
            foreach (var item in mInterstitialLoader.Keys)
            {
                sb.Append(item.ToString() + " ");
            }
            sb.Append("\n Wall:");
            foreach (var item in mWallLoader.Keys)
            {
                sb.Append(item.ToString() + " ");
            }
            Debug.Log("ReorderResoult \n" + sb.ToString());
            return true;
        }

        public void FinishVideo(M_VideoProvider provider)
        {
            // Resetting the loader to Undefined makes the next Step start a fresh load. Throws
            // KeyNotFoundException if the provider has no loader; the other two Finish methods
            // behave the same way.
            mVideoLoader[provider].FinishShow();
        }

        public void FinishInterstitial(M_InterstitialProvider provider)
        {
            mInterstitialLoader[provider].FinishShow();
        }

        public void FinishWall(M_WallProvider provider)
        {
            mWallLoader[provider].FinishShow();
        }

        /// <summary>
        /// Each provider's load-complete event is hooked to its loader's OnLoadComplete, and the
        /// loader's own event to this class's handler, before loader Init runs. A completion raised
        /// during Init therefore already reaches the loader.
        /// </summary>
        public void InitLoader()
        {
            foreach (var item in mInterstitialLoader.Values)
            {
                item.AdProvider.OnInterstitialLoadComplete += item.OnLoadComplete;
                item.onLoadCompleteHandler += OnLoadInterstitialComplete;
                item.Init();
            }
            foreach (var item in mVideoLoader.Values)
            {
                item.AdProvider.OnVideoLoadComplete += item.OnLoadComplete;
                item.onLoadCompleteHandler += OnLoadVideoComplete;
                item.Init();
            }
            foreach (var item in mWallLoader.Values)
            {
                item.AdProvider.OnWallLoadComplete += item.OnLoadComplete;
                item.onLoadCompleteHandler += OnLoadWallComplete;
                item.Init();
            }
        }

        /// <summary>
        /// Call once per frame after Init. Nothing is updated while the device has no network.
        /// </summary>
        public void Step()
        {
            if (!Inited)
                return;
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return;
            // Example: video enabled but video carrier flag off. On carrier data the video loaders
            // are not updated; on Wi-Fi or other networks they are.
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                if (mInterstitialEnable && mInterstitialCarrierEnable)
                {
                    foreach (var item in mInterstitialLoader.Values)
                    {
                        item.Update();
                    }
                }
                if (mVideoEnable && mVideoCarrierEnable)
                {
                    foreach (var item in mVideoLoader.Values)
                    {
                        item.Update();
                    }
                }
                if (mWallEnable && mWallCarrierEnable)
                {
                    foreach (var item in mWallLoader.Values)
                    {
                        item.Update();
                    }
                }
            }
            else
            {
                if (mInterstitialEnable)
                {
                    foreach (var item in mInterstitialLoader.Values)
                    {
                        item.Update();
                    }
                }
                if (mVideoEnable)
                {
                    foreach (var item in mVideoLoader.Values)
                    {
                        item.Update();
                    }
                }
                if (mWallEnable)
                {
                    foreach (var item in mWallLoader.Values)
                    {
                        item.Update();
                    }
                }
            }
        }

        public bool HasVideo()
        {
            // True when at least one enabled loader has reached Loaded. Reachability matters here
            // only through the carrier flag, so an ad loaded earlier still counts while offline.
            if (!mVideoEnable)
                return false;
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork && !mVideoCarrierEnable)
                return false;
            foreach (var item in mVideoLoader)
            {
                if (item.Value.IsReady())
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasInterstitial()
        {
            if (!mInterstitialEnable)
                return false;
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork && !mInterstitialCarrierEnable)
                return false;
            foreach (var item in mInterstitialLoader)
            {
                if (item.Value.IsReady())
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasWall()
        {
            // Unlike HasVideo and HasInterstitial, this one also returns false before Init.
            if (!Inited)
                return false;
            if (!mWallEnable)
                return false;
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork && !mWallCarrierEnable)
                return false;
            foreach (var item in mWallLoader)
            {
                if (item.Value.IsReady())
                {
                    return true;
                }
            }
            return false;
        }

        void OnLoadVideoComplete(bool isSucceed, M_VideoProvider provider)
        {
            // Receives only results from enabled loaders and passes each on to AdManager with its
            // provider enum.
            AdManager.instance.VideoLoadComplete(provider, isSucceed);
        }

        void OnLoadInterstitialComplete(bool isSucceed, M_InterstitialProvider provider)
        {
            AdManager.instance.InerstitialLoadComplete(provider, isSucceed);
        }

        void OnLoadWallComplete(bool isSucceed, M_WallProvider provider)
        {

        }
    }
}
