/*
 * Drives in-app coin purchases through OneSDKManager on Android and reports app identity strings.
 * Purchase first checks PlayerPrefs for a saved unconfirmed order. If one exists, it retries that
 * order's server validation instead of starting a new buy. Otherwise it asks the server for an
 * order ID, fills the product map and calls Pay. PurchaseEnd receives the payment result, saves
 * currentPurchaseData as the pending order, validates it with the server and clears it on success.
 * Purchase and PurchaseEnd share currentPurchaseData, so PurchaseEnd relies on an earlier Purchase
 * whose order request succeeded.
 */
using LitJson;
using SmartLocalization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class OneSDKDataUtils
{
	private AndroidJavaObject mRoleInfo;

	private AndroidJavaObject mProductionInfo;

	/// <summary>
	/// Reused for every purchase. getProductionInfo overwrites its order, product, name,
	/// description and extendInfo entries, while count and unit keep their initData values.
	/// </summary>
	private Dictionary<string, string> productionInfoTemplate;

	/// <summary>
	/// Created on the first getInstance call and kept for the rest of the run.
	/// </summary>
	private static OneSDKDataUtils instance;

	/// <summary>
	/// Set by Purchase and read by PurchaseEnd and getProductionInfo. It holds the product ID, type
	/// 1 and, once the server replies, the order ID.
	/// </summary>
	private PurchaseData currentPurchaseData;

	public OneSDKDataUtils()
	{
		// Java maps can only be built on Android, so on other platforms the role map and product
		// template stay null.
		if (Application.platform == RuntimePlatform.Android)
		{
			initData();
		}
	}

	public static OneSDKDataUtils getInstance()
	{
		if (instance == null)
		{
			instance = new OneSDKDataUtils();
		}
		return instance;
	}

	public void Purchase(string id)
	{
		// A non-empty LostOrder entry is a purchase that was paid but not confirmed by the server.
		// In that case this call starts no new purchase and only offers to revalidate it.
		string text = PlayerPrefs.GetString("LostOrder", string.Empty);
		if (!string.IsNullOrEmpty(text))
		{
			Debug.Log("Handle Lost Order!");
			PurchaseData _lostPurchaseData = JsonMapper.ToObject<PurchaseData>(text);
			UIManager.Instance.ShowAlertLocalized("UI.Message.buy_fail_check", delegate
			{
				HandleLostOrder(_lostPurchaseData);
			});
		}
		else
		{
			CoinBundleModel _coinModel = ServerNetworkManager.Instance.CoinBundleList.Find((CoinBundleModel s) => s.id == id);
			if (_coinModel == null)
			{
				Debug.LogError("Coin Bundle is missing.");
			}
			else
			{
				Debug.Log("OneSDKDataUtils.Purchase: " + id);
				currentPurchaseData = new PurchaseData();
				currentPurchaseData.productID = id;
				currentPurchaseData.type = 1;
				UIManager.Instance.ShowCanvas("Loading Canvas");
				// An empty order ID closes the loading canvas and stops silently; only a non-empty
				// ID is stored and reaches Pay.
				WebRequestManager.Instance.RequestServerOrderID(currentPurchaseData, delegate(string orderID)
				{
					UIManager.Instance.HideCanvas("Loading Canvas");
					if (string.IsNullOrEmpty(orderID))
					{
						return;
					}
					currentPurchaseData.orderID = orderID;
					Debug.Log(string.Format("PurchaseManager.Purchase: '{0}'", id));
					// Music is stopped before the payment call and resumed at the start of
					// PurchaseEnd.
					SoundManager.Instance.StopBGM();
					OneSDKManager.instance.Pay(_coinModel.priceInRealMoney, getProductionInfo(_coinModel), getRoleInfo());
				}, delegate(string error)
				{
					UIManager.Instance.HideCanvas("Loading Canvas");
					UIManager.Instance.ShowAlert(error, null);
				});
			}
		}
	}

	public void PurchaseEnd(bool _success, int _code, string _msg)
	{
		SoundManager.Instance.RecoverFromPause();
		if (!_success)
		{
			// Failure code 42 ends without an alert; every other failure shows the SDK message
			// followed by its code, e.g. "Declined(7)".
			if (_code != 42)
			{
				UIManager.Instance.ShowAlert(_msg + "(" + _code + ")", null);
			}
		}
		else
		{
			UIManager.Instance.ShowCanvas("Loading Canvas");
			// Saved before validation, so if validation fails or the app closes, the next Purchase
			// finds it and retries.
			PlayerPrefs.SetString("LostOrder", JsonMapper.ToJson(currentPurchaseData));
			ServerNetworkManager.Instance.ValidateAndroidPurchase(currentPurchaseData, delegate(int result)
			{
				// The validation result goes to ChangePlayerCoins. The pending order is deleted
				// only after the outgame controller has been told the granted amount.
				ServerNetworkManager.Instance.ChangePlayerCoins(result);
				UIManager.Instance.HideCanvas("Loading Canvas");
				CoinBundleModel coinBundleModel = ServerNetworkManager.Instance.CoinBundleList.Find((CoinBundleModel c) => c.id == currentPurchaseData.productID);
				UnityEngine.Object.FindObjectOfType<OutgameController>().OnPurchseItem(true, coinBundleModel.givingAmount);
				DeleteLostOrder();
			}, delegate(string error)
			{
				UIManager.Instance.HideCanvas("Loading Canvas");
				string text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.buy_fail") + "\n" + error;
				UIManager.Instance.ShowAlert(text, null);
			});
		}
	}

	private void HandleLostOrder(PurchaseData _purchaseData)
	{
		UIManager.Instance.ShowCanvas("Loading Canvas");
		ServerNetworkManager.Instance.ValidateAndroidPurchase(_purchaseData, delegate
		{
			UIManager.Instance.HideCanvas("Loading Canvas");
			UIManager.Instance.ShowAlertLocalized("UI.Message.buy_fail_check_success", null);
			DeleteLostOrder();
		}, delegate(string error)
		{
			UIManager.Instance.HideCanvas("Loading Canvas");
			// The localized text is a format string whose placeholder receives the lost order's
			// ID.
			string text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Message.buy_fail_check_fail"), _purchaseData.orderID) + "\n" + error;
			// DeleteLostOrder is handed to the alert as its callback, so the saved order is
			// dropped through the alert rather than right away.
			UIManager.Instance.ShowAlert(text, DeleteLostOrder);
		});
	}

	private void DeleteLostOrder()
	{
		PlayerPrefs.DeleteKey("LostOrder");
	}

	/// <summary>
	/// Builds the Java role map once and fills the product template. The AuthKey entries written
	/// here are written again in getProductionInfo.
	/// </summary>
	private void initData()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("roleId", "123456");
		dictionary.Add("roleName", "角色名称");
		dictionary.Add("roleLevel", "10");
		dictionary.Add("roleCTimeroleCTime", "1382542569");
		dictionary.Add("serverId", "0");
		dictionary.Add("serverName", "服务器名称");
		dictionary.Add("type", "enterServer");
		mRoleInfo = new AndroidJavaObject("java.util.HashMap");
		foreach (KeyValuePair<string, string> item in dictionary)
		{
			mRoleInfo.Call<string>("put", item.Key, item.Value);
		}
		productionInfoTemplate = new Dictionary<string, string>();
		string authKey = ServerNetworkManager.Instance.AuthKey;
		productionInfoTemplate.Add("orderNo", authKey);
		productionInfoTemplate.Add("productId", "1234567890");
		productionInfoTemplate.Add("productName", "商品名称");
		productionInfoTemplate.Add("productDesc", "productdesc支付描述");
		productionInfoTemplate.Add("count", 1 + string.Empty);
		productionInfoTemplate.Add("productUnit", "个");
		productionInfoTemplate.Add("extendInfo", ServerNetworkManager.Instance.AuthKey);
	}

	/// <summary>
	/// Must run after the order ID is set, since orderNo comes from currentPurchaseData. Name and
	/// description share one localized format; e.g. a format "{0} coins" with givingAmount 100
	/// gives "100 coins". A new Java HashMap is built from the template on every call.
	/// </summary>
	public AndroidJavaObject getProductionInfo(CoinBundleModel _coinModel)
	{
		productionInfoTemplate["orderNo"] = currentPurchaseData.orderID;
		productionInfoTemplate["productId"] = _coinModel.id;
		productionInfoTemplate["extendInfo"] = ServerNetworkManager.Instance.AuthKey;
		string textValue = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Shop.Coin");
		string text = string.Format(textValue, _coinModel.givingAmount);
		productionInfoTemplate["productName"] = text;
		productionInfoTemplate["productDesc"] = text;
		mProductionInfo = new AndroidJavaObject("java.util.HashMap");
		foreach (KeyValuePair<string, string> item in productionInfoTemplate)
		{
			mProductionInfo.Call<string>("put", item.Key, item.Value);
		}
		return mProductionInfo;
	}

	public AndroidJavaObject getRoleInfo()
	{
		return mRoleInfo;
	}

	public string GetAppID()
	{
		return Application.identifier;
	}

	public string GetAppChannel()
	{
		// Example: an empty channel with custom param "abc" gives "OneSDK Channel|abc"; a channel
		// "x" with no custom param stays "x".
		string text = OneSDKManager.instance.GetSdkChannel();
		string customParam = OneSDKManager.instance.GetCustomParam();
		if (string.IsNullOrEmpty(text))
		{
			text = "OneSDK Channel";
		}
		if (!string.IsNullOrEmpty(customParam))
		{
			text = text + "|" + customParam;
		}
		return text;
	}

	public string GetAppVersion()
	{
		// Appends a fixed suffix, e.g. version "1.0.3" becomes "1.0.3_12".
		return Application.version + "_" + 12;
	}

	public string GetSKUID()
	{
		return "OneSDK_V2";
	}
}
