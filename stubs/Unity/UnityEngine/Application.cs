// Stand-in for UnityEngine.Application (Unity engine): data folder, frame rate, language, level loading over the layouts in Scenes/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum SystemLanguage
	{
		Chinese, English, French, German, Italian, Portuguese, Russian, Spanish, Vietnamese, Unknown
	}

	public static class Application
	{
		class LevelLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
		}

		static List<LevelLoad> loads = new List<LevelLoad>();
		static string levelName = "";

		public static int targetFrameRate = -1;
		public static bool runInBackground;

		// GAME_DATA when set, else a folder under the temp dir
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("GAME_DATA");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// the folder that holds Resources/ (in Unity's editor, the project's Assets)
		public static string dataPath {
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}

		public static SystemLanguage systemLanguage {
			get {
				CultureInfo c = CultureInfo.CurrentUICulture;
				while (!c.IsNeutralCulture && c.Parent != c && c.Parent != CultureInfo.InvariantCulture)
					c = c.Parent;
				SystemLanguage lang;
				return Enum.TryParse(c.EnglishName.Split(' ')[0], out lang) ? lang : SystemLanguage.Unknown;
			}
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
			// the browser takes the screen, then the player comes back to the game
			Pause(true);
			Pause(false);
		}

		// the device's bridges hear it too
		internal static event Action<bool> paused;

		static void Pause(bool pause)
		{
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.destroyed)
					go.Deliver("OnApplicationPause", pause);
			if (paused != null)
				paused(pause);
		}

		// the behaviours hear OnApplicationQuit, as when the player closes the game, and the game ends
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			PlayerLoop.quit = true;
			foreach (GameObject go in GameObject.all.ToArray())
				if (!go.destroyed)
					go.Deliver("OnApplicationQuit", null);
		}

		public static string loadedLevelName {
			get { return levelName; }
		}

		public static void LoadLevel(string name)
		{
			Queue(name, false, null);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Queue(levelName, false, new AsyncOperation());
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return Queue(levelName, true, new AsyncOperation());
		}

		static AsyncOperation Queue(string name, bool additive, AsyncOperation operation)
		{
			LevelLoad load = new LevelLoad();
			load.name = name;
			load.additive = additive;
			load.operation = operation;
			loads.Add(load);
			return operation;
		}

		// at the frame end: the queued loads in order; an async one waits for allowSceneActivation
		internal static void CarryOutLoads()
		{
			while (loads.Count > 0) {
				LevelLoad load = loads[0];
				if (load.operation != null && !load.operation.allowSceneActivation) {
					load.operation.progressValue = 0.9f;
					return;
				}
				loads.RemoveAt(0);
				Open(load.name, load.additive);
				if (load.operation != null) {
					load.operation.progressValue = 1f;
					load.operation.done = true;
				}
			}
		}

		static void Open(string name, bool additive)
		{
			if (!additive) {
				foreach (GameObject go in GameObject.all.ToArray())
					if (!go.destroyed && (object)go.transform.parent == null && !go.keepOnLoad)
						Object.DestroyNow(go);
				levelName = name;
			}
			string file = Path.Combine(AppContext.BaseDirectory, "Scenes", name + ".scene");
			if (File.Exists(file))
				Layout.Load(file, false);
			else
				Debug.Log("Scene '" + name + "' has no layout: opened empty");
		}

		internal static void Reset()
		{
			loads.Clear();
			levelName = "";
			targetFrameRate = -1;
		}
	}
}
