/*
 * Interstitial provider for the WZAd network, offered on Android only. Its on-prefixed callback
 * methods take a string message and map results to events. Ready and failed raise
 * OnInterstitialLoadComplete with the WZAd enum, and close raises OnInterstitialFinished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TalkingdataSDK;
using UnityEngine.Advertisements;

namespace PELTARO {
    public class WZAdProvider : MonoBehaviour, AdProviderInterstitial
    {
        public event Action<bool> OnInterstitialFinished = delegate { };
        public event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete = delegate { };

        bool _IsInitialized = false;
        private List<RuntimePlatform> _AvaliablePlatfroms = new List<RuntimePlatform> { RuntimePlatform.Android };

        public WZAdProvider()
        {
        }

        public AdSDKEnum SDKenum { get { return (AdSDKEnum.WZAdSDKInfo); } }

        void onInterstitialAdReady(string message)
        {
            // The WZAd value is needed because AdLoader ignores completions that carry another
            // provider's enum.
            OnInterstitialLoadComplete(true, M_InterstitialProvider.WZAd);
        }
        void onInterstitialAdShow(string message)
        {
        }
        void onInterstitialAdFailed(string message)
        {
            // A failure counts toward the loader's retry limit, and the next load waits for the
            // retry interval.
            OnInterstitialLoadComplete(false, M_InterstitialProvider.WZAd);
        }
        void onInterstitialAdClose(string message)
        {
            OnInterstitialFinished(true);
        }

        public void Init()
        {
        }

        public void LoadInterstitial()
        {
        }

        public void ShowInterstitial()
        {
        }

        public bool IsInterstitialReady {
            get { return false; }
        }

        public M_InterstitialProvider InterstitialProvider { get { return M_InterstitialProvider.WZAd; } }
        public List<RuntimePlatform> AvaliablePlatfroms
        {
            get { return _AvaliablePlatfroms; }
        }
    }
}
