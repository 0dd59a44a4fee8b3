// Stand-in for IP.SocialManager and IP.SocialUser (the IP library's social sign-in, Facebook here): signed out until login; the account comes from GAME_FB_ID, GAME_FB_NAME, GAME_FB_EMAIL and the friends from GAME_FB_FRIENDS (id=name,id=name); a posted image is written under GAME_DATA/facebook.
// It lives beside the game because getAccountType answers with the game's MUserAccount.AccountType.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace IP
{
	/// <summary>
	/// The signed-in player as filled by login; last_name is empty when the name has no space.
	/// </summary>
	public class SocialUser
	{
		public string id { get; set; }
		public string email { get; set; }
		public string first_name { get; set; }
		public string last_name { get; set; }
	}

	/// <summary>
	/// Sign-in state is static and shared: user is null while signed out. Each call that needs an
	/// account checks isLogged first and reports an error instead.
	/// </summary>
	public class SocialManager
	{
		/// <summary>
		/// Created as FB, which is why FB.Instance can cast it.
		/// </summary>
		public static SocialManager Instance = new FB();

		protected static SocialUser user;
		/// <summary>
		/// Counts posts for the whole run, across logins, and numbers both post ids and image file
		/// names.
		/// </summary>
		static int posts;

		public static bool isLogged()
		{
			return user != null;
		}

		public static string getPlatformName()
		{
			return "Facebook";
		}

		public static MUserAccount.AccountType getAccountType()
		{
			return isLogged() ? MUserAccount.AccountType.FACEBOOK : MUserAccount.AccountType.NONE;
		}

		public static string getId()
		{
			return isLogged() ? user.id : null;
		}

		public static string getMail()
		{
			return isLogged() ? user.email : null;
		}

		public static void login(Action<SocialUser> onLogin, Action<Exception> onError, Action<string> onGraphError)
		{
			// Without GAME_FB_ID there is no account: onError gets the failure and user is left as
			// it was.
			string id = Environment.GetEnvironmentVariable("GAME_FB_ID");
			if (string.IsNullOrEmpty(id))
			{
				if (onError != null)
					onError(new Exception("Facebook login failed: no account"));
				return;
			}
			string name = Environment.GetEnvironmentVariable("GAME_FB_NAME") ?? string.Empty;
			// Splits at the first space, so "A B C" gives first "A" and last "B C"; a missing name
			// gives two empty strings.
			int space = name.IndexOf(' ');
			user = new SocialUser();
			user.id = id;
			// Null when GAME_FB_EMAIL is unset.
			user.email = Environment.GetEnvironmentVariable("GAME_FB_EMAIL");
			user.first_name = space < 0 ? name : name.Substring(0, space);
			user.last_name = space < 0 ? string.Empty : name.Substring(space + 1);
			Debug.Log("Facebook: logged in as " + id + " " + name);
			if (onLogin != null)
				onLogin(user);
		}

		public static void logout()
		{
			// Only the user is cleared; the post counter keeps counting.
			user = null;
		}

		public static void getFriends(Action<Dictionary<string, string>> onFriends, Action<string> onError)
		{
			if (!isLogged())
			{
				if (onError != null)
					onError("Not logged in");
				return;
			}
			if (onFriends != null)
				onFriends(friends());
		}

		// the image goes to GAME_DATA/facebook/<id>_<n>.png
		public static void postImage(byte[] image, string message, Action<string, object> callback)
		{
			post(message, callback, image);
		}

		public static void postStatus(string message, Action<string, object> callback)
		{
			post(message, callback);
		}

		// callback(error, result): error is null when the post went out
		static void post(string text, Action<string, object> callback, byte[] image = null)
		{
			if (!isLogged())
			{
				if (callback != null)
					callback("Not logged in", null);
				return;
			}
			// Raised only for a signed-in post and before the file name uses it, so the first post
			// is numbered 1.
			posts++;
			if (image != null)
			{
				// With id 42 on the third post this writes <persistentDataPath>/facebook/42_3.png;
				// CreateDirectory does nothing when the folder exists.
				string file = Path.Combine(Application.persistentDataPath, "facebook", user.id + "_" + posts + ".png");
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllBytes(file, image);
				text += " [image " + file + "]";
			}
			Debug.Log("Facebook: " + user.id + " posted: " + text);
			if (callback != null)
				callback(null, new Dictionary<string, object> { { "id", user.id + "_" + posts } });
		}

		protected static Dictionary<string, string> friends()
		{
			Dictionary<string, string> list = new Dictionary<string, string>();
			string setting = Environment.GetEnvironmentVariable("GAME_FB_FRIENDS");
			if (!string.IsNullOrEmpty(setting))
			{
				// "1=X Y,2" gives 1 → "X Y" and 2 → empty name; ids are trimmed and a repeated id
				// keeps its last name.
				foreach (string friend in setting.Split(','))
				{
					string[] pair = friend.Split('=');
					list[pair[0].Trim()] = pair.Length > 1 ? pair[1].Trim() : string.Empty;
				}
			}
			return list;
		}
	}
}
