// Stand-in for NGUI's Localization (NGUI UI toolkit): one file per language of `key = value` lines, read through loadFunction.
using System.Collections.Generic;
using System.IO;

public static class Localization
{
	public delegate byte[] LoadFunction(string path);

	public static LoadFunction loadFunction;
	static Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	static string mLanguage;

	// setting the language loads its file; '#' lines are comments, "\n" in a value is a line break
	public static string language {
		get { return mLanguage; }
		set {
			if (mLanguage == value)
				return;
			mLanguage = value;
			mDictionary.Clear();
			byte[] bytes = loadFunction != null ? loadFunction(value) : null;
			if (bytes == null)
				return;
			using (StreamReader reader = new StreamReader(new MemoryStream(bytes))) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					int index = line.IndexOf('=');
					if (line.TrimStart().StartsWith("#") || index < 0)
						continue;
					mDictionary[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim().Replace("\\n", "\n");
				}
			}
		}
	}

	public static string Get(string key)
	{
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}
}
