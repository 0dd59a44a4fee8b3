// Stand-in for Flurry (the Flurry Analytics plug-in): logs what it is told.
using System.Collections.Generic;
using UnityEngine;

public class Flurry
{
	public static Flurry Instance = new Flurry();

	public static bool IsIntanced()
	{
		return Instance != null;
	}

	public void SetUserId(string userId)
	{
		Debug.Log("Flurry: user id " + userId);
	}

	public void logEvent(string eventName, Dictionary<string, string> parameters)
	{
		List<string> pairs = new List<string>();
		foreach (KeyValuePair<string, string> p in parameters)
			pairs.Add(p.Key + "=" + p.Value);
		Debug.Log("Flurry: " + eventName + " " + string.Join(", ", pairs));
	}
}
