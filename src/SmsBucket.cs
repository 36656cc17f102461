/*
 * Shows the current user's SMS balance and token count, each in red when zero or below and in
 * black otherwise. The next due date is not loaded and shows the localized unavailable text.
 */
using System;
using iGUI;
using UnityEngine;

public class SmsBucket : ScratchBehaviour
{
	public iGUIContainer cntBucket;
	public iGUILabel lblSmsBucket;
	public iGUILabel lblBucketAmount;
	public iGUIContainer cntTokens;
	public iGUILabel lblSmsToken;
	public iGUILabel lblTokenAmount;
	public iGUIContainer cntDueDate;
	public iGUILabel lblNextDue;
	public iGUILabel lblNextDueDate;
	public iGUILabel lblDescription;

	User user;

	public override void Begin (object args)
	{
		Root.changePanelButtonState (Root.PanelButtonState.Back, Root.PanelAction.None);	
		
		title = "Settings.SMSBucketTokens";

		user = User.currentUser;

		var sms_bucket = user.sms_bucket;
		var sms_token = user.sms_tokens;

		lblSmsBucket.localize ("Settings.SMSBucket");
		// Rounded to at most two decimals with halves away from zero, but not padded: 4.5 shows as
		// "$4.5".
		lblBucketAmount.label.text = "$" + Math.Round (sms_bucket, 2, MidpointRounding.AwayFromZero).ToString ();
		lblBucketAmount.style.normal.textColor = sms_bucket > 0 ? Color.black : Color.red;

		lblSmsToken.localize ("Settings.SMSTokens");
		lblTokenAmount.label.text = sms_token.ToString ();
		lblTokenAmount.style.normal.textColor = sms_token > 0 ? Color.black : Color.red;

		cntDueDate.passive = true;
		lblNextDue.localize ("Settings.NextDue");
		lblNextDueDate.label.text = Language.getString ("Error.Unavailable");
	}
}
