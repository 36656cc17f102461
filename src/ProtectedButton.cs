/*
 * Guards an action behind unlock and confirm steps. Unlock makes the submit container active, and
 * submit shows a confirmation alert. The choice reaches onProtectedButtonClick subscribers as true
 * or false.
 */
using System;
using UnityEngine;
using iGUI;
using JsonFx.Json;

public class ProtectedButton : MonoBehaviour {

	public iGUIContainer cntSubmit;

	public iGUILabel lblUnlock, lblSubmit;

	public iGUIButton btnUnlock, btnSubmit;

	public string actionButtonLocalizedText = string.Empty;

	public void Start () {
		string unlockLocalizedString = Language.getString("_Global.Unlock");
		unlockLocalizedString = unlockLocalizedString.ToUpper();
		lblUnlock.label.text = unlockLocalizedString;
		lblSubmit.localize(actionButtonLocalizedText);
		lblSubmit.label.text = lblSubmit.label.text.ToUpper();

		btnUnlock.clickCallback += delegate(iGUIElement e) {
			// Unlock only clears passive; nothing in this class sets it back.
			if (cntSubmit.passive) {
				cntSubmit.passive = false;
			}
		};

		btnSubmit.clickCallback += protectedButtonClick;

	}

	protected void protectedButtonClick (iGUIElement e) {
		Alert.show (Root.instance.root, Language.getString("_Global.AreYouSureDelete"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), actionConfirmed, actionCancelled);
	}

	protected void actionConfirmed () {
		// On confirm, navigation goes back before subscribers hear true; with no subscribers, the
		// null check skips the call.
		Root.goBack (false);
		if (onProtectedButtonClick != null) onProtectedButtonClick(true);
	}

	protected void actionCancelled () {
		if (onProtectedButtonClick != null) onProtectedButtonClick(false);
	}

	public delegate void OnProtectedButtonClick (bool value);
	public event OnProtectedButtonClick onProtectedButtonClick;
}
