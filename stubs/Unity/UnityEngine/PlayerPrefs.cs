// Stand-in for UnityEngine.PlayerPrefs (Unity engine): keys kept in playerprefs.json under Application.persistentDataPath, written on each change.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Store Data
		{
			get
			{
				if (store == null)
					Reload();
				return store;
			}
		}

		// Reads the file of the current persistentDataPath again (called by PlayerLoop.Reset)
		internal static void Reload()
		{
			string path = FilePath;
			store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float v;
			return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string v;
			return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
		}

		/// <summary>
		/// Each setter writes the file at once, whereas Unity keeps changes in memory until Save is
		/// called or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); store.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); store.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); store.strings[key] = value; Save(); }

		public static bool HasKey(string key)
		{
			return Data.ints.ContainsKey(key) || store.floats.ContainsKey(key) || store.strings.ContainsKey(key);
		}

		public static void DeleteAll() { store = new Store(); Save(); }

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Data));
		}

		static void Remove(string key)
		{
			Data.ints.Remove(key);
			store.floats.Remove(key);
			store.strings.Remove(key);
		}
	}
}
