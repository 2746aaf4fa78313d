/*
 * Test component whose public methods are meant to be bound to UI buttons and drive the shared
 * IAPManager singleton. An init method registers one consumable product and starts the manager.
 * When the SDK reports success, InitCallback asks the verification server for unprocessed deals
 * and marks every one of them processed. The buy methods purchase one sku and only log the
 * returned deals, and ExitSDK tears the SDKs down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PELTARO;

public class IAPTest : MonoBehaviour
{
	public IAPTest ()
	{

	}

	void Start ()
	{

	}

	void Update ()
	{
	}

	void InitCallback(PELTARO.IAPSDKInfo info, PELTARO.ResultEnum initresult, System.Collections.Hashtable table)
	{
		Debug.Log(string.Format("SDK:{0} init is {1}", info.Name, initresult.ToString()));

		if (initresult == ResultEnum.Ok)
		{
			// Collects the id of every returned deal so that all of them can be confirmed in one
			// batch call.
			var trans = new List<string>();
			SingletonMonoBehaviourClass<PELTARO.IAPManager>.instance.QueryUnprocessedPurchase(delegate (string result, string userid, List<PELTARO.IAPDeal> list)
			{
				if (result == "OK")
				{
					foreach (var deal in list)
					{
						Debug.Log(string.Format("IAP TransactionID:{0},PayItem:{1}", deal.TransactionID, deal.PayItem));
						trans.Add(deal.TransactionID);
					}

					// All listed deals are confirmed together, even when the list is empty. The
					// result callback is left empty, so the confirmation's reply is not reported
					// here.
					SingletonMonoBehaviourClass<PELTARO.IAPManager>.instance.MakePurchaseProcessed(trans, delegate (string a, string b) { });
				}
				else
				{
					Debug.Log("IAP test failed:" + result);
				}
			});
		}
	}

	public void InitGiftPack1()
	{
		var product = new PELTARO.IAPProductInfo();
		// 华为要求消耗性商品类型
		product.type = PELTARO.IAPProductType.Consumable;
		product.sku = "com.peltaro.ch.giftpack1";
		product.price = 1;
		product.name = "物品1";
		product.description = "11111";
		// Init clears the manager's product list first, so calling InitGiftPack3 after this leaves
		// only giftpack3 registered.
		SingletonMonoBehaviourClass<PELTARO.IAPManager>.instance.Init("PELTARO-TEST-USER-ID", new List<IAPProductInfo>() { product }, InitCallback);
	}

	public void BuyButtonClicked()
	{
		// The sku must be one registered by the latest init; a store path that checks the
		// catalogue reports "Failed" for an unknown sku.
		SingletonMonoBehaviourClass<PELTARO.IAPManager>.instance.PurchaseItem("com.peltaro.ch.giftpack1", string.Empty, delegate (string result, string userid, List<PELTARO.IAPDeal> list)
		{
			if (result == "OK")
			{
				foreach (var deal in list)
				{
					Debug.Log(string.Format("IAP TransactionID:{0},PayItem:{1}", deal.TransactionID, deal.PayItem));
				}
			}
			else
			{
				Debug.Log("IAP test failed:" + result);
			}
		});
	}

	public void InitGiftPack3()
	{
		var product = new PELTARO.IAPProductInfo();
		product.type = PELTARO.IAPProductType.Consumable;
		product.sku = "com.peltaro.ch.giftpack3";
		product.price = 1;
		product.description = string.Empty;
		SingletonMonoBehaviourClass<PELTARO.IAPManager>.instance.Init("PELTARO-TEST-USER-ID", new List<IAPProductInfo>() { product }, InitCallback);
	}

	public void BuyAnotherButtonClicked()
	{
		SingletonMonoBehaviourClass<PELTARO.IAPManager>.instance.PurchaseItem("com.peltaro.ch.giftpack3", string.Empty, delegate (string result, string userid, List<PELTARO.IAPDeal> list)
		{
			if (result == "OK")
			{
				foreach (var deal in list)
				{
					Debug.Log(string.Format("IAP TransactionID:{0},PayItem:{1}", deal.TransactionID, deal.PayItem));
				}
			}
			else
			{
				Debug.Log("IAP test failed:" + result);
			}
		});
	}


	public void ExitSDK()
	{
		SingletonMonoBehaviourClass<PELTARO.IAPManager>.instance.UnInit();
	}

}
