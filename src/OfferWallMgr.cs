using System;
using System.Collections.Generic;
using UnityEngine;
using PELTARO;

/// <summary>
/// offer wall manager. in-charge of logic of offer wall related business
/// </summary>
public class OfferWallMgr : MonoBehaviour
{
    // singleton
    protected static OfferWallMgr m_instance; // singleton instance
    // properties
    protected System.Action<int> m_fetchCreditsCallback;
    // pending rewards while no spending money are available for spending
    protected List<int> m_pendingOffers;
    /// <summary>
    /// Amounts sent to SpendCurrencyWall and not yet delivered, summed. Zero means nothing is in
    /// flight.
    /// </summary>
    protected int m_spendingCount;
    protected bool m_hasCheckedBalance;
    private bool m_inited;

    // constructor
    public OfferWallMgr()
    {
        
    }

    public static OfferWallMgr Instance
    {
        get { return m_instance; }
    }

    private void Awake()
    {
        // Guards against a second Awake on the same component registering the AdManager handlers
        // twice.
        if (!m_inited)
        {
            // init properties
            m_fetchCreditsCallback = null;
            m_pendingOffers = new List<int>();
            // set up singleton instance
            m_instance = this;
            // setup AD for handling offer wall post achievement
            AdManager.instance.OnWallFinished += this.onWallFinish;
            AdManager.instance.OnWallLoadComplete += this.onWallLoaded;
            AdManager.instance.OnWallRewardDelivered += this.onWallRewardDelivered;
            m_inited = true;
        }
    }

    private void OnDestroy()
    {
        AdManager.instance.OnWallFinished -= this.onWallFinish;
        AdManager.instance.OnWallLoadComplete -= this.onWallLoaded;
        AdManager.instance.OnWallRewardDelivered -= this.onWallRewardDelivered;
    }

    private void Update()
    {
        // fetch the ad balance
        if (IS_WALL_AVAILABLE && !m_hasCheckedBalance)
        {
            // Set before the request, so the balance is fetched only once per instance, even if
            // the wall later reloads.
            m_hasCheckedBalance = true;
            AdManager.instance.GetWallReward(); // will trigger rewards if any
        }
    }

    // is offer wall available
    public bool IS_WALL_AVAILABLE
    {
        get { return AdManager.instance.IsWallReady; }
    }

    /// <summary>
    /// show the offer wall
    /// </summary>
    public void ShowOfferWall()
    {
        if (AdManager.instance.IsWallReady)
        {
            AdManager.instance.ShowWall();

        }
    }

    /// <summary>
    /// call back when any offers are done using the offer wall at a separate timepoint when the offer wall is showing
    /// </summary>
    public System.Action<int> FETCH_CAN_CALLBACK
    {
        set
        {
            m_fetchCreditsCallback = value;
            // if there is pending money
            int amount = 0;
            // Pending amounts are summed and spent as one request. Example: pending 5 and 10 spend
            // 15.
            while (m_pendingOffers.Count > 0)
            {
                amount += m_pendingOffers[0];
                m_pendingOffers.RemoveAt(0);
            }
            // if there is money to spend, call it out
            if (amount > 0)
            {
                // Added to any amount still in flight; the next delivery confirmation reports the
                // sum.
                m_spendingCount += amount;
                AdManager.instance.SpendCurrencyWall(amount);
                Debug.Log("[OfferWallMgr]: Spend reward " + amount);
            }
        }
    }

    // event handlers

    // when offer wall loaded
    protected void onWallLoaded(M_WallLoadResult result)
    {
    }

    /// <summary>
    /// when offer wall closed which has scenarios:
    /// 1. does not finish any activity having been showing
    /// 2. offer wall finished
    /// 3. long press back
    ///  we can get all task's achieved reward to task complete time by finishResult.data
    /// Aggregate the result , the sequence of reward might lose.
    /// </summary>
    /// <param name="result"></param>
    protected void onWallFinish(M_WallFinishResult result)
    {

        Debug.Log("OfferWallMgr.onWallFinish called");
        Debug.Log(result.cName + " / " + result.cAmount);
        // call cast XP if there is any result
        if (result.cAmount > 0)
        {
            // if there is callback for spending balance, do it, otherwise store it in a pending queue
            if (m_fetchCreditsCallback != null)
            {
                m_spendingCount += result.cAmount;
                AdManager.instance.SpendCurrencyWall(result.cAmount); // deliver the reward to gem
                Debug.Log("[OfferWallMgr]: onWallFinish, get " + result.cAmount);
            }
            else
            {
                m_pendingOffers.Add(result.cAmount);
            }
        }
    }

    // when the offer wall reward has been delivered
    protected void onWallRewardDelivered(bool isSuccessful)
    {
        if (isSuccessful)
        {
            // A zero amount means no spend is waiting, so a stray confirmation is ignored. With no
            // callback set, the amount is kept and delivered with the next confirmation.
            if (m_spendingCount == 0 || m_fetchCreditsCallback == null)
            {
                return ;
            }
            // callback
            m_fetchCreditsCallback(m_spendingCount);
            m_spendingCount = 0;
        }
    }
}
