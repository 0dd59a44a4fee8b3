// Stand-in for IP.IPAndroidGCM (the IP library's Android push and local notification plug-in): the push token comes from GAME_GCM_TOKEN, the notification that opened the game from GAME_GCM_INTENT; scheduled notifications are logged.
using System;
using UnityEngine;

namespace IP
{
	public static class IPAndroidGCM
	{
		static string registrationId;

		public static event Action<string> onRegistrationSuccessEvent;
		public static event Action<string> onRegistrationFailedEvent;
		public static event Action onUnregistrationSuccessEvent;
		public static event Action<string> onUnregistrationFailedEvent;
		// a push received while running; no push service here
		public static event Action<string> onReceiveNotificationEvent;
		public static event Action<string> onNotificationIntentEvent;

		public static void init(string senderId, bool debug)
		{
		}

		// returns the channel (token) and raises the registration events
		public static string register(bool force)
		{
			string token = Environment.GetEnvironmentVariable("GAME_GCM_TOKEN");
			if (string.IsNullOrEmpty(token))
			{
				registrationId = null;
				if (onRegistrationFailedEvent != null)
					onRegistrationFailedEvent("SERVICE_NOT_AVAILABLE");
				return null;
			}
			registrationId = token;
			if (onRegistrationSuccessEvent != null)
				onRegistrationSuccessEvent(token);
			return token;
		}

		public static void unregister()
		{
			if (registrationId == null)
			{
				if (onUnregistrationFailedEvent != null)
					onUnregistrationFailedEvent("NOT_REGISTERED");
				return;
			}
			registrationId = null;
			if (onUnregistrationSuccessEvent != null)
				onUnregistrationSuccessEvent();
		}

		public static void getNotificationIntent()
		{
			string json = Environment.GetEnvironmentVariable("GAME_GCM_INTENT");
			if (!string.IsNullOrEmpty(json) && onNotificationIntentEvent != null)
				onNotificationIntentEvent(json);
		}

		public static void scheduleNotification(int id, DateTime time, string message, string title, string ticker, string sound, string extra)
		{
			Debug.Log("Scheduled notification " + id + " at " + time.ToString("yyyy-MM-dd HH:mm:ss") + ": " + title + " - " + message);
		}

		public static void clearScheduledNotification()
		{
		}
	}
}
