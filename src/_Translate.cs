/*
 * Sets up localization once in the static constructor: Localization loads language files as
 * TextAssets under Resources/Languages, and the system language picks the active language, with
 * English as the fallback. The l overloads look up a key, fill {placeholders} and can capitalize
 * the result.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Translate
{
	public static Font alternativeFont = null;
	public static List<string> alternativeFontLanguages = new List<string>{ "Vietnamese", "Russian", "Chinese" };

	#region LANGUAGES
	public static string[] languages = {"English", "Portuguese","Italian", "Mexican","Spanish", "Vietnamese", "Russian", "Chinese", "French", "German"};
	#endregion LANGUAGES

	static Translate()
	{
		Utils.setCultureInfo (System.Globalization.CultureInfo.CurrentCulture);

		bool detected = false;
		Localization.loadFunction = delegate(string path)
		{
			byte[] loadedFile = null;
			TextAsset loadAsset = Resources.Load<TextAsset>("Languages/"+path);
			if( loadAsset != null )
			{
				loadedFile = loadAsset.bytes;
			}
			return loadedFile;
		};

		string detectedLanguage = Application.systemLanguage.ToString();
		// Spanish systems with the es-MX culture are mapped to Mexican before matching.
		if( detectedLanguage.ToLower() == "spanish" && System.Globalization.CultureInfo.CurrentCulture.Name.ToLower() == "es-mx" )
		{
			detectedLanguage = "Mexican";
		}

		foreach(string language in languages)
		{
			// Matching ignores case, but the detected spelling is what gets assigned.
			if( detectedLanguage.ToLower().Equals(language.ToLower()) )
			{
				detected = true;
				break;
			}
		}
		if( detected ) Localization.language = detectedLanguage;
		else Localization.language = "English";
	}
	
	public static string l( string str , bool ucfirst = false ) 
	{
		str = translate(str);
		if( ucfirst )
			str = Utils.UCFirst(str.ToLower());
		return str;
	}
	
	public static string l( string str , Dictionary<string, string> words , bool ucfirst = false ) {
		str = translate(str);
		foreach( KeyValuePair<string, string> kvp in words )
		{
			// Replacement runs before lowercasing, so with ucfirst the substituted values are
			// lowercased too before Utils.UCFirst runs.
			str = str.Replace( "{" + kvp.Key + "}" , kvp.Value );
		}
		
		if( ucfirst )
			return  Utils.UCFirst(str.ToLower());
		return str;
	}
	
	private static string translate(string str)
	{
		if( !string.IsNullOrEmpty( str ) )
		{
			// Null or empty keys give an empty string without a lookup; found text is trimmed.
			return Localization.Get(str).Trim();
		}
		return string.Empty;
	}
}
