using System;
using System.Collections.Generic;
using UnityEngine;
using iGUI;

/// <summary>
/// One editable follow-up message in a campaign: day offset, send time, text and a live
/// characters-left count.
/// </summary>
public class CampaignDripTile : ListBoxPrefabTile
{
	public CampaignDrip drip;
	public Campaign campaign;

	public iGUINumericSpinner txtDripDays;
	public iGUITextarea txtDripMessage;
	public iGUILabel lblCharactersLeft;

	public iGUIDropDownList txtDripTimeHour, txtDripTimeMinute, txtDripTimeAMPM;

	public iGUILabel lblDripCounter;
	public iGUIButton btnRemove;

	public string dripTime = null;

	private int maxValue = 160;
	private bool showWarning = true;
	protected override void Begin (params object[] args)
	{

		drip = (CampaignDrip)entity;
		campaign = args [0] as Campaign;

		//We need to bind the time later because we need to split it into the particular drop-downs we have
		txtDripDays.numberField.bind (drip, "drip_days");
		txtDripMessage.bind (drip, "drip_message", "Message");
		if (CampaignEdit.operation == "edit") {
			if (drip.drip_time != null) {
				// Expects exactly three colon-separated parts, e.g. "9:30:PM" gives hour "9",
				// minute "30", ampm "PM".
				string[] splitTime = drip.drip_time.Split (":".ToCharArray ());
				DripTimeText dtt = new DripTimeText (splitTime);
				txtDripTimeHour.bind (dtt, "hour");
				txtDripTimeMinute.bind (dtt, "minute");
				txtDripTimeAMPM.bind (dtt, "ampm");
			}
		}

		txtDripTimeHour.valueChangeCallback += updateDripTime;
		txtDripTimeMinute.valueChangeCallback += updateDripTime;
		txtDripTimeAMPM.valueChangeCallback += updateDripTime;
		txtDripDays.numberField.valueChangeCallback += updateDripTime;
		txtDripMessage.valueChangeCallback += updateDripTime;
		// Firing this once writes the current drop-down values into drip_time; the flag is reset
		// after so this does not count as a user edit.
		txtDripTimeHour.triggerEvent ("ValueChange");
		isDripTouched = false;


		//toggle remove button
		//can't remove drip if it's part of a default campaign (stored, with no user; a new one has neither yet)
		if (campaign.user_id == null && campaign.id != null) {
			btnRemove.enabled = false;
		}
		btnRemove.clickCallback += delegate(iGUIElement a) {
			remove ();
		};

		updateDripCharactersLeft (txtDripMessage);
		txtDripMessage.valueChangeCallback += updateDripCharactersLeft;
		// drips is static and shared by every tile, so numbering follows the order in which tiles
		// begin.
		drips.Add (this);
		adjustLabels ();
	}

	void adjustLabels ()
	{
		for (int i = 0; i < drips.Count; i++) {
			// Labels count from 1, e.g. the third tile reads "...3".
			drips [i].lblDripCounter.label.text = Language.getString ("Campaigns.DripMessage") + (i + 1);
		}
	}

	void remove ()
	{
		Alert.show (Root.instance.root,
            Language.getString ("Campaigns.DeleteDripConfirmation"), null,
            "Cancel",
            delegate {
				// On confirm the drip leaves the tile list and the campaign's temporary drips; a
				// stored one is flagged for delete so the sync removes it.
				drips.Remove (this);
				campaign.tempCampaignDrips.Remove (drip);
				listBox.removeElement (container);
				adjustLabels ();
				if (drip.id != null) {
					drip.requires_forward_delete = 1;
					drip.forwardSync ();
				}
				ScratchBehaviour.refresh ();
			}, null);
	}

	void updateDripTime (iGUIElement element)
	{
		isDripTouched = true;
		// Rebuilds the "hour:minute:ampm" form that Begin splits.
		dripTime = txtDripTimeHour.options [txtDripTimeHour.selectedIndex].text + ":" + txtDripTimeMinute.options [txtDripTimeMinute.selectedIndex].text + ":" + txtDripTimeAMPM.options [txtDripTimeAMPM.selectedIndex].text;
		drip.drip_time = dripTime;
	}

	void updateDripCharactersLeft (iGUIElement element)
	{
		// The remaining count goes negative past the limit, e.g. 170 characters shows -10.
		string CharactersLeft = (maxValue - txtDripMessage.value.Length).ToString () + " " + Language.getString ("Campaigns.CharactersLeft");

		lblCharactersLeft.label.text = CharactersLeft;

		// The warning alert is shown once per tile; the red colour stays while the text is over
		// the limit.
		if (maxValue < txtDripMessage.value.Length) {
			lblCharactersLeft.labelColor = Color.red;

			if (showWarning) {
				Alert.show (Root.instance.root, Language.getString ("Error.MessagesMoreThan160Characters"), "OK", null, null, null);
			}
			showWarning = false;

		} else {
			lblCharactersLeft.labelColor = Color.grey;
		}
		ScratchBehaviour.refresh ();
	}

	public class DripTimeText
	{
		public  DripTimeText (string[] array)
		{
			hour = array [0];
			minute = array [1];
			ampm = array [2];
		}

		public string hour { get; set; }

		public string minute { get; set; }

		public string ampm { get; set; }
	}

	public bool isDripTouched = false;

	public static List<CampaignDripTile> drips = new List<CampaignDripTile> ();

	static int nextIndex = 0;
}
