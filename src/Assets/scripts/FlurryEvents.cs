/*
 * Builds the game's analytics events. Each public method names one event and passes its details as
 * alternating name and value arguments to log. log turns these into a string dictionary for
 * Flurry.Instance.logEvent. Instance is created lazily and shared, and racingStart links
 * RacingTimeStart to the next RacingTimeStop.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's analytics events, sent through Flurry.
public class FlurryEvents
{
	public enum whyBuy
	{
		lowCredits,
		premiumMultiplayer,
	}

	public enum WebCalls
	{
		carCustomization,
		achievement,
	}

	private static FlurryEvents instance;
	/// <summary>
	/// Time.time when racing began, or -1 while no timing runs.
	/// </summary>
	private float racingStart = -1f;

	public static FlurryEvents Instance
	{
		get
		{
			// Created on first use and reused for the rest of the run.
			if (instance == null)
				instance = new FlurryEvents();
			return instance;
		}
	}

	// name, then parameter name/value pairs
	private void log(string eventName, params object[] parameters)
	{
		Dictionary<string, string> p = new Dictionary<string, string>();
		// Arguments are read two at a time; an odd trailing value is dropped, and a repeated name
		// keeps its last value. Values go through ToString, so enums log their member name and
		// bools True or False.
		for (int i = 0; i + 1 < parameters.Length; i += 2)
			p[parameters[i].ToString()] = parameters[i + 1].ToString();
		Flurry.Instance.logEvent(eventName, p);
	}

	#region Pages
	public void WorldsPage() { log("WorldsPage"); }
	public void LevelsPage(int world) { log("LevelsPage", "world", world); }
	public void RacePage(int world, int level) { log("RacePage", "world", world, "level", level); }
	public void PurchasePage() { log("PurchasePage"); }
	public void CameraEditorPage(int car, bool fromQRCode) { log("CameraEditorPage", "car", car, "qrcode", fromQRCode); }
	/// <summary>
	/// The call kind is sent as its enum name and the url as given.
	/// </summary>
	public void Web(WebCalls call, string url) { log("Web", "call", call, "url", url); }
	#endregion

	#region Single player
	public void spRaceStart(int world, int level) { log("spRaceStart", "world", world, "level", level); }
	public void spRaceRestart(int world, int level) { log("spRaceRestart", "world", world, "level", level); }
	public void spRaceResume(int world, int level) { log("spRaceResume", "world", world, "level", level); }
	public void spRaceDone(bool won, int world, int level) { log("spRaceDone", "won", won, "world", world, "level", level); }

	public void RacingTimeStart(int world, int level)
	{
		// A second start overwrites the first, so only the latest start is timed.
		racingStart = Time.time;
	}

	public void RacingTimeStop(int world, int level)
	{
		// A stop with no running start logs nothing.
		if (racingStart < 0f)
			return;
		// Elapsed seconds rounded to a whole number, so 83.6 s is logged as 84.
		log("RacingTime", "world", world, "level", level, "seconds", Mathf.RoundToInt(Time.time - racingStart));
		// Reset here so a second stop cannot log the same race again.
		racingStart = -1f;
	}
	#endregion

	#region Multiplayer
	public void MultiPlayerTourney(bool friends) { log("MultiPlayerTourney", "friends", friends); }
	public void MultiPlayerTourneyDone(bool friends) { log("MultiPlayerTourneyDone", "friends", friends); }
	public void mpRaceStart(bool friends, int world, int trackId, MultiplayerDifficulty difficulty) { log("mpRaceStart", "friends", friends, "world", world, "track", trackId, "difficulty", difficulty); }
	public void mpRaceDone(bool friends, int world, int trackId) { log("mpRaceDone", "friends", friends, "world", world, "track", trackId); }
	public void mpAbortRace(bool friends, int world, int trackId) { log("mpAbortRace", "friends", friends, "world", world, "track", trackId); }
	public void ReplayView(bool won) { log("ReplayView", "won", won); }
	public void Invites(int count) { log("Invites", "count", count); }
	#endregion

	#region Shop and money
	public void askToBuy(whyBuy why) { log("askToBuy", "why", why); }
	public void askToBuyRejected() { log("askToBuyRejected"); }
	public void CarBought(int id) { log("CarBought", "car", id); }
	public void EquippedCar(int id) { log("EquippedCar", "car", id); }
	public void CarOverVolted(int id, CarShop.SkillType type) { log("CarOverVolted", "car", id, "skill", type); }
	public void CarCustomizations(int car, bool share) { log("CarCustomizations", "car", car, "share", share); }
	public void PowerUpBought(IPowerUp.powerUpType type) { log("PowerUpBought", "type", type); }
	public void PowerUpSold(IPowerUp.powerUpType type) { log("PowerUpSold", "type", type); }
	public void PowerUpUse(IPowerUp.powerUpType type) { log("PowerUpUse", "type", type); }
	public void ShoppingCarInteractionStart(int car) { log("ShoppingCarInteractionStart", "car", car); }
	public void ShoppingCarInteractionStop() { log("ShoppingCarInteractionStop"); }
	public void MoneyGained(int amount) { log("MoneyGained", "amount", amount); }
	public void MoneySpent(int amount) { log("MoneySpent", "amount", amount); }
	#endregion

	#region Others
	public void LiveLogin() { log("LiveLogin"); }
	public void Achievement(string key) { log("Achievement", "key", key); }
	public void LogRecallReceived(int type) { log("LogRecallReceived", "type", type); }
	#endregion
}
