/*
 * Declares the per-store IAP settings records, the product record, a ScriptableObject that pushes
 * the verification URL into the manager, and IAPManager, which coordinates purchases. Each
 * settings record passes its own IAPSDKEnum value to the base, starts inactive, and fixes its
 * platforms and obtain method in its constructor. IAPManager keeps the product catalogue keyed by
 * sku and a single current user id. Its public Init, UnInit, PurchaseItem and
 * MakePurchaseProcessed hand off to base-class dispatch, and the private per-store methods carry
 * the matching prefix plus the settings type name, such as PurchaseItem_YiJieIAPSDKInfo. Queries
 * for undelivered deals and confirmations go through the static IAPVerifier, using IAPVerify_URL
 * and the stored user id.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace PELTARO
{
    /// <summary>
    /// 內購SDK資訊
    /// </summary>
    [Serializable]
    public class IAPSDKInfo : BaseSDKInfo<IAPSDKEnum>
    {
        /// <summary>
        /// 首次內購SDK資訊建立
        /// </summary>
        /// <param name="sdkenum"></param>
        /// <param name="active"></param>
        public IAPSDKInfo(IAPSDKEnum sdkenum, bool active = false) : base(sdkenum, active)
        {
        }
    }

    /// <summary>
    /// 虛設之內購SDK資訊
    /// </summary>
    [Serializable]
    public class DummyIAPSDKInfo : IAPSDKInfo
    {
        /// <summary>
        /// 測試環境之URL
        /// </summary>
        public string TEST_URL;
        /// <summary>
        /// 測試商品ID(固定)
        /// </summary>
        public const string TEST_SKU = "PELTARO.TEST.OK.ITEM.SKU";
        /// <summary>
        /// 因不需任何資料，故免
        /// </summary>
        public DummyIAPSDKInfo() : base(IAPSDKEnum.DummyIAPSDKInfo,false)
        {
            // Both platform flags are ORed into one int mask. Most store records below set only
            // the Android flag; UnityIAPSDKInfo also sets both.
            AvailablePlatform = (int)(PlatformType.iOS | PlatformType.Android);
            // Every settings record in this file uses the Download obtain method.
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// 華為內購SDK資訊
    /// </summary>
    [Serializable]
    public class HuaWeiIAPSDKInfo : IAPSDKInfo
    {
        /// <summary>
        /// 訂單ID
        /// </summary>
        public string PAY_ID;
        /// <summary>
        /// RSA公鑰
        /// </summary>
        public string PAY_RSA_PUBLIC;
        /// <summary>
        /// RSA私鑰
        /// </summary>
        public string PAY_RSA_PRIVATE;
        /// <summary>
        /// 首次內購SDK資訊建立
        /// </summary>
        public HuaWeiIAPSDKInfo():base(IAPSDKEnum.HuaWeiIAPSDKInfo, false)
        {
            // Only the Android flag is set, so this record differs from the dummy one, which
            // allows both platforms.
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// 亦接上架用內購SDK資訊
    /// </summary>
    [Serializable]
    public class YiJieIAPSDKInfo : IAPSDKInfo
    {
        /// <summary>
        /// Passed as the first argument to YiJieSDKMgr.Init by _InitYiJie.
        /// </summary>
        public string checkURL;
        /// <summary>
        /// A null or empty value is replaced by an empty string in this record by _InitYiJie before
        /// it is passed on.
        /// </summary>
        public string syncURL;
        /// <summary>
        /// 首次內購SDK資訊建立
        /// </summary>
        public YiJieIAPSDKInfo():base(IAPSDKEnum.YiJieIAPSDKInfo,false)
        {
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// Unity印象提供之內購SDK資訊
    /// </summary>
    [Serializable]
    public class UnityIAPSDKInfo : IAPSDKInfo
    {
        public UnityIAPSDKInfo() : base(IAPSDKEnum.UnityIAPSDKInfo, false)
        {
            AvailablePlatform = (int)(PlatformType.iOS | PlatformType.Android);
            AvailableType = (int)ObtainMethodType.Download;
        }
    }
    /// <summary>
    /// 金立內購SDK資訊
    /// </summary>
    [Serializable]
    public class JinLiIAPSDKInfo : IAPSDKInfo
    {
        /// <summary>
        /// 金立渠道ID，付費驗證金鑰
        /// </summary>
        public string API_KEY;
        /// <summary>
        /// RSA公鑰
        /// </summary>
        public string PAY_RSA_PUBLIC;
        /// <summary>
        /// RSA私鑰
        /// </summary>
        public string PAY_RSA_PRIVATE;
        /// <summary>
        /// 首次內購SDK資訊建立
        /// </summary>
        public JinLiIAPSDKInfo() : base(IAPSDKEnum.JinLiIAPSDKInfo, false)
        {
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// OPPO內購SDK資訊(商品SKU與付費驗證必須於OPPO後台申請)
    /// </summary>
    [Serializable]
    public class OppoIAPSDKInfo : IAPSDKInfo
    {
        public OppoIAPSDKInfo() : base(IAPSDKEnum.OppoIAPSDKInfo, false)
        {
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// VIVO內購SDK資訊
    /// </summary>
    [Serializable]
    public class VivoIAPSDKInfo : IAPSDKInfo
    {
        /// <summary>
        /// VIVO_STORE_ID
        /// </summary>
        public string STORE_ID;
        /// <summary>
        /// VIVO_APP_ID
        /// </summary>
        public string APP_ID;
        /// <summary>
        /// VIVO_SIGN_KEY
        /// </summary>
        public string SIGN_KEY;

        public VivoIAPSDKInfo() : base(IAPSDKEnum.VivoIAPSDKInfo, false)
        {
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// MeiZu內購SDK資訊(商品SKU與付費驗證必須於MeiZu後台申請)
    /// </summary>
    [Serializable]
    public class MeiZuIAPSDKInfo : IAPSDKInfo
    {

        public MeiZuIAPSDKInfo() : base(IAPSDKEnum.MeiZuIAPSDKInfo, false)
        {
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// 优游、UC SDK内购 SDK信息
    /// </summary>
    [Serializable]
    public class UCIAPSDKInfo : IAPSDKInfo
    {
        /// <summary>优游ID</summary>
        public string APP_ID;
        /// <summary>优游Key</summary>
        public string APP_KEY;

        public UCIAPSDKInfo() : base(IAPSDKEnum.UCIAPSDKInfo, false)
        {
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }
  
    /// <summary>
    /// WDJ內購SDK資訊(商品SKU與付費驗證必須於WDJ後台申請)
    /// </summary>
    [Serializable]
    public class WDJIAPSDKInfo : IAPSDKInfo
    {

        public WDJIAPSDKInfo() : base(IAPSDKEnum.WDJIAPSDKInfo, false)
        {
            AvailablePlatform = (int)PlatformType.Android;
            AvailableType = (int)ObtainMethodType.Download;
        }
    }

    /// <summary>
    /// IAP管理器的全面配置
    /// </summary>
    [Serializable]
    public class IAPManagerGlobalConfig : ScriptableObject
    {
        /// <summary>
        /// IAP驗證專用伺服器URL
        /// </summary>
        public string IAPVerify_URL;


        /// <summary>
        /// 應用全面配置
        /// </summary>
        public void ApplyGlobalConfig()
        {
            // The URL is assigned before SaveConfigData runs, so the save sees the new value.
            SingletonMonoBehaviourClass<IAPManager>.instance.IAPVerify_URL = this.IAPVerify_URL;
            SingletonMonoBehaviourClass<IAPManager>.instance.SaveConfigData();
        }
    }

    /// <summary>
    /// 內購物件資訊
    /// </summary>
    [Serializable]
    public class IAPProductInfo
    {
        /// <summary>
        /// 此商品在Google商店的ID
        /// </summary>
        public string sku;
        /// <summary>
        /// 物品名稱
        /// </summary>
        public string name;
        /// <summary>
        /// 物品敘述
        /// </summary>
        public string description;
        /// <summary>
        /// 物品價格，是以美金計算
        /// </summary>
        public double price;
        /// <summary>
        /// 物品類型
        /// </summary>
        public IAPProductType type;
        /// <summary>
        /// 其他補足資訊
        /// </summary>
        Dictionary<string, System.Object> moreinfos;
    }

    /// <summary>
    /// 內購管理模組
    /// 用以處理遊戲內部之物品交易，如：扭蛋、時限式禮包、…等，呼叫流程如下：
    /// 1、初始化: Init
    /// 2、購買物件: PurchaseItem，進行購物時
    /// 3、查詢未處理: QueryUnprocessedPurchase，用於接收無法交貨之物品
    /// 4、設定已處理: MakePurchaseProcessed，用於設定物品確實交貨，只有IAP訂單已完成時，才去呼叫此函式。
    /// </summary>
	[Serializable]
    [MacroDependency("LOG_CISIAP")]
	public class IAPManager : BaseManager<IAPManager, IAPSDKInfo,IAPSDKEnum>
	{
        /// <summary>
        /// IAP驗證專用伺服器URL
        /// </summary>
        public string IAPVerify_URL;
        /// <summary>
        /// 用戶代碼，需注意同時只有一位用戶可以交易
        /// </summary>
        private string _userid;
        /// <summary>
        /// 華為IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _huaweiiapcallback;
        /// <summary>
        /// 金立IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _jinliiapcallback;
        /// <summary>
        /// Meizu IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _meizuiapcallback;
        private int delayTime;
        /// <summary>
        /// Oppo IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _oppoiapcallback;
        /// <summary>
        /// UC IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _uciapcallback;
        /// <summary>
        /// Unity IAP初始化回呼
        /// </summary>
        System.Action<IAPSDKInfo, ResultEnum, Hashtable> _unityInitCallback;
        /// <summary>
        /// Unity IAP購買回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _unityBuyItemCallback;
        /// <summary>
        /// VIVO IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _vivoiapcallback;
        /// <summary>
        /// WDJ IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _wdjiapcallback;
        /// <summary>
        /// YiJie IAP結果回呼
        /// </summary>
        System.Action<string, string, List<IAPDeal>> _yijieiapcallback;
        /// <summary>
        /// 商品資料
        /// </summary>
        private Dictionary<string, IAPProductInfo> _products = new Dictionary<string, IAPProductInfo>();

        /// <summary>
        /// 初始化IAP機制
        /// </summary>
        /// <param name="userid">使用者ID</param>
        /// <param name="products">商品列表(SKU,價格)</param>
        public void Init(string userid, List<IAPProductInfo> products, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
            //將商品清單放到內部資料
            _products.Clear();

            // Only one user id is held at a time. A later Init, or a store-specific init that
            // rewrites it, replaces it for every following verifier call.
            _userid = userid;
            // products must be non-null and each sku non-null, because the loop and the dictionary
            // lookups both need them.
            foreach (IAPProductInfo product in products)
            {
                // Duplicate skus do not throw: the later entry replaces the earlier one after a
                // warning. For example, two items with sku "a" leave only the second in the
                // catalogue.
                if (_products.ContainsKey(product.sku))
                {
                    Debug.LogWarning("IAP Manager Warning:" + product.sku + "already exist!");
                    _products[product.sku] = product;
                }
                else
                {
                    _products.Add(product.sku, product);
                }
            }

            // Hands off to the base-class Init with a null argument table, and only after the
            // catalogue and the user id are stored.
            Init(null, callback);
        }

        /// <summary>
        /// 反初始化IAP機制
        /// </summary>
        public void UnInit()
        {
            //呼叫所有作用中之UnInit_
            DispatchCall("UnInit_");
        }

        /// <summary>
        /// 購買物件
        /// </summary>
        /// <param name="item_sku">商品ID</param>
        /// <param name="additional_info">追加資訊</param>
        public void PurchaseItem(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
            //呼叫所有作用中之PurchaseItem_
            DispatchCall("PurchaseItem_", item_sku, additional_info, resultcallback);
        }

        /// <summary>
        /// 查詢未處理訂單，呼叫應用程式在此發出是否有訪問到，必要時應再將訂單完成確認函式呼叫
        /// </summary>
        /// <param name="resultcallback"></param>
        public void QueryUnprocessedPurchase(System.Action<string, string, List<IAPDeal>> resultcallback)
        {
            // Init is repeated before each request so the verifier uses the current URL and user
            // id. Empty values leave the verifier's earlier ones in place.
            IAPVerifier.Init(IAPVerify_URL, _userid);
            // If the verifier lacks a URL or a user id, it never replies, and resultcallback is
            // not called at all.
            IAPVerifier.GetUnprocessedDeals(delegate (List<IAPDeal> list)
            {
                // A null list, which comes from a network or parse error, maps to "Failed" with a
                // null list. Any non-null list, even an empty one, maps to "OK". A null
                // resultcallback skips both.
                if (list == null && resultcallback != null)
                {
                    resultcallback("Failed", _userid, null);
                }
                else if (list != null && resultcallback != null)
                {
                    resultcallback("OK", _userid, list);
                }
            });
        }

        /// <summary>
        /// 設定購買物件已處理，應用程式在此將IAP處理完後，發出本消息
        /// </summary>
        /// <param name="transactionids"></param>
        public void MakePurchaseProcessed(List<string> transactionids, System.Action<string, string> resultcallback)
        {
            IAPVerifier.Init(IAPVerify_URL, _userid);
            // The server's reply text is passed through unchanged together with the user id, so
            // the caller must compare it with "OK" itself.
            IAPVerifier.ProcessDeals(transactionids, delegate (string result)
            {
                if (resultcallback != null)
                {
                    resultcallback(result, _userid);
                }
            });

            // The per-store confirmation is dispatched right after the request is sent, without
            // waiting for the server's reply. ConfirmPurchasedItem_UnityIAPSDKInfo is the only
            // method in this class with that prefix.
            DispatchCall("ConfirmPurchasedItem_", transactionids);
        }

        /// <summary>
        /// 依SDK需求存取額外之設定資料
        /// </summary>
        /// <param name="dic">存取矩陣容器</param>
        /// <param name="isSerialize">true=序列化，false=反序列化</param>
        public override void SaveLoadCustomFunc(Dictionary<string, object> dic, bool isSerialize)
        {
            // The same key, IAPVerify_URL, is used in both directions, so a saved value loads back
            // into the field.
            if (isSerialize)
            {
                // Overwriting an existing key instead of calling Add avoids the duplicate-key
                // exception on a second save.
                if (dic.ContainsKey("IAPVerify_URL"))
                {
                    dic["IAPVerify_URL"] = IAPVerify_URL;
                }
                else
                {
                    dic.Add("IAPVerify_URL", IAPVerify_URL);
                }
            }
            else
            {
                // A null dictionary or a missing key leaves the current URL untouched; saving, by
                // contrast, expects a non-null dic.
                if (dic != null && dic.ContainsKey("IAPVerify_URL"))
                {
                    IAPVerify_URL = (string)dic["IAPVerify_URL"];
                }
            }
        }

        /// <summary>
        /// IAP查錯時之Log輸出
        /// </summary>
        /// <param name="message">訊息</param>
        [System.Diagnostics.Conditional("LOG_CISIAP")]
        void IAPDebug(string message)
        {
            // The banner lines bracket each message. Calls to this method take effect only in
            // builds that define LOG_CISIAP, as set by the Conditional attribute.
            Debug.Log("==================IAP Log Start==================");
            Debug.Log(message);
            Debug.Log("==================IAP Log End==================");
        }
        /// <summary>
        /// IAP查錯時之Log輸出(多國語言用)
        /// </summary>
        /// <param name="stringFunc">訊息方法</param>
        [System.Diagnostics.Conditional("LOG_CISIAP")]
        void IAPDebug(Func<string> stringFunc)
        {
            if (stringFunc != null)
            {
            }
        }

        /// <summary>
        /// Returns true as soon as an active settings entry's Name equals the enum name of one of
        /// four stores: OppoIAPSDKInfo, JinLiIAPSDKInfo, WDJIAPSDKInfo or UCIAPSDKInfo. These are
        /// the same four stores that have an UnInit_ method in this class. With no match, or with
        /// an empty list, the result is false.
        /// </summary>
        public bool IsUsingSDKExit()
        {
            var currentList = GetCurrentSDKInfos();

            for (int i = 0; i < currentList.Count; i++)
            {
                var sdkName = currentList[i].Name;

                if (currentList[i] != null && currentList[i].IsActive == true)
                {
                    // The comparison is exact and case-sensitive against the enum member name,
                    // e.g. "OppoIAPSDKInfo".
                    if(sdkName.Equals(IAPSDKEnum.OppoIAPSDKInfo.ToString()))
                    {
                        return true;
                    }
                    else if(sdkName.Equals(IAPSDKEnum.JinLiIAPSDKInfo.ToString()))
                    {
                        return true;
                    }
                    else if(sdkName.Equals(IAPSDKEnum.WDJIAPSDKInfo.ToString()))
                    {
                        return true;
                    }
                    else if(sdkName.Equals(IAPSDKEnum.UCIAPSDKInfo.ToString()))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region 虛設之內購SDK函式

        /// <summary>
        /// 參考 Init
        /// </summary>
        private void Init_DummyIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }

        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_DummyIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }
        #endregion

        #region 華為內購SDK函式

        /// <summary>
        /// 華為IAP購買回呼(成功)
        /// </summary>
        void HuaWeiPurchaseOK()
        {
        }
        /// <summary>
        /// 華為IAP購買回呼(失敗)
        /// </summary>
        void HuaWeiPurchaseFailed()
        {
        }
        /// <summary>
        /// 參考 Init
        /// </summary>
        /// <param name="args">參數，IN/OUT</param>
        private void Init_HuaWeiIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }
        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_HuaWeiIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }
        #endregion

        #region 金立內購SDK函式

        /// <summary>
        /// 金力IAP購買回呼(成功)
        /// </summary>
        void JinLiPurchaseOK()
        {
        }
        /// <summary>
        /// 金立IAP購買回呼(失敗)
        /// </summary>
        void JinLiPurchaseFailed()
        {
        }
        /// <summary>
        /// 參考 Init
        /// </summary>
        /// <param name="args">參數，IN/OUT</param>
        private void Init_JinLiIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }
        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_JinLiIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }
        /// <summary>
        /// 哈希字串
        /// </summary>
        /// <param name="text">原始字串</param>
        /// <returns>哈希後字串</returns>
        public static string HashString(string text)
        {

            // The text is encoded as UTF-8 and hashed with SHA-256, which gives 32 bytes, of which
            // only the first 16 are used. A null text throws from GetBytes.
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            SHA256Managed hashstring = new SHA256Managed();
            byte[] hash = hashstring.ComputeHash(bytes);
            // The result is always 16 characters long, one for each hash byte used.
            char[] hashi = new char[16];
            for (int i = 0; i < hashi.Length; ++i)
            {
                // Each byte is reduced modulo the 36-character alphabet of digits and capital
                // letters. For example, byte 200 gives 200 % 36 = 20, which picks 'K'. The hash
                // cannot be recovered from the result.
                hashi[i] = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ"[hash[i] % "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length];
            }

            return new string(hashi);
        }
        /// <summary>
        /// 參考 UnInit
        /// </summary>
        void UnInit_JinLiIAPSDKInfo()
        {
        }

        #endregion

        #region 魅族 內購SDK函式

        /// <summary>
        /// Meizu IAP購買回呼(成功)
        /// </summary>
        void MeiZuPurchaseOK()
        {
        }

        /// <summary>
        /// 檢查購買項目是否完成，呼叫應用程式在此發出是否有訪問到
        /// </summary>
        void CheckPurchases()
        {
            // Reports through whatever callback _meizuiapcallback holds; if it is null, the query
            // still runs but nothing is told.
            QueryUnprocessedPurchase(_meizuiapcallback);
        }

        /// <summary>
        /// Meizu IAP購買回呼(失敗)
        /// </summary>
        void MeiZuPurchaseFailed()
        {
        }

        /// <summary>
        /// 參考 Init
        /// </summary>
        /// <param name="args">參數，IN/OUT</param>
        private void Init_MeiZuIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }

        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_MeiZuIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }

        #endregion

        #region Oppo IAP內購SDK函式
        /// <summary>
        /// Oppo IAP購買回呼(成功)
        /// </summary>
        void OppoPurchaseOK()
        {
        }
        /// <summary>
        /// Oppo IAP購買回呼(失敗)
        /// </summary>
        void OppoPurchaseFailed()
        {
        }

        /// <summary>
        /// 參考 Init
        /// </summary>
        /// <param name="args">參數，IN/OUT</param>
        private void Init_OppoIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }

        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_OppoIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }

        /// <summary>
        /// 參考 UnInit
        /// </summary>
        void UnInit_OppoIAPSDKInfo()
        {
        }
        #endregion

        #region UC內購SDK函式

        /// <summary>
        /// UC IAP購買回呼(成功)
        /// </summary>
        void UCPurchaseOK()
        {
        }
        /// <summary>
        /// UC IAP購買回呼(失敗)
        /// </summary>
        void UCPurchaseFailed()
        {
        }

        /// <summary>
        /// 参考 Init
        /// </summary>
        /// <param name="args">参数，IN/OUT</param>
        private void Init_UCIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }

        /// <summary>
        /// 参考 PurchaseItem
        /// </summary>
        private void PurchaseItem_UCIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }

        /// <summary>
        /// 參考 UnInit
        /// </summary>
        void UnInit_UCIAPSDKInfo()
        {
        }

        #endregion

        #region Unity IAP內購SDK函式

        /// <summary>
        /// 參考 Init
        /// </summary>
        /// <param name="args">參數，IN/OUT</param>
        private void Init_UnityIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }

        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_UnityIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }

        /// <summary>
        /// 參考 MakePurchaseProcessed
        /// </summary>
        private void ConfirmPurchasedItem_UnityIAPSDKInfo(List<string> transactionids)
        {
        }
        #endregion

        #region VIVO內購SDK函式

        /// <summary>
        /// VIVO IAP購買回呼(成功)
        /// </summary>
        void VivoPurchaseOK()
        {
        }
        /// <summary>
        /// VIVO IAP購買回呼(失敗)
        /// </summary>
        void VivoPurchaseFailed()
        {
        }

        /// <summary>
        /// 參考 Init
        /// </summary>
        /// <param name="args">參數，IN/OUT</param>
        private void Init_VivoIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }

        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_VivoIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }
        #endregion

        #region 豌豆夾內購SDK函式

        /// <summary>
        /// WDJ IAP購買回呼(成功)
        /// </summary>
        void WDJPurchaseOK()
        {
        }
        /// <summary>
        /// WDJ IAP購買回呼(失敗)
        /// </summary>
        void WDJPurchaseFailed()
        {
        }

        /// <summary>
        /// 参考 Init
        /// </summary>
        /// <param name="args">参数，IN/OUT</param>
        private void Init_WDJIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
        }

        /// <summary>
        /// 参考 PurchaseItem
        /// </summary>
        private void PurchaseItem_WDJIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
        }

        /// <summary>
        /// 參考 UnInit
        /// </summary>
        void UnInit_WDJIAPSDKInfo()
        {
        }
        #endregion

        #region 亦接上架內購SDK函式

        /// <summary>
        /// YiJie IAP購買回呼(成功)
        /// </summary>
        void YiJiePurchaseOK()
        {
            // A successful transaction is not reported on its own. Instead, the verification
            // server is asked for all unprocessed deals of the current user, and that whole list
            // goes to the callback stored by the last purchase.
            QueryUnprocessedPurchase(_yijieiapcallback); 
        }
        /// <summary>
        /// YiJie IAP購買回呼(失敗)
        /// </summary>
        void YiJiePurchaseFailed()
        {
            // A cancelled transaction reports "Failed" with a null list to the last purchase's
            // callback, if one was stored.
            if(_yijieiapcallback!=null)
            {
                _yijieiapcallback("Failed",_userid,null);
            }
        }

        /// <summary>
        /// 參考 Init
        /// </summary>
        /// <param name="args">參數，IN/OUT</param>
        private void Init_YiJieIAPSDKInfo(Hashtable args, System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
            // Without a custom id, the helper is initialized for IAP and the device id becomes the
            // user id; otherwise the custom id is used. Either way, this replaces the user id
            // given to the public Init.
            if (string.IsNullOrEmpty(YiJieSDKBaseMgr<YiJieSDKMgr>._customId))
            {
                SingletonMonoBehaviourClass<YiJieSDKMgr>.instance.InitForIAP();
                _userid = YiJieSDKBaseMgr<YiJieSDKMgr>._deviceID;
            }
            else
            {
                _userid = YiJieSDKBaseMgr<YiJieSDKMgr>._customId;
            }

            //目前沒有判斷初始化結果
            Debug.Log("YiJie iap userid:" + _userid);
            _InitYiJie(callback);
        }

        /// <summary>
        /// Subscribes the transaction result handlers, passes the check and sync URLs stored in the
        /// YiJieIAPSDKInfo record to YiJieSDKMgr.Init, and then reports Ok to the caller.
        /// </summary>
        void _InitYiJie(System.Action<IAPSDKInfo, ResultEnum, Hashtable> callback)
        {
            // The handlers are removed before they are added, so repeated init subscribes them once.
            YiJieSDKMgr.validateCurrTransactionEvent -= YiJiePurchaseOK;
            YiJieSDKMgr.cancelCurrTransactionEvent -= YiJiePurchaseFailed;
            YiJieSDKMgr.validateCurrTransactionEvent += YiJiePurchaseOK;
            YiJieSDKMgr.cancelCurrTransactionEvent += YiJiePurchaseFailed;

            // The cast assumes GetSDKInfo returns the YiJieIAPSDKInfo record for this enum value.
            YiJieIAPSDKInfo items = (YiJieIAPSDKInfo)GetSDKInfo(IAPSDKEnum.YiJieIAPSDKInfo);
            // A null sync URL is replaced by an empty string and written back to the record;
            // checkURL is passed on as stored.
            if (string.IsNullOrEmpty(items.syncURL))
            {
                items.syncURL = string.Empty;
            }
            // YiJieSDKMgr.Init runs on every pass through this method; only the event
            // subscriptions are kept from doubling.
            YiJieSDKMgr.Init(items.checkURL, items.syncURL);
            if (callback != null)
            {
                // The callback gets the same settings record and a null table.
                callback(GetSDKInfo(IAPSDKEnum.YiJieIAPSDKInfo), ResultEnum.Ok, null);
            }
        }

        /// <summary>
        /// 參考 PurchaseItem
        /// </summary>
        private void PurchaseItem_YiJieIAPSDKInfo(string item_sku, string additional_info, System.Action<string, string, List<IAPDeal>> resultcallback)
        {
            // The callback is stored before any check, so even a rejected sku leaves it as the
            // target of later transaction events.
            _yijieiapcallback = resultcallback;

            // The sku must be in the catalogue set by the public Init. An unknown sku is reported
            // as "Failed" at once, and no purchase starts.
            if (!_products.ContainsKey(item_sku))
            {
                if (resultcallback != null)
                {
                    resultcallback("Failed", _userid, null);
                }
                return;
            }
            // The caller's additional_info is replaced by "sku:userid", for example
            // "com.peltaro.ch.giftpack1:PELTARO-TEST-USER-ID".
            additional_info = item_sku + ":" + _userid;

            // The catalogue price is multiplied by 100 and truncated to an int, e.g. price 1
            // becomes 100, and the product name is also taken from the catalogue.
            YiJieSDKMgr.YiJieBuyItem((int)(_products[item_sku].price * 100), _products[item_sku].name, additional_info);
        }
        #endregion
    }
}
