/*
 * Lets the signed-in user change their password. Begin shows the current user's name and binds
 * three empty password fields, and the panel's Done button runs validateForm. A valid form is
 * posted to the change-password route, and onUpdate handles the reply. On success the new password
 * replaces the stored one used for automatic sign-in, and the panel goes back. Client-side and
 * server-side failures are both shown as one alert with duplicate messages removed.
 */
using UnityEngine;
using System.Collections.Generic;
using JsonFx.Json;
using iGUI;

public class UserChangePassword : ScratchBehaviour
{
	
	// asset references
	public iGUILabel lblChangePassword;
	public iGUILabel lblUsername;
	public iGUITextfield txtOldPassword;
	public iGUITextfield txtNewPassword;
	public iGUITextfield txtVerifyNewPassword;
	
	// fields
	private User user;
	
	// constructor
	public UserChangePassword() : base() { }
	
	public override void Begin(object args)
	{				
		// Shows a Back button and a Done action, so onDoneButtonClicked is how the form gets
		// submitted.
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);
		user = User.currentUser;
		
		// set page title
		title = "ChangePassword.PageName";
		lblChangePassword.label.text = Language.getString("ChangePassword.ChangePasswordFor");
		lblUsername.label.text = user.username;
		
		// data binding
		txtOldPassword.bind(new User(), "email", Language.getString("_Global.Old") + " " + Language.getString("_Global.Password"));
		txtNewPassword.bind(new User(), "email", Language.getString("_Global.New") + " " + Language.getString("_Global.Password"));
		txtVerifyNewPassword.bind(new User(), "email", Language.getString("_Global.Verify") + " " + Language.getString("_Global.New") + " " + Language.getString("_Global.Password"));
	}
			
	public override void onDoneButtonClicked()
	{
		// Done uses the same path as any other submit: validateForm either starts the request or
		// reports errors.
		validateForm(root);
	}
	
	private void onUpdate(Response response)
	{
		if (response.responseType == "success") {
			LoadingIndicator.hide();
			// The password saved for automatic sign-in is updated here, so UserLogin's
			// stored-credential login keeps working after the change.
			PlayerPrefs.SetString(UserLogin.LAST_PASSWORD, txtNewPassword.value);
			Root.goBack(true);
			Alert.show(root, Language.getString("_Global.Password") + " " + Language.getString("_Global.UpdateSuccessful"), "OK", null, null, null);
		} else {
			// hide progress
			LoadingIndicator.hide();
			
			// build error message
			string errorMessage = string.Empty;
			foreach (KeyValuePair<string, object> statusObject in response.data)
			{
				// A general_failure entry replaces everything else with a single old-password
				// message and stops the loop, even if field messages were already collected.
				if (statusObject.Key == "general_failure") { errorMessage = Language.getString("Error.OldPasswordInvalid"); break; }
				
				// Only per-field dictionaries of rule results are turned into messages; any other
				// kind of value in the response data is skipped.
				if (statusObject.Value.GetType() != typeof(Dictionary<string, object>)) continue;
				
				Dictionary<string, string> validationResults = statusObject.Value.toEntity<Dictionary<string, string>>();
				foreach (KeyValuePair<string, string> validationResult in validationResults)
				{
					// A message is added only if its text is not already somewhere in the string,
					// so two fields that fail with the same rule give one line.
					if (!errorMessage.Contains(Validation.getMessageForRule(validationResult.Key, statusObject.Key))) {
						errorMessage += Validation.getMessageForRule(validationResult.Key, statusObject.Key) + "\n";
					} else Debug.Log("Duplicate string detected, not appending to error list: \n" + Validation.getMessageForRule(validationResult.Key, statusObject.Key));
				}
			}
			Alert.show(root, errorMessage, "OK", null, null, null);
		}
	}
	
	private void validateForm(iGUIElement caller)
	{
		ValidatedForm validatedForm = new ValidatedForm();
		
		// Field keys become the posted form's keys, and the trailing value on the verify field is
		// what MatchesCompareString checks it against.
		validatedForm.add("credential", txtOldPassword.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty,
				ValidatedForm.ValidationType.InsufficientCharacterCount
			}, txtOldPassword)
			.add("newCredential", txtNewPassword.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty,
				ValidatedForm.ValidationType.InsufficientCharacterCount
			}, txtNewPassword)
			.add("newCredentialVerify", txtVerifyNewPassword.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty,
				ValidatedForm.ValidationType.InsufficientCharacterCount,
				ValidatedForm.ValidationType.MatchesCompareString
			}, txtVerifyNewPassword, txtNewPassword.value);
		
		if (validatedForm.isValid()) {
			LoadingIndicator.show(string.Empty);
			// The request runs as a coroutine, and onUpdate receives the server's reply.
			StartCoroutine(Router.genericRoute("user/change-password/", validatedForm.form, onUpdate));
			return;
		}
		
		// report errors
		string validationErrors = string.Empty;
		int errorCount = validatedForm.errors.Count;
		string messageAppendix = string.Empty;
		
		// Each message is followed by a blank line; for example, two distinct errors give
		// "A\n\nB\n\n".
		if (errorCount > 0) messageAppendix = "\n\n";
		
		foreach (var errorItem in validatedForm.errors) {
			foreach (string validationRule in errorItem.validationErrors) {
				Debug.Log(errorItem.key + ": " + validationRule);
				// check if message exists already to prevent duplicate errors.
				if (validationErrors.Contains(validationRule)) { 
					// The check is a substring test, so a message that is part of a longer message
					// already added is also skipped.
					Debug.Log("Following message already exists in string: " + validationRule);
					continue; 
				}
				validationErrors = validationErrors + validationRule + messageAppendix;
			}
		}
		Alert.show(root, validationErrors, "OK", null, null, null);
		
		// Every field with an error is marked red; errors with no field object attached are
		// skipped.
		foreach (var errorItem in validatedForm.errors) {
			if (errorItem.fieldObject == null) continue;

			errorItem.fieldObject.setLabelColor(Color.red);
		}
	}
	
}
