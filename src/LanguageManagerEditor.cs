#if UNITY_EDITOR
using UnityEngine;
using System.Security.Cryptography;
using UnityEditor;

[InitializeOnLoad]
public partial class LanguageManager
{
	/// <summary>
	/// This function actually do the real change Language
	/// in a global way.
	/// </summary>
	/// <param name="isoLanguage">
	/// The new language in iso format (en-US, es-ES, fr-FR)
	/// </param>
	internal void ChangeLanguageEditor(string isoLanguage)
	{
		if (IsAvailableLanguage(isoLanguage))
		{
			CurrentLanguage = isoLanguage;
			LocalizationList.Instance.CurrentLanguage = CurrentLanguage;

			if (current != null)
			{
				loadSubLists();
			}
		}
	}
}
#endif // #if UNITY_EDITOR
