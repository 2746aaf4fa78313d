/*
 * Fronts the ad system for game code. Init picks a mediation profile, builds an AdPriority from it
 * and hands that to AdDispatcher, which Update then steps about once a second. Each Show call asks
 * the dispatcher whether an ad of that kind is available and asks the priority which provider
 * should serve it. It then subscribes a finish handler, marks an ad as showing and tells the
 * provider to show. The provider's finish callback comes back through a Handle method that raises
 * the public event, unsubscribes, tells the dispatcher the ad is done and clears the showing flag.
 * The static IsShowingAd flag is shared by all three kinds, so any Show call made while an ad is
 * showing returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace PELTARO
{
    /// <summary>
    /// 广告整体控制，负责管理和调用广告API
    /// 通过此类调用的广告可以通过此类回调
    /// </summary>
    [MacroDependency("LOG_CISAD")]
    public class AdManager : BaseManager<AdManager, AdSDKInfo, AdSDKEnum>
    {
        /// <summary>
        /// 广告供货商优先级管理，负责管理每种广告在不同国家或地区展示所用供应商的优先顺序
        /// </summary>
        public AdPriority mPriority;

        #region Current Operating Provider (for callback determine)

        /// <summary>
        /// The provider serving the ad on screen for each kind, set by the matching Show method and
        /// read by its finish handler. The video and interstitial fields are cleared when their ad
        /// finishes; the wall field stays set after the wall finishes.
        /// </summary>
        AdProviderVideo m_CurrentVideoProvider;
        AdProviderInterstitial m_CurrentInterstitialProvider;
        AdProviderWall m_CurrentWallProvider;

        #endregion

        #region Public Callback

        /// <summary>
        /// Every event starts with an empty handler, so it can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action<M_InterstitialFinishResult> OnInterstitialFinished = (a) => { };
        public event Action<M_InterstitialLoadResult> OnInterstitialLoadComplete = (a) => { };
        public event Action<M_InterstitialLeftApplicationResult> OnInterstitialLeftApplication = (a) => { };

        public event Action<M_VideoFinishResult> OnVideoFinished = (a) => { };
        public event Action<M_VideoLoadResult> OnVideoLoadComplete = (a) => { };
        public event Action<M_VideoLeftApplicationResult> OnVideoLeftApplication = (a) => { };

        public event Action<M_WallFinishResult> OnWallFinished = (a) => { };
        public event Action<M_WallLoadResult> OnWallLoadComplete = (a) => { };
        public event Action<M_WallLeftApplicationResult> OnWallLeftApplication = (a) => { };
        public event Action<bool> OnWallRewardDelivered = (a) => { };

        #endregion

        #region Inits

        /// <summary>
        /// Seconds since the last dispatcher step; Update adds each frame's delta and resets this
        /// to zero once it reaches one.
        /// </summary>
        float _Interval = 0f;

        /// <summary>
        /// Unity 入口
        /// </summary>
        protected override void Awake()
        {

            // Keeps the manager alive across scene loads, so the once-a-second stepping in Update
            // and the current provider fields are not lost.
            DontDestroyOnLoad(gameObject);
        }

        bool _CarrierInterstitialEnable = true;
        bool _CarrierVideoEnable;
        bool _CarrierWallEnable = true;

        /// <summary>
        /// 初始化AdManger
        /// </summary>
        public void Init(string profileId = null)
        {
            // The steps run in order and stop quietly at the first failure: a missing profile
            // leaves mPriority null and the dispatcher uninitialised, and a false from
            // AdDispatcher.Init ends the method with no report.
            InitManager();

            M_Settings.Instance.CopySDKConfigToMSettings(this);

            // A null or empty profileId selects by platform, otherwise by id; see InitProfile.
            var p = InitProfile(profileId);
            if (null == p)
            {
                return;
            }

            mPriority = new AdPriority(p);


            mPriority.PrintInfo();

            if (!AdDispatcher.Instance.Init(mPriority)) { return; }
        }

        /// <summary>
        /// Returns the first loaded profile that matches. With no id, that is the first whose
        /// Platform equals Android; the platform is fixed here, not read from the running device.
        /// With an id, it is the first whose Id equals it exactly. For example, profiles [iOS 'a',
        /// Android 'b', Android 'c'] give 'b' for a null id and 'c' for id 'c'. Returns null when
        /// nothing matches.
        /// </summary>
        M_MediationProfile InitProfile(string profileId)
        {
            M_MediationProfile profile = null;

            // Profiles are reloaded on each call, so the loop sees the current
            // M_Settings.Instance.Profiles list.
            M_Settings.Instance.LoadProfiles();

            var platform = RuntimePlatform.Android;

            foreach (var item in M_Settings.Instance.Profiles)
            {
                if (string.IsNullOrEmpty(profileId))
                {
                    if (!item.Platform.Equals(platform))
                    {
                        continue;
                    }

                    profile = item;
                    break;
                }
                else
                {
                    if (!item.Id.Equals(profileId))
                    {
                        continue;
                    }
                    profile = item;
                    break;
                }
            }
            return profile;
        }

        /// <summary>
        /// Throttles dispatcher work to about once a second. At 60 frames per second the interval
        /// passes 1 after roughly 60 frames, Step runs and the interval restarts at 0, so any
        /// overshoot past 1 is dropped rather than carried over.
        /// </summary>
        private void Update()
        {
            _Interval += Time.deltaTime;
            if (_Interval < 1)
            { return; }

            AdDispatcher.Instance.Step();
            _Interval = 0;

            // Video prefetching is turned on over a local network and off over carrier data. With
            // no connection the previous setting is left as it is; this runs on the same
            // once-a-second tick as Step.
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                ChartboostProvider.SetShouldPrefetchVideoContent(true);
            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                ChartboostProvider.SetShouldPrefetchVideoContent(false);
            }

        }
        #endregion

        #region Status

        /// <summary>
        /// The ready checks fail fast when an ad is already showing or there is no connectivity,
        /// and only then ask the dispatcher. IsWallReady skips the showing check, but ShowWall
        /// still refuses while an ad is up.
        /// </summary>
        public bool IsInterstitialReady
        {
            get
            {
                if (IsShowingAd)
                { return false; }

                if (Application.internetReachability == NetworkReachability.NotReachable)
                { return false; }

                return AdDispatcher.Instance.HasInterstitial();
            }
        }
        public bool IsVideoReady
        {
            get
            {
                if (IsShowingAd)
                { return false; }

                if (Application.internetReachability == NetworkReachability.NotReachable)
                { return false; }

                return AdDispatcher.Instance.HasVideo();
            }
        }
        public bool IsWallReady
        {
            get
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                { return false; }

                return AdDispatcher.Instance.HasWall();
            }
        }
        /// <summary>
        /// Static and shared by all three ad kinds. It is set just before a provider is asked to
        /// show and cleared by each finish handler, or when the app resumes from pause.
        /// </summary>
        public static bool IsShowingAd { get; private set; }
        #endregion
        #region Action
        /// <summary>
        /// Returns the name of the provider that was asked to show. Returns null when an ad is
        /// already showing, the dispatcher has none, or the priority yields no available provider.
        /// </summary>
        public string ShowInterstitial()
        {
            if (IsShowingAd)
            {
                return null;
            }

            if (!AdDispatcher.Instance.HasInterstitial())
            {
                return null;
            }

            // The priority picks among the providers the dispatcher currently lists as available.
            // The pick is kept in a field because HandleOnInterstitialFinished reads it.
            m_CurrentInterstitialProvider = mPriority.GetPrimeAvailableInterstitialProvider(AdDispatcher.Instance.AvailableInterstitialDict);
            if (null == m_CurrentInterstitialProvider)
            {
                return null;
            }

            // The handler is subscribed before showing, so a finish raised during the show call is
            // still caught; the handler removes the subscription again.
            m_CurrentInterstitialProvider.OnInterstitialFinished += HandleOnInterstitialFinished;
            // Set before ShowInterstitial, and the provider kept in a local, so a provider that
            // finishes synchronously (clearing both) leaves no ad showing.
            IsShowingAd = true;
            var provider = m_CurrentInterstitialProvider;
            provider.ShowInterstitial();
            return provider.InterstitialProvider.ToString();
        }

        /// <summary>
        /// Same flow as ShowInterstitial for videos: checks, priority pick, subscribe, flag, then
        /// show. Returns the video provider's name or null.
        /// </summary>
        public string ShowVideo()
        {
            if (IsShowingAd)
            {
                return null;
            }

            if (!AdDispatcher.Instance.HasVideo())
            {
                return null;
            }

            m_CurrentVideoProvider = mPriority.GetPrimeAvaiableVideoProvider(AdDispatcher.Instance.AvailableVideoDict);
            if (null == m_CurrentVideoProvider)
            {
                return null;
            }

            m_CurrentVideoProvider.OnVideoFinished += HandleOnVideoFinished;

            IsShowingAd = true;
            // Kept in a local so the returned name comes from the provider that was shown, even if
            // a synchronous finish has already cleared the field.
            var provider = m_CurrentVideoProvider;
            provider.ShowVideo();
            return provider.VideoProvider.ToString();
        }

        /// <summary>
        /// Mirrors the other Show methods but reads the field again after ShowWall; this works
        /// because HandleOnWallFinished does not clear m_CurrentWallProvider.
        /// </summary>
        public string ShowWall()
        {
            if (IsShowingAd) { return null; }
            if (!AdDispatcher.Instance.HasWall())
            {
                return null;
            }
            //判断墙是否有创意的，有则继续
            m_CurrentWallProvider = mPriority.GetPrimeAvailableWallProvider(AdDispatcher.Instance.AvailableWallDict);
            if (null == m_CurrentWallProvider) { return null; }
            m_CurrentWallProvider.OnWallFinished += HandleOnWallFinished;

            IsShowingAd = true;
            m_CurrentWallProvider.ShowWall();



            return m_CurrentWallProvider.WallProvider.ToString();
        }

        /// <summary>
        /// Both wall follow-ups act on the last wall provider shown and do nothing if no wall has
        /// been shown yet.
        /// </summary>
        public void GetWallReward()
        {
            if (null != m_CurrentWallProvider)
            {
                m_CurrentWallProvider.GetWallReward();
            }
        }

        public void SpendCurrencyWall(int amount)
        {
            if (null != m_CurrentWallProvider)
            {
                // A handler is added on every call and HandleOnWallRewardDelivered removes one per
                // delivery, so each spend request expects one delivery callback.
                m_CurrentWallProvider.OnWallRewardDelivered += HandleOnWallRewardDelivered;
                m_CurrentWallProvider.SpendCurrency(amount);
            }
        }

        /// <summary>
        /// Turns a provider's boolean load report into the public result: true gives a result
        /// carrying just the provider, and false attaches a generic error with code 0.
        /// InerstitialLoadComplete does the same for interstitials.
        /// </summary>
        public void VideoLoadComplete(M_VideoProvider provider, bool state)
        {
            if (state)
            {
                var r = new M_VideoLoadResult(provider);
                OnVideoLoadComplete(r);
            }
            else
            {
                var e = new M_Error(0, "Internal error");
                var r = new M_VideoLoadResult(provider, e);
                OnVideoLoadComplete(r);
            }
        }

        public void InerstitialLoadComplete(M_InterstitialProvider provider, bool state)
        {
            if (state)
            {
                var r = new M_InterstitialLoadResult(provider);
                OnInterstitialLoadComplete(r);
            }
            else
            {
                var e = new M_Error(0, "Internal error");
                var r = new M_InterstitialLoadResult(provider, e);
                OnInterstitialLoadComplete(r);
            }
        }

        #endregion

        #region Cache

        /// <summary>
        /// 当游戏退出的时候执行清理操作
        /// </summary>
        public void ClearCache()
        {
        }
        /// <summary>
        /// 遍历文件夹的大小
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        public float DebugCacheFileInfo(string directory)
        {
            // Sums the sizes of the directory's top-level files only, in megabytes. Each length is
            // divided by 1024 as a whole number first: a 1,572,864-byte file counts as 1536 /
            // 1024.0 = 1.5, while a 1,000-byte file truncates to 0 kilobytes and adds nothing.
            float totalSize = 0;
            DirectoryInfo dir = new DirectoryInfo(directory);
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                totalSize = totalSize + file.Length / 1024 / 1024.00f;
            }
            return totalSize;
        }
        /// <summary>
        /// 清理缓存文件夹
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteCachePath(string dir)
        {
            // Deletes the directory and everything under it, but only when it exists, so a missing
            // path is a no-op.
            var isExists = Directory.Exists(dir);
            if (isExists)
            {
                var size = DebugCacheFileInfo(dir);
                Directory.Delete(dir, true);
            }
        }

        #endregion

        #region Application Event

        /// <summary>
        /// Going into the background with no ad on screen triggers ClearCache. Coming back always
        /// clears IsShowingAd, so the next Show call is not blocked even if the provider never
        /// reported a finish.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                if (!IsShowingAd)
                {
                    ClearCache();
                }
            }
            else
            {
                if (IsShowingAd)
                {
                    IsShowingAd = false;
                }
            }
        }

        /// <summary>
        /// Runs the same cache clearing on quit.
        /// </summary>
        private void OnApplicationQuit()
        {
            ClearCache();
        }

        #endregion
        /// <summary>
        /// 配置优先级
        /// </summary>
        /// <param name="orderdic"></param>

        public void ReorderProviderPriority(Dictionary<string, List<Dictionary<string, int>>> orderdic)
        {
            // Does nothing before a successful Init. The new order reaches the dispatcher through
            // ApplyAdPriority only after ResetOrder accepts it; a false from ResetOrder stops
            // there.
            if (null == mPriority)
            { return; }

            if (!mPriority.ResetOrder(orderdic)) { return; }

            if (!AdDispatcher.Instance.ApplyAdPriority(mPriority)) { return; }
        }


        #region Handle Callback from Current Provider

        /// <summary>
        /// 视屏广告处理逻辑
        /// </summary>
        /// <param name="IsSucceeded"></param>
        private void HandleOnVideoFinished(bool IsSucceeded)
        {
            // Subscribers to OnVideoFinished run while the provider field is still set and
            // IsShowingAd is still true. So a Show call made from inside a handler returns null,
            // and the cleanup that follows still uses the same provider.
            M_VideoFinishResult r;
            if (IsSucceeded)
            {
                r = new M_VideoFinishResult(m_CurrentVideoProvider.VideoProvider);

            }
            else
            {
                var e = new M_Error(0, "Internal error");
                r = new M_VideoFinishResult(m_CurrentVideoProvider.VideoProvider, e);
            }
            OnVideoFinished(r);

            m_CurrentVideoProvider.OnVideoFinished -= HandleOnVideoFinished;
            // The dispatcher is told which provider finished before the field is cleared, since
            // the provider id is read from that field.
            AdDispatcher.Instance.FinishVideo(m_CurrentVideoProvider.VideoProvider);
            m_CurrentVideoProvider = null;
            IsShowingAd = false;
        }

        /// <summary>
        /// Same order as the video handler: raise the result, unsubscribe, tell the dispatcher,
        /// clear the field, then clear the flag.
        /// </summary>
        private void HandleOnInterstitialFinished(bool IsSucceeded)
        {
            M_InterstitialFinishResult r;
            if (IsSucceeded)
            {
                r = new M_InterstitialFinishResult(m_CurrentInterstitialProvider.InterstitialProvider);
            }
            else
            {
                var e = new M_Error(0, "Internal error");
                r = new M_InterstitialFinishResult(m_CurrentInterstitialProvider.InterstitialProvider, e);
            }
            OnInterstitialFinished(r);

            m_CurrentInterstitialProvider.OnInterstitialFinished -= HandleOnInterstitialFinished;

            AdDispatcher.Instance.FinishInterstitial(m_CurrentInterstitialProvider.InterstitialProvider);
            m_CurrentInterstitialProvider = null;
            IsShowingAd = false;
        }

        /// <summary>
        /// Public, unlike the other finish handlers. The currency name and amount are passed
        /// through on failure too, and only IsShowingAd is reset at the end.
        /// </summary>
        public void HandleOnWallFinished(bool IsSucceeded, string currencyName, int currencyQuantity)
        {
            M_WallFinishResult r;
            if (IsSucceeded)
            {
                r = new M_WallFinishResult(m_CurrentWallProvider.WallProvider, currencyName, currencyQuantity);

            }
            else
            {
                var e = new M_Error(0, "Internal error");
                r = new M_WallFinishResult(m_CurrentWallProvider.WallProvider, currencyName, currencyQuantity, e);
            }

            OnWallFinished(r);
            m_CurrentWallProvider.OnWallFinished -= HandleOnWallFinished;
            AdDispatcher.Instance.FinishWall(m_CurrentWallProvider.WallProvider);
            IsShowingAd = false;
        }
        /// <summary>
        /// Unsubscribes before forwarding the result, so a subscriber that spends again from inside
        /// its handler gets a fresh subscription.
        /// </summary>
        private void HandleOnWallRewardDelivered(bool isSuccessful)
        {
            if (null != m_CurrentWallProvider)
            {
                m_CurrentWallProvider.OnWallRewardDelivered -= HandleOnWallRewardDelivered;
            }
            OnWallRewardDelivered(isSuccessful);
        }
        #endregion

        #region Temp
        /// <summary>
        /// Forwards the per-kind enable switches to the dispatcher unchanged.
        /// </summary>
        public void SetAdEnable(bool video, bool interstitial, bool wall)
        {
            AdDispatcher.Instance.SetAdEnable(video, interstitial, wall);
        }

        /// <summary>
        /// Parameters arrive as interstitial, video, wall and are passed on as video, interstitial,
        /// wall, the same order SetAdEnable passes its own values in.
        /// </summary>
        public void SetCarrierEnable(bool interstitialEnable, bool videoEnable, bool wallEnable)
        {
            AdDispatcher.Instance.SetCarrierEnable(videoEnable, interstitialEnable, wallEnable);
        }

        #endregion

        #region Log
        /// <summary>
        /// 输出广告日志
        /// </summary>
        /// <param name="info"></param>
		[Conditional("LOG_CISAD")]
        public static void Log(object info)
        {
            // Marked Conditional, so calls and their argument expressions are removed from builds
            // without the LOG_CISAD symbol. When logging is on, info must be non-null, since
            // ToString is called on it.
            UnityEngine.Debug.Log(LOG_PREFIX + info.ToString());
        }

        const string LOG_PREFIX = "[AdMgr]";

        const string LOG_FORMAT = "<color=yellow>{0}</color>";



        #endregion
        #region 配置开关
        void OnChanceAdSDKInfoActiveChanged(AdSDKInfo info)
        {
        }

        void OnChanceAdSDKInfoSettingChanged(AdSDKInfo info)
        {
        }

        void OnChartboostAdSDKInfoActiveChanged(AdSDKInfo info)
        {
        }

        void OnMeiZuAdSDKInfoActiveChanged(AdSDKInfo info)
        {
        }
        /// <summary>
        /// Instantiates the TapjoyUnity prefab from Resources and renames the clone to drop Unity's
        /// "(Clone)" suffix. It is parented under an object named ThirdPartSdk when one exists;
        /// otherwise it stays at the scene root.
        /// </summary>
        GameObject TapjoyCreatePrefab()
        {
            GameObject tapjoyPrb = Instantiate(Resources.Load("TapjoyUnity", typeof(GameObject))) as GameObject;
            tapjoyPrb.gameObject.name = "TapjoyUnity";
            GameObject ThirdPartSdkGo = GameObject.Find("ThirdPartSdk");
            if (ThirdPartSdkGo != null)
            {
                tapjoyPrb.transform.SetParent(ThirdPartSdkGo.gameObject.transform);
            }
            return tapjoyPrb;
        }
        void OnTapjoyAdSDKInfoActiveChanged(AdSDKInfo info)
        {
        }

        void OnWZAdSDKInfoActiveChanged(AdSDKInfo info)
        {
        }
        #endregion
        private Dictionary<string, List<Dictionary<string, int>>> _remoteConfigCache;
    }

}
