// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plug-in, with the Drive calls of the game's build): the player id comes from GAME_GPG_ID (e-mail GAME_GPG_EMAIL), Drive files lie under the temp folder's game-drive/<player id>, shared by every device on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		const string fieldId = "driveId";
		const string fieldTitle = "title";
		const string fieldUrl = "webContentLink";

		static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
					instance = new PlayGamesPlatform();
				return instance;
			}
		}

		string userId;
		string userEmail;
		Dictionary<string, string> idMapping = new Dictionary<string, string>();

		#region Sign-in and achievements

		/// <summary>
		/// No sign-in screen is shown whatever the silent flag says, unlike the plug-in, which
		/// shows one when silent is false; the flag only reaches the log.
		/// </summary>
		public void Authenticate(Action<bool> callback, bool silent)
		{
			PluginCallbacks.Post(() => {
				string id = Environment.GetEnvironmentVariable("GAME_GPG_ID");
				if (!string.IsNullOrEmpty(id))
				{
					userId = id;
					userEmail = Environment.GetEnvironmentVariable("GAME_GPG_EMAIL");
				}
				log("Authenticate (silent " + silent + "): " + (userId != null ? userId : "signed out"));
				if (callback != null)
					callback(userId != null);
			});
		}

		public bool IsAuthenticated()
		{
			return userId != null;
		}

		public void SignOut()
		{
			log("SignOut " + userId);
			userId = null;
			userEmail = null;
		}

		public string GetUserId()
		{
			return userId;
		}

		public string GetUserEmail()
		{
			return userEmail;
		}

		public void AddIdMapping(string fromId, string toId)
		{
			idMapping[fromId] = toId;
		}

		/// <summary>
		/// Progress is only written to the log, whatever DebugLogEnabled says, and is sent nowhere,
		/// whereas the plug-in reports it to Google Play Games.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			string id = idMapping.ContainsKey(achievementID) ? idMapping[achievementID] : achievementID;
			bool ok = IsAuthenticated();
			Debug.Log("Google Play Games: achievement " + id + " progress " + progress + (ok ? "" : " not reported (signed out)"));
			if (callback != null)
				PluginCallbacks.Post(() => callback(ok));
		}

		#endregion

		#region Drive

		public void requestDriveSync(Action callback, Action errorCallback)
		{
			if (!IsAuthenticated())
				fail(errorCallback);
			else if (callback != null)
				PluginCallbacks.Post(callback);
		}

		public void getDir(string folderName, Action<Dictionary<string, string>> callback, Action errorCallback)
		{
			if (!IsAuthenticated())
			{
				fail(errorCallback);
				return;
			}
			Directory.CreateDirectory(path(folderName));
			Dictionary<string, string> folder = meta(folderName);
			PluginCallbacks.Post(() => callback(folder));
		}

		public void getFiles(string folderId, string mimeType, Action<List<Dictionary<string, string>>> callback, Action errorCallback)
		{
			if (!IsAuthenticated() || !Directory.Exists(path(folderId)))
			{
				fail(errorCallback);
				return;
			}
			List<Dictionary<string, string>> files = new List<Dictionary<string, string>>();
			foreach (string file in Directory.GetFiles(path(folderId)))
				files.Add(meta(folderId + "/" + Path.GetFileName(file)));
			PluginCallbacks.Post(() => callback(files));
		}

		public void uploadFile(string folderId, string title, string mimeType, byte[] data, Action<Dictionary<string, string>> callback, Action<float> onProgress, Action errorCallback)
		{
			if (!IsAuthenticated() || !Directory.Exists(path(folderId)))
			{
				fail(errorCallback);
				return;
			}
			string fileId = folderId + "/" + title;
			File.WriteAllBytes(path(fileId), data);
			log("uploaded " + fileId);
			Dictionary<string, string> file = meta(fileId);
			PluginCallbacks.Post(() => {
				if (onProgress != null)
					onProgress(1f);
				if (callback != null)
					callback(file);
			});
		}

		public void downloadFile(string fileId, Action<byte[]> callback, Action<float> onProgress, Action errorCallback)
		{
			if (!exists(fileId))
			{
				fail(errorCallback);
				return;
			}
			byte[] data = File.ReadAllBytes(path(fileId));
			PluginCallbacks.Post(() => {
				if (onProgress != null)
					onProgress(1f);
				if (callback != null)
					callback(data);
			});
		}

		public void deleteFile(string fileId, bool permanently, Action callback, Action errorCallback)
		{
			if (!exists(fileId))
			{
				fail(errorCallback);
				return;
			}
			File.Delete(path(fileId));
			log("deleted " + fileId);
			if (callback != null)
				PluginCallbacks.Post(callback);
		}

		public void shareFile(string fileId, string value, string type, string role, Action callback, Action errorCallback)
		{
			if (!exists(fileId))
			{
				fail(errorCallback);
				return;
			}
			log("shared " + fileId + " with " + type + (value != null ? " " + value : "") + " as " + role);
			if (callback != null)
				PluginCallbacks.Post(callback);
		}

		public void renameFile(string fileId, string newName, Action<Dictionary<string, string>> callback, Action errorCallback)
		{
			if (!exists(fileId))
			{
				fail(errorCallback);
				return;
			}
			string newId = Path.GetDirectoryName(fileId) + "/" + newName;
			File.Move(path(fileId), path(newId), true);
			Dictionary<string, string> file = meta(newId);
			if (callback != null)
				PluginCallbacks.Post(() => callback(file));
		}

		public void getFileMeta(string fileId, Action<Dictionary<string, string>> callback, Action errorCallback)
		{
			if (!exists(fileId))
			{
				fail(errorCallback);
				return;
			}
			Dictionary<string, string> file = meta(fileId);
			PluginCallbacks.Post(() => callback(file));
		}

		#endregion

		// a file's id is its path under the player's drive folder, one for every device on this machine
		string path(string fileId)
		{
			return Path.Combine(Path.GetTempPath(), "game-drive", userId, fileId);
		}

		bool exists(string fileId)
		{
			return IsAuthenticated() && !string.IsNullOrEmpty(fileId) && File.Exists(path(fileId));
		}

		Dictionary<string, string> meta(string fileId)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			d[fieldId] = fileId;
			d[fieldTitle] = Path.GetFileName(fileId);
			// The webContentLink here is a file URI for the local copy, not a Drive download link
			// on the web.
			d[fieldUrl] = new Uri(path(fileId)).AbsoluteUri;
			return d;
		}

		void fail(Action errorCallback)
		{
			if (errorCallback != null)
				PluginCallbacks.Post(errorCallback);
		}

		void log(string message)
		{
			if (DebugLogEnabled)
				Debug.Log("Google Play Games: " + message);
		}
	}
}
