/*
 * Edits which campaigns the current group is subscribed to. Begin loads every campaign sorted by
 * name and checks those that already have a group subscription. Checkbox changes are tracked in
 * selectedCampaigns, and search rebuilds keep them. On Done, submitUpdate compares the selection
 * with the existing subscriptions. It deletes dropped ones right away. New ones are either applied
 * to the whole group or passed to GroupCampaignCustomizeMembers through its static field.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using iGUI;

public class GroupCampaigns : ScratchBehaviour {

	public iGUIScrollView lstCampaigns;

	public GroupCampaignSubscriptionTile groupCampaignSubscriptionTilePrefab;

	private iGUIButton btnDone;

	private List < Campaign > selectedCampaigns = new List <Campaign>();
	private bool isSelectingContacts;

	public GroupCampaignSubscription[] campaignSubscriptions;
	private List<Campaign> campaigns = new List<Campaign>();
	private List<Campaign> sortedList = new List<Campaign>();

	public override void Begin (object args) {

		Root.changePanelButtonState(Root.PanelButtonState.BackWithSearch, Root.PanelAction.Done);

		title = GroupDetails.group.tag;

		campaignSubscriptions = GroupDetails.group.getGroupCampaignSubscriptions();
		campaigns = BaseEntity.selectAll<Campaign>().OrderBy<Campaign, string>(c => c.name).ToList(); 
		// A campaign counts as selected when any group subscription has its id as campaign_id.
		selectedCampaigns = campaigns.Where(x => campaignSubscriptions.Any(y => y.campaign_id == x.id)).ToList();
		// sortedList refers to campaigns itself until a search result replaces it.
		sortedList = campaigns;

		populateCampaigns();

		refresh ();


	}

	protected override void initSearch (iGUIElement button) {
		// The search matches on both the name and the keyword fields.
		this.initSearch <Campaign> (campaigns, new string[]{"name", "keyword"}, (searchText, results) => {
			this.sortedList = results;

			var selectedItems = CheckBoxTile<Campaign>.getSelectedEntities(this.lstCampaigns);
			this.populateCampaigns();

			this.lstCampaigns.triggerEvent("Init");
			CheckBoxTile<Campaign>.setSelectedEntities(this.lstCampaigns, selectedItems);
		});
	}

	public override void onDoneButtonClicked () {
		submitUpdate(root);
	}


	private void populateCampaigns () {

		lstCampaigns.setTileList<Campaign> (sortedList, groupCampaignSubscriptionTilePrefab, null, false);

		// On init the stored selection is put back on the tiles, and each toggle is routed into
		// selectedCampaigns.
		this.lstCampaigns.initCallback += delegate (iGUIElement caller) {
			CheckBoxTile<Campaign>.setSelectedEntities(this.lstCampaigns, this.selectedCampaigns);
			CheckBoxTile<Campaign>.setSelectionHandler(this.lstCampaigns, delegate (Campaign entity, bool selected) {
				if (selected) {
					// The Contains checks keep the list free of duplicates when a tile reports the
					// same state twice.
					if (!this.selectedCampaigns.Contains (entity)) {
						this.selectedCampaigns.Add (entity);
					}
				} else {
					if (this.selectedCampaigns.Contains (entity)) {
						this.selectedCampaigns.Remove (entity);
					}
				}
			});
		};
	}

	void Update () {
		if (!isSelectingContacts) {
			this.lstCampaigns.smartRender<Campaign>();
		}
		else {
			this.lstCampaigns.smartRender<Contact>();
		}
	}

	void submitUpdate (iGUIElement e) {
		
		// Example: subscribed {A, B} and selected {B, C} give new {C} and removed {A}.
		var uniqueNewCampaigns = selectedCampaigns.Where(x => !campaignSubscriptions.Any(y => y.campaign_id == x.id.Value)).ToList();
		var removedSubscriptions = campaignSubscriptions.Where(x => !selectedCampaigns.Any(y => y.id == x.campaign_id)).ToList();
		// Removals are flagged and synced before the alert, so they happen whichever button is
		// chosen.
		removedSubscriptions.ForEach(subscription => {
			subscription.requires_forward_delete = 1;
			subscription.forwardSync();
		});
		
		// With nothing new to add, the panel closes right after the removals.
		if (uniqueNewCampaigns.Count == 0) {
			Root.goBack(false);
			return;
		}

		Alert.show (root,
            "Would you like to attach the newly selected campaigns to the entire group, or customize the contacts?",
			"Group",
            "Customize",
			delegate { // group campaign subscription
				uniqueNewCampaigns.ForEach (campaign => {

					var subscription = new GroupCampaignSubscription() {
						campaign_id = campaign.id.Value,
						hash_tag_id = GroupDetails.group.id.Value,
						requires_forward_sync = 1
					};
					// The contact rows created next take group_subscription_id from this
					// subscription after its insert.
					subscription.insert ();
					
					GroupDetails.group.getContacts().ToList().ForEach (contact => {
						
						var s1 = new CampaignSubscription() { 
							campaign_id = campaign.id.Value,
							group_id = GroupDetails.group.id,
							contact_id = contact.id.Value,
							group_subscription_id = subscription.id,
							requires_forward_sync = 1
						};
						
						// Contact rows are only inserted here; the forwardSync that follows is on
						// the group subscription alone.
						int rowId = s1.insert ();
						
					});
					
					subscription.forwardSync();
				});
				
				Root.goBack(false);
			}, delegate { // contact campaign subscription
				Debug.Log("User chose to customize.");
				// The new campaigns are left in a static field, which the customize panel reads
				// when Done is pressed there.
				GroupCampaignCustomizeMembers.campaigns = uniqueNewCampaigns;
				Root.loadContentPanel ("groups/group-campaign-customize-members", false);

			}
		);
	}
}
