/*
 * Video provider built as a Unity component. Create attaches it to a new GameObject under
 * AdManager's object, and FixedUpdate keeps calling OnVideoLoadEvent on each physics step until
 * IsVideoReady is set to true.
 */
using UnityEngine;
using System;

using System.Collections.Generic;

namespace PELTARO {
    public class UnityAdsProvider: MonoBehaviour, AdProviderVideo
    {
        public event Action<bool> OnVideoFinished = delegate { };
        public event Action<bool, M_VideoProvider> OnVideoLoadComplete = delegate { };
        private List<RuntimePlatform> _AvaliablePlatfroms = new List<RuntimePlatform> { RuntimePlatform.Android, RuntimePlatform.IPhonePlayer };

        public UnityAdsProvider()
        {
        }

        public AdSDKEnum SDKenum { get { return (AdSDKEnum.UnityAdsAdSDKInfo); } }

        public static UnityAdsProvider Create()
        {
            var go = new GameObject("UnityAdsProvider");
            // Parenting under AdManager's GameObject means the provider is destroyed along with
            // that object.
            go.transform.parent = AdManager.instance.gameObject.transform;
            return go.AddComponent<UnityAdsProvider>();
        }

        public void Init()
        {
           
        }

        bool _IsVideoReady = false;
		void FixedUpdate()
		{
			if(!_IsVideoReady)
			{
				OnVideoLoadEvent();
			}
		}
		void OnVideoLoadEvent()
		{
            
        }

        public void LoadVideo()
        {
            // Runs the same check that the FixedUpdate polling runs.
            OnVideoLoadEvent();
        }

        public void ShowVideo()
        {


        }

        /// <summary>
        /// Settable from outside; setting it to true stops the FixedUpdate polling.
        /// </summary>
        public bool IsVideoReady {
            get { return _IsVideoReady; }
            set { _IsVideoReady = value; }
        }

        public M_VideoProvider VideoProvider { get { return M_VideoProvider.UnityAds; } }
        public List<RuntimePlatform> AvaliablePlatfroms
        {
            get { return _AvaliablePlatfroms; }
        }
    }
}
