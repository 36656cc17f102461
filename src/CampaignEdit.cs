/*
 * Drives the create, edit and view-only form for the campaign held in the static campaign field.
 * Its mode comes from the static operation and type strings, which are set before the panel loads.
 * Begin fills the repeat dropdown, runs BeginCreate or BeginEdit, binds the text fields to the
 * campaign and wires the callbacks, and the type chooser then decides which date or repeat
 * controls show. The Done button and the drips button both go through FormValidation, which either
 * opens the drips panel or calls SubmitForm to save the campaign and its unsaved drips. The repeat
 * controls keep CronString current, and BeginEdit splits a stored cron string back into those
 * controls.
 */
using UnityEngine;
using System;
using System.Linq;
using iGUI;

public class CampaignEdit : ScratchBehaviour {

	/// <summary>
	/// operation is compared with "edit" and "create", and any value other than "edit" takes the
	/// create path in Begin. type is compared with "drip", "single" and "repeat", and any other
	/// value is laid out as repeat.
	/// </summary>
	public static string operation = "create",
						type;

	public static Campaign campaign;

	public static CampaignEdit instance;

	/// <summary>
	/// When false, Begin keeps the existing campaign object and type, hides the type chooser and
	/// reapplies the layout. FormValidation clears it when a new campaign goes to the drips panel,
	/// so coming back keeps the entered data.
	/// </summary>
	public static bool freshCampaign = true;

	/// <summary>
	/// Character limit for the additional message. The remaining count is maxValue minus the text
	/// length, so 170 characters shows -10 and turns the label red.
	/// </summary>
	private int maxValue = 160;

	/// <summary>
	/// Lets the over-limit alert appear only once per panel instance; it is cleared on the first
	/// overflow and never set back.
	/// </summary>
	bool showWarning = true;


	public iGUIPanel pnlSelectType;
	public iGUILabel lblSelectCampaignType;

	public iGUIContainer cntRepeatFields;
	public iGUIPanel pnlAdvancedOptions;

	public iGUITextfield txtName;
	public iGUITextfield txtKeyword;

	public iGUIContainer cntDripDates;
	public iGUILabel lblStart;
	public iGUITextfield txtCampaignDeliveryDate;
    public iGUIButton btnCampaignDeliveryDate;
	
	public iGUILabel lblEnd;
	public iGUITextfield txtCampaignStopDate;
    public iGUIButton btnCampaignStopDate;

	public iGUILabel lblRepeatEvery;

	public iGUILabel lblStartingOn;

	public iGUITextfield txtRepeatStartDate;
    public iGUIButton btnRepeatStartDate;
	public iGUIDropDownList txtRepeatIncrements;
	public iGUIDropDownList txtRepeatTimeHour;
	public iGUIDropDownList txtRepeatTimeMinute;
	public iGUIDropDownList txtRepeatTimeAMPM;

	public iGUITextfield txtCronBind;
	public iGUITextarea txtAdditionalMessage;

	public iGUILabel lblCharactersRemaining;

	public iGUIContainer cntDeleteCampaign;
	public iGUIButton btnDeleteCampaign;
	public iGUILabel lblDeleteCampaign;

	public iGUIContainer cntPanelButtons;

	public iGUIContainer cntDripButton;
	public iGUILabel lblDrips;
	public iGUIButton btnDrips;

	public iGUIContainer cntGroupButton;
	public iGUILabel lblGroups;
	public iGUIButton btnGroups;

	public iGUIContainer cntAdvanced;
	public iGUILabel lblAdvanced;
	public iGUIButton btnAdvanced;

    /// <summary>
    /// The cron string.
    /// This string is set by an event when a value is changed on the following elements: TXTRepeatIncrements,TXTRepeatStartDate,TXTRepeatTimeHour,TXTRepeatTimeMinute,TXTRepeatTimeAMPM
    /// </summary>
    public string CronString;

	// Use this for initialization
	public override void Begin (object args)
	{
        // Set the required ScratchBehaviour values
        // and call/set up other required elements, such as panel buttons and localization
        instance = this;
        requiresBackConfirmation = true;

		// Must run before BeginEdit, which selects positions in this list by index.
		PopulateRepeatIntervalDropDownList();

		if (CampaignEdit.operation == "edit")
		{
			BeginEdit();
		}
		else
		{
			// BeginCreate makes a new Campaign when freshCampaign is set, and the binds below read
			// campaign, so they must come after it.
			BeginCreate();
		}

		lblSelectCampaignType.localize("Campaigns.SelectType");
		lblStart.localize("_Global.Start");
		lblEnd.localize("_Global.End");
		lblDeleteCampaign.localize("_Global.Delete");
		lblDeleteCampaign.label.text = lblDeleteCampaign.label.text.ToUpper();
		lblDrips.localize("Campaigns.Drips");
		lblDrips.label.text = lblDrips.label.text.ToUpper();
		lblGroups.localize("Campaign.AssignToGroups");
		lblRepeatEvery.localize("Campaigns.RepeatEvery");
		lblStartingOn.localize("Campaigns.StartingOn");
		lblAdvanced.label.text = Language.getString("_Global.Advanced").ToUpper();

		// The dates bind to the text copies in campaignTextValues, which SubmitForm later parses
		// into timestamps.
		txtName.bind(campaign, "name", Language.getString("_Global.Name"));
		txtKeyword.bind(campaign, "keyword", Language.getString("Campaigns.Keyword"));
		txtCampaignDeliveryDate.bind(campaign.campaignTextValues, "campaign_delivery_date", Language.getString("_Global.Date"));
		txtCampaignStopDate.bind(campaign.campaignTextValues, "campaign_stop_date", Language.getString("_Global.Date"));
        // The delivery date field and the repeat start date field both write the same
        // campaign_delivery_date text value.
        txtRepeatStartDate.bind(campaign.campaignTextValues, "campaign_delivery_date", Language.getString("_Global.Date"));    // should be the same event as campaign start
		txtAdditionalMessage.bind(campaign, "additional_message", Language.getString("_Global.Message"));
		// With an empty message this shows 160 remaining.
		lblCharactersRemaining.label.text = (maxValue - txtAdditionalMessage.value.Length) + " " + Language.getString("Campaigns.CharactersLeft");
        // This binded field will hold a CRON Schedule string
        txtCronBind.bind(campaign, "cron_string");

        // Assign some userdata
        btnCampaignDeliveryDate.userData = txtCampaignDeliveryDate;
        btnCampaignStopDate.userData = txtCampaignStopDate;
        btnRepeatStartDate.userData = txtRepeatStartDate;
        // FormValidation checks for this userData string to choose between opening the drips panel
        // and saving.
        btnDrips.userData = "drips";
		
		// OnCalendarFieldFocus reads the text field to fill from the userData of the clicked
		// button, set above.
		btnCampaignDeliveryDate.clickCallback = btnCampaignStopDate.clickCallback = btnRepeatStartDate.clickCallback = OnCalendarFieldFocus;
		btnDrips.clickCallback = FormValidation;
		btnGroups.clickCallback = (iGUIElement a) => { Root.loadContentPanel("campaign/campaign-groups", true); };
		btnDeleteCampaign.clickCallback = DeleteButtonClicked;
		btnAdvanced.clickCallback = (iGUIElement a) => pnlAdvancedOptions.setEnabled(true);

		// On a return from the drips panel with a new campaign, the type has already been picked,
		// so the chooser stays hidden.
		if (!freshCampaign)
		{
			pnlSelectType.setEnabled(false);
			SetPanelLayoutForCampaignType(type);
		}


		// Start creation of CRON schedule to repeat campaign

		// 1. Create a CronCreator instance
		var CronCreator = new CronCreator();

		/* Create listeners for the UI elements associated with Cron Creation
		   The same callback is assigned to the following UI elements:
			   txtRepeatIncrements, txtRepeatStartDate, txtRepeatTimeHour, txtRepeatTimeMinute, txtRepeatTimeAMPM
		*/
		txtRepeatIncrements.valueChangeCallback
			= txtRepeatStartDate.valueChangeCallback
			= txtRepeatTimeHour.valueChangeCallback
			= txtRepeatTimeMinute.valueChangeCallback
			= txtRepeatTimeAMPM.valueChangeCallback = (iGUIElement a) => {

				// 2. Take our values from our UI and set the corresponding properties
				CronString = CronCreator.GetPreparedCRONValue(txtRepeatTimeHour, txtRepeatTimeMinute, txtRepeatTimeAMPM, txtRepeatStartDate.value, txtRepeatIncrements);
			
		};


		// Recomputes the remaining count on each change. Over the limit, the label turns red and
		// an alert is shown the first time only.
		this.txtAdditionalMessage.valueChangeCallback += (iGUIElement caller) => {
			string remainingCharacters = (maxValue - this.txtAdditionalMessage.value.Length) + " Characters Left";
			lblCharactersRemaining.label.text = remainingCharacters;
			if (maxValue < this.txtAdditionalMessage.value.Length) {
				lblCharactersRemaining.labelColor = Color.red;
				if(showWarning){
				Alert.show(root, Language.getString ("Error.MessagesMoreThan160Characters"), "OK", null, null, null);
				}
				showWarning=false;
			} else {
				lblCharactersRemaining.labelColor = Color.grey;
			}

			refresh();
		};

		// Trims leading and trailing whitespace on every change, and shows an alert if the space
		// key went down in the current frame.
		this.txtKeyword.valueChangeCallback += (iGUIElement a) => {
			this.txtKeyword.value = this.txtKeyword.value.Trim ();
			if(Input.GetKeyDown("space")){
				Alert.show(root, Language.getString ("Error.SpacesNotAllowed"), "OK", null, null, null);
			}
		};

		refresh();
	}

	void BeginCreate()
	{
		// In create mode the advanced options, group assignment and delete controls are hidden.
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);

		title = "Campaigns.NEWCAMPAIGN";
		cntAdvanced.setEnabled(false);

		if (freshCampaign)
		{
			// Only a fresh start replaces campaign; otherwise the object filled in before the
			// drips panel opened is kept.
			campaign = new Campaign();
		}
		
		btnGroups.enabled = lblGroups.enabled = cntDeleteCampaign.enabled = false;
	}

	void BeginEdit()
	{

		// A campaign with a user_id can be edited. One without a user_id opens view-only, with no
		// Done action, no back confirmation and no delete control.
		if (campaign.user_id != null)
		{
			Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);
			title = "Campaigns.EDITCAMPAIGN";
		}
		else
		{
			Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.None);
			title = "_Global.ViewOnly";

			this.requiresBackConfirmation = cntDeleteCampaign.enabled = false;

			// In view-only mode the drips button is hidden when there are no drips to show.
			if (campaign.getCampaignDrips().Count() == 0)
			{
				cntDripButton.setEnabled(false);
			}

			// Every text area and text field under this panel becomes read-only. The delivery and
			// stop date buttons are made passive so they open no calendar.
			iGUITextarea[] txtAreas = this.GetComponentsInChildren<iGUITextarea>();
			iGUITextfield[] txtFields = this.GetComponentsInChildren<iGUITextfield>();

			foreach (iGUITextarea txtArea in txtAreas)
			{
				txtArea.readOnly = true;
			}

			foreach (iGUITextfield txtField in txtFields)
			{
				txtField.readOnly = txtField.passive = true;
			}

			btnCampaignDeliveryDate.passive = btnCampaignStopDate.passive = true;
		}

		// Stored timestamps are turned into yyyy-MM-dd text, the format the date fields and
		// SubmitForm use.
		campaign.campaignTextValues.campaign_delivery_date = Utilities.timestampToString(campaign.campaign_delivery_date, "yyyy-MM-dd");

		campaign.campaignTextValues.campaign_stop_date = Utilities.timestampToString(campaign.campaign_stop_date, "yyyy-MM-dd");

		txtName.value = campaign.name;
		txtKeyword.value = campaign.keyword;
		txtCampaignDeliveryDate.value = campaign.campaignTextValues.campaign_delivery_date;
		txtCampaignStopDate.value = campaign.campaignTextValues.campaign_stop_date;
		txtAdditionalMessage.value = campaign.additional_message;
		type = campaign.type;
		// CronString starts as the stored schedule, so saving without touching the repeat controls
		// keeps it.
		CronString = campaign.cron_string;

		// If we have a cron string, break it apart
		if (!string.IsNullOrEmpty(CronString))
		{
			var CronCreator = new CronCreator();
			// Match our digested pieces to the corresponding dropdown lists 
		
			string[] _CronDetails = CronCreator.DigestCronString(CronString);

			int repeatFrequencyHourListPosition = Convert.ToInt32(_CronDetails[1]);
			
			// The hour maps to index hour minus one, so an hour of 3 selects index 2.
			SetRepeatHourDropDownList(repeatFrequencyHourListPosition - 1);

            // Only quarter hours map to the four minute options, 00 to index 0 through 45 to index
            // 3. Any other minute leaves the dropdown unchanged and logs a message.
            switch (_CronDetails[0]) {
                case "00": SetRepeatMinuteDropDownList(0); break;
                case "15": SetRepeatMinuteDropDownList(1); break;
                case "30": SetRepeatMinuteDropDownList(2); break;
                case "45": SetRepeatMinuteDropDownList(3); break;
                default:
                    Debug.Log("No suitable values found on the minute field");
                break;
            }

			// Indexes follow PopulateRepeatIntervalDropDownList. With fields 2 and 3 set and 4 a
			// wildcard, Yearly (8) is chosen; with only 2 set, Monthly (7). Otherwise a set field
			// 4 is used directly as the weekday index, so 1 selects Monday.
			if (_CronDetails[2] != "*" && _CronDetails[3] != "*" && _CronDetails[4] == "*")
			{
				SetRepeatIntervalDropDownList(8);
			}
			else if (_CronDetails[2] != "*" && _CronDetails[3] == "*" && _CronDetails[4] == "*")
			{
				SetRepeatIntervalDropDownList(7);
			}
			else if (_CronDetails[4] != "*")
			{
				SetRepeatIntervalDropDownList(Convert.ToInt32(_CronDetails[4]));
			}
			else
			{
				Debug.LogWarning("Something went wrong when digesting cron for the interval drop down list. It is now displaying its default value.");
			}


			// Any value other than PM selects index 0, AM.
			var timeMarker = 0;
			if (_CronDetails[5] == "PM")
			{
				timeMarker = 1;
			}
			txtRepeatTimeAMPM.selectedIndex = timeMarker;
		}

        SetPanelLayoutForCampaignType(type);
	}

	private void SetRepeatHourDropDownList(int index)
	{
		txtRepeatTimeHour.selectedIndex = index;
	}

	private void SetRepeatMinuteDropDownList(int index)
	{
		txtRepeatTimeMinute.selectedIndex = index;
	}

	/// <summary>
	/// The option order fixes the indexes BeginEdit uses: Sunday to Saturday at 0 to 6, Monthly at
	/// 7 and Yearly at 8. removeAll first keeps repeated calls from adding duplicates.
	/// </summary>
	private void PopulateRepeatIntervalDropDownList()
	{
		txtRepeatIncrements.removeAll();
		txtRepeatIncrements.addOption(Language.getString("_Global.Sunday").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Monday").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Tuesday").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Wednesday").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Thursday").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Friday").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Saturday").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Monthly").ToUpper());
		txtRepeatIncrements.addOption(Language.getString("_Global.Yearly").ToUpper());
	}

	private void SetRepeatIntervalDropDownList(int index)
	{
		txtRepeatIncrements.selectedIndex = index;
	}

	public override void onDoneButtonClicked()
	{
		// Done runs the same validation as the drips button and saves unless the caller's userData
		// is "drips".
		FormValidation(root);
	}

	/// <summary>
	/// The stop date cannot be picked while the delivery date still shows its placeholder text.
	/// </summary>
	public void OnCalendarFieldFocus(iGUIElement e)
	{
        var field = (iGUITextfield)e.userData;

        field.unFocus();

		if (field == txtCampaignStopDate && txtCampaignDeliveryDate.getValue<string>() == Language.getString("_Global.Date"))
		{
			return;
		}

        // Each click loads a new calendar prefab and attaches it to the parent container.
        var calendar = this.loadPrefab<iGUICalendar>("Custom Components/iGUI Calendar/iGUICalendar");

        calendar.initialize(base.transform.parent.GetComponent<iGUIContainer>());
        calendar.onDateSelected += (DateTime date) =>
        {
            bool errorThrown = false;
            string adjacentDateValue;

            // A stop date must fall strictly after the delivery date, so picking the same day
            // counts as an error.
            if (field == txtCampaignStopDate)
            {
                adjacentDateValue = txtCampaignDeliveryDate.getValue<string>();

                bool dateUnset = adjacentDateValue == Language.getString("_Global.Date");

                if (dateUnset || Utilities.dateToTimestamp(date) <= Utilities.stringToTimeStamp(adjacentDateValue))
				{
					errorThrown = true;
				}
			}
            else
            {
				// The delivery or repeat start date must fall strictly before the stop date. When
				// the stop date is unset, the same fixed fallback date string that SubmitForm uses
				// stands in for it.
				adjacentDateValue = txtCampaignStopDate.getValue<string>();

				bool dateUnset = adjacentDateValue == Language.getString("_Global.Date");
				if(dateUnset) {
					adjacentDateValue = "2038-01-19";
				}

                if (Utilities.dateToTimestamp(date) >= Utilities.stringToTimeStamp(adjacentDateValue))
				{
					errorThrown = true;
				}
            }

            // On an error the alert shows and the calendar stays open for another pick.
            if (errorThrown)
			{
				Alert.show(root, "Your end date must be greater than your start date.", "OK", null, null, null);
				return;
			}

			// Dates are written back as yyyy-MM-dd, the format that stringToTimeStamp is given
			// elsewhere.
			adjacentDateValue = date.ToString("yyyy-MM-dd");
            field.setValue(adjacentDateValue);

            calendar.dismiss();
        };
	}

	private void DeleteButtonClicked(iGUIElement e)
	{
		Alert.show(Root.instance.root, 
				   Language.getString("_Global.AreYouSureDelete"),
				   Language.getString("_Global.Ok"),
				   Language.getString("_Global.Cancel"), 
				   DeleteConfirmed, 
				   DeleteCancelled);
	}

	private void DeleteConfirmed()
	{
		// Deletion sets a flag and calls forwardSync rather than removing the record locally; the
		// panel then goes back.
		campaign.requires_forward_delete = 1;
		campaign.forwardSync();
		Root.goBack(true);
	}
	
	private void DeleteCancelled()
	{
		Debug.Log("Group Deletion Cancelled");
	}

	/// <summary>
	/// Saves the campaign, then its new drips, and opens continueToPanel unless a drip insert
	/// fails.
	/// </summary>
	private void SubmitForm(string continueToPanel = "campaign/campaign", bool allowContinue = true)
    {
		// Since we are using the secondary textfield value to bind
        // we need to parse it depending on if it is a drip campaign or a repeat campaign

        campaign.campaign_delivery_date = Utilities.stringToTimeStamp(campaign.campaignTextValues.campaign_delivery_date);
        // A missing stop date text falls back to the same fixed date string the calendar uses.
        campaign.campaign_stop_date = Utilities.stringToTimeStamp(campaign.campaignTextValues.campaign_stop_date ?? "2038-01-19");

		// Only repeat campaigns take the built cron string; other types keep whatever cron_string
		// they had.
		if (type == "repeat")
		{
			campaign.cron_string = CronString;
		}

		campaign.requires_forward_sync = 1;

		if (operation == "create")
		{
			// A new campaign takes its owner, company and time zone from the current user, and its
			// type is stored in lowercase.
			User user = User.currentUser;

			campaign.user_id = user.id;
			campaign.company = user.company;
			campaign.time_zone = user.time_zone;
			campaign.type = type.ToLower();

			int campaign_id = campaign.insert();

			// insert returning 0 is taken as failure; the drips are then not saved either.
			if (campaign_id == 0)
			{
				Debug.Log("There was a problem with campaign creation");
				Alert.show(root, "There was a problem with campaign creation", "OK", null, null, null);
				return;
			}
		}
		else
		{
			campaign.requires_forward_sync = 1;
			// An existing campaign is updated by local_id.
			campaign.update("local_id", false);
		}

		foreach (CampaignDripTile ct in CampaignDripTile.drips) {

			CampaignDrip cd = ct.drip;

			// Drips with an id are already saved, and tiles of another campaign's drips session are
			// not this campaign's; only this campaign's new ones are linked to it and inserted.
			if (cd.id.HasValue || ct.campaign != campaign) continue;
			// campaign.id.Value throws when the campaign has no id. The exception is logged and
			// rethrown, which ends the loop and skips navigation.
			try {
				cd.campaign_id = campaign.id.Value;
				cd.requires_forward_sync = 1;
			} catch (Exception e) {
				Debug.Log(e);
				throw;
			}

			if (cd.insert() != 0) {
				Debug.Log("Drip inserted successfully: " + cd.drip_message);
			} else {
				Debug.Log("Drip insertion failed: " + cd.drip_message);
				// A failed drip insert keeps this panel open, but drips already inserted stay
				// saved.
				allowContinue = false;
			}
		}

		if (allowContinue) Root.loadContentPanel(continueToPanel, true);
	}

	private void FormValidation(iGUIElement caller)
	{
		ValidatedForm form = new ValidatedForm();

		form.add("name", txtName.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty}, txtName)
			.add("keyword", txtKeyword.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty}, txtKeyword, null, (()=>{
				string q;
				if (campaign.id.HasValue) {
					q = "AND `id` != " + campaign.id;
				} else {
					q = String.Empty;
				}

				string keyword = txtKeyword.value == null ? null : txtKeyword.value.Replace("'", "''");
				Campaign[] existing = Database.queryEntity<Campaign>("SELECT * FROM `campaign` WHERE `keyword` = '" + keyword + "' COLLATE NOCASE " + q + " LIMIT 1");
				if (existing.Length > 0) {
					return "The keyword '" + txtKeyword.value + "' is already in use by campaign '" + existing[0].name + "'.";
				} else {
					return null;
				}
			}))
			.add("additional_message", txtAdditionalMessage.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtAdditionalMessage);

		// Drip and single campaigns need both dates; any other type needs a cron string and a
		// repeat start date.
		if (type == "drip" || type == "single")
        {
			form.add("campaign_delivery_date", txtCampaignDeliveryDate.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtCampaignDeliveryDate)
				.add("campaign_stop_date", txtCampaignStopDate.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtCampaignStopDate)
				.add("type", type, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtRepeatStartDate);
        }
        else
        {
			form.add("cron_string", CronString, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtRepeatStartDate)
				.add("type", type, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtRepeatStartDate)
				.add("campaign_delivery_date", txtRepeatStartDate.value, new ValidatedForm.ValidationType[] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtRepeatStartDate);

				// The repeat start date is copied into the delivery date text so that SubmitForm
				// parses it. This happens before the validity check.
				campaign.campaignTextValues.campaign_delivery_date = txtRepeatStartDate.value;
		}

		if (!form.isValid())
		{
			ValidatedForm.showFormErrors(form);
		}
		else if ((string)caller.userData == "drips")
		{
			// A new campaign heading to the drips panel is marked as not fresh, so returning here
			// keeps it.
			if (CampaignEdit.operation == "create")
			{
				CampaignEdit.freshCampaign = false;
			}
			LoadCampaignDripsPanel();
		}
		else
		{
			SubmitForm();
		}
	}

	private void LoadCampaignDripsPanel()
	{
		Root.loadContentPanel("campaign/campaign-drips", true);
	}

	/// <summary>
	/// Relies on instance, which Begin sets, so this panel must have started before the type
	/// chooser calls it.
	/// </summary>
	public static void SetTypeSelected(string t)
	{
		type = t;
        instance.SetPanelLayoutForCampaignType(t);
	}

    /// <summary>
    /// Shows the dates for drip and single, and the repeat fields for any other type. Single has no
    /// drips button and neither does repeat; in create mode, repeat also hides the panel buttons.
    /// </summary>
    private void SetPanelLayoutForCampaignType(string t)
    {
        pnlSelectType.setEnabled(false);
        pnlAdvancedOptions.setEnabled(false);
        if (t == "drip" || t == "single")
        {
            cntDripDates.setEnabled(true);
            cntRepeatFields.setEnabled(false);

            if (t == "single")
            {
                this.cntDripButton.setEnabled(false);
            }
        }
        else
        {
            cntDripDates.setEnabled(false);
            cntRepeatFields.setEnabled(true);

            cntDripButton.setEnabled(false);
            if (CampaignEdit.operation == "create")
            {
                cntPanelButtons.setEnabled(false);

            }
        }
    }
}
