/*
 * Static handlers subscribed once to GoogleIABManager share state with ShopPurchase.
 * lastPurchaseId names the product being awaited, and purchasedCallback receives the outcome
 * through _Answer, which then clears both. A success, or an "already owned" failure, is answered
 * only after the server checks the receipt. checkingOwned and recoveryingPurchase decide how the
 * next inventory result is read, and pendingRestores counts the restore checks still open until
 * the wait panel can close.
 */
using UnityEngine;
using System.Collections.Generic;

// The game's listener of the store's billing events: it fills ShopPurchase's product list from the inventory, has the
// purchase ShopPurchase waits for verified by the server and answers it, and re-owns premium and the cars on a restore.
public static class PurchaseEventListener
{
	// Google Play billing responses
	private const int responseUserCanceled = 1;
	private const int responseHelperUserCanceled = -1005;
	/// <summary>
	/// This code makes purchaseFailed re-query the inventory instead of answering at once.
	/// </summary>
	private const int responseItemAlreadyOwned = 7;

	public static bool recoveryingPurchase = false;
	private static bool checkingOwned = false;
	private static bool listening = false;
	private static int pendingRestores = 0;

	public static void Init()
	{
		// Without this guard, a second Init would subscribe every handler again and run each one
		// twice per event.
		if (listening)
			return;
		listening = true;

		GoogleIABManager.billingSupportedEvent += billingSupported;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceeded;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailed;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += purchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailed;
	}

	private static void billingSupported()
	{
		// Once billing is supported, the inventory is queried for the shop's SKUs, which fills the
		// product list below.
		GoogleIAB.queryInventory(ShopPurchase.getIAPSkus());
	}

	private static void queryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		// the store said the product being bought is already owned: deliver it, verified, as OWNED
		if (checkingOwned)
		{
			checkingOwned = false;
			// Only the awaited product is searched for; if the inventory lacks it, Find gives null
			// and the purchase answers ERROR.
			GooglePurchase owned = purchases.Find(p => p.productId == ShopPurchase.lastPurchaseId);
			if (owned != null)
				_Verify(owned, ShopManager.ItemShopState.OWNED);
			else
				_Answer(ShopManager.ItemShopState.ERROR);
			return;
		}

		// The product list is refreshed only by ordinary queries, not by the owned check above.
		ShopPurchase.listProductsGoogle = skus;
		ShopPurchase.SyncProductsInfo();

		if (recoveryingPurchase)
		{
			recoveryingPurchase = false;
			// The count starts at 1 so it cannot reach zero while the loop is still starting
			// checks. The _RestoreDone after the loop releases that extra count. With two matching
			// purchases the count goes to 3 and the panel closes on the third decrement; with none
			// it drops from 1 to 0 and closes at once.
			pendingRestores = 1;
			foreach (GooglePurchase p in purchases)
			{
				// Premium, and any product whose id starts with "car", is restored.
				if (p.productId == ShopPurchase.premium.Id || p.productId.StartsWith("car"))
				{
					pendingRestores++;
					_Restore(p);
				}
			}
			_RestoreDone();
		}
	}

	private static void queryInventoryFailed(string error)
	{
		D.L("Query inventory failed: " + error, LogType.Log);

		if (checkingOwned)
		{
			checkingOwned = false;
			_Answer(ShopManager.ItemShopState.ERROR);
		}

		if (recoveryingPurchase)
		{
			recoveryingPurchase = false;
			// A failed restore query closes the wait panel and reports a network error instead of
			// restoring anything.
			WaitPanel.Instance.CloseModal();
			ModalPanel.Instance.ShowModal("modal.networkError", "!");
		}
	}

	private static void purchaseSucceeded(GooglePurchase purchase)
	{
		// A purchase event for another product is ignored, and the awaited callback stays pending.
		if (purchase.productId != ShopPurchase.lastPurchaseId)
			return;

		_Verify(purchase, ShopManager.ItemShopState.PURCHASED);
	}

	private static void purchaseFailed(string error, int response)
	{
		D.L("Purchase failed: " + error + " (" + response + ")", LogType.Log);

		// The store says the product is already owned: only that id is re-queried, and
		// checkingOwned makes queryInventorySucceeded deliver it through verification.
		if (response == responseItemAlreadyOwned && ShopPurchase.lastPurchaseId != null)
		{
			checkingOwned = true;
			GoogleIAB.queryInventory(new string[] { ShopPurchase.lastPurchaseId });
			return;
		}

		// Both cancel codes answer CANCELED; every other failure answers ERROR.
		if (response == responseUserCanceled || response == responseHelperUserCanceled)
			_Answer(ShopManager.ItemShopState.CANCELED);
		else
			_Answer(ShopManager.ItemShopState.ERROR);
	}

	private static void consumePurchaseSucceeded(GooglePurchase purchase)
	{
		D.L("Consumed: " + purchase.productId, LogType.Log);
	}

	private static void consumePurchaseFailed(string error)
	{
		D.L("Consume failed: " + error, LogType.Log);
	}

	// the server checks the store's receipt before anything is delivered
	private static void _Verify(GooglePurchase purchase, ShopManager.ItemShopState state)
	{
		// A verified receipt yields the given state, a rejected one NOT_VERIFIED, and a failed
		// request ERROR.
		ShopPurchase.VerifyPurchase(_Receipt(purchase), verified => {
			_Answer(verified ? state : ShopManager.ItemShopState.NOT_VERIFIED);
		}, () => {
			_Answer(ShopManager.ItemShopState.ERROR);
		});
	}

	private static void _Answer(ShopManager.ItemShopState state)
	{
		// The callback and id are cleared before the call, so each purchase is answered at most
		// once, and a callback that starts a new purchase keeps the values it sets.
		System.Action<ShopManager.ItemShopState> callback = ShopPurchase.purchasedCallback;
		ShopPurchase.purchasedCallback = null;
		ShopPurchase.lastPurchaseId = null;

		if (callback != null)
			callback(state);
	}

	private static void _Restore(GooglePurchase purchase)
	{
		ShopPurchase.VerifyPurchase(_Receipt(purchase), verified => {
			if (verified)
			{
				if (purchase.productId == ShopPurchase.premium.Id)
				{
					User.AssignPremium(false);
				}
				else
				{
					// A product id such as "car12" gives car id 12.
					int id = int.Parse(purchase.productId.Replace("car", string.Empty));
					User.setCarOwned(id, true, false);
					CarShop car = ShopManager.GetCarById(id);
					// The car may be absent from the shop list, in which case only the user's
					// stored ownership is set.
					if (car != null)
						car.isOwned = true;
				}
			}
			// This decrement runs whether or not the receipt is verified, and the error path below
			// decrements too, so every started check closes its count.
			_RestoreDone();
		}, _RestoreDone);
	}

	private static void _RestoreDone()
	{
		pendingRestores--;
		if (pendingRestores == 0)
			WaitPanel.Instance.CloseModal();
	}

	private static Dictionary<string, object> _Receipt(GooglePurchase purchase)
	{
		// The receipt carries the store's product id, order id, token, signature and original JSON
		// for the server check.
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add("ProductId", purchase.productId);
		data.Add("OrderId", purchase.orderId);
		data.Add("PurchaseToken", purchase.purchaseToken);
		data.Add("Signature", purchase.signature);
		data.Add("Receipt", purchase.originalJson);
		return data;
	}
}
