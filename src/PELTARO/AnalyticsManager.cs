using UMeng;

namespace PELTARO
{
    /// <summary>
    /// Analytics sessions, over the UMeng SDK.
    /// </summary>
    public class AnalyticsManager : SingletonClass<AnalyticsManager>
    {
        /// <summary>
        /// Starts analytics for the channel, with a first session.
        /// </summary>
        public void Init(string channelId)
        {
            UMengAnalytics.StartWithChannel(channelId);
        }

        public void StartSession()
        {
            UMengAnalytics.BeginSession();
        }

        public void EndSession()
        {
            UMengAnalytics.EndSession();
        }
    }
}
