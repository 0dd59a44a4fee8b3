/*
 * Routes push notifications, locally scheduled recall notifications, deep-link URIs and
 * server-side prizes into in-game toasts and queued modal panels. The static constructor hooks the
 * Android plugin's intent and pause events. InitNotification then subscribes OnUpdate to the
 * per-frame dispatcher, grants any daily reward and, unless the user opted out, registers for
 * pushes. Each frame, OnUpdate fetches the badge count and the prize list when they are flagged
 * unsynchronized, keeping one request in flight and stopping after ten failures. Fetched prizes
 * are sent back for consumption, and the assigned ones become QueueModalPanel entries that appear
 * when ConsumeQueue runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using IP;

public static class NotificationsManager
{
	
	#region Consts
	
	/// <summary>
	/// The integer values travel as the "type" field of push payloads and of the JSON baked into
	/// scheduled local notifications, so renumbering them changes how already scheduled
	/// notifications are parsed.
	/// </summary>
	public enum NotificationType
	{
		NONE 						= 0,
		MULTIPLAYER_GAME_AVAILABLE 	= 1,
		MULTIPLAYER_GAME_TERMINATED = 2,
		RECALL_LOCAL_PUSH			= 3,
	};
	
	/// <summary>
	/// Written as "RecallType" inside the Data object of scheduled notifications and read back by
	/// _ParseRecallLocalPush.
	/// </summary>
	public enum RecallType
	{
		NONE = 0,				/* Dummy value */
		FIRST = 1,				/* Recall user - Play a online game */
		SECOND = 2,				/* Recall user - Get CoD Credits */
		THIRD = 3,				/* Recall user - Buy a new car */
		STOP = 4,				/* Stop recalling - Non è una notifica ma un'azione. */
	};
	
	#endregion
	
	#region Private Fields
	
	/// <summary>
	/// DisableNotifications clears this flag, so a later InitNotification call runs its whole body
	/// again.
	/// </summary>
	private static bool _initialized = false; // flag: Is the NotificationsManager initialized?
	/// <summary>
	/// Badge sync state: false here makes OnUpdate fetch the count, the in-flight flag blocks a
	/// second request, and the counter stops polling once it reaches 10.
	/// </summary>
	private static bool _syncronizedBadge = false;
	private static bool _syncronizingBadge = false; // critical section
	private static int _triedSyncBadge = 0;
	
	/// <summary>
	/// Same three-part scheme as the badge fields, used for the prize list.
	/// </summary>
	private static bool _syncronizedPrizes = false;
	private static bool _syncronizingPrizes = false; // critical section
	private static int _triedSyncPrizes = 0;
	
	public static string NotificationID;
	
	/// <summary>
	/// Hold the caller's onComplete until the registration or unregistration result arrives; each
	/// is set to null after one call, so it fires at most once, and a newer request replaces a
	/// pending one.
	/// </summary>
	private static Action<bool> callbackEnableNotification = null;
	private static Action<bool> callbackDisableNotification = null;
	
	
	#endregion
	
	#region Properties
	
	/// <summary>
	/// Gets or sets the number of badge.
	/// </summary>
	/// <value>The number of badge.</value>
	public static int NumBadge { get; set; }
	
	/// <summary>
	/// Server prizes not yet assigned; null until InitNotification, then replaced on every fetch
	/// and every consume response.
	/// </summary>
	public static List<MPrize> Prizes { get; set; }
	
	#endregion
	
	#region Contructors
	
	/// <summary>
	/// Runs on first access to the class, so the intent, URI and pause handlers are attached even
	/// when the user has disabled notifications.
	/// </summary>
	static NotificationsManager()
	{
		IPAndroidGCM.init("YOUR_GCM_SENDER_ID", Client.debug);
		IPAndroidGCM.onNotificationIntentEvent += onNotificationIntent;
		IPAndroidUtility.onGetUriIntentEvent += onGetUriIntent;
		IPAndroidUtility.onApplicationPauseEvent += onApplicationPause;
	}
	
	#endregion
	
	/// <summary>
	/// Initializes the notification.
	/// </summary>
	/// <description>
	/// Check the daily reward and register for push notifications.
	/// This method should be called only at the start of the application
	/// </description>
	public static void InitNotification()
	{
		// A repeated call does nothing unless DisableNotifications has cleared the flag in
		// between.
		if(!_initialized)
		{
	
			Prizes = new List<MPrize>();
		
			// Removing before adding keeps a single OnUpdate subscription when initialization runs
			// a second time.
			EventDispatcherStatic.OnCustomUpdate -= OnUpdate;
			EventDispatcherStatic.OnCustomUpdate += OnUpdate;
			QueueModalPanel.Initialize();
			
			// Runs before registration so the reward panel is queued at startup; it is shown after
			// a short delay inside _CheckDailyReward.
			_CheckDailyReward();
			
			// Check notification intent ...
			IPAndroidGCM.getNotificationIntent();
			
			if(NotificationsEnabled)
			{
				// Each handler is removed before being added so repeated registrations never stack
				// duplicate handlers.
				IPAndroidGCM.onRegistrationSuccessEvent -= onRegistrationSuccess;
				IPAndroidGCM.onRegistrationSuccessEvent += onRegistrationSuccess;
				IPAndroidGCM.onRegistrationFailedEvent -= onRegistrationFailed;
				IPAndroidGCM.onRegistrationFailedEvent += onRegistrationFailed;
				IPAndroidGCM.onReceiveNotificationEvent -= onReceiveNotification;
				IPAndroidGCM.onReceiveNotificationEvent += onReceiveNotification;
				IPAndroidGCM.register(true);
			}

			_initialized = true;
		}
	}
	
	public static bool NotificationsEnabled
	{
		get 
		{
			return !User.hasDisabledNotification();
		}
	}
	
	/// <summary>
	/// The preference is stored first, so NotificationsEnabled reads false at once; onComplete
	/// later gets true on unregistration success and false on failure.
	/// </summary>
	public static void DisableNotifications(Action<bool> onComplete = null)
	{
		_initialized = false;
		User.setDisabledNotification(true);
		callbackDisableNotification = onComplete;
		IPAndroidGCM.onUnregistrationSuccessEvent -= onUnregistrationSuccess;
		IPAndroidGCM.onUnregistrationSuccessEvent += onUnregistrationSuccess;
		IPAndroidGCM.onUnregistrationFailedEvent -= onUnregistrationFailed;
		IPAndroidGCM.onUnregistrationFailedEvent += onUnregistrationFailed;
		IPAndroidGCM.unregister();
	}
	
	/// <summary>
	/// The preference is saved before the connectivity test, so it persists even offline; offline,
	/// a network modal is shown and onComplete gets false immediately, otherwise the result arrives
	/// after registration and the server device call.
	/// </summary>
	public static void EnableNotifications(Action<bool> onComplete = null)
	{
		User.setDisabledNotification(false);
		http.TestConnection(delegate(bool conn)
		{
			if(conn)
			{
				callbackEnableNotification = onComplete;
				IPAndroidGCM.onRegistrationSuccessEvent -= onRegistrationSuccess;
				IPAndroidGCM.onRegistrationSuccessEvent += onRegistrationSuccess;
				IPAndroidGCM.onRegistrationFailedEvent -= onRegistrationFailed;
				IPAndroidGCM.onRegistrationFailedEvent += onRegistrationFailed;
				IPAndroidGCM.onReceiveNotificationEvent -= onReceiveNotification;
				IPAndroidGCM.onReceiveNotificationEvent += onReceiveNotification;
				IPAndroidGCM.register(true);
			}
			else
			{
				ModalPanel.Instance.ShowModal("modal.networkError", "!");
				if(onComplete != null) onComplete(false);
			}
		});
	}
	
	/// <summary>
	/// Only marks the badge stale; the fetch happens in a later OnUpdate, and does not happen at
	/// all once ten failures have been counted.
	/// </summary>
	public static void RequestSyncBadge()
	{
		_syncronizedBadge = false;
	}
	
	public static void RequestSyncPrize()
	{
		_syncronizedPrizes = false;
	}
	
	/// <summary>
	/// PREMIUM opens the purchase panel when confirmed; CAR converts d.Key to an int car id, sets
	/// the shop's gift animation and moves to the shop, with the native back button returning to
	/// the splash. ConsumeQueue runs for every type, so panels queued earlier are shown too.
	/// </summary>
	public static void NotifyDeal(Deal d)
	{
		switch(d.Type)
		{
			case Deal.DealType.PREMIUM:
				new QueueModalPanel(d.Description, delegate {
					PurchasePanel.Instance.Show();
				}, null, false, true);
				break;
			case Deal.DealType.CAR:
				new QueueModalPanel(d.Description, delegate 
				{
					PanelShopManager.startCarId = System.Convert.ToInt32(d.Key);
					PanelShopManager.startAnimGift = true;
					Utils.AddNativeBackButtonOp(delegate {SceneSingleton<MenuButtons>.Instance.moveToSplash();}, false);
					SceneSingleton<MenuButtons>.Instance.moveToShop();
				}, null, false, false);
				break;
		}
		QueueModalPanel.ConsumeQueue();
	}
	
	#region Private Mehods
	
	/// <summary>
	/// Raises the update event.
	/// </summary>
	/// <description>
	/// At every frame let's consume prizes and notifications from server.
	/// Obviously these operations aren't executed at every frame but they're executed
	/// only when needed.
	/// </description>
	private static void OnUpdate()
	{
		// Fetch only when online, not yet synchronized, no request in flight, a user is logged in
		// (id not -1) and fewer than ten failures were counted.
		if(http.hasInternetConnection && !_syncronizedBadge && !_syncronizingBadge &&
			User.getUserId() != -1 && _triedSyncBadge < 10)
		{
			_SyncBadge();
		}
		
		if(http.hasInternetConnection && !_syncronizedPrizes && !_syncronizingPrizes &&
			User.getUserId() != -1 && _triedSyncPrizes < 10)
		{
			_SyncPrize();
		}
	}
	
	/// <summary>
	/// Synchronize badge.
	/// </summary>
	private static void _SyncBadge()
	{
		// Set before the request so the next frame's OnUpdate does not start a second one.
		_syncronizingBadge = true;
		Server.CountActiveDirectGame
			(
				delegate(int num)
				{
					NumBadge = num;
					_syncronizedBadge = true;
					_syncronizingBadge = false;
				},
				
				delegate(WWW www, ResponsePackage rp) 
				{
					// A null response or an unauthorized error jumps the counter to 10, ending
					// polling at once; any other error counts as one failure.
					if(rp == null || rp.ErrorType == ResponsePackage.ErrorTypes.USER_NOT_AUTHORIZED)
					{
						_triedSyncBadge = 10;
					}
					else
					{
						_triedSyncBadge++;	
					}
					_syncronizingBadge = false;
					_syncronizedBadge = false;
				}
			);
	}
	
	/// <summary>
	/// Synchronize server-side stored prizes.
	/// </summary>
	private static void _SyncPrize()
	{
		D.L("SyncPrizes");
		_syncronizingPrizes = true;
		Server.GetAllPrizes(
			delegate(object response, string json, ResponsePackage respP)
			{
				// The response is treated as a list of dictionaries, each built into an MPrize
				// with this response's reference mapper.
				Prizes.Clear();
				List<object> lDict = (List<object>) response;
				foreach(Dictionary<string, object> pDict in lDict)
				{
					Prizes.Add(new MPrize(pDict, respP.refMapper));
				}
				_syncronizedPrizes = true;
				_syncronizingPrizes = false;
				// Consumption follows every successful fetch, so newly fetched prizes are claimed
				// straight away.
				_ConsumePrizes();
			},
			
			delegate(WWW www, ResponsePackage rp) 
			{
				if(rp == null || rp.ErrorType == ResponsePackage.ErrorTypes.USER_NOT_AUTHORIZED)
				{
					_triedSyncPrizes = 10;
				}
				else
				{
					_triedSyncPrizes++;	
				}
				_syncronizingPrizes = false;
				_syncronizedPrizes = false;
			}
		);
	}
	
	/// <summary>
	/// Consume the prizes.
	/// </summary>
	/// <description>
	/// Send a signal to the webapp.
	/// The webapp deletes the prizes with the given id and
	/// then it returns that prizes with 'assigned' flag set.
	/// </description>
	private static void _ConsumePrizes()
	{
		// Every held prize ID is sent; the server's reply replaces the list, with assigned prizes
		// turned into panels and the rest kept.
		List<int> prizesID = Prizes.Select(p => p.ID).ToList();
		Server.ConsumeAllPrizes(
			prizesID,
			delegate(object r, string j, ResponsePackage rp)
			{
				Prizes.Clear();
				List<object> lDict = (List<object>) r;
				foreach(Dictionary<string, object> pDict in lDict)
				{
					MPrize p = new MPrize(pDict, rp.refMapper);
					if(p.Assigned)
					{
						_ParsePrize(p);
					}
					else
					{
						Prizes.Add(p);
					}
				}
				// Runs once after the loop so all panels queued by _ParsePrize are shown.
				QueueModalPanel.ConsumeQueue();
			},
			
			delegate(WWW www, ResponsePackage p)
			{
				// Marking the list stale makes OnUpdate fetch and consume again, counting this as
				// one failure.
				_triedSyncPrizes++;
				_syncronizedPrizes = false;
			}
		);
	}
	
	/// <summary>
	/// Parses the prize.
	/// </summary>
	/// <param name='p'>
	/// The prize
	/// </param>
	private static void _ParsePrize(MPrize p)
	{
		// Compared against the "hidden" flag below, so only a stored true selects the hidden car
		// list.
		bool DEFAULT = true;
		// Keys are tested in a fixed order and only the first match is used; a prize holding both
		// "credits" and "cars" yields only the credits panel.
		if(p.Data.ContainsKey("genericCredits"))
		{
			int credits = System.Convert.ToInt32(p.Data["genericCredits"]);
			if(credits > 0) {
				new QueueModalPanel(string.Format(Translate.l("prizes.genericCredits"), credits), delegate {
					User.addUserMoney(credits);
				}, null, false, true);
			}
		}
		else if(p.Data.ContainsKey("credits"))
		{
			int credits = System.Convert.ToInt32(p.Data["credits"]);
			if(credits > 0) {
				new QueueModalPanel(string.Format(Translate.l("prizes.credits"), credits), delegate {
					User.addUserMoney(credits);
				}, null, false, true);
			}
		}
		else if(p.Data.ContainsKey("cars"))
		{
			int car = System.Convert.ToInt32(p.Data["cars"]);
			string name = car.ToString();
			// An already owned car produces no panel at all.
			if(User.isCarOwned(car)) { return; } //already have that car.
			// Without a ShopManager instance the panel shows the car id as its name instead of the
			// shop name.
			if(SceneSingleton<ShopManager>.IsInstanced()) {
				bool hidden = (p.Data.ContainsKey("hidden") && (bool) p.Data["hidden"] == DEFAULT);
				List<CarShop> lcars = hidden ? ShopManager.HiddenCars : ShopManager.Cars;
				name = lcars[ShopManager.GetCarIndexFromId(car, hidden)].name;
			}
			new QueueModalPanel(string.Format(Translate.l("prizes.car"), name), delegate {
				User.setCarOwned(car, true, true);
				if(SceneSingleton<ShopManager>.IsInstanced()) {
					SceneSingleton<ShopManager>.Instance.RefreshShop(true);
					PanelShopManager.startCarId = car;
					PanelShopManager.startAnimGift = true;
				}
			}, null, false, false);
		}
		else if(p.Data.ContainsKey("powerup"))
		{
			// The power-up type comes from User.ElaboratePowerUp and the count from the prize; the
			// translation key appends the type name in lower case to "prizes.powerup.".
			IPowerUp.powerUpType t = User.ElaboratePowerUp();
			int num = Convert.ToInt32(p.Data["powerup"]);
			string key = "prizes.powerup." + t.ToString().ToLower();
			new QueueModalPanel(Translate.l(key, new Dictionary<string, string> { {"0", num.ToString()} }), delegate {
				User.AssignPowerUp(t, num);
			}, null, false, false);
		}
		else if(p.Data.ContainsKey("premium"))
		{
			if(!User.isPremium())
			{
				new QueueModalPanel(Translate.l("prizes.premium.android"), delegate {
					User.AssignPremium(true);
				}, null, false, true);
			}
		}
		else if(p.Data.ContainsKey("slots"))
		{
			if(!SlotManager.isSlotUnlimited())
			{
				new QueueModalPanel(Translate.l("prizes.slotUnlimited"), delegate {
					SlotManager.assignNextLevel();
				}, null, false, false);
			}
		}
		else if(p.Data.ContainsKey("message"))
		{
			// Shown directly rather than queued, so it does not wait for ConsumeQueue.
			ModalPanel.Instance.ShowModal(p.Data["message"].ToString(), "!");
		}
		else if(p.Data.ContainsKey("dailyReward"))
		{
			int credits = System.Convert.ToInt32(p.Data["dailyReward"]);
			if(credits > 0) {
				new QueueModalPanel(string.Format(Translate.l("prizes.dailyReward"), credits), delegate {
					User.addUserMoney(credits);
				}, null, false, true);
			}
		}
		else if(p.Data.ContainsKey("cheatDailyReward"))
		{
			// The value is negative: the panel shows its absolute amount and the same negative
			// value is added, e.g. -200 displays 200 and removes 200 credits.
			int credits = System.Convert.ToInt32(p.Data["cheatDailyReward"]);
			if(credits < 0) {
				new QueueModalPanel(string.Format(Translate.l("prizes.cheatDailyReward"), -credits), delegate {
					User.addUserMoney(credits);
				}, null, false, true);
			}
		}
		else if(p.Data.ContainsKey("deal"))
		{
			D.L("DEAL MODAL");
		}
	}
	
	private static void _ErrorCallback(WWW www, ResponsePackage p)
	{
		D.L(www.error);
		D.L(www);
	}
		
	/// <summary>
	/// Parses the notification.
	/// </summary>
	/// <param name='n'>
	/// The notification.
	/// </param>
	private static void _ParseNotification(MNotification n)
	{
		// NONE and both multiplayer types mark the badge stale and show the message as a toast;
		// recall pushes grant their local reward; other values are only logged.
		switch(n.Type)
		{
		case NotificationsManager.NotificationType.MULTIPLAYER_GAME_TERMINATED:
		case NotificationsManager.NotificationType.MULTIPLAYER_GAME_AVAILABLE:
		case NotificationsManager.NotificationType.NONE:
			RequestSyncBadge();
			// SHOW A VISUAL NOTIFICATION
			NotificationPanel.Instance.ShowToast(n.Message, 5);
			break;
		case NotificationsManager.NotificationType.RECALL_LOCAL_PUSH:
			_ParseRecallLocalPush(n);
			break;
		default:
			D.L("Unknow Notification Type(TOAST): " + n.Type);
			break;
		}
	}
	
	private static void _ParseRecallLocalPush(MNotification n)
	{
		// ExtraData must be a dictionary holding "RecallType"; FIRST only logs the analytics
		// event, SECOND queues 500 generic credits, THIRD queues car 109 from the hidden list, and
		// unknown values return without logging.
		Dictionary<string, object> dict = (Dictionary<string,object>) n.ExtraData;
		RecallType type = (RecallType) Convert.ToInt32(dict["RecallType"].ToString());
		switch(type)
		{
		case RecallType.FIRST:
			break;
		case RecallType.SECOND:
			MPrize p;
			Dictionary<string, object> prizeDict = new Dictionary<string, object>();
					
			prizeDict.Add("genericCredits", 500);
			p = new MPrize(-1, User.getUserId(), prizeDict, true);
			_ParsePrize(p);
			QueueModalPanel.ConsumeQueue();
			break;
		case RecallType.THIRD:
			MPrize p3;
			Dictionary<string, object> prizeDict3 = new Dictionary<string, object>();
					
			prizeDict3.Add("cars", 109);
			prizeDict3.Add("hidden", true);
			p3 = new MPrize(-1, User.getUserId(), prizeDict3, true);
			_ParsePrize(p3);
			QueueModalPanel.ConsumeQueue();
			break;
		default:
			return;
		}
		FlurryEvents.Instance.LogRecallReceived((int)type);
	}

	/// <summary>
	/// One or more days since the last launch gives a flat 100 credits regardless of the gap; a
	/// negative gap charges 100 per day, e.g. -2 gives cheatDailyReward -200; zero gives nothing.
	/// </summary>
	private static void _CheckDailyReward()
	{
		if(User.DaysFromLastLaunch >= 1)
		{
			MPrize p;
			Dictionary<string, object> prizeDict = new Dictionary<string, object>();
					
			prizeDict.Add("dailyReward", 100);
			p = new MPrize(-1, User.getUserId(), prizeDict, true);
			_ParsePrize(p);
			
			// The queue is shown half a second later rather than immediately.
			Utils.CallDelayCoroutine(delegate() {
				QueueModalPanel.ConsumeQueue();
			}, 0.5f);
		}
		else if(User.DaysFromLastLaunch < 0)
		{
			MPrize p;
			Dictionary<string, object> prizeDict = new Dictionary<string, object>();
					
			prizeDict.Add("cheatDailyReward", 100 * User.DaysFromLastLaunch);
			p = new MPrize(-1, User.getUserId(), prizeDict, true);
			_ParsePrize(p);
			
			Utils.CallDelayCoroutine(delegate() {
				QueueModalPanel.ConsumeQueue();
			}, 0.5f);
		}
	}
	
	
	#endregion
	
	#region NotificationEvent Handler
	/// <summary>
	/// On resume, re-read the URI and notification intents so links or taps that arrived while
	/// paused are handled.
	/// </summary>
	public static void onApplicationPause(bool pause)
	{
		if(!pause)
		{
			IPAndroidUtility.getUriIntent();
			IPAndroidGCM.getNotificationIntent();
		}
	}
	
	private static void onGetUriIntent(Uri uri)
	{
		if(uri != null && uri.Scheme.Equals("overvolt"))
		{
			// Uri.Query keeps its leading "?", so removing "?qrcode=" leaves only the value, which
			// is stored before switching to the camera editor scene.
			User.setUrlQRCode(uri.Query.Replace("?qrcode=", string.Empty));
			Utils.RemoveAllNativeBackButtonOp();
			ScenesManager.Instance.changingSceneTo(ScenesManager.Scene.camera_editor);
		}
	}
	
	
	/// <summary>
	/// Clears any scheduled notifications and, if enabled, schedules three recall notifications
	/// with IDs 1 to 3 at 3, 8 and 14 days from now (1, 2 and 3 minutes in debug); each call
	/// restarts the timers, and with notifications disabled it only clears them.
	/// </summary>
	public static void ScheduleAndroidNotification()
	{				
		IPAndroidGCM.clearScheduledNotification();

		if (NotificationsEnabled)
		{						
			DateTime currentTime = DateTime.Now;
			
			DateTime firstPushNotification;
			DateTime secondPushNotification;
			DateTime thirdPushNotification;
			
			if(Client.debug)
			{
				firstPushNotification = currentTime.AddSeconds(
					60);
				secondPushNotification = currentTime.AddSeconds(
					2 * 60);
				thirdPushNotification = currentTime.AddSeconds(
					3 * 60);
			}
			else
			{
				firstPushNotification = currentTime.AddDays(
					3);
				secondPushNotification = currentTime.AddDays(
					8);
				thirdPushNotification = currentTime.AddDays(
					14);
				
			}
			
			// The last argument is the JSON payload with top-level type, Message and
			// Data.RecallType, the same shape onNotificationIntent reads when the notification is
			// tapped.
			IPAndroidGCM.scheduleNotification(
				1,
				firstPushNotification,
				Translate.l("notification.back.play.message"),
				Translate.l("notification.back.play.title"),
				Translate.l("notification.back.play.title") + " " + Translate.l("notification.back.play.message"),
				string.Empty,
				"{\"type\":" + (int)NotificationsManager.NotificationType.RECALL_LOCAL_PUSH + ",\"Message\":\""+""+"\",\"Data\":{" +
	            "\"RecallType\":" + (int)NotificationsManager.RecallType.FIRST +
	            "}}");
			
			IPAndroidGCM.scheduleNotification(
				2,
				secondPushNotification,
				Translate.l("notification.present.credit.message", new Dictionary<string, string> { {"0", 500.ToString()} }),
				Translate.l("notification.present.credit.title"),
				Translate.l("notification.present.credit.title") + " " + Translate.l("notification.present.credit.message", new Dictionary<string, string> { {"0", 500.ToString()} }),
				string.Empty,
				"{\"type\":" + (int)NotificationsManager.NotificationType.RECALL_LOCAL_PUSH + ",\"Message\":\""+ "" +"\",\"Data\":{" +
	            "\"RecallType\":" + (int)NotificationsManager.RecallType.SECOND +
				"}}");
			
			IPAndroidGCM.scheduleNotification(
				3,
				thirdPushNotification,
				Translate.l("notification.present.car.message", new Dictionary<string, string> { {"0", "War Horse"} }),
				Translate.l("notification.present.car.title"),
				Translate.l("notification.present.car.title") + " " + Translate.l("notification.present.car.message", new Dictionary<string, string> { {"0", "War Horse"} }),
				string.Empty,
				"{\"type\":" + (int)NotificationsManager.NotificationType.RECALL_LOCAL_PUSH + ",\"Message\":\""+""+"\",\"Data\":{" +
	            "\"RecallType\":" + (int)NotificationsManager.RecallType.THIRD +
	            "}}");
		}
	}
	
	/// <summary>
	/// Push payloads carry the message under "text" and a JSON string under "extra" holding type
	/// and Data; any parse or cast error is logged and the notification is dropped.
	/// </summary>
	private static void onReceiveNotification(string json)
	{
		if(!string.IsNullOrEmpty(json))
		{
			try
			{
				Dictionary<string, object> d = (Dictionary<string, object>) Json.Deserialize(json);
				if(d != null)
				{
					NotificationType type = NotificationType.NONE;
					string message = string.Empty;
					Dictionary<string, object> extra = null;
					object data = null;
					if(d.ContainsKey("extra"))
					{
						// "extra" holds JSON text rather than an object, so it is deserialized a
						// second time.
						extra = (Dictionary<string, object>) Json.Deserialize(d["extra"].ToString());
						if(extra.ContainsKey("type")) { type = (NotificationType) Convert.ToInt32(extra["type"].ToString()); }
						if(extra.ContainsKey("Data")) { data = extra["Data"]; }
					}
					if(d.ContainsKey("text"))
					{ message = d["text"].ToString(); }
					
					MNotification n = new MNotification(type, message, data);
					_ParseNotification(n);
				}
			}
			catch (OverflowException ex)
			{
				D.L("json " + json);
				D.W ("OverflowException on NotificationsManager::onReceiveNotification(string): " + ex.Message + " " + ex.StackTrace);
			}
			catch(Exception ex)
			{
				D.L("json " + json);
				D.W ("Exception on NotificationsManager::onReceiveNotification(string): " + ex.Message + " " + ex.StackTrace);
			}
		}
	}
	
	/// <summary>
	/// Reads type, Message and Data from the top level, matching the payloads built in
	/// ScheduleAndroidNotification; a non-dictionary Data throws and is caught and logged.
	/// </summary>
	public static void onNotificationIntent(string json)
	{
		if(!string.IsNullOrEmpty(json))
		{
			try
			{
				Dictionary<string, object> d = (Dictionary<string, object>) Json.Deserialize(json);
				if(d != null)
				{
					NotificationType type = NotificationType.NONE;
					string message = string.Empty;
					object data = null;
					if(d.ContainsKey("type")) { type = (NotificationType) Convert.ToInt32(d["type"].ToString()); }
					if(d.ContainsKey("Message")) { message = d["Message"].ToString(); }
					if(d.ContainsKey("Data")) { data = (Dictionary<string, object>) d["Data"]; }
					MNotification n = new MNotification(type, message, data);
					_ParseNotification(n);
				}
			}
			catch (OverflowException ex)
			{
				D.L("json " + json);
				D.W ("OverflowException on NotificationsManager::onNotificationIntent(string): " + ex.Message + " " + ex.StackTrace);
			}
			catch(Exception ex)
			{
				D.L("json " + json);
				D.W ("Exception on NotificationsManager::onNotificationIntent(string): " + ex.Message + " " + ex.StackTrace);
			}
		}
	}
		
	#endregion

	#region DisableHandler

	private static void onUnregistrationSuccess()
	{
		// Each handler detaches itself after one result; DisableNotifications re-attaches both on
		// every call, so they never stack.
		IPAndroidGCM.onUnregistrationSuccessEvent -= onUnregistrationSuccess;
		if(callbackDisableNotification!=null)
		{
			callbackDisableNotification(true);
			callbackDisableNotification = null;
		}
	}

	private static void onUnregistrationFailed(string error)
	{
		IPAndroidGCM.onUnregistrationFailedEvent -= onUnregistrationFailed;
		if(callbackDisableNotification!=null)
		{
			callbackDisableNotification(false);
			callbackDisableNotification = null;
		}
	}

	#endregion
	
	/// <summary>
	/// The caller gets true only after the server device call succeeds; channelUri is not passed on
	/// here.
	/// </summary>
	private static void onRegistrationSuccess(string channelUri)
	{
		IPAndroidGCM.onRegistrationSuccessEvent -= onRegistrationSuccess;
		Server.AddDeviceToCurrentUser(delegate(object response2, string json2, ResponsePackage respP) {
			if(callbackEnableNotification!=null)
			{
				callbackEnableNotification(true);
				callbackEnableNotification = null;
			}
		});
	}

	private static void onRegistrationFailed(string error)
	{
		IPAndroidGCM.onRegistrationFailedEvent -= onRegistrationFailed;
		if(callbackEnableNotification!=null)
		{
			callbackEnableNotification(false);
			callbackEnableNotification = null;
		}
	}
}
