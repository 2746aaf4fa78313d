/*
 * Presents Chartboost as both a video provider and an interstitial provider for Android and
 * iPhone, with a fixed id for each kind. Both readiness properties report false. AdManager.Update
 * calls the static prefetch switch once a second, on for a local network and off for carrier data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// Chartboost+Admob SDK实现动态广告应用封装
    /// </summary>
    public class ChartboostProvider : AdProviderVideo, AdProviderInterstitial
    {
        #region Callback

        /// <summary>
        /// Events start with empty handlers, so they can be raised without null checks.
        /// </summary>
        public event Action<bool> OnInterstitialFinished = (a) => { };
        public event Action<bool> OnVideoFinished = (a) => { };
        public event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete = (a, b) => { };
        public event Action<bool, M_VideoProvider> OnVideoLoadComplete = (a, b) => { };

        #endregion

        #region IAdProvider

        public AdSDKEnum SDKenum { get { return AdSDKEnum.ChartboostAdSDKInfo; } }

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

        public void LoadVideo()
        {
            
        }

        public void ShowVideo()
        {
          
        }
        #endregion
        #region IAdProviderInterstitial

        /// <summary>
        /// Fixed at false, so any readiness check that goes through these properties never treats
        /// this provider as ready.
        /// </summary>
        public bool IsInterstitialReady
        {
            get
            {
                return false;
            }
        }

        #endregion
        #region IAdProviderVideo
        public bool IsVideoReady
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Static, so it can be toggled without an instance; AdManager.Update passes true over a
        /// local network and false over carrier data.
        /// </summary>
        public static void SetShouldPrefetchVideoContent(bool shouldPrefetch)
        {
           
        }



        #endregion
        #region AdProviderBase
        /// <summary>
        /// One class answers to both the interstitial and video id enums, so it is identified under
        /// the Chartboost entry of either.
        /// </summary>
        public M_InterstitialProvider InterstitialProvider
        {
            get
            {
                return M_InterstitialProvider.Chartboost;
            }
        }

        public M_VideoProvider VideoProvider
        {
            get
            {
                return M_VideoProvider.Chartboost;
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
    }
}
