/*
 * Builds the settings menu: it localizes each label, gives most buttons a content-panel route in
 * userData and opens that route through onButtonClick. The legal button opens the legal page in
 * the external browser. The debug button attaches SendDatabaseForDebug to start an email with the
 * database. Sign-out clears the saved login and returns to the login panel.
 */
using iGUI;
using UnityEngine;

public class SettingsIndex : ScratchBehaviour
{
	public iGUILabel lblEmail;
	public iGUILabel lblPassword;
	public iGUILabel lblPersonalInfo;
	public iGUILabel lblFullDataSync;
	public iGUILabel lblSubmitDebugData;
	public iGUILabel lblVersion;
	public iGUILabel lblLegal;
	public iGUILabel lblSMSBucketTokens;
	public iGUILabel lblSignOut;

	public iGUIButton btnEmail;
	public iGUIButton btnPassword;
	public iGUIButton btnPersonalInfo;
	public iGUIButton btnFullDataSync;
	public iGUIButton btnSubmitDebugData;
	public iGUIButton btnLegal;
	public iGUIButton btnSMSBucketTokens;
	public iGUIButton btnSignOut;

	public override void Begin (object args)
	{
		User user = User.currentUser;

		Root.changePanelButtonState (Root.PanelButtonState.Back, Root.PanelAction.None);	
		
		title = "Settings.PageName";

		lblEmail.localize ("Settings.ChangeEmail");
		lblPassword.localize ("Settings.ChangePassword");
		lblPersonalInfo.localize ("Settings.ChangePersonalInformation");
		lblFullDataSync.localize ("Settings.PerformFullDataSync");
		lblSubmitDebugData.localize ("Settings.SubmitDebugData");
		lblVersion.localize ("_Global.AppVersionFull");
		lblLegal.localize ("Legal.LegalAndPrivacy");
		lblSMSBucketTokens.localize ("Settings.SMSBucketTokens");
		lblSignOut.localize ("_Global.SignOut");
		
		btnEmail.userData = "user/change-email";
		btnPassword.userData = "user/change-password";
		btnPersonalInfo.userData = "settings/change-personal-information";
		btnFullDataSync.userData = "sync/index";
		btnSMSBucketTokens.userData = "settings/sms-bucket";

		btnEmail.clickCallback = onButtonClick;
		btnPassword.clickCallback = onButtonClick;
		btnPersonalInfo.clickCallback = onButtonClick;
		btnFullDataSync.clickCallback = onButtonClick;
		btnSubmitDebugData.clickCallback = emailDebugData;
		btnSMSBucketTokens.clickCallback = onButtonClick;

		// Uses += so this handler is added to any callback already set instead of replacing it.
		btnLegal.clickCallback += delegate(iGUIElement element) {
			Application.OpenURL ("http://app.example/settings/legal");
		};
		
		btnSignOut.clickCallback = delegate(iGUIElement e) {
			// Clears navigation, the saved password, the session token and dashboard state, then
			// starts the logout request and loads the login panel without waiting for it to
			// finish.
			Root.clearNavStack ();
			PlayerPrefs.DeleteKey ("last_password");
			PlayerPrefs.DeleteKey ("session_token");
			DashBoard.reset ();
			StartCoroutine (Router.userLogout ());
			Root.loadContentPanel ("user/login", true);
		};
	}

	void onButtonClick (iGUIElement e)
	{
		// The route is the userData set in Begin; a button whose userData is null would throw
		// here.
		string route = e.userData.ToString ();
		Root.loadContentPanel (route, true);
	}

	void emailDebugData (iGUIElement e)
	{
		// Adding the component is what starts the mail, because its Start builds and shows the
		// composer; each click adds another component.
		gameObject.AddComponent<SendDatabaseForDebug> ();
	}
}
