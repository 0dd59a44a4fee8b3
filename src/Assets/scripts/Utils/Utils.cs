/*
 * Static helpers shared by the game cover coroutine scheduling, a stack of back-key operations,
 * hashing, number and text formatting, colors, files and textures. Coroutines started without an
 * owner and the back key both rely on one hidden Host object, which GetHost creates on first need
 * and keeps across scene loads. While the back key is enabled, the host's Update pops the most
 * recent back operation each time Escape is pressed. Formatting uses a culture that can be
 * replaced, which is the current culture at start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Utils
{
	public enum Compression
	{
		none,
		low,
		high,
	}

	public static Color fullColor = new Color(1f, 1f, 1f);
	public static string separator = Path.DirectorySeparatorChar.ToString();

	private static CultureInfo culture = CultureInfo.CurrentCulture;
	/// <summary>
	/// Back-key operations form a stack, so the one added last runs first.
	/// </summary>
	private static List<Action> backButtonOps = new List<Action>();
	private static bool backButtonEnabled = false;
	private static Host host;

	// Runs the helpers' coroutines and reads the back key; survives scene loads.
	private class Host : MonoBehaviour
	{
		void Update()
		{
			if (backButtonEnabled && Input.GetKeyDown(KeyCode.Escape))
				onNativeBackButton();
		}
	}

	/// <summary>
	/// Unity's null check treats a destroyed host as null, so a destroyed host is created again on
	/// the next call.
	/// </summary>
	private static Host GetHost()
	{
		if (host == null)
		{
			GameObject go = new GameObject("Utils");
			UnityEngine.Object.DontDestroyOnLoad(go);
			host = go.AddComponent<Host>();
		}
		return host;
	}

	#region Coroutines
	public static void StartCoroutine(IEnumerator routine)
	{
		GetHost().StartCoroutine(routine);
	}

	/// <summary>
	/// A coroutine started on an owner stops when that owner's object is destroyed or deactivated.
	/// Without an owner, the coroutine runs on the persistent host.
	/// </summary>
	private static void StartOn(MonoBehaviour owner, IEnumerator routine)
	{
		if (owner != null)
			owner.StartCoroutine(routine);
		else
			StartCoroutine(routine);
	}

	public static void CallDelayCoroutine(Action action, float seconds, MonoBehaviour owner = null)
	{
		StartOn(owner, DelayCoroutine(action, seconds));
	}

	private static IEnumerator DelayCoroutine(Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	// calls action(1), action(2)... every interval seconds while the owner (or the host) lives
	public static void CallIntervalCoroutine(Action<int> action, float interval, MonoBehaviour owner = null)
	{
		StartOn(owner, IntervalCoroutine(action, interval));
	}

	/// <summary>
	/// The count starts at 0 and is incremented before each call, so the first call, made after one
	/// interval, receives 1. The loop never ends by itself.
	/// </summary>
	private static IEnumerator IntervalCoroutine(Action<int> action, float interval)
	{
		int count = 0;
		while (true)
		{
			yield return new WaitForSeconds(interval);
			action(++count);
		}
	}

	public static void CallWaitFrameCoroutine(Action action, int frames = 1)
	{
		StartCoroutine(WaitFrameCoroutine(action, frames));
	}

	/// <summary>
	/// With frames at 0, nothing is yielded before the action, so the action runs during the
	/// StartCoroutine call itself.
	/// </summary>
	private static IEnumerator WaitFrameCoroutine(Action action, int frames)
	{
		for (int i = 0; i < frames; i++)
			yield return null;
		action();
	}

	/// <summary>
	/// The caller must run this as a coroutine. On an error the callback gets null. On success, the
	/// raw bytes are saved first when a path is given, and the texture is passed afterwards.
	/// </summary>
	public static IEnumerator fetchImageFromUrl(string url, Action<Texture2D> callback, string savePath = null)
	{
		WWW www = new WWW(url);
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			D.L("fetchImageFromUrl " + url + " " + www.error, LogType.Error);
			www.Dispose();
			callback(null);
			yield break;
		}
		if (!string.IsNullOrEmpty(savePath))
			WriteAllBytes(savePath, www.bytes);
		callback(www.texture);
		www.Dispose();
	}
	#endregion

	#region Native back button
	// The Android back key (Escape) pops and runs the last operation while enabled.
	public static void InitNativeBackButton()
	{
		GetHost();
		backButtonEnabled = true;
	}

	public static void DiscardNativeBackButton()
	{
		backButtonEnabled = false;
	}

	// overlay: the op closes something shown over the screen (default) rather than leaving the screen
	public static void AddNativeBackButtonOp(Action op, bool overlay = true)
	{
		GetHost();
		backButtonOps.Add(op);
	}

	public static void RemoveLastNativeBackButtonOp()
	{
		if (backButtonOps.Count > 0)
			backButtonOps.RemoveAt(backButtonOps.Count - 1);
	}

	public static void RemoveAllNativeBackButtonOp()
	{
		backButtonOps.Clear();
	}

	public static bool isBackButtonEmpty()
	{
		return backButtonOps.Count == 0;
	}

	public static void onNativeBackButton()
	{
		if (backButtonOps.Count == 0)
			return;
		// The operation is removed before it runs, so it can push a new operation, as
		// MenuButtons.Exit does with itself.
		Action op = backButtonOps[backButtonOps.Count - 1];
		backButtonOps.RemoveAt(backButtonOps.Count - 1);
		if (op != null)
			op();
	}
	#endregion

	#region Hashes and money
	public static string md5(string text)
	{
		using (MD5 m = MD5.Create())
		{
			// Each byte becomes two lowercase hex digits, giving a 32-character string.
			byte[] data = m.ComputeHash(Encoding.UTF8.GetBytes(text));
			StringBuilder sb = new StringBuilder();
			foreach (byte b in data)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}

	// PlayerPrefs keys: stable across runs and devices
	public static string hash(string text)
	{
		return md5(text);
	}

	public static string hexEncrypt(int value, int seed)
	{
		// For example, value 5 with seed 3 gives 6, written as "00000006". hexDecrypt parses the
		// hex and XORs with the seed again, which gives back 5.
		return (value ^ seed).ToString("X8");
	}

	public static string hexDecrypt(string value, int seed)
	{
		return (int.Parse(value, NumberStyles.HexNumber) ^ seed).ToString();
	}
	#endregion

	#region Numbers and text
	public static float GetFloat(object value)
	{
		return Convert.ToSingle(value, CultureInfo.InvariantCulture);
	}

	public static float getPercUnit(float value, float max)
	{
		// The ratio is clamped to the range 0 to 1, so 150 of 100 gives 1.
		return Mathf.Clamp01(value / max);
	}

	public static void setCultureInfo(CultureInfo cultureInfo)
	{
		culture = cultureInfo;
	}

	// decimals < 0: up to two, only when the value has them
	public static string formatCurrency(float value, int decimals = -1, bool thousands = true)
	{
		// With the default settings in the en-US culture, 1234.5 becomes "1,234.5" and 1000
		// becomes "1,000". With decimals 2 and no thousands separator, the format is "F2", which
		// gives "1234.50".
		string format = decimals < 0 ? (thousands ? "#,0.##" : "0.##") : (thousands ? "N" : "F") + decimals;
		return value.ToString(format, culture);
	}

	public static string CheckZeroFormatCurrency(string formattedPrice)
	{
		// The price is returned unchanged as soon as a non-zero digit appears. A price whose
		// digits are all zero, such as "0.00", becomes the translated "shop.free". Text with no
		// digits is returned as it is.
		bool digits = false;
		foreach (char c in formattedPrice)
		{
			if (char.IsDigit(c))
			{
				if (c != '0')
					return formattedPrice;
				digits = true;
			}
		}
		return digits ? Translate.l("shop.free") : formattedPrice;
	}

	public static string UCFirst(string text)
	{
		if (string.IsNullOrEmpty(text))
			return text;
		return char.ToUpper(text[0], culture) + text.Substring(1);
	}

	public static string getTimestamp()
	{
		// The result is whole seconds since the Unix epoch in UTC, with the fraction dropped.
		return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
	}

	public static string StringAddCSVValue(string csv, string value, char sep)
	{
		List<string> values = CSVValues(csv, sep);
		// The value is added only when it is absent. Empty entries are dropped, so adding "c" to
		// "a,,b" gives "a,b,c".
		if (!values.Contains(value))
			values.Add(value);
		return string.Join(sep.ToString(), values.ToArray());
	}

	public static string StringDelCSVValue(string csv, string value, char sep)
	{
		List<string> values = CSVValues(csv, sep);
		// Every occurrence of the value is removed, not just the first one.
		values.RemoveAll(v => v == value);
		return string.Join(sep.ToString(), values.ToArray());
	}

	private static List<string> CSVValues(string csv, char sep)
	{
		List<string> values = new List<string>();
		if (!string.IsNullOrEmpty(csv))
			values.AddRange(csv.Split(new char[] { sep }, StringSplitOptions.RemoveEmptyEntries));
		return values;
	}
	#endregion

	#region Colors
	public static Color darkenColor(Color color, float factor)
	{
		// Each channel is divided by the factor, so a factor of 2 halves the color. Alpha is kept
		// as it is.
		return new Color(color.r / factor, color.g / factor, color.b / factor, color.a);
	}

	public static Color brightenColor(Color color, float factor)
	{
		return new Color(Mathf.Clamp01(color.r * factor), Mathf.Clamp01(color.g * factor), Mathf.Clamp01(color.b * factor), color.a);
	}
	#endregion

	#region Files
	public static byte[] ReadAllBytes(string path)
	{
		return File.ReadAllBytes(path);
	}

	public static void WriteAllBytes(string path, byte[] data)
	{
		File.WriteAllBytes(path, data);
	}
	#endregion

	#region Objects and textures
	public static void DestroyImmediateAllChildren(Transform parent)
	{
		// Children are destroyed from the last index down, so destroying one does not shift the
		// indexes still to be visited.
		for (int i = parent.childCount - 1; i >= 0; i--)
			UnityEngine.Object.DestroyImmediate(parent.GetChild(i).gameObject);
	}

	public static void SetLayerRecursively(GameObject go, string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; i++)
			SetLayerRecursively(go.transform.GetChild(i).gameObject, layerName);
	}

	public static Texture2D renderTextureTo2D(Compression compression, RenderTexture rTexture, TextureFormat format = TextureFormat.ARGB32, bool mipmap = false, bool linear = false)
	{
		// ReadPixels reads from the active render texture, so the target is made active for the
		// copy and the previous one is restored afterwards.
		RenderTexture previous = RenderTexture.active;
		RenderTexture.active = rTexture;
		Texture2D texture = new Texture2D(rTexture.width, rTexture.height, format, mipmap, linear);
		texture.ReadPixels(new Rect(0, 0, rTexture.width, rTexture.height), 0, 0);
		texture.Apply();
		RenderTexture.active = previous;
		if (compression == Compression.high)
			texture.Compress(true);
		else if (compression == Compression.low)
			texture.Compress(false);
		return texture;
	}

	public static void UnloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets();
		// The collection runs after the unload is requested, so memory from released assets can be
		// reclaimed.
		GC.Collect();
	}
	#endregion
}
