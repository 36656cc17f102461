/*
 * Forwards text lookup, language switching and system-language queries to the LanguageManager
 * singleton.
 */
using UnityEngine;

/// <summary>
/// Languages.
/// </summary>
public class Language : MonoBehaviour
{
	
	public static string getString(string @string)
	{
		// A missing key returns the key unchanged, so untranslated text shows its key instead of
		// nothing.
		return LanguageManager.Instance.GetTextValue(@string) ?? @string;
	}
	
	public static void setActiveLanguage( string languageName )
    {
		LanguageManager.Instance.ChangeLanguage( languageName );
	}

	public static string GetSystemLanguage()
	{
		return LanguageManager.Instance.GetSystemLanguage();

	}


	
}
