using UnityEngine;
using System.Security.Cryptography;

/// <summary>
/// Event notification for language change
/// </summary>
public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguage);
