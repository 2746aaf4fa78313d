// Stand-in for the UMeng analytics SDK (an outside service): records and prints the channel and
// each session's start and end.
using System.Collections.Generic;
using UnityEngine;

namespace UMeng
{
    public static class UMengAnalytics
    {
        public static string Channel { get; private set; }
        public static bool InSession { get; private set; }
        /// <summary>"start" and "end", one entry each time a session starts or ends.</summary>
        public static readonly List<string> Sessions = new List<string>();

        public static void StartWithChannel(string channel)
        {
            Channel = channel;
            Debug.Log("[UMeng] channel " + channel);
            BeginSession();
        }

        public static void BeginSession()
        {
            InSession = true;
            Sessions.Add("start");
            Debug.Log("[UMeng] session start, channel " + Channel);
        }

        public static void EndSession()
        {
            InSession = false;
            Sessions.Add("end");
            Debug.Log("[UMeng] session end, channel " + Channel);
        }
    }
}
