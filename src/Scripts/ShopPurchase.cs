/*
 * Loads a catalogue of credit packs, one premium item and gift bags from a JSON resource, starts
 * Google Play billing and launches purchases. InitStore loads the catalogue and hooks _Update,
 * which schedules a single SyncProductsInfo call once a connection exists. That sync merges store
 * prices from listProductsGoogle into the packages and cars, and can raise a first-run deal
 * notification. Each Purchase method stores lastPurchaseId and purchasedCallback in shared static
 * state before opening the store flow. getIAPSkus builds the SKU list that RecoveryPurchase
 * queries.
 */
using UnityEngine;
using System.Collections.Generic;
using IP;

public static class ShopPurchase
{
	#region CONSTANTS
	
	public const string purchaseKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	/// <summary>
	/// Product ids containing this or the giftbag prefix are consumed in ReportCreditsDelivery, and
	/// _SyncShop routes them to the credits or gift-bag dictionary.
	/// </summary>
	public const string consumablePrefixCredits = "virtual";
	public const string consumablePrefixGiftbag = "giftbag";
	
	#endregion

	#region PROPERTIES

	public static string lastPurchaseId = null;
	public static bool isTest = false;
	/// <summary>
	/// Makes _Update schedule the sync only once; it is reset only when LoadPurchaseData really
	/// parses the catalogue.
	/// </summary>
	private static bool _updated = false;
	private static bool shopDataLoaded = false;
	/// <summary>
	/// Keeps the premium deal notification to one per run, even if _SyncShop runs again.
	/// </summary>
	private static bool _premiumDealDelivered = false;
	
	#endregion

	#region PUBLIC_METHODS

	public static Dictionary<string, CreditsPkg> creditsList;
	public static CreditsPkg premium;	
	public static Dictionary<string, CreditsPkg> giftBags;
	public static System.Action<ShopManager.ItemShopState> purchasedCallback;
	/// <summary>
	/// Filled outside this class; while it is null, _SyncShop skips the price merge.
	/// </summary>
	public static List<GoogleSkuInfo> listProductsGoogle;
	public static System.Action OnUserCancelledWFK;

	public static event System.Action OnShopSync;

	/// <summary>
	/// Registers the purchase listener before GoogleIAB.init, so billing events raised during setup
	/// have a receiver.
	/// </summary>
	public static void Init()
	{
		PurchaseEventListener.Init();
		GoogleIAB.enableLogging(Client.debug);
		GoogleIAB.setAutoVerifySignatures(true);
		GoogleIAB.init(purchaseKey);
	}

	public static void InitStore(bool test = false)
	{
		isTest = test;
		LoadPurchaseData();

		// Removing before adding keeps a single subscription when InitStore is called more than
		// once.
		EventDispatcherStatic.OnCustomUpdate -= _Update;
		EventDispatcherStatic.OnCustomUpdate += _Update;

	}

	static void _Update ()
	{
		if(http.hasInternetConnection && !_updated)
		{
			_updated = true;
			Utils.CallDelayCoroutine(() => {
				SyncProductsInfo();
			}, 1);
		}
	}

	/// <summary>
	/// When offline, returns false without touching any state; otherwise syncs and returns true.
	/// </summary>
	public static bool SyncProductsInfo()
	{
		if(!http.hasInternetConnection)
		{
			return false;
		}


		_SyncShop();
			
		DoFulfillment();
		
		return true;
	}

	/// <summary>
	/// Parses the catalogue only the first time it is called. A duplicate pkgId makes
	/// Dictionary.Add throw, and a non-numeric qnt makes int.Parse throw.
	/// </summary>
	public static void LoadPurchaseData()
	{
		if(!shopDataLoaded)
		{
			shopDataLoaded = true;

			#region ShopCredits
			
			creditsList = new Dictionary<string, CreditsPkg>();
			giftBags = new Dictionary<string, CreditsPkg>();
			
			var credits = (UnityEngine.Resources.Load("Shop/shopCredits") as UnityEngine.TextAsset).text;
			var rawShop = Json.Deserialize(credits) as Dictionary<string, object>;
			
			// credits
			List<object> temp = rawShop["credits"] as List<object>;
			for(int i=0; i<temp.Count;i++)
			{
				Dictionary<string, object> tmp = temp[i] as Dictionary<string, object>;
				creditsList.Add(tmp["pkgId"].ToString(), new CreditsPkg(tmp["pkgId"].ToString(), int.Parse(tmp["qnt"].ToString()), tmp["desc"].ToString(), tmp["formattedPrice"].ToString(), tmp["name"].ToString(), tmp["imgUri"].ToString()));
			}
			
			var itemCar = rawShop["premium"] as Dictionary<string, object>;
			premium = new CreditsPkg(itemCar["pkgId"].ToString(), int.Parse(itemCar["qnt"].ToString()), itemCar["desc"].ToString(), itemCar["formattedPrice"].ToString(), itemCar["name"].ToString(), itemCar["imgUri"].ToString());
			
			//giftbags
			temp = rawShop["giftbags"] as List<object>;
			for(int i=0; i<temp.Count;i++)
			{
				Dictionary<string, object> tmp = temp[i] as Dictionary<string, object>;
				giftBags.Add(tmp["pkgId"].ToString(), new CreditsPkg(tmp["pkgId"].ToString(), int.Parse(tmp["qnt"].ToString()), tmp["desc"].ToString(), tmp["formattedPrice"].ToString(), tmp["name"].ToString(), tmp["imgUri"].ToString()));
			}
			#endregion
			
			_updated = false;
		}
	}

	/// <summary>
	/// Offline outside test mode, this shows the error modal, reports ERROR to onComplete and
	/// returns false. For carId 7 it records "car7" and requests SKU "car7".
	/// </summary>
	public static bool PurchaseCar(int carId, System.Action<ShopManager.ItemShopState> onComplete = null, bool verified = false)
	{
		if(!http.hasInternetConnection && !isTest)
		{
			_showConnectionError();
			if(onComplete != null)
			{
				onComplete(ShopManager.ItemShopState.ERROR);
			}
			return false;
		}
		
		lastPurchaseId = "Car" + carId;
		lastPurchaseId = lastPurchaseId.ToLower();
		purchasedCallback = onComplete;
		GoogleIAB.purchaseProduct("car" + carId);

		return true;
	}
	/// <summary>
	/// Offline outside test mode, this shows the error modal and returns false without invoking
	/// onComplete.
	/// </summary>
	public static bool PurchaseCredits(string packId, System.Action<ShopManager.ItemShopState> onComplete = null, bool verified = false)
	{
		if(!http.hasInternetConnection && !isTest)
		{
			_showConnectionError();
			return false;
		}
		
		lastPurchaseId = packId;
		purchasedCallback = onComplete;
		GoogleIAB.purchaseProduct(packId);
		
		return true;
	}
	
	public static bool PurchaseGiftBag(string packId, System.Action<ShopManager.ItemShopState> onComplete = null, bool verified = false)
	{
		if(!http.hasInternetConnection && !isTest)
		{
			_showConnectionError();
			return false;
		}
		// A packId missing from giftBags throws KeyNotFoundException.
		lastPurchaseId = giftBags[packId].Id;
		purchasedCallback = onComplete;
		GoogleIAB.purchaseProduct(giftBags[packId].Id);

		return true;
	}

	/// <summary>
	/// Only ids containing a consumable prefix are consumed, so cars and premium stay owned. The
	/// method returns true when online even if nothing was consumed.
	/// </summary>
	public static bool ReportCreditsDelivery(string prodId)
	{
		D.L("Report fulfillment", LogType.Log);
		
		if(!http.hasInternetConnection)
		{
			_showConnectionError();
			return false;
		}
		
		if(prodId.Contains(consumablePrefixCredits)  ||  prodId.Contains(consumablePrefixGiftbag))
		{
			GoogleIAB.consumeProduct(prodId);
		}
		
		return true;
	}

	/// <summary>
	/// The server's first result is cast to bool, so a non-bool value throws InvalidCastException
	/// inside the success handler.
	/// </summary>
	public static void VerifyPurchase(Dictionary<string, object> data, System.Action<bool> callback, System.Action errorCallback)
	{
		Server.CheckProductPurchase(data, 
		                            (o,j,r) =>
			{
				if(callback != null)
					callback((bool) o);
			}, 
		            (w,r) => 
			{ if(errorCallback != null) errorCallback(); }
		);
	}

	public static void ClearLocalCache()		//use only for testing purposes
	{
		creditsList = null;
	}

	/// <summary>
	/// Shows the loading modal, queries the inventory for every SKU from getIAPSkus, then sets the
	/// listener's recovery flag.
	/// </summary>
	public static void RecoveryPurchase()
	{
		WaitPanel.Instance.ShowModal("label.loading");
		
		GoogleIAB.queryInventory(getIAPSkus());
		
		PurchaseEventListener.recoveryingPurchase = true;
	}

	#endregion

	#region PRIVATE_METHODS

	private static void _showConnectionError()
	{
		ModalPanel.Instance.ShowModal("modal.networkError", "!");
		WaitPanel.Instance.CloseModal();
	}

	/// <summary>
	/// Matching order matters: the exact id "premium" first, then the giftbag prefix, then the
	/// credits prefix, and anything else is treated as a car, so "car12" yields 12. Ids missing
	/// from the JSON dictionaries throw here.
	/// </summary>
	private static void _SyncShop()
	{

		D.L("SyncShop...", LogType.Log);

		if(listProductsGoogle != null)
		{
			foreach(GoogleSkuInfo p in listProductsGoogle)
			{			
				if(p.productId.Equals("premium"))
				{
					premium.UpdateData(Translate.l("label.premium.desc"), p.price);

					D.L("************** P DESC: " + p.description, LogType.Log);
					// The check ignores case; IsDeal is only ever set to true in this method.
					if(p.description.ToLowerInvariant().Contains("special deal"))
					{
						premium.IsDeal = true;
					}

				} else if(p.productId.Contains(consumablePrefixGiftbag))
				{
					giftBags[p.productId].UpdateData(Translate.l("label.giftbag.powerup.desc"), p.price);
					
				} else if(p.productId.Contains(consumablePrefixCredits))
				{
					creditsList[p.productId].UpdateData(p.description, p.price);
					
				} else
				{
					ShopManager.SetCarFormattedPrice(ShopManager.GetCarIndexFromId(int.Parse(p.productId.Replace("car", string.Empty)), false), p.price);
				}
			}
		}

		
		if(ScenesManager.Instance.getCurrentScene() == ScenesManager.Scene.menu)
		{
			// When premium is a deal or free, and the user is not premium on a first run, the
			// delayed notification is queued and the method returns before the car check.
			if(premium.IsDeal || Utils.CheckZeroFormatCurrency(premium.FormattedPrice) == Translate.l("shop.free"))
			{
				if(!User.isPremium() && Client.firstRun)
				{
					Utils.CallDelayCoroutine(()=>{
						if(!_premiumDealDelivered)
						{
							NotificationsManager.NotifyDeal(new Deal("premium", Translate.l("prizes.premium.android"), Deal.DealType.PREMIUM));
							_premiumDealDelivered = true;
						}
					}, 1);
					return;
				}
			}

			// Stops at the first free car that is neither a prize nor owned, and notifies only on
			// a first run. Because break skips the increment, the lambda's captured i still equals
			// the matched index.
			for(int i = 0; i < ShopManager.Cars.Count; i++)
			{
				if(Utils.CheckZeroFormatCurrency(ShopManager.Cars[i].FormattedPrice) == Translate.l("shop.free") && ShopManager.Cars[i].isPrize == false && ShopManager.Cars[i].isOwned == false)
				{
					if(Client.firstRun)
					{
						Utils.CallDelayCoroutine(()=>{
							NotificationsManager.NotifyDeal(new Deal(ShopManager.Cars[i].id.ToString(), Translate.l("prizes.car", new Dictionary<string, string>(){ {"0", ShopManager.Cars[i].name} }), Deal.DealType.CAR));
						}, 1);
					}
					break;
				}
			}
		}

	}

	public static void DoFulfillment()
	{
		if(http.hasInternetConnection) {
		}
	}

	#endregion

	#region AUX_PROPERTIES

	public static bool PurchasePremium(System.Action<ShopManager.ItemShopState> onComplete = null, bool verified = false)
	{
		if(!http.hasInternetConnection && !isTest)
		{
			_showConnectionError();
			return false;
		}

		lastPurchaseId = premium.Id;
		purchasedCallback = onComplete;
		GoogleIAB.purchaseProduct(premium.Id);

		return true;
	}

	#endregion

	/// <summary>
	/// Loads both catalogues first, then lists credits, premium, gift bags and every car with
	/// typeBuy 0 as "car" plus its id, so car 3 becomes "car3".
	/// </summary>
	public static string[] getIAPSkus()
	{
		LoadPurchaseData();
		ShopManager._LoadShopData();

		List<string> iapSkus = new List<string>();
		foreach(KeyValuePair<string, CreditsPkg> kv in creditsList)
		{
			iapSkus.Add(kv.Value.Id);
		}
		
		iapSkus.Add(premium.Id);
		foreach(KeyValuePair<string, CreditsPkg> kv in giftBags)
		{
			iapSkus.Add(giftBags[kv.Value.Id].Id);
		}
		
		foreach(CarShop c in ShopManager.Cars)
		{
			if((int)c.typeBuy == 0)
			{
				iapSkus.Add("car"+c.id);
			}
		}

		return iapSkus.ToArray();
	}

}
