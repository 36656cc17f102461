/*
 * Shows sync progress while Router.syncIndex runs. Begin resets the bar and the key counter,
 * starts the sync with two callbacks, and clears the navigation stack. onSyncUpdate advances the
 * bar once per synced key. onSyncIndex then chooses between a failure path, which drops saved
 * credentials and returns to login, and the dashboard in the user's language.
 */
using System;
using iGUI;
using UnityEngine;

public class SyncIndex : ScratchBehaviour {
	public iGUIProgressBar progressBar;
	public iGUILabel lblSyncText;
	public iGUILabel lblSyncPageDescription;

	/// <summary>
	/// onSyncUpdate divides by this count. Each update adds 100 / count percent, so with a count of
	/// 4 every key adds 25 and four keys fill the bar.
	/// </summary>
	public static int syncKeysCount = 0;

	public override void Begin(object args) {
		progressBar.value = 0;
		syncKeysCount = 0;
		title = "_Global.Sync";
		lblSyncPageDescription.localize("Sync.PageDescription");
		Root.changePanelButtonState(Root.PanelButtonState.Blank, Root.PanelAction.None);
		StartCoroutine(Router.syncIndex(onSyncIndex, onSyncUpdate));
		Root.clearNavStack();
	}

	/// <summary>
	/// Overridden to do nothing, so the base class fetches no messages on this page.
	/// </summary>
	protected override void retrieveNewMessages() {
	}

	/// <summary>
	/// Always returns an empty array, so no incoming messages are handled.
	/// </summary>
	protected override ConversationMessage[] onRetrieveNewMessages(ConversationMessage[] newMessages) {
		return new ConversationMessage[0];
	}

	private void onSyncUpdate(string key) {
		progressBar.value += 1f / syncKeysCount * 100f;
		lblSyncText.label.text = key;
	}

	void onSyncIndex(string syncReport = null) {
		lblSyncText.label.text = "ALL DONE!";
		// No report and no current user means the sync failed without details, so a generic sync
		// error is shown.
		if (syncReport == null && User.currentUser == null) {
			clearAuthentication();
			Alert.show(root,
				Language.getString("Error.Sync"),
				Language.getString("_Global.Ok"),
				null,
				() => { Root.loadContentPanel("user/login", true); },
				null);
			return;
		}
		if (syncReport != null) {
			clearAuthentication();
			Alert.show(root,
				syncReport,
				Language.getString("_Global.Ok"),
				null,
				() => { Root.loadContentPanel("user/login", true); },
				null);
			return;
		}

		// A locale such as "en_US" becomes "en-US" before it is set as the active language.
		Language.setActiveLanguage(User.currentUser.locale.Replace("_", "-"));
		Root.loadContentPanel("user/dashboard", true);
	}

	/// <summary>
	/// Removes the stored password and session token, then starts a logout request.
	/// </summary>
	private void clearAuthentication() {
		PlayerPrefs.DeleteKey("last_password");
		PlayerPrefs.DeleteKey("session_token");
		StartCoroutine(Router.userLogout());
	}

}
