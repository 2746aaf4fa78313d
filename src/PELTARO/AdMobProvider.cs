/*
 * Serves interstitials under the AdMob identity on Android and iPhone, keeping readiness in a flag
 * that its two handlers maintain. The loaded handler sets the flag and reports a successful load.
 * The closed handler clears it and reports a successful finish, which is the event AdManager's
 * interstitial finish handler subscribes to.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
namespace PELTARO
{
    public class AdMobProvider : AdProviderInterstitial
    {
        /// <summary>
        /// Set by the loaded callback and cleared when the shown interstitial closes.
        /// </summary>
        bool _IsInterstitialReady = false;

        /// <summary>
        /// Both events start with empty handlers, so raising them needs no null check.
        /// </summary>
        public event Action<bool> OnInterstitialFinished = (a) => { };
        public event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete = (a, b) => { };

        #region IAdProvider
        public AdSDKEnum SDKenum { get { return AdSDKEnum.AdMobAdSDKInfo; } }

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
                return M_InterstitialProvider.AdMob;
            }
        }
        #endregion
        #region Avaliable Platforms

        /// <summary>
        /// Returned by reference, so a caller that edits the list changes this provider's
        /// platforms.
        /// </summary>
        List<RuntimePlatform> _AvaliablePlatfroms = new List<RuntimePlatform>()
        {
            RuntimePlatform.Android,
            RuntimePlatform.IPhonePlayer
        };
        public System.Collections.Generic.List<RuntimePlatform> AvaliablePlatfroms
        {
            get
            {
                return _AvaliablePlatfroms;
            }
        }
        #endregion

        #region Handle Callback
        /// <summary>
        /// Handlers take the sender and EventArgs shape of .NET events; neither reads its
        /// arguments.
        /// </summary>
        private void HandleOnInterstitialLoaded(object sender, EventArgs args)
        {
            _IsInterstitialReady = true;
            OnInterstitialLoadComplete(true, M_InterstitialProvider.AdMob);
        }

        private void HandleOnInterstitialClosed(object sender, EventArgs args)
        {
            _IsInterstitialReady = false;
            OnInterstitialFinished(true);
        }

        #endregion

    }
}
