// Stand-in for Prime31's Google IAB plug-in (GoogleIAB, GoogleIABManager, GoogleSkuInfo, GooglePurchase: Google Play in-app billing): the inventory holds no product details; every purchase answers unpaid unless a test sets GoogleIAB.testPurchaseAnswer; answers come on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string description { get; set; }
	public string price { get; set; }
}

public class GooglePurchase
{
	public string productId { get; set; }
	public string orderId { get; set; }
	public string purchaseToken { get; set; }
	public string signature { get; set; }
	public string originalJson { get; set; }
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string, int> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void billingSupported()
	{
		if (billingSupportedEvent != null) billingSupportedEvent();
	}

	internal static void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
	}

	internal static void purchaseSucceeded(GooglePurchase purchase)
	{
		if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase);
	}

	internal static void purchaseFailed(string error, int response)
	{
		if (purchaseFailedEvent != null) purchaseFailedEvent(error, response);
	}

	internal static void consumePurchaseSucceeded(GooglePurchase purchase)
	{
		if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(purchase);
	}

	internal static void consumePurchaseFailed(string error)
	{
		if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(error);
	}
}

public static class GoogleIAB
{
	// Google Play billing response codes
	const int responseUserCanceled = -1005;
	const int responseItemAlreadyOwned = 7;

	// for tests only: the answer to the next purchase (then back to null); null = the player does not pay
	public static GooglePurchase testPurchaseAnswer;

	static bool logging;
	/// <summary>
	/// Owned purchases live only in this process's memory, so they are gone on a restart, whereas
	/// Google Play keeps unconsumed purchases with the player's account.
	/// </summary>
	static List<GooglePurchase> owned = new List<GooglePurchase>();

	public static void enableLogging(bool shouldEnable)
	{
		logging = shouldEnable;
	}

	/// <summary>
	/// The flag is ignored here; the plug-in uses it to turn automatic checking of purchase
	/// signatures on or off.
	/// </summary>
	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	/// <summary>
	/// The key is ignored and billing is always reported as supported, whereas the plug-in can
	/// answer with a not-supported event instead.
	/// </summary>
	public static void init(string publicKey)
	{
		log("init");
		PluginCallbacks.Post(GoogleIABManager.billingSupported);
	}

	public static void queryInventory(string[] skus)
	{
		log("queryInventory " + string.Join(",", skus));
		// no product details: the store's catalogue is not known here, the game's own stands
		List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
		List<GooglePurchase> purchases = new List<GooglePurchase>();
		foreach (string sku in skus)
		{
			GooglePurchase p = owned.Find(o => o.productId == sku);
			if (p != null)
				purchases.Add(p);
		}
		PluginCallbacks.Post(() => GoogleIABManager.queryInventorySucceeded(purchases, infos));
	}

	public static void purchaseProduct(string sku)
	{
		log("purchaseProduct " + sku);
		if (owned.Exists(o => o.productId == sku))
		{
			PluginCallbacks.Post(() => GoogleIABManager.purchaseFailed("Unable to buy item (response: 7:Item Already Owned)", responseItemAlreadyOwned));
			return;
		}
		GooglePurchase answer = testPurchaseAnswer;
		testPurchaseAnswer = null;
		if (answer == null)
		{
			PluginCallbacks.Post(() => GoogleIABManager.purchaseFailed("User canceled. (response: -1005:User cancelled)", responseUserCanceled));
			return;
		}
		owned.Add(answer);
		PluginCallbacks.Post(() => GoogleIABManager.purchaseSucceeded(answer));
	}

	public static void consumeProduct(string sku)
	{
		log("consumeProduct " + sku);
		GooglePurchase p = owned.Find(o => o.productId == sku);
		if (p == null)
		{
			PluginCallbacks.Post(() => GoogleIABManager.consumePurchaseFailed("Item not owned: " + sku));
			return;
		}
		owned.Remove(p);
		PluginCallbacks.Post(() => GoogleIABManager.consumePurchaseSucceeded(p));
	}

	static void log(string message)
	{
		if (logging)
			Debug.Log("GoogleIAB: " + message);
	}
}
