/*
 * Persistent plugin bootstrapper: Awake marks it loaded, Start initializes analytics and ads, and
 * pause or resume ends or starts the analytics session.
 */
using UnityEngine;
using PELTARO;
using Hospital;

/// <summary>
/// Manager and initialize plugins
/// </summary>
public class ThirdPartSdkMgr:MonoBehaviour
{
    /// <summary>
    /// Static and only ever set to true here.
    /// </summary>
    public static bool m_loaded = false;

    void Awake()
    {
        m_loaded = true;
        GameObject.DontDestroyOnLoad(this);
    }


    void Start()
    {
        AnalyticsManager.instance.Init(GameChannelMgr.SharedInstance.UMengChannelID);
        AdManager.instance.Init();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            AnalyticsManager.instance.EndSession();
        }
        else
        {
            AnalyticsManager.instance.StartSession();
        }
    }
}
