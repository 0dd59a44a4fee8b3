/*
 * Wraps PlayerPrefs with one in-memory dictionary per value type. A Get returns the cached value
 * or reads the pref once and caches it, and a Set writes both. Every call first compares the
 * persistent data path and empties all caches when it changed. A missing key returns the caller's
 * default without caching it.
 */
using System.Collections.Generic;
using UnityEngine;

// PlayerPrefs with the values read or written kept in memory.
public static class PPCache
{
	private static Dictionary<string, int> ints = new Dictionary<string, int>();
	private static Dictionary<string, float> floats = new Dictionary<string, float>();
	private static Dictionary<string, string> strings = new Dictionary<string, string>();
	/// <summary>
	/// Null until the first call, so the first Check always clears.
	/// </summary>
	private static string dataPath;

	// the prefs of another data folder (another player) are not these
	private static void Check()
	{
		if (dataPath != Application.persistentDataPath)
		{
			dataPath = Application.persistentDataPath;
			Clear();
		}
	}

	private static void Clear()
	{
		ints.Clear();
		floats.Clear();
		strings.Clear();
	}

	public static int GetInt(string key, int defaultValue = 0)
	{
		Check();
		int value;
		if (ints.TryGetValue(key, out value))
			return value;
		// A missing key is not cached, so each caller's own default keeps working and a later
		// write is still seen.
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		value = PlayerPrefs.GetInt(key, defaultValue);
		ints[key] = value;
		return value;
	}

	public static void SetInt(string key, int value)
	{
		Check();
		ints[key] = value;
		PlayerPrefs.SetInt(key, value);
	}

	public static float GetFloat(string key, float defaultValue = 0f)
	{
		Check();
		float value;
		if (floats.TryGetValue(key, out value))
			return value;
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		value = PlayerPrefs.GetFloat(key, defaultValue);
		floats[key] = value;
		return value;
	}

	public static void SetFloat(string key, float value)
	{
		Check();
		floats[key] = value;
		PlayerPrefs.SetFloat(key, value);
	}

	public static string GetString(string key, string defaultValue = "")
	{
		Check();
		string value;
		if (strings.TryGetValue(key, out value))
			return value;
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;
		value = PlayerPrefs.GetString(key, defaultValue);
		strings[key] = value;
		return value;
	}

	public static void SetString(string key, string value)
	{
		Check();
		strings[key] = value;
		PlayerPrefs.SetString(key, value);
	}

	public static bool GetBool(string key, bool defaultValue = false)
	{
		// Stored as 1 or 0; any nonzero int reads back as true.
		return GetInt(key, defaultValue ? 1 : 0) != 0;
	}

	public static void SetBool(string key, bool value)
	{
		SetInt(key, value ? 1 : 0);
	}

	public static void DeleteAll()
	{
		// The caches are cleared too, or cached values would outlive the deleted prefs.
		Clear();
		PlayerPrefs.DeleteAll();
	}
}
