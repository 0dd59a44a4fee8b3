/*
 * Forwards a message to Unity's Debug.Log unchanged.
 */
using UnityEngine;

public static class MyDebugger
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
