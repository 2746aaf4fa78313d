/*
 * Wraps the Chance network for interstitials and also exposes video members, tracking readiness
 * for each in a flag that the private handlers set. An interstitial ready message marks it ready
 * and reports a successful load, and a fail message clears it and reports a failed load. A close
 * message reports a successful finish. A cached video marks video ready and reports a load, and a
 * video finish passes its success value straight through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELTARO
{
    public class ChanceAdProvider : AdProviderInterstitial
    {
        #region Callback

        public event Action<bool> OnInterstitialFinished = (a) => { };
        public event Action<bool> OnVideoFinished = (a) => { };
        public event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete = (a, b) => { };
        public event Action<bool, M_VideoProvider> OnVideoLoadComplete = (a, b) => { };

        #endregion

        bool m_init;

        #region IAdProvider

        public AdSDKEnum SDKenum { get { return AdSDKEnum.ChanceAdSDKInfo; } }

        #endregion

        #region IAdProviderMethod

        public void Init()
        {
           
        }

        public void LoadInterstitial()
        {
          
        }

        public void ShowInterstitial()
        {
          
        }

        #endregion

        #region IAdProviderInterstitial

        /// <summary>
        /// Starts false and changes only through onInterstitialReady and onInterstitialFail.
        /// </summary>
        bool _IsInterstitialReady = false;
        public bool IsInterstitialReady
        {
            get
            {
                return _IsInterstitialReady;
            }
        }

        public M_InterstitialProvider InterstitialProvider
        {
            get
            {
                return M_InterstitialProvider.Chance;
            }
        }

        #endregion
        #region Avaliable Platforms

        List<RuntimePlatform> _AvaliablePlatfroms = new List<RuntimePlatform>()
        {
            RuntimePlatform.Android,
            RuntimePlatform.IPhonePlayer
        };
        public List<RuntimePlatform> AvaliablePlatfroms
        {
            get
            {
                return _AvaliablePlatfroms;
            }
        }
        #endregion

        #region IAdProviderVideo

        public void LoadVideo()
        {
           
            
        }

        public void ShowVideo()
        {
            
            
        }

        /// <summary>
        /// Becomes true once onVideoCachedEvent reports a cached video.
        /// </summary>
        bool _IsVideoReady = false;
        public bool IsVideoReady
        {
            get
            {
                return _IsVideoReady;
            }
        }

        public M_VideoProvider VideoProvider
        {
            get
            {
                return M_VideoProvider.Chance;
            }
        }

        #endregion
        #region Handle Callback

        /// <summary>
        /// No handler reads the message text; a close always counts as a successful finish.
        /// </summary>
        private void onInterstitialAdClose(string message)
        {
            OnInterstitialFinished(true);
        }

        private void onInterstitialFail(string message)
        {
            _IsInterstitialReady = false;
            OnInterstitialLoadComplete(false, M_InterstitialProvider.Chance);
        }

        /// <summary>
        /// Showing raises nothing; the finish result comes from the close handler.
        /// </summary>
        private void onInterstitialShow(string message)
        {
        }

        private void onInterstitialReady(string message)
        {
            _IsInterstitialReady = true;
            OnInterstitialLoadComplete(true, M_InterstitialProvider.Chance);
        }

        private void onVideoCachedEvent()
        {
            _IsVideoReady = true;
            OnVideoLoadComplete(true, M_VideoProvider.Chance);
        }

        private void onVideoFinishedEvent(bool succeed)
        {
            OnVideoFinished(succeed);
        }

        #endregion
    }
}
