/*
 * Edits the current user's name, phone, website, time zone and language, and posts them to the
 * server. timeZones and locales map the text shown in each drop-down to the value stored on the
 * user. Begin turns the stored values into shown text so the drop-downs can bind to them, and
 * onUpdate turns them back after a successful save. A language change asks for confirmation and,
 * if accepted, saves the locale and switches the language file at once. onSubmit validates every
 * field before sending, and onUpdate either goes back or lists the server's errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

public class SettingsChangePersonalInformation : ScratchBehaviour
{
	public iGUITextfield txtFullName;
	public iGUITextfield txtPhone;
	public iGUITextfield txtWebsiteURL;

	public iGUIDropDownList ddlTimezone;
	public iGUIDropDownList ddlLanguage;

	Dictionary<string, string> timeZones = new Dictionary<string, string> ();
	Dictionary<string, string> locales = new Dictionary<string, string> ();
	User user;
	
	public override void Begin (object args)
	{
		requiresBackConfirmation = true;
		
		Root.changePanelButtonState (Root.PanelButtonState.Back, Root.PanelAction.Done);	

		user = User.currentUser;

		title = "PersonalInfo.PageName";

		timeZones = DropDownTimezone.initialize (ddlTimezone);
		locales = DropDownLanguage.initialize (ddlLanguage);
		
		// First throws if no entry matches, so both dictionaries must contain the user's current
		// time zone and locale values.
		user.time_zone = timeZones.First (x => x.Value == user.time_zone).Key;
		user.locale = locales.First (x => x.Value == user.locale).Key;

		txtFullName.bind (user, "full_name", "Full Name", TouchScreenKeyboardType.Default);
		txtPhone.bind (user, "phone_number", "Phone Number", TouchScreenKeyboardType.PhonePad);
		txtWebsiteURL.bind (user, "website_url", "Website URL", TouchScreenKeyboardType.Default);

		ddlTimezone.bind (user, "time_zone");
		ddlLanguage.bind (user, "locale");

		ddlLanguage.valueChangeCallback = languageChangeWarning;
	}

	void languageChangeWarning (iGUIElement e)
	{
		Alert.show (root, Language.getString ("Warning.LanguageChange"), Language.getString ("_Global.Ok"), Language.getString ("_Global.Cancel"), OnConfirmLangChangeAction, () => 
		          {
			// Cancel rebinds the drop-down to user.locale, putting back the language shown before
			// the change.
			ddlLanguage.bind (user, "locale");
		});
	}

	void OnConfirmLangChangeAction ()
	{
		// Stores the chosen language's stored value; only "español" selects the Spanish file, and
		// any other text selects en-US.
		user.locale = ddlLanguage.options [ddlLanguage.selectedIndex].text;
		User stored = User.currentUser;
		// The shown text is mapped back to its stored value before the locale is saved.
		stored.locale = locales [user.locale];
		stored.update ();

		string languageFile = string.Empty;

		switch (user.locale) {
		case "español":
			languageFile = "es";
			break;

		default:
			languageFile = "en-US";
			break;
		}

		if (ShowDebug) Debug.Log ("Language file should be: " + languageFile);
		// The file name is kept under active_language in player preferences as well as applied
		// now.
		PlayerPrefs.SetString ("active_language", languageFile);
		LanguageManager.Instance.ChangeLanguage (languageFile);

		root.refresh ();
	}
	
	public override void onDoneButtonClicked ()
	{
		onSubmit (root);
	}
	
	public void onSubmit (iGUIElement e)
	{
		// Only the first two space-separated words are used: "Ana Maria Lopez" gives first name
		// Ana and last name Maria, and a single word leaves last_name as it was.
		var personalInfo = txtFullName.value.Trim ().Split (' ');

		user.first_name = personalInfo [0];
		
		if (personalInfo.Length > 1)
			user.last_name = personalInfo [1];
		
		var form = new ValidatedForm ();
		
		form.add ("full_name", txtFullName.value.Trim (), new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtFullName);
		form.add ("first_name", user.first_name, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtFullName);
		form.add ("last_name", user.last_name, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtFullName);

		form.add ("phone_number", txtPhone.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtPhone);
		form.add ("website_url", txtWebsiteURL.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtWebsiteURL);
		
		// Drop-down text is converted through the dictionaries, so the form sends the mapped
		// values rather than the shown text.
		form.add ("time_zone", timeZones [ddlTimezone.options [ddlTimezone.selectedIndex].text], new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, ddlTimezone);
		form.add ("locale", locales [ddlLanguage.options [ddlLanguage.selectedIndex].text], new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, ddlLanguage);

		// Every field must be non-empty; on failure ValidatedForm shows the errors and nothing is
		// sent.
		if (!form.isValid ()) {
			ValidatedForm.showFormErrors (form);
			return;
		}
		
		LoadingIndicator.show (string.Empty);
		
		StartCoroutine (Router.genericRoute ("settings/change-personal-information/", form.form, onUpdate));
	}

	void onUpdate (Response response)
	{
		if (response.responseType == "success") {
			// After success the user's shown-text fields are turned back into stored values before
			// the local save.
			user.time_zone = timeZones.First<KeyValuePair<string, string>> (x => x.Key == user.time_zone).Value;
			user.locale = locales.First<KeyValuePair<string, string>> (x => x.Key == user.locale).Value;
			
			user.update ();

			LoadingIndicator.hide ();
			
			Root.goBack (true);

			Alert.show (root, Language.getString ("_Global.UpdateSuccessful"), "OK");

		} else {
			LoadingIndicator.hide ();
			string genericError = string.Empty;

			// Only entries whose value is a dictionary are read; each key in it is a rule name and
			// becomes a line like "phone_number: message".
			foreach (var kvp1 in response.data) {
				
				if (kvp1.Value.GetType () != typeof(Dictionary<string, object>))
					continue;
				
				var dict = kvp1.Value.toEntity<Dictionary<string, string>> ();
				
				foreach (var kvp2 in dict)
					genericError += kvp1.Key + ": " + Validation.getMessageForRule (kvp2.Key, kvp1.Key) + "\n";
			}

			Alert.show (root, genericError, "OK");
		}
	}
}
