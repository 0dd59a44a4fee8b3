/*
 * Keeps the game's achievements: a table built lazily from the "Achievements" JSON resource, plus
 * unlock flags and event counters stored through PPCache under hashed keys. Gameplay hooks bump a
 * counter or compare a total with fixed thresholds and then call setAchievementUnlocked. On a
 * first unlock, that method adds points, grants the reward, notifies, reports to Google Play and,
 * for Facebook accounts, posts the achievement. It then stores the flag and grants "all1" once
 * every other key is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GooglePlayGames;

using IP;

public class AchievementManager
{
	public static int totalPoints = 0;
	public static int points = 0;

	/// <summary>
	/// Keys the Facebook account has already posted. This stays null until the first fetch in
	/// setAchievementUnlocked succeeds.
	/// </summary>
	private static List<string> fbAchievements = null;
	
	private static List<string> _achievementsCats = null;
	public static List<string> AchievementsCats {
		
		get {
			// Reading Achievements forces the one-time load that fills _achievementsCats. The
			// local variable serves no other purpose.
			var accCheck = Achievements;
			return _achievementsCats;
		}
		private set {
			_achievementsCats = value;
		}
	}
	
	public enum AchievementsCounter
	{
		mp,
		missiles,
		carbuy,
		sharecar,
		friends,
		customcar,
		uncat
	};
	
	private static Dictionary<string, Achievement> achievements = null;
	public static Dictionary<string, Achievement> Achievements {
		get {
			if (achievements == null) {
				achievements = new Dictionary<string, Achievement> ();
				string jsonAch = null;
				try {
					// A missing resource makes .text throw. The error is logged and the table
					// stays empty but non-null, so the load is not retried.
					jsonAch = Resources.Load<TextAsset> ("Achievements").text;
				} catch (Exception e) {
					D.E ("Can't load achievements: " + e.Message + "\n" + e.StackTrace);
				}
				if (jsonAch != null) {
					var data = Json.Deserialize (jsonAch) as List<object>;
					// Each entry needs title, description, key, image, points, url, secret,
					// credits, powerup, car, cat and gplay. A missing or unparsable field throws
					// out of the getter and leaves the entries added so far in place.
					foreach (var d in data) {
						var o = d as Dictionary<string, object>;
						var t = o ["title"].ToString ();
						string title = null;
						string description = null;
						var di = new Dictionary<string, string> ();
						// Placeholders "0" and "1" in the translated text are filled with the
						// platform name and "Google Play".
						di.Add ("0", SocialManager.getPlatformName ());
						di.Add ("1", "Google Play");
						title = Translate.l (t, di);
						var desc = o ["description"].ToString ();
						di = new Dictionary<string, string> ();
						di.Add ("0", SocialManager.getPlatformName ());
						di.Add ("1", "Google Play");
						description = Translate.l (desc, di);
						var a = new Achievement (o ["key"].ToString (), title, description, o ["image"].ToString (), 
													int.Parse (o ["points"].ToString ()), o ["url"].ToString (), bool.Parse (o ["secret"].ToString ()),
													int.Parse (o ["credits"].ToString ()), int.Parse (o ["powerup"].ToString ()), int.Parse (o ["car"].ToString ()), o["cat"].ToString());
						achievements.Add (a.Key, a);
						if (_achievementsCats == null) {
							_achievementsCats = new List<string> ();
							_achievementsCats.Add (a.Category);
						} else if (!_achievementsCats.Contains (a.Category)) {
							_achievementsCats.Add (a.Category);
						}

						totalPoints += int.Parse (o ["points"].ToString ());
						// Maps the local key to its Play Games id, so that ReportProgress can
						// later be called with the local key.
						PlayGamesPlatform.Instance.AddIdMapping (o ["key"].ToString (), o ["gplay"].ToString ());
						if (isAchievementUnlocked (o ["key"].ToString ())) {
							points += int.Parse (o ["points"].ToString ());
						}
					}
				}
			}
			return achievements;
		}
	}
	
	/// <summary>
	/// Returns the first entry, in dictionary order, whose Car matches. Entries without a car hold
	/// -1, so passing -1 matches any of them.
	/// </summary>
	public static Achievement GetAchievementByCar (int car)
	{
		
		Achievement a = null;
		foreach (var o in Achievements) {
			a = o.Value;
			
			if (a.Car == car) {
				return a;
			}
		}
		return null;
	}

	public static List<Achievement> GetAchievementsByCat (string cat)
	{
		var l = new List<Achievement> ();

		foreach (var o in Achievements) {

			if (o.Value.Category == cat) {

				l.Add (o.Value);
			}
		}
		return l;
	}

	public static int GetAchievementCount (AchievementsCounter a)
	{
		return PPCache.GetInt (ppAchievementCount (a), 0);
	}
	
	public static void SetAchievementCount (AchievementsCounter a, int count)
	{
		PPCache.SetInt (ppAchievementCount (a), count);
	}
	
	private static string ppAchievementCount (AchievementsCounter key)
	{
		return Utils.hash ("achC" + key);
	}
	
	/// <summary>
	/// The stored count is raised by one before the comparison, so each threshold (1, 10, 50, 100)
	/// is hit exactly once. Strikes past 100 only increment the count.
	/// </summary>
	public static void MissileStrikes ()
	{
		var mc = GetAchievementCount (AchievementsCounter.missiles);
		SetAchievementCount (AchievementsCounter.missiles, ++mc);
		switch (mc) {
		case 1:
			setAchievementUnlocked ("missile1");
			break;
		case 10:
			setAchievementUnlocked ("missile2");
			break;
		case 50:
			setAchievementUnlocked ("missile3");
			break;
		case 100:
			setAchievementUnlocked ("missile4");
			break;
		}
	}
	
	public static void CustomCarSaved ()
	{
		var mc = GetAchievementCount (AchievementsCounter.customcar);
		
		SetAchievementCount (AchievementsCounter.customcar, ++mc);
		
		switch (mc) {
		case 1:
			setAchievementUnlocked ("custom1");
			break;
		case 5:
			setAchievementUnlocked ("custom2");
			break;
		case 10:
			setAchievementUnlocked ("custom3");
			break;
		case 50:
			setAchievementUnlocked ("custom4");
			break;
		}
	}
	
	/// <summary>
	/// Thresholds nest, so a total unlocks every lower tier too, e.g. 40 wins unlocks mp1, mp2 and
	/// mp3. Repeats grant nothing, since setAchievementUnlocked grants only on a first unlock.
	/// </summary>
	public static void MultiplayerVictories ()
	{

		var mv = User.CurrentUser.TournamentsWon;
		if (mv >= 1) {
			setAchievementUnlocked ("mp1");
			if (mv >= 10) {
				setAchievementUnlocked ("mp2");
				if (mv >= 33) {
					setAchievementUnlocked ("mp3");
					if (mv >= 88) {
						setAchievementUnlocked ("mp4");
					}
				}
			}
			
		}
	}
	
	public static void CarBuyed ()
	{
		var mc = GetAchievementCount (AchievementsCounter.carbuy);
		
		SetAchievementCount (AchievementsCounter.carbuy, ++mc);
		
		// car4 fires when the purchase count equals Client.BuyableCars. CarAcquired then checks
		// the owned-car totals.
		if (mc == 1) {
			
			setAchievementUnlocked ("car1");
			
		} else if (mc == Client.BuyableCars) {
			
			setAchievementUnlocked ("car4");
		}
		CarAcquired ();
	}
	
	public static void CarAcquired ()
	{
		var userc = 0;
		var userd = 0;
		var tot = 0;

		bool isOff;

		// tot counts cars that are an achievement reward, userc counts owned cars, and userd
		// counts owned reward cars.
		foreach (var c in ShopManager.Cars) {

			isOff = GetAchievementByCar (c.id) != null;

			if (isOff) {
				tot++;
			}

			if (User.isCarOwned (c.id)) {
				userc++;
				if (isOff) {
					userd++;
				}
			}
		}
		
		switch (userc) {
			
		case 10:
			setAchievementUnlocked ("car2");
			break;
		case 19:
			setAchievementUnlocked ("car3");
			break;
		}

		// car5 needs every non-reward car owned. With 25 cars of which 5 are rewards, owning 22
		// including 2 rewards gives 22 − 2 = 20 ≥ 20, which unlocks it.
		if (ShopManager.Cars.Count - tot <= userc - userd) {

			setAchievementUnlocked ("car5");
		}
	}
	
	public static void ShareCar ()
	{
		var mc = GetAchievementCount (AchievementsCounter.sharecar);
		
		SetAchievementCount (AchievementsCounter.sharecar, ++mc);
		
		switch (mc) {
		case 1:
			setAchievementUnlocked ("sharecar1");
			break;
		case 5:
			setAchievementUnlocked ("sharecar2");
			break;
		case 10:
			setAchievementUnlocked ("sharecar3");
			break;
		case 50:
			setAchievementUnlocked ("sharecar4");
			break;
		}
	}
	
	public static void FriendsCount (int count)
	{
		if (count >= 1) {
			setAchievementUnlocked ("friends1");
			if (count >= 5) {
				setAchievementUnlocked ("friends2");
				if (count >= 10) {
					setAchievementUnlocked ("friends3");
					if (count >= 20) {
						setAchievementUnlocked ("friends4");
						if (count >= 50) {
							setAchievementUnlocked ("friends5");
						}
					}
				}
			}
		}
	}

	public static void Clacson ()
	{
		setAchievementUnlocked ("sound1");
	}
	
	public static void FacebookAndPlatformLogin ()
	{
		setAchievementUnlocked ("login");
	}
	
	public static string ppAchievement (string key)
	{
		return Utils.hash ("uA" + key);
	}
	
	public static bool isAchievementUnlocked (string key)
	{
		return PPCache.GetInt (ppAchievement (key), 0) == 1 ? true : false;
	}
	
	public static void setAchievementUnlocked (string key, bool unlocked = true, bool silent = false)
	{
		// An unknown key does nothing, not even storing a flag.
		if (Achievements.ContainsKey (key)) {
			
			// Passing unlocked = false skips the grant and later stores 0. This relocks the key
			// without taking back points or rewards.
			if (unlocked && !isAchievementUnlocked (key)) {
				
				Achievements [key].Unlocked = true;
				
				var ach = Achievements [key];

				points += ach.Points;

				// The powerup type is chosen before the notification and the grant, so both use
				// the same type.
				_ElaboratePowerup (ref ach);

				if (!silent) {
					FlurryEvents.Instance.Achievement (ach.Key);
				}
				
				NotificationPanel.Instance.ShowAchievement (ach);
				
				_AssignAchivement (ach);
				
				
				if (PlayGamesPlatform.Instance.IsAuthenticated ()) {
					PlayGamesPlatform.Instance.ReportProgress (ach.Key, 100.0f, null);
				}
				
				if (SocialManager.getAccountType () == MUserAccount.AccountType.FACEBOOK) {
					
					var fb = (FB)SocialManager.Instance;
					
					if (fbAchievements == null) {
						// The first Facebook unlock fetches the account's posted achievements and
						// maps their URLs back to keys through the table. It caches those keys,
						// then posts this achievement if it is not among them.
						fb.getAchievements (delegate(string arg1, object arg2) {
							if (string.IsNullOrEmpty (arg1)) {
								fbAchievements = new List<string> ();
								var us = new Dictionary<string, string> ();
						
								foreach (var ac in Achievements) {
									us.Add (ac.Value.Url, ac.Value.Key);
								}
						
								var d = (Dictionary<string,object>)arg2;
								var l = (List<object>)d ["data"];
						
								foreach (Dictionary<string,object> o in l) {
									var p = (Dictionary<string,object>)o ["data"];
									var s = (Dictionary<string,object>)p ["achievement"];
							
									if (us.ContainsKey (s ["url"].ToString ())) {
										fbAchievements.Add (us [s ["url"].ToString ()]);
									}
								}
							}
					
							if (!fbAchievements.Contains (key)) {
								fb.postAchievement (Achievements [key].Url, delegate(bool arg3) {
									return;
								});
							} 
							
							return;
						});
					} else if (!fbAchievements.Contains (key)) {
						fb.postAchievement (Achievements [key].Url, delegate(bool arg3) {
							return;
						});
					}
				}

			}
			// The flag is stored only after the grant, so isAchievementUnlocked(key) was still
			// false above. It is written even when the key was already unlocked.
			PPCache.SetInt (ppAchievement (key), unlocked ? 1 : 0);
			User.hasStateChange = true;
			// When every other key is unlocked, the method calls itself for "all1". That call
			// stores all1's flag, so the check does not run again.
			if (!isAchievementUnlocked ("all1")) {
				
				bool unlocka = true;
				foreach (var ach in achievements) {
					
					if (!isAchievementUnlocked (ach.Key) && ach.Key != "all1") {
						
						unlocka = false;
					}
				}
				if (unlocka) {
					setAchievementUnlocked ("all1");
				}
			}
		}
	}
	
	/// <summary>
	/// Grants the reward chosen by Type. Credits are added as user money; a car is marked owned,
	/// and its shop item is refreshed if the menu shop exists. A powerup is assigned and the shop
	/// slots are updated. POINT entries only bump the notification counter.
	/// </summary>
	private static void _AssignAchivement (Achievement a)
	{
		
		User.IncrementAchievementNotification (a.Key);
		
		switch (a.Type) {
			
		case Achievement.AchievementType.CREDITS:
			
			User.addUserMoney (a.Credits);
			
			break;
			
		case Achievement.AchievementType.CAR:
			
			User.setCarOwned (a.Car, true, false);
			
			if (ScenesManager.Instance.getCurrentScene () == ScenesManager.Scene.menu) {
				if (ShopManager.IsInstanced ()) {
					
					var ci = ShopManager.GetCarIndexFromId (a.Car, false);
					
					var c = ShopManager.Cars [ci];
					
					c.isOwned = true;
					
					ShopManager.Instance.RefreshCarShopItemAtPosition (c, ci);
				}
			}
			
			break;
			
		case Achievement.AchievementType.POWERUP:
			
			User.AssignPowerUp (a.PowerupType, a.Powerup);
			
			if (ScenesManager.Instance.getCurrentScene () == ScenesManager.Scene.menu) {
				if (PanelShopManager.IsInstanced ()) {
					PanelShopManager.Instance.UpdateSlots ();
				}
			}
			
			break;
			default:
			break;
		}
	}
	
	private static void _ElaboratePowerup (ref Achievement a)
	{
		if (a.Type == Achievement.AchievementType.POWERUP) {
			
			a.PowerupType = User.ElaboratePowerUp ();
		}
	}

	public static UITexture GetAchievementTexture (string url)
	{
		return null;
	}

	/// <summary>
	/// Maps a reward to an icon name. An unmatched powerup type gives null, while POINT and other
	/// types give an empty string.
	/// </summary>
	public static string GetAchievementTypePrize (Achievement a)
	{
		
		switch (a.Type) {
			
			case Achievement.AchievementType.CREDITS:
				return "icon-money";
			case Achievement.AchievementType.POINT:
				return string.Empty;
			case Achievement.AchievementType.POWERUP:
			
				string s = null;
			
				switch (a.PowerupType) {
			
					case IPowerUp.powerUpType.rocket:
					s = "powerup2";
					break;
			
					case IPowerUp.powerUpType.magnet:
					s = "powerup0";
					break;
			
					case IPowerUp.powerUpType.boost:
					s = "powerup1";
					break;
			
					case IPowerUp.powerUpType.shield:
					s = "powerup3";
					break;
			
					default:
					break;
				}
			
				return s;
			
			case Achievement.AchievementType.CAR :
			
				return "car-blank";
			
			default:
			
				return string.Empty;
		}
	}
}
