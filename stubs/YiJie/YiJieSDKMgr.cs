// Stand-in for the YiJie channel SDK (a billing service, not rebuilt). It answers unpaid: every
// purchase is cancelled in a later frame. Only a test's own call of PayNextPurchase makes the next
// purchase paid; that order is then posted to syncURL and validated once the server has answered.
using System;
using System.Threading.Tasks;
using UnityEngine;

public class YiJieSDKBaseMgr<T> : MonoBehaviour
{
    public static string _customId;
    public static string _deviceID;
}

public class YiJieSDKMgr : YiJieSDKBaseMgr<YiJieSDKMgr>
{
    const string DEVICE_ID_KEY = "YiJieDeviceID";

    public static event Action validateCurrTransactionEvent;
    public static event Action cancelCurrTransactionEvent;

    static string _checkURL;
    static string _syncURL;
    static bool _payNext;

    /// <summary>Sets this device's id, made once and kept.</summary>
    public void InitForIAP()
    {
        if (!PlayerPrefs.HasKey(DEVICE_ID_KEY))
        {
            PlayerPrefs.SetString(DEVICE_ID_KEY, Guid.NewGuid().ToString("N"));
        }
        _deviceID = PlayerPrefs.GetString(DEVICE_ID_KEY);
    }

    public static void Init(string checkURL, string syncURL)
    {
        _checkURL = checkURL;
        _syncURL = syncURL;
    }

    /// <summary>For tests only: the next purchase is paid.</summary>
    public static void PayNextPurchase()
    {
        _payNext = true;
    }

    /// <param name="price">in fen</param>
    /// <param name="info">handed back to the server with the order</param>
    public static void YiJieBuyItem(int price, string name, string info)
    {
        if (!_payNext)
        {
            Host.Later(Task.CompletedTask, () => Raise(cancelCurrTransactionEvent));
            return;
        }
        _payNext = false;
        var form = new WWWForm();
        form.AddField("orderid", Guid.NewGuid().ToString("N"));
        form.AddField("price", price.ToString());
        form.AddField("info", info);
        HTTP.UniWeb.Instance.Send(new HTTP.Request(_syncURL, form), response =>
        {
            Raise(response.Text == "SUCCESS" ? validateCurrTransactionEvent : cancelCurrTransactionEvent);
        });
    }

    static void Raise(Action e)
    {
        if (e != null) e();
    }
}
