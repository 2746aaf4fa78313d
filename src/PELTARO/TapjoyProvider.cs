/*
 * Wall-ad provider for Tapjoy that plugs into the loader through the AdProviderWall contract.
 * ShowWall forwards to ShowContentPlacement, and IsWallReady returns false. The handler methods
 * turn SDK callbacks into the class events. Currency-balance responses raise OnWallFinished with
 * the currency name and balance, and spend responses raise OnWallRewardDelivered with success or
 * failure.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using DG.Tweening;

namespace PELTARO
{
	public class TapjoyProvider : AdProviderWall
    {
        public event Action<bool, string, int> OnWallFinished = delegate { };
        public event Action<bool, M_WallProvider> OnWallLoadComplete = delegate { };
        public event Action<bool> OnWallRewardDelivered = delegate { };

        /// <summary>
        /// Platforms reported through AvaliablePlatfroms.
        /// </summary>
        private List<RuntimePlatform> _AvailablePlatforms = new List<RuntimePlatform> {
            RuntimePlatform.Android, RuntimePlatform.IPhonePlayer
        };
        /// <summary>
        /// Holds the currency name from the last successful balance response, so a later failure
        /// can still report it. It stays empty until the first success.
        /// </summary>
        string virtualCurrency = string.Empty;
        string placementName;
        public bool isTapjoyConnected;
        public static bool isContentReadyForPlacement;
 
        public TapjoyProvider()
        {
        }

        /// <summary>
        /// The dispatcher looks up AdSDKInfo by this value to decide whether the provider is
        /// active.
        /// </summary>
        public AdSDKEnum SDKenum { get { return (AdSDKEnum.TapjoyAdSDKInfo); } }

        public void Init()
		{
        }

        public void LoadWall()
        {
		}

		public void ShowWall()
		{
            ShowContentPlacement();
		}

        public void GetWallReward()
        {
        }

		public void SpendCurrency( int amount )
		{
		}

		public bool IsWallReady
		{
			get
			{
                return false;
			}
		}

        // Tapjoy Functions
        public void RequestForContent()
        {
        }

        public void ShowContentPlacement()
        {
        }

        public void TapjoyGetCurrencyBalance()
        {
	    }

        public void TapjoySpendCurrency(int amount)
        {
		}

        public M_WallProvider WallProvider
        {
            get { return M_WallProvider.Tapjoy; }
        }

        public List<RuntimePlatform> AvaliablePlatfroms {
            get { return _AvailablePlatforms; }
        }

        // Tapjoy  Delegates
        #region Tapjoy Handlers
        public void HandleConnectSuccess()
		{
			Debug.Log ("Tapjoy Handle Connect Success");
			// Set on connect success. Connect failure only logs and does not clear it.
			isTapjoyConnected = true;
        }


		public void HandleConnectFailure()
		{
			Debug.Log ("Tapjoy Handle Connect Failure");
		}

		public void HandleAwardCurrencyResponse(string currencyName, int balance)
		{

		}

		public void HandleAwardCurrencyResponseFailure(string error)
		{
		}

		public void HandleGetCurrencyBalanceResponse(string currencyName, int balance)
		{
			virtualCurrency = currencyName;
            OnWallFinished(true,currencyName,balance);
        }

        public void HandleGetCurrencyBalanceResponseFailure(string error)
        {
            // Reports failure with the remembered currency name and a balance of 0.
            OnWallFinished(false, virtualCurrency, 0);
        }

		public void HandleSpendCurrencyResponse(string currencyName, int balance)
		{
            // The currency name and new balance are not passed on; listeners get only the success
            // flag.
            OnWallRewardDelivered(true);

		}

		public void HandleSpendCurrencyResponseFailure(string error)
		{
            OnWallRewardDelivered(false);
        }
		//Event Delegates
		public void HandleEarnedCurrency(string currencyName, int amount)
		{
			
		}

		public void HandleVideoStart()
		{
 		}
		public void HandleVideoError(string status)
		{
		}
		public void HandleVideoComplete()
		{
		}					
		#endregion
	}
}
