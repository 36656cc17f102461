/*
 * Lists a campaign's drips for editing, taking the campaign from CampaignEdit's static field.
 * Stored drips come from the campaign and unsaved ones from its tempCampaignDrips list, each shown
 * as a CampaignDripTile. Done walks the static CampaignDripTile.drips list, which populateDrips
 * clears before building tiles, validating each message and forward-syncing saved drips that were
 * touched; adding a drip appends to the temp list and builds a new tile.
 */
using UnityEngine;
using iGUI;

public class CampaignDripsPanel : ScratchBehaviour
{
	public iGUIListBox listBox;
	
	public iGUIContainer cntAddAnother;
	
	public iGUIButton btnAddAnother;

	private Campaign campaign;

	private iGUILabel lblNoneFound;

	public override void Begin (object args)
	{
		this.title = CampaignEdit.campaign.name;
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);
		
		this.campaign = CampaignEdit.campaign;

		listBox.ignoreDisabledElements = true;
		btnAddAnother.clickCallback += onBtnAdditionalDripClick;

		populateDrips();
		
		// If campaign was cancelled during creation/setup, disable back button.
		if(campaign.user_id == null || campaign.user_id == 0)
		{
			// For an ownerless campaign still being set up, Back gets no action and adding drips
			// is hidden.
			if(CampaignEdit.freshCampaign)
			{
				Root.changePanelButtonState(Root.PanelButtonState.Back,Root.PanelAction.None);
				this.cntAddAnother.enabled = false;
			}
		}
	}
	
	public override void onDoneButtonClicked ()
	{
		foreach(CampaignDripTile uiTile in CampaignDripTile.drips)
		{
			CampaignDrip drip = uiTile.drip;
			
			// Validation
			ValidatedForm validationForm = new ValidatedForm();
			
			validationForm.add("drip_message",drip.drip_message,new ValidatedForm.ValidationType[]{ValidatedForm.ValidationType.NotNullOrEmpty},uiTile.txtDripMessage);
			
			// The first invalid tile shows its errors and ends the loop, so the panel stays open;
			// tiles checked before it may already be synced.
			if(!validationForm.isValid())
			{
				ValidatedForm.showFormErrors(validationForm);
				return;
			}
			
			// Only saved drips with an id above zero that the user touched are written; drips
			// without an id are not written here.
			if(drip.id != null && drip.id > 0 && uiTile.isDripTouched == true)
			{
				drip.requires_forward_sync = 1;
				drip.update("local_id");
				drip.forwardSync();
			}
		}
		
		Root.goBack(true);
	}
	
	public override void onBackButtonClicked ()
	{
		// should only get called when campaign is fresh
		
		CampaignDripTile.drips.Clear();
		// Both lists are cleared so a reopened panel has no leftover tiles or unsaved drips.
		campaign.tempCampaignDrips.Clear();
		
		base.onBackButtonClicked();
	}
	
	void onBtnAdditionalDripClick(iGUIElement e)
	{	
		CampaignDrip drip = new CampaignDrip();									// Instantiate a new CampaignDrip for the ui tile
		
		campaign.tempCampaignDrips.Add(drip);
		
		CampaignDripTile tile = this.loadPrefab<CampaignDripTile>("Content Panels/campaign/etc/Campaign Drip Tile");	// populate ui tile
		tile.initialize(listBox,drip,new object[]{campaign});
		
		// The empty message exists only when the list had no drips.
		if(lblNoneFound != null)
			lblNoneFound.enabled = false;						// Disable the label text for no drips found

		refresh(true);
	}
	
	void populateDrips()
	{
		CampaignDripTile.drips.Clear();
		
		// Look up stored drips
		CampaignDrip[] storedDrips = campaign.id == null ? new CampaignDrip[0] : campaign.getCampaignDrips();
		
		foreach(CampaignDrip drip in storedDrips)
		{
			CampaignDripTile tile = this.loadPrefab<CampaignDripTile>("Content Panels/campaign/etc/Campaign Drip Tile");	
			tile.initialize(listBox,drip,new object[]{campaign});
		}

		// Look for temporary drips
		foreach(CampaignDrip drip in campaign.tempCampaignDrips)
		{
			CampaignDripTile tile = this.loadPrefab<CampaignDripTile>("Content Panels/campaign/etc/Campaign Drip Tile");	
			tile.initialize(listBox,drip,new object[]{campaign});
		}
		

		// With no drips at all, a white label is added to the list box and kept in lblNoneFound so
		// adding a drip can hide it.
		if(campaign.tempCampaignDrips.Count == 0 && storedDrips.Length == 0)
		{
			var messageLabel = lblNoneFound = listBox.addElement<iGUILabel>();
			messageLabel.setVariableName("lblNoneFound");
			
			messageLabel.setWidth(1f);
			messageLabel.setHeight(0.13f);
			messageLabel.setY(0f);
			
			messageLabel.setLabelColor(Color.white);
			messageLabel.setBackgroundColor(Color.white);
			
			messageLabel.setShadowDisplacement(new Vector2(0.1f,0.1f));
			
			messageLabel.setDynamicFontSize(0.3f);
			messageLabel.style.fontSize = 32;
			
			messageLabel.localize("_Global.NoneFound");
		}
		
		refresh(true);
	}
	
	public void refresh(bool scrollToBottom = true)
	{
		ScratchBehaviour.refresh();
		
		if(scrollToBottom)
			listBox.scrollToBottom();
	}
	
}
