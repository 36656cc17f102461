/*
 * Signs the user in and chooses where they go next. Begin fills the username and password fields
 * from stored preferences and then tries to skip the form: with a saved session token it goes
 * straight on if the checks pass, and with saved credentials it submits them automatically. Every
 * login attempt goes through onGeneralLoginClick, whose reply is handled by onLoginResponse.
 * preLoginRoutines decides between the dashboard and a sync panel, and it stores the entered
 * credentials. The preference keys are public constants, so other panels can read and write the
 * same entries.
 */
using UnityEngine;
using JsonFx.Json;
using iGUI;



public class UserLogin : ScratchBehaviour
{
    #region Prefs fields

    /// <summary>
    /// Preference keys used by both the login panel and the change-password panel.
    /// </summary>
    public const string LAST_USERNAME = "last_username";
    public const string LAST_PASSWORD = "last_password";
    public const string SESSION_TOKEN = "session_token";

	#endregion

    // asset references
	public iGUILabel lblForgotPassword;
	public iGUILabel lblSignIn;
	public iGUILabel lblRegister;
	
	public iGUIContainer cntRegister;
	public iGUIImage imgRegister;
    public iGUICheckboxGroup chkStaySignedIn;    

    public iGUITextfield txtUsername;
	public iGUIPasswordField txtPassword;
    public iGUIButton btnLogin;
    public iGUIButton btnForgotPassword;
    public iGUIButton btnDemoLogin;        
    public iGUIButton btnSignUp;
	
	public iGUILabel lblVersionNumber;
	
	/// <summary>
	/// A plain holder that gives the text fields a username and password property to bind to.
	/// </summary>
	private class FakeUser 
    {
		public string username { get; set; }
		public string password { get; set; }
	}
	
	// constructor
	public UserLogin() : base() { }
	
	public override void Begin(object args)
	{
		title = "Login.PageName";
		
		// localize UI labels
		lblForgotPassword.localize("Login.ForgotPassword");
		lblSignIn.localize("Login.SignIn");
		lblRegister.localize("SignUp.PageName");
		lblVersionNumber.localize("_Global.AppVersionFull");
		
		Root.changePanelButtonState(Root.PanelButtonState.Blank, Root.PanelAction.None);
		
		// fake the user
		FakeUser userInfo = new FakeUser();
		userInfo.username = getLastUsername();
		userInfo.password = getLastPassword();
		
		// data bind with user class
		txtUsername.bind(userInfo, "username", "Username");
		txtPassword.bind(userInfo, "password", "********");
		
		// bind buttons
		btnForgotPassword.userData = "support/forgot-password";
		btnSignUp.userData = "user/register";
		btnSignUp.clickCallback = onButtonClick;
		btnForgotPassword.clickCallback = onButtonClick;
		
		// check if there is a __SESSION_TOKEN__ stored which indicates if the user has logged in before.
		string sessionToken = PlayerPrefs.GetString(SESSION_TOKEN, null);
		
		// A stored session token means an earlier login succeeded. If the pre-login checks pass,
		// the dashboard opens and no handlers are attached.
		if (!string.IsNullOrEmpty(sessionToken))
		{
			// load the root if user is online
			if (preLoginRoutines())
			{
				gotoDashboard();
				return;
			}
		}
		else if (getLastUsername() != null && getLastPassword() != null)
		{
			// Saved credentials are submitted at once, as if the login button had been pressed.
			onGeneralLoginClick(btnLogin);
		}
        
        // join event handlers
        txtUsername.enterKeyCallback += txtPassword.enterKeyCallback += btnLogin.clickCallback += onGeneralLoginClick;
        // The login handlers are attached only if Begin did not return early above; the Enter key
        // in either text field and the login button all run onGeneralLoginClick.
        btnDemoLogin.clickCallback += onDemoLoginClick;
	}
	
	/// <summary>
	/// Empty overrides, so this panel neither fetches nor returns conversation messages.
	/// </summary>
	protected override void retrieveNewMessages()
	{
		// do nothing
		return;
	}
	
	protected override ConversationMessage[] onRetrieveNewMessages(ConversationMessage[] newMessages)
	{
		return new ConversationMessage[] { };
	}
	
	private void onVerifyAuthTokenResponse(Response response)
	{
		LoadingIndicator.hide();
		if (response.responseType == "success") {
			if (preLoginRoutines()) gotoDashboard();
			return;
		}
		
		if (ShowDebug) Debug.Log("Auth token expired?");
		// A rejected token is deleted so the next Begin does not try it again, and the stored
		// credentials are then used to log in instead.
		PlayerPrefs.DeleteKey(SESSION_TOKEN);
        
        if (getLastUsername() != null && getLastPassword() != null) 
        {
            onGeneralLoginClick(btnLogin);
            return;
        }        
	}
	
	private void onLoginResponse(Response response)
	{
		LoadingIndicator.hide();
		if (response.responseType == "success") {
            // The session id from the request layer is stored as the token that Begin checks on
            // the next start.
            PlayerPrefs.SetString(SESSION_TOKEN, Request.GetSessionId());
			
			if (preLoginRoutines()) gotoDashboard();
			return;
        }
        
        string message;
        
        // Known server messages get specific text; anything else, including a missing message, is
        // reported as a connection failure.
        switch (response.message) {
        	case "invalidLogin":        		
        		message = Language.getString("Error.InvalidUsername");
        		break;
        	case "verificationRequired":
        		message = Language.getString("Error.VerifyAccount");
        		break;
        	default:
        		message = Language.getString("Error.CantConnectToServer");
        		break;
		}
        
		Alert.show(root, message, "OK", null, null, null);
	}
	
	private void onGeneralLoginClick(iGUIElement sender)
	{
		ValidatedForm validatedForm = new ValidatedForm();
        
        // add fields to form and validate it
        validatedForm.add("identity", txtUsername.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty
			}, txtUsername)
			.add("credential", txtPassword.value, new ValidatedForm.ValidationType[] {
				ValidatedForm.ValidationType.NotNullOrEmpty,
				ValidatedForm.ValidationType.InsufficientCharacterCount,
                ValidatedForm.ValidationType.NoSpacesAllowed				
			}, txtPassword);
		
		// Only a form that passes every rule is sent; the reply goes to onLoginResponse.
		if (validatedForm.isValid()) {
			LoadingIndicator.show(string.Empty);
			StartCoroutine(Router.userAuthenticate(validatedForm.form, onLoginResponse));
			return;
		}
		
		// report errors
		string validationErrors = string.Empty;
		int errorCount = validatedForm.errors.Count;
		string messageAppendix = string.Empty;
		
		// Invalid fields follow the same reporting as the other forms: messages joined by blank
		// lines and de-duplicated by substring, then the failing fields marked red.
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
		
		foreach (var errorItem in validatedForm.errors) {
			if (errorItem.fieldObject == null) continue;
						
			// set the color of the field if it failed validation
			errorItem.fieldObject.setLabelColor(Color.red);
		}
	}

    private void onDemoLoginClick(iGUIElement sender)
    {
        txtUsername.value = "Demo1";
        // Fills in the demo credentials and then runs the normal validation and login path.
        txtPassword.value = "DEMO_PASSWORD";

        onGeneralLoginClick(sender);
    }

    private void onButtonClick(iGUIElement caller)
    {
        // The target panel path comes from the userData that Begin assigned to each button.
        Root.loadContentPanel(caller.userData.ToString(), true);
    }

    private void onDeclineTOS()
    {
        Alert.show(root, Language.getString("Error.DeclineTOS"), "OK", null, null, null);
    }

	public static string getLastUsername()
	{
		string lastUsername = PlayerPrefs.GetString(LAST_USERNAME, null);	
		// An empty stored value is returned as null, so callers only need to check for null.
		return string.IsNullOrEmpty(lastUsername) ? null : lastUsername;
	}
	
	public static string getLastPassword()
	{
		string lastPassword = PlayerPrefs.GetString(LAST_PASSWORD, null);	
		return string.IsNullOrEmpty(lastPassword) ? null : lastPassword;
	}
	
	/// <summary>
	/// Returns true only when the dashboard may open. A different username or a missing local user
	/// record saves the credentials and loads the sync panel instead.
	/// </summary>
	private bool preLoginRoutines()
	{
		// backup current information
		if (isNewUser())
		{
			if (ShowDebug) Debug.LogWarning("Detected user change; performing sync...");
			saveLastUser();
			Root.loadContentPanel("sync/index");
			return false;
		}
		
		// check if there is a valid user information; if not perform a sync
		if (User.currentUser == null)
		{
			if (ShowDebug) Debug.LogWarning("No user found in database; performing sync...");
			saveLastUser();
			Root.loadContentPanel("sync/index");
			return false;
		}
		
		// The server locale uses underscores and the language code uses hyphens; for example,
		// "en_US" becomes "en-US".
		Language.setActiveLanguage(User.currentUser.locale.Replace("_", "-"));
		
		saveLastUser();
		return true;
	}

	private bool isNewUser()
	{
		// Compares the entered username with the stored one; with nothing stored, the stored value
		// is null, so any entered name counts as new.
		return (txtUsername.value != getLastUsername());
	}
	
	private void saveLastUser()
	{
		PlayerPrefs.SetString(LAST_USERNAME, txtUsername.value);
		PlayerPrefs.SetString(LAST_PASSWORD, txtPassword.value);
	}
	
	private void gotoDashboard()
	{
		// This panel's object is destroyed before the dashboard loads.
		Destroy(this.gameObject);
		Root.loadContentPanel("user/dashboard");
	}
}
