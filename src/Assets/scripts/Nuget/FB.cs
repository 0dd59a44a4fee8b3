// Stand-in for FB (the IP library's Facebook sign-in, the SocialManager behind SocialManager.Instance): achievements and app requests of the signed-in player; requests go to the friends of GAME_FB_FRIENDS.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IP
{
	public class FB : SocialManager
	{
		public static new FB Instance
		{
			get { return (FB)SocialManager.Instance; }
		}

		List<string> achievements = new List<string>();

		// callback(error, { data: [ { data: { achievement: { url } } } ] })
		public void getAchievements(Action<string, object> callback)
		{
			if (!isLogged())
			{
				callback("Not logged in", null);
				return;
			}
			List<object> data = new List<object>();
			foreach (string url in achievements)
			{
				Dictionary<string, object> achievement = new Dictionary<string, object> { { "url", url } };
				Dictionary<string, object> inner = new Dictionary<string, object> { { "achievement", achievement } };
				data.Add(new Dictionary<string, object> { { "data", inner } });
			}
			callback(null, new Dictionary<string, object> { { "data", data } });
		}

		public void postAchievement(string url, Action<bool> callback)
		{
			bool ok = isLogged();
			if (ok && !achievements.Contains(url))
			{
				achievements.Add(url);
				Debug.Log("Facebook: " + user.id + " achieved " + url);
			}
			if (callback != null)
				callback(ok);
		}

		// the answer lists the friends asked as to[0], to[1]...; empty when the dialog cannot open
		public void ShowAppRequestsDialog(string message, Action<Dictionary<string, string>> callback)
		{
			Dictionary<string, string> response = new Dictionary<string, string>();
			if (isLogged())
			{
				int i = 0;
				foreach (string id in friends().Keys)
					response["to[" + i++ + "]"] = id;
				Debug.Log("Facebook: " + user.id + " asked " + i + " friends: " + message);
			}
			if (callback != null)
				callback(response);
		}
	}
}
