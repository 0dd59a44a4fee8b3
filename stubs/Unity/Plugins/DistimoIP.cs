// Stand-in for DistimoIP (the IP library's wrapper of the Distimo SDK, app analytics): logs what it is told.
using UnityEngine;

public class DistimoIP
{
	public static DistimoIP Instance = new DistimoIP();

	public static bool IsIntanced()
	{
		return Instance != null;
	}

	public void setUserID(string userId)
	{
		Debug.Log("Distimo: user id " + userId);
	}

	public void logUserRegistered()
	{
		Debug.Log("Distimo: user registered");
	}
}
