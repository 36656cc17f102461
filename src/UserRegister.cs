/*
 * Registers a new account. Begin fills the time zone list, picks a default zone, and binds the
 * form fields to one User instance. The submit button runs clientSideFormValidation, which
 * validates the fields and posts them to a registration route built from the organization value.
 * onRegister shows the link-sent notice and returns to login on success, or turns the server's
 * per-field rule failures into one alert.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using iGUI;

public class UserRegister : ScratchBehaviour
{
	// user interface
	public iGUITextfield txtName;
	public iGUITextfield txtEmail;
	public iGUITextfield txtUsername;
	public iGUITextfield txtPhone;
	public iGUITextfield txtPassword;
	public iGUITextfield txtVerifyPassword;
	public iGUITextfield txtOrganizationID;
	public iGUIDropDownList ddlTimezone;
	
	public iGUILabel lblSubmit;
	
	public iGUIButton btnSubmit;
	
	// fields
	private Dictionary<string, string> timeZones = new Dictionary<string, string>();
	/// <summary>
	/// The User that the bound fields and the time zone list write into; the password fields are
	/// bound to separate throwaway objects.
	/// </summary>
	private User user = new User();
	
	// constructor
	public UserRegister() : base() { }
	
	public override void Begin(object args)
	{
		// Back button only; submitting is done by the panel's own button.
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.None);
		// populate time zone into dropdown
		timeZones = DropDownTimezone.initialize(ddlTimezone);
		
		// assign default timezone to central time zone.
		user.time_zone = timeZones.First(x => x.Value == "America/Chicago").Key;
		
		// set page title
		title = "SignUp.PageName";
		
		// do label localizations
		lblSubmit.label.text = Language.getString("_Global.Submit");
		
		// bind UI form fields
		txtName.bind(user, "full_name", Language.getString("_Global.FullName"));
		// Email and phone fields pass a touch keyboard type to match the kind of input.
		txtEmail.bind(user, "email", Language.getString("_Global.Email"), TouchScreenKeyboardType.EmailAddress);
		txtUsername.bind(user, "username", Language.getString("_Global.Username"));
		txtPhone.bind(user, "phone_number", Language.getString("_Global.Phone"), TouchScreenKeyboardType.PhonePad);
		txtPassword.bind(new User(), "username", Language.getString("_Global.Password"));
		txtVerifyPassword.bind(new User(), "username", Language.getString("_Global.Password"));
		txtOrganizationID.bind(user, "company", "Organization ID");
		ddlTimezone.bind(user, "time_zone");
		
		// event callbacks
		btnSubmit.clickCallback += clientSideFormValidation;
	}
	
	private void onRegister(Response response)
	{
		// On success the panel tells the user a link was sent and loads the login panel.
		if (response.responseType == "success") {
			Debug.Log("Registration successful");
			LoadingIndicator.hide();
			Alert.show(root, Language.getString("SignUp.LinkSent"), "OK", null, null, null);
			Root.loadContentPanel("user/login");
			return;
		}
		
		// build error message
		string errorMessage = string.Empty;
		foreach (KeyValuePair<string, object> statusObject in response.data)
		{
			// Only dictionary values are treated as lists of failed rules; other entries in the
			// response data are skipped.
			if (statusObject.Value.GetType() != typeof(Dictionary<string, object>)) continue;
			
			Dictionary<string, string> validationResults = statusObject.Value.toEntity<Dictionary<string, string>>();
			foreach (KeyValuePair<string, string> validationResult in validationResults)
			{
				// Any rule failure on the company field is shown as a fixed organization message.
				// The other failures are looked up by rule and field. No de-duplication is done
				// here, and each message is followed by a blank line.
				errorMessage += (statusObject.Key == "company" ? "Invalid organization." : Validation.getMessageForRule(validationResult.Key, statusObject.Key)) + "\n \n";
			}
		}
		
		LoadingIndicator.hide();
		Debug.Log(errorMessage);
		Alert.show(root, errorMessage, "OK", null, null, null);
	}
	
	private void clientSideFormValidation(iGUIElement caller)
	{
		ValidatedForm validatedForm = new ValidatedForm();
		
		// The organization field is set before it is read, so the company rule and the route below
		// always use this value.
		txtOrganizationID.setValue("default");
		
		// The time zone is checked by its dropdown value, found by looking up the key the dropdown
		// wrote into user; First throws if that key is not in the map.
		validatedForm.add("full_name", txtName.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty
			}, txtName)
			.add("email", txtEmail.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty,
				ValidatedForm.ValidationType.InvalidEmailStructure
			}, txtEmail)
			.add("username", txtUsername.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty
			}, txtUsername)
			.add("phone_number", txtPhone.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty,
				ValidatedForm.ValidationType.InsufficientDigits
			}, txtPhone)
			.add("password", txtPassword.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty,
				ValidatedForm.ValidationType.InsufficientCharacterCount
			}, txtPassword)			
			.add("passwordVerify", txtVerifyPassword.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty
			}, txtVerifyPassword)
			.add("company", txtOrganizationID.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty
			}, txtOrganizationID)
			.add("time_zone", timeZones.First(x => x.Key == user.time_zone).Value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty
			}, ddlTimezone);
		
		if (validatedForm.isValid()) {
			LoadingIndicator.show(string.Empty);
			// The organization value is appended into the route path before the closing slash.
			StartCoroutine(Router.genericRoute("user/register/1" + txtOrganizationID.value + "/", validatedForm.form, onRegister));
			return;
		}
		
		// report errors
		string validationErrors = string.Empty;
		int errorCount = validatedForm.errors.Count;
		string messageAppendix = string.Empty;
		
		// Messages are joined with blank lines, and a message already in the string, even as a
		// substring, is skipped.
		if (errorCount > 0) messageAppendix = "\n\n";
		
		foreach (var errorItem in validatedForm.errors) {
			foreach (string validationRule in errorItem.validationErrors) {
				Debug.Log(errorItem.key + ": " + validationRule);
				// check if message exists already to prevent duplicate errors.
				if (validationErrors.Contains(validationRule)) {
					Debug.Log("Following message already exists in string: " + validationRule);
					continue;
				}
				validationErrors = validationErrors + validationRule + messageAppendix;
			}
		}
		Alert.show(root, validationErrors, "OK", null, null, null);
		
		// Fields with errors are marked red, including the time zone dropdown, which is registered
		// as that entry's field object.
		foreach (var errorItem in validatedForm.errors) {
			if (errorItem.fieldObject == null) continue;
			// set the color of the field with missing information
			errorItem.fieldObject.setLabelColor(Color.red);
		}
	}
}
