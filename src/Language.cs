using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The game's texts by key. Each language is one file in Resources, "Languages/&lt;CODE&gt;", holding
/// sheets of key/text pairs: "Sheet1" for the interface, "Sheet2" for the video subtitles and
/// "NoTranslation" for the loading-screen facts. A key the current language lacks is taken from
/// the default language (English); a key found nowhere gives "MISSING_NAMECODE:" + key, except in
/// the "NoTranslation" sheet, where it gives an empty string so callers can probe for keys.
/// </summary>
public static class Language
{
	/// <summary>
	/// Where the texts are and which language and sheet are used when nothing else is said.
	/// </summary>
	public class LanguageSettings
	{
		public string resourcesFolder = "Languages";
		public LanguageCode defaultLanguage = LanguageCode.EN;
		public string defaultSheet = "Sheet1";
		public string probeSheet = "NoTranslation";
		public string missingPrefix = "MISSING_NAMECODE:";
	}

	#region Variables
	/// <summary>
	/// Null until the texts have been loaded for the first time; UITranslatable waits for it.
	/// </summary>
	public static LanguageSettings settings;

	private static LanguageCode _currentLanguage = LanguageCode.EN;

	/// <summary>
	/// sheet -> key -> text, of the current language and of the default language.
	/// </summary>
	private static Dictionary<string, Dictionary<string, string>> _currentTexts;
	private static Dictionary<string, Dictionary<string, string>> _defaultTexts;
	#endregion

	#region Public
	public static string Get(string key)
	{
		EnsureLoaded();
		return Get(key, settings.defaultSheet);
	}

	public static string Get(string key, string sheet)
	{
		EnsureLoaded();
		string text;
		if (key != null && (TryGet(_currentTexts, sheet, key, out text) || TryGet(_defaultTexts, sheet, key, out text)))
		{
			return text;
		}
		if (sheet == settings.probeSheet)
		{
			return string.Empty;
		}
		return settings.missingPrefix + key;
	}

	/// <summary>
	/// Switches to the language with this code ("EN", "de", ...). An unknown code is logged and
	/// changes nothing. A language without its own file shows the default language's texts.
	/// </summary>
	public static void SwitchLanguage(string code)
	{
		LanguageCode language;
		if (string.IsNullOrEmpty(code) || !Enum.TryParse(code.Trim(), true, out language) || !Enum.IsDefined(typeof(LanguageCode), language))
		{
			Debug.LogWarning("Language: unknown language code '" + code + "', keeping " + _currentLanguage);
			EnsureLoaded();
			return;
		}
		SwitchLanguage(language);
	}

	public static void SwitchLanguage(LanguageCode language)
	{
		if (settings == null)
		{
			settings = new LanguageSettings();
		}
		_currentLanguage = language;
		if (_defaultTexts == null)
		{
			_defaultTexts = LoadLanguage(settings.defaultLanguage);
		}
		_currentTexts = language == settings.defaultLanguage ? _defaultTexts : LoadLanguage(language);
		if (_currentTexts.Count == 0 && language != settings.defaultLanguage)
		{
			Debug.Log("Language: no texts for " + language + ", using " + settings.defaultLanguage);
		}
	}

	/// <summary>
	/// The codes of all languages, in the order of LanguageCode.
	/// </summary>
	public static IEnumerable<string> GetLanguages()
	{
		foreach (LanguageCode code in Enum.GetValues(typeof(LanguageCode)))
		{
			yield return code.ToString();
		}
	}

	public static LanguageCode CurrentLanguage()
	{
		return _currentLanguage;
	}
	#endregion

	#region Loading
	private static void EnsureLoaded()
	{
		if (settings == null || _currentTexts == null)
		{
			SwitchLanguage(_currentLanguage);
		}
	}

	private static bool TryGet(Dictionary<string, Dictionary<string, string>> texts, string sheet, string key, out string text)
	{
		Dictionary<string, string> sheetTexts;
		text = null;
		return texts != null && sheet != null && texts.TryGetValue(sheet, out sheetTexts) && sheetTexts.TryGetValue(key, out text);
	}

	/// <summary>
	/// Reads Resources "Languages/&lt;CODE&gt;": a JSON object of sheets, each an object of key/text
	/// pairs. A missing or unreadable file gives no texts.
	/// </summary>
	private static Dictionary<string, Dictionary<string, string>> LoadLanguage(LanguageCode language)
	{
		Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();
		TextAsset asset = Resources.Load<TextAsset>(settings.resourcesFolder + "/" + language);
		if (asset == null || string.IsNullOrEmpty(asset.text))
		{
			return texts;
		}
		try
		{
			using (JsonDocument document = JsonDocument.Parse(asset.text))
			{
				foreach (JsonProperty sheet in document.RootElement.EnumerateObject())
				{
					if (sheet.Value.ValueKind != JsonValueKind.Object)
					{
						continue;
					}
					Dictionary<string, string> sheetTexts = new Dictionary<string, string>();
					foreach (JsonProperty entry in sheet.Value.EnumerateObject())
					{
						if (entry.Value.ValueKind == JsonValueKind.String)
						{
							sheetTexts[entry.Name] = entry.Value.GetString();
						}
					}
					texts[sheet.Name] = sheetTexts;
				}
			}
		}
		catch (JsonException ex)
		{
			Debug.LogError("Language: could not read the texts of " + language + ": " + ex.Message);
		}
		return texts;
	}
	#endregion
}
