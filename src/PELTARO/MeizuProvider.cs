/*
 * Presents the Meizu network as an Android-only interstitial provider whose readiness always reads
 * true. Its private handlers translate SDK messages into the shared events: a fail or ready
 * message reports a failed or successful load, and a close reports a successful finish.
 */
using System;
using System.Collections.Generic;

namespace PELTARO
{

    public class MeizuProvider : AdProviderInterstitial
    {
        #region Callback

        public event Action<bool> OnInterstitialFinished = (a) => { };
        public event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete = (a, b) => { };

        #endregion


        #region AdProviderBase


        public AdSDKEnum SDKenum { get { return AdSDKEnum.MeiZuAdSDKInfo; } }
        /// <summary>
        /// Fixed at true, so readiness does not depend on any load having succeeded.
        /// </summary>
        public bool IsInterstitialReady
        {
            get
            {
                return true;
            }
        }

        #endregion
        #region AdProviderMethod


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
        #region AdProviderInterstitial

        public M_InterstitialProvider InterstitialProvider
        {
            get
            {
                return M_InterstitialProvider.Meizu;
            }
        }

        #endregion
        #region Avaliable Platforms

        /// <summary>
        /// Returned by reference, so edits made by a caller change this provider's platforms.
        /// </summary>
        List<UnityEngine.RuntimePlatform> _AvaliablePlatfroms = new List<UnityEngine.RuntimePlatform>()
        {
            UnityEngine.RuntimePlatform.Android,
        };
        public List<UnityEngine.RuntimePlatform> AvaliablePlatfroms
        {
            get
            {
                return _AvaliablePlatfroms;
            }
        }
        #endregion

        #region HandleCallBack




        /// <summary>
        /// None of the handlers read the message text.
        /// </summary>
        private void onInterstitialAdClose(string message)
        {
            OnInterstitialFinished(true);
        }

        private void onInterstitialFail(string message)
        {
            OnInterstitialLoadComplete(false, M_InterstitialProvider.Meizu);
        }

        /// <summary>
        /// The finish result is reported when the ad closes, not when it opens.
        /// </summary>
        private void onInterstitialShow(string message)
        {
        }

        private void onInterstitialReady(string message)
        {
            OnInterstitialLoadComplete(true, M_InterstitialProvider.Meizu);
        }


        #endregion
    }
}
