/*
 * Simulates all three ad kinds with a timer and a full-screen on-screen button. Init sets every
 * kind to become loadable three seconds later and creates one shared, scene-persistent DummyAdUI.
 * Load methods start a coroutine on that object which waits for the kind's time, then marks the
 * kind ready and reports the load. Show methods mark the kind not ready, push its next load time
 * forward and ask the UI to display a button whose press reports a successful finish. Init must
 * run before any Load or Show call, since they all use the UI object it creates.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace PELTARO
{
    public class DummyAdProvider : AdProviderVideo, AdProviderInterstitial, AdProviderWall
    {
        #region IAdProvider

        public AdSDKEnum SDKenum { get { return AdSDKEnum.DummyAdSDKInfo; } }

        #endregion
        #region Avaliable Platforms

        List<RuntimePlatform> _AvaiablePlatform = new List<RuntimePlatform>() {     
            RuntimePlatform.Android,
            RuntimePlatform.IPhonePlayer
        };
        public List<RuntimePlatform> AvaliablePlatfroms { get { return _AvaiablePlatform; } }

        #endregion

        #region Callback

        public event Action<bool> OnInterstitialFinished = (a) => { };
        public event Action<bool> OnVideoFinished = (a) => { };
        public event Action<bool, string, int> OnWallFinished = (a, b, c) => { };

        public event Action<bool, M_InterstitialProvider> OnInterstitialLoadComplete = (a, b) => { };
        public event Action<bool, M_VideoProvider> OnVideoLoadComplete = (a, b) => { };
        public event Action<bool, M_WallProvider> OnWallLoadComplete = (a, b) => { };

        public event Action<bool> OnWallRewardDelivered = (a) => { };

        #endregion
        #region 
        public M_InterstitialProvider InterstitialProvider { get { return M_InterstitialProvider.DummyAd; } }
        public M_VideoProvider VideoProvider { get { return M_VideoProvider.DummyAd; } }
        public M_WallProvider WallProvider { get { return M_WallProvider.DummyAd; } }
        #endregion
        #region Provider methods
        bool m_isVideoReady;
        bool m_isInterstitialReady;
        bool m_isWallReady;

        /// <summary>
        /// Earliest Time.time at which each kind's next load may complete: 3 seconds after Init or
        /// after an interstitial shows, 10 seconds after a video or wall shows.
        /// </summary>
        float m_videoTime;
        float m_interstitialTime;
        float m_wallTime;

        public void Init()
        {
            m_videoTime = Time.time + 3f;
            m_interstitialTime = Time.time + 3f;
            m_wallTime = Time.time + 3f;

            // The UI object is static, so only the first Init creates it and later providers share
            // it; DontDestroyOnLoad keeps it and its coroutines alive across scenes.
            if (m_editorAdUI == null)
            {
                GameObject go = new GameObject("DummyAdUI");
                UnityEngine.Object.DontDestroyOnLoad(go);
                m_editorAdUI = go.AddComponent<DummyAdUI>();
            }


        }

        public void LoadInterstitial()
        {
            // Coroutines need a MonoBehaviour, which this class is not, so they run on the UI
            // object.
            m_editorAdUI.StartCoroutine(LoadAd(m_interstitialTime, () =>
            {
                m_isInterstitialReady = true;
                OnInterstitialLoadComplete(true, M_InterstitialProvider.DummyAd);
            }));
        }

        /// <summary>
        /// Checks the clock at the end of each frame until Time.time reaches t, then runs the
        /// callback once. For example, Init at time 5 followed by LoadInterstitial completes at the
        /// first frame end at or after time 8. If t has already passed, the callback runs inside
        /// StartCoroutine itself, before the Load method returns.
        /// </summary>
        System.Collections.IEnumerator LoadAd(float t, Action callback)
        {
            while (Time.time < t)
            {
                yield return new WaitForEndOfFrame();
            }
            callback();
            yield return null;
        }

        public void ShowInterstitial()
        {
            m_isInterstitialReady = false;
            m_interstitialTime = Time.time + 3f;
            m_editorAdUI.DisplayAD("Intersititial", () =>
            {
                if (OnInterstitialFinished != null)
                    OnInterstitialFinished(true);
            });
        }

        public void LoadVideo()
        {
            m_editorAdUI.StartCoroutine(LoadAd(m_videoTime, () =>
            {
                m_isVideoReady = true;
                OnVideoLoadComplete(true, M_VideoProvider.DummyAd);
            }));
        }

        public void ShowVideo()
        {
            m_isVideoReady = false;
            // A video shown at time 20 can next finish loading at 30, so back-to-back video tests
            // wait ten seconds.
            m_videoTime = Time.time + 10f;
            m_editorAdUI.DisplayAD("Video Ad", () =>
            {
                if (OnVideoFinished != null)
                    OnVideoFinished(true);
            });
        }


        public void LoadWall()
        {
            m_editorAdUI.StartCoroutine(LoadAd(m_wallTime, () =>
            {
                m_isWallReady = true;
                OnWallLoadComplete(true, M_WallProvider.DummyAd);
            }));
        }

        /// <summary>
        /// Currency that a press of the placeholder wall earns.
        /// </summary>
        public const string WALL_CURRENCY_NAME = "DummyCoin";
        /// <summary>
        /// Passed with every successful wall finish, so each press reports 10 DummyCoin.
        /// </summary>
        public const int WALL_CURRENCY_AMOUNT = 10;

        public void ShowWall()
        {
            m_isWallReady = false;
            m_wallTime = Time.time + 10f;
            m_editorAdUI.DisplayAD("Offer Wall", () =>
            {
                OnWallFinished(true, WALL_CURRENCY_NAME, WALL_CURRENCY_AMOUNT);
            });
        }

        public void GetWallReward()
        {

        }

        /// <summary>
        /// The amount is not read; every spend reports a successful delivery at once, inside the
        /// call.
        /// </summary>
        public void SpendCurrency(int amount)
        {
            OnWallRewardDelivered(true);
        }
        #endregion
        #region Ad States
        public bool IsInterstitialReady
        {
            get { return m_isInterstitialReady; }
        }

        public bool IsVideoReady
        {
            get { return m_isVideoReady; }
        }

        public bool IsWallReady
        {
            get
            {
                return m_isWallReady;
            }
        }
        #endregion

        #region Ad UI
        static DummyAdUI m_editorAdUI;

        class DummyAdUI : MonoBehaviour
        {
            bool isShow;
            GUIStyle style;
            Action callback;
            string adname;


            void Awake()
            {

            }

            void OnGUI()
            {
                if (!isShow) { return; }
                // The button covers the whole screen. Pressing it hides the overlay before the
                // callback runs, so a callback that displays another ad is not refused.
                if (GUI.Button(new Rect(0f, 0f, Screen.width, Screen.height), adname + "正在播放Editor广告,点击完成播放"))
                {
                    isShow = false;
                    callback();
                }
            }

            void Update()
            {
            }

            /// <summary>
            /// Refuses a new ad while one is on screen; that caller's callback is then never
            /// called.
            /// </summary>
            public void DisplayAD(string ad, Action cb)
            {
                if (isShow)
                    return;

                adname = ad;
                callback = cb;
                isShow = true;
            }

        }
        #endregion
    }
}
