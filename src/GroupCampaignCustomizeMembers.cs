/*
 * Lets the user pick which members of the current group receive the campaigns that GroupCampaigns
 * stored in the static campaigns field before loading this panel. Begin lists the group's contacts
 * sorted by full name and selects every tile when the list initializes. A search rebuilds the
 * tiles but carries the checked contacts over. Done writes a local CampaignSubscription for each
 * selected contact and campaign, sends one update request per campaign, and goes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;

using UnityEngine;
using iGUI;

public class GroupCampaignCustomizeMembers : ScratchBehaviour {

	public iGUIScrollView lstMembers;
	public NativeContactTile nativeContactTilePrefab;
	public static List < Campaign > campaigns;

	public iGUIContainer cntNoneFound;
	public iGUILabel lblNoneFound;
	public iGUILabel lblInstructions;

	private List<Contact> groupContacts = new List<Contact>();
	private List<Contact> sortedList;
	private List <Contact> selectedList;

	public override void Begin (object args) {

		Root.changePanelButtonState(Root.PanelButtonState.BackWithSearch, Root.PanelAction.Done);

		title = GroupDetails.group.tag;

		lblNoneFound.localize("_Global.NoneFound");
		lblInstructions.localize("Groups.ClickAssignMore");

		// sortedList and selectedList point at this same list until a search puts its results in
		// sortedList.
		groupContacts = GroupDetails.group.getContacts().OrderBy<Contact, string>(c => c.full_name).ToList(); 
		sortedList = groupContacts;
		selectedList = sortedList;

		// The "none found" container is only switched on here, for a group with no contacts.
		if (groupContacts.Count () == 0) {
			cntNoneFound.enabled = true;
		}

		populateContacts();

		// The handler is added once per Begin, so the select-all runs each time this list raises
		// its init callback.
		this.lstMembers.initCallback += delegate(iGUIElement a) {
			CheckBoxTile<Contact>.selectAll(this.lstMembers);
		};
		refresh ();
	}

	void Update () {
		this.lstMembers.smartRender<Contact>();
	}

	private void populateContacts () {

		lstMembers.setTileList<Contact>(sortedList, nativeContactTilePrefab, null, false);
		
	}
	
	protected override void initSearch (iGUIElement button) {
		this.initSearch <Contact> (groupContacts, new string[]{"full_name"}, (searchText, results) => {
			this.sortedList = results;
			
			// The checked contacts are saved before populateContacts rebuilds the tiles and put
			// back after the Init event.
			var selectedItems = CheckBoxTile<Contact>.getSelectedEntities(this.lstMembers);
			this.populateContacts();
			
			this.lstMembers.triggerEvent("Init");
			CheckBoxTile<Contact>.setSelectedEntities(this.lstMembers, selectedItems);
		});
	}
	
	public override void onDoneButtonClicked () {
		
		foreach ( var campaign in campaigns) {
			WWWForm form = new WWWForm ();
			form.AddField ("campaign_id", campaign.id.Value);
			form.AddField ("value", "true");
			
			// The selection is read again for each campaign, so every campaign gets the same set
			// of contacts.
			CheckBoxTile<Contact>.getSelectedEntities(this.lstMembers).ForEach (delegate (Contact contact){
				
				var s = new CampaignSubscription() { 
					campaign_id = campaign.id.Value,
					contact_id = contact.id.Value,
					requires_forward_sync = 1
				};
				
				int rowId = s.insert ();
				
				// An insert result of 0 counts as not stored; return only ends this contact's
				// delegate, so the loop goes on with the next contact and leaves this one out of
				// the form.
				if (rowId == 0) {
					return;
				}
				
				form.AddField ("contact_id[]", contact.id.Value);
				
			});
			
			// The request is started even when the form holds no contact_id[] entries.
			StartCoroutine(Router.genericRoute("crm/jquery-update-campaign-subscription/", form, null));
		}
		
		Root.goBack (false);
	}
}
