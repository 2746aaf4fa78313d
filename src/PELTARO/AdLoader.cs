/*
 * Tracks the load state of one ad provider and retries failed loads on a timer. Update is polled
 * by the dispatcher: it starts a load from Undefined, marks a load as failed after a timeout, and
 * retries failed loads after an interval. The provider's load-complete event arrives through
 * OnLoadComplete, which sets the state and passes enabled results on through
 * onLoadCompleteHandler. GetProvider creates provider instances by class name through reflection.
 */
using UnityEngine;
using System;
using System.Reflection;

namespace PELTARO
{
    public class AdLoader<TENUM, T> where TENUM : struct, IComparable where T : class, AdProviderBase
    {
        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check.
        /// </summary>
        public event Action<bool, TENUM> onLoadCompleteHandler = delegate { };

        public TENUM ProviderEnum { get; private set; }
        public T AdProvider { get; private set; }

        private M_AdLoadState mState;
        public M_AdLoadState State
        {
            get
            {
                return mState;
            }
            private set
            {
                mState = value;
            }
        }

        /// <summary>
        /// When false, Load, Update and IsReady do nothing and completions are not forwarded, but
        /// OnLoadComplete still records the state.
        /// </summary>
        public bool Enable = true;

        const int LOAD_TIMEOUT = 60; //单位：秒
        const int LOAD_RETRY_INTERVAL = 10; //单位：秒
        const int LOAD_MAXCOUNT = 5;


        /// <summary>
        /// Time of the last completion or timeout. Retries wait LOAD_RETRY_INTERVAL counted from
        /// here.
        /// </summary>
        private float mCompleteTime;
        private float mStartLoadTime;
        int mLoadFailedCount;

        public AdLoader(TENUM type, T provider)
        {
            ProviderEnum = type;
            AdProvider = provider;
        }

        public void Init()
        {
            State = M_AdLoadState.Undefined;
            AdProvider.Init();
            mCompleteTime = Time.time;
        }

        public void Load()
        {
            if (!Enable)
                return;
            if (State == M_AdLoadState.Loaded)
                return;
            // The boxed enum's type picks which provider interface and load call to use. A TENUM
            // of any other type leaves the state unchanged.
            if (ProviderEnum is M_InterstitialProvider)
            {
                mStartLoadTime = Time.time;
                State = M_AdLoadState.InProgress;
                ((AdProviderInterstitial)AdProvider).LoadInterstitial();
                return;
            }
            else if (ProviderEnum is M_VideoProvider)
            {
                mStartLoadTime = Time.time;
                State = M_AdLoadState.InProgress;
                ((AdProviderVideo)AdProvider).LoadVideo();
                return;
            }
            else if (ProviderEnum is M_WallProvider)
            {
                mStartLoadTime = Time.time;
                State = M_AdLoadState.InProgress;
                ((AdProviderWall)AdProvider).LoadWall();
                return;
            }
        }

        public bool IsReady()
        {
            if (!Enable)
                return false;
            return State == M_AdLoadState.Loaded;
        }

        public void Update()
        {
            if (!Enable)
                return;
            if (State == M_AdLoadState.Loaded)
                return;
            if (State == M_AdLoadState.InProgress)
            {
                // Example: a load began at 100 s. At the first Update after 160 s it becomes
                // Failed, the count goes to 1 and mCompleteTime is set, so the retry comes after
                // 170 s.
                if (Time.time - mStartLoadTime > LOAD_TIMEOUT)
                {
                    mCompleteTime = Time.time;
                    State = M_AdLoadState.Failed;
                    mLoadFailedCount++;
                }
            }
            else if (State == M_AdLoadState.Failed)
            {
                // After more than five failures (a count of 6), the count is reset and this Update
                // returns. Later Updates retry on the normal interval.
                if (mLoadFailedCount > LOAD_MAXCOUNT)
                {
                    mLoadFailedCount = 0;
                    return;
                }
                if (Time.time - mCompleteTime > LOAD_RETRY_INTERVAL)
                {
                    Load();
                }
            }
            else if (State == M_AdLoadState.Undefined)
            {
                // Undefined covers both a new loader and one reset by FinishShow, so each starts
                // loading on the next poll.
                Load();
            }
        }

        public void FinishShow()
        {
            State = M_AdLoadState.Undefined;
        }

        internal void OnLoadComplete(bool succeed, TENUM pe)
        {
            // Providers raise events with their own enum value; a value that does not match this
            // loader is ignored.
            if (!ProviderEnum.Equals(pe))
            {
                return;
            }
            if (succeed)
            {
                State = M_AdLoadState.Loaded;
                mLoadFailedCount = 0;
            }
            else
            {
                State = M_AdLoadState.Failed;
                mLoadFailedCount++;
            }
            mCompleteTime = Time.time;
            // The state is recorded even while disabled, so a re-enabled loader keeps a finished
            // load.
            if (!Enable)
                return;
            onLoadCompleteHandler(succeed, pe);
        }

        /// <summary>
        /// Looks up the class "PELTARO.&lt;mapped name&gt;Provider" in T's assembly. It needs a
        /// public parameterless constructor. Returns null when no class is found or it does not
        /// implement T.
        /// </summary>
        public static T GetProvider(TENUM ptype)
        {
            Assembly assembly = Assembly.GetAssembly(typeof(T));
            T provider = null;
            Type type = assembly.GetType("PELTARO." + AdSDKInfo.MapEnum(ptype.ToString()) + "Provider");
            if (type != null)
            {
                provider = Activator.CreateInstance(type) as T;
            }
            else
            {
                return null;
            }
            if (provider != null) {
                provider.Init();
            }

            return provider;
        }
    }
}
