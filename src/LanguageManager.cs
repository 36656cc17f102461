using UnityEngine;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Event notification for language change
/// </summary>
public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguage);

/// <summary>
/// Loads the string table Resources/Localization/<culture> (one "key=value" a line, "\n" for a
/// line break) and answers lookups; a missing key gives null.
/// </summary>
public partial class LanguageManager : MonoBehaviour
{
	private static LanguageManager instance;
	private static readonly string[] cultures = { "en-US", "es" };

	private string defaultLanguage = "en-US";
	private Dictionary<string, string> strings;

	public static LanguageManager Instance
	{
		get
		{
			if (instance == null)
				instance = new GameObject("LanguageManager").AddComponent<LanguageManager>();
			return instance;
		}
	}

	public List<CultureInfo> AvailableLanguagesCultureInfo
	{
		get
		{
			List<CultureInfo> list = new List<CultureInfo>();
			foreach (string culture in cultures)
				list.Add(new CultureInfo(culture));
			return list;
		}
	}

	public void SetDefaultLanguage(string culture)
	{
		defaultLanguage = culture;
		if (strings == null)
			ChangeLanguage(culture);
	}

	/// <summary>
	/// Switches to the table of that culture; an unknown culture keeps the current one.
	/// </summary>
	public void ChangeLanguage(string culture)
	{
		TextAsset asset = culture == null ? null : (TextAsset)Resources.Load("Localization/" + culture, typeof(TextAsset));
		if (asset == null) {
			Debug.LogWarning("No language file for " + culture);
			return;
		}
		Dictionary<string, string> table = new Dictionary<string, string>();
		foreach (string line in asset.text.Split('\n')) {
			int eq = line.IndexOf('=');
			if (eq > 0)
				table[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).TrimEnd('\r').Replace("\\n", "\n");
		}
		strings = table;
	}

	public string GetTextValue(string key)
	{
		if (strings == null)
			ChangeLanguage(defaultLanguage);
		string value;
		return (key != null && strings != null && strings.TryGetValue(key, out value)) ? value : null;
	}

	public string GetSystemLanguage()
	{
		string name = CultureInfo.CurrentUICulture.Name;
		return name.Length > 0 ? name : defaultLanguage;
	}
}
