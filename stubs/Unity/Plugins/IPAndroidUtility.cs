// Stand-in for IPAndroidUtility (the IP library's Android bridge): the intent URI the game was opened with comes from GAME_INTENT_URI.
using System;

public static class IPAndroidUtility
{
	public static event Action<Uri> onGetUriIntentEvent;
	// raised by the device when the application is paused or resumed (here when Application.OpenURL leaves for the browser and comes back)
	public static event Action<bool> onApplicationPauseEvent;

	static IPAndroidUtility()
	{
		UnityEngine.Application.paused += (paused) => {
			if (onApplicationPauseEvent != null)
				onApplicationPauseEvent(paused);
		};
	}

	public static void getUriIntent()
	{
		string uri = Environment.GetEnvironmentVariable("GAME_INTENT_URI");
		if (onGetUriIntentEvent != null)
			onGetUriIntentEvent(string.IsNullOrEmpty(uri) ? null : new Uri(uri));
	}
}
