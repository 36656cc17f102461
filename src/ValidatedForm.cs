/*
 * Each field is checked against its rules as it is added. A failure is recorded against its field,
 * but the value still goes into the WWWForm, so every key ends up in the form. A caller chains add
 * calls, then checks isValid and either passes the form to showFormErrors or sends form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using iGUI;

/// <summary>
/// Checks form fields as they are added and collects them into a WWWForm under their keys. A
/// value still showing its field's bind placeholder counts as empty.
/// </summary>
public class ValidatedForm
{
	public enum ValidationType { NotNullOrEmpty, InvalidEmailStructure, InsufficientCharacterCount, InsufficientDigits, MatchesCompareString, NoSpacesAllowed }

	public class ValidatedItem
	{
		public string key;
		public List<string> validationErrors = new List<string>();
		public iGUIElement fieldObject;
	}

	private const int MIN_PASSWORD_LENGTH = 6;
	private const int MIN_PHONE_DIGITS = 9;

	public WWWForm form = new WWWForm();
	public List<ValidatedItem> errors = new List<ValidatedItem>();

	public ValidatedForm add(string key, string value, ValidationType rule, iGUIElement field)
	{
		return add(key, value, new ValidationType[] { rule }, field);
	}

	/// <summary>
	/// Empty values fail only NotNullOrEmpty; extraCheck returns an error text or null and runs
	/// only when the rules passed.
	/// </summary>
	public ValidatedForm add(string key, string value, ValidationType[] rules, iGUIElement field, string compareTo = null, Func<string> extraCheck = null)
	{
		iGUIExtensions.iGUIUserData userData = field == null ? null : field.userData as iGUIExtensions.iGUIUserData;
		if (value == null || (userData != null && userData.placeHolder != null && value == userData.placeHolder))
			value = string.Empty;

		ValidatedItem item = new ValidatedItem { key = key, fieldObject = field };
		// A value of only spaces counts as empty, yet the value is added to the form untrimmed.
		bool empty = value.Trim().Length == 0;
		foreach (ValidationType rule in rules) {
			if (rule == ValidationType.NotNullOrEmpty) {
				if (empty) item.validationErrors.Add(Validation.getMessageForRule("isEmpty", key));
			} else if (empty) {
				// Apart from NotNullOrEmpty, every rule passes on an empty value, so an optional
				// field only has to be valid when it is filled.
				continue;
			} else if (rule == ValidationType.InvalidEmailStructure) {
				if (!Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s.]+$"))
					item.validationErrors.Add(Validation.getMessageForRule("emailAddressInvalidFormat", key));
			} else if (rule == ValidationType.InsufficientCharacterCount) {
				if (value.Length < MIN_PASSWORD_LENGTH) item.validationErrors.Add(Validation.getMessageForRule("stringLengthTooShort", key));
			} else if (rule == ValidationType.InsufficientDigits) {
				// Digits are counted wherever they appear, so "(555) 010-0123" has ten digits and
				// passes.
				if (value.Count(char.IsDigit) < MIN_PHONE_DIGITS) item.validationErrors.Add("A phone number needs at least " + MIN_PHONE_DIGITS + " digits.");
			} else if (rule == ValidationType.MatchesCompareString) {
				// compareTo defaults to null, so with no compare string every filled value fails
				// this rule.
				if (value != compareTo) item.validationErrors.Add(Validation.getMessageForRule("notSame", key));
			} else if (rule == ValidationType.NoSpacesAllowed) {
				if (value.Contains(" ")) item.validationErrors.Add(Language.getString("Error.SpacesNotAllowed"));
			}
		}
		if (item.validationErrors.Count == 0 && extraCheck != null) {
			string error = extraCheck();
			if (error != null) item.validationErrors.Add(error);
		}
		if (item.validationErrors.Count > 0)
			errors.Add(item);
		// Failing values are added as well, so form must not be sent unless isValid returns true.
		form.AddField(key, value);
		return this;
	}

	public bool isValid()
	{
		return errors.Count == 0;
	}

	/// <summary>
	/// One alert with each distinct message, and the failed fields marked red.
	/// </summary>
	public static void showFormErrors(ValidatedForm form)
	{
		string message = string.Empty;
		foreach (ValidatedItem item in form.errors)
			foreach (string error in item.validationErrors)
				if (!message.Contains(error))
					message += error + "\n\n";
		Alert.show(Root.instance.root, message, "OK");
		foreach (ValidatedItem item in form.errors)
			if (item.fieldObject != null)
				item.fieldObject.setLabelColor(Color.red);
	}
}
