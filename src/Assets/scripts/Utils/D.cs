/*
 * Routes a message to Debug.LogError, LogWarning or Log by its LogType; Error, Exception and
 * Assert all go to LogError.
 */
using UnityEngine;

// The game's log.
public static class D
{
	public static void L(object message, LogType type = LogType.Log)
	{
		if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
			Debug.LogError(message);
		else if (type == LogType.Warning)
			Debug.LogWarning(message);
		else
			Debug.Log(message);
	}

	public static void W(object message)
	{
		L(message, LogType.Warning);
	}

	public static void E(object message)
	{
		L(message, LogType.Error);
	}
}
