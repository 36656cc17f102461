/*
 * Fills a dropdown with the native names of the available cultures. It returns a map from each
 * native name to its culture name with underscores, for example en-US becomes en_US.
 */
using UnityEngine;
using System.Globalization;
using System.Collections.Generic;
using iGUI;

public class DropDownLanguage
{
	public iGUIDropDownList ddlLanguage;
	
	public Dictionary<string, string> strings = new Dictionary<string, string>();
	
	private LanguageManager lm;
	
	public static Dictionary<string, string> initialize(iGUIDropDownList list)
	{
		DropDownLanguage ddl = new DropDownLanguage();
		
		foreach (CultureInfo strCurrentLanguage in LanguageManager.Instance.AvailableLanguagesCultureInfo)
		{
			// A duplicate native name is mapped only once but is still added to the list.
			if (!ddl.strings.ContainsKey(strCurrentLanguage.NativeName))
			{
				ddl.strings.Add(strCurrentLanguage.NativeName, strCurrentLanguage.Name.Replace("-", "_"));
			}
			list.addOption(strCurrentLanguage.NativeName);
		}
		
		return ddl.strings;
	}
}
