/*
 * Lets the user pick which groups receive the campaign held in CampaignEdit.campaign, so that
 * field must be set before this panel loads. populateScrollView shows each hash tag with is_group
 * set as a checkbox tile, pre-checks the ones already linked to the campaign, and tracks the
 * choices in selectedGroups. On Done, submitUpdate compares the choice with the snapshot taken at
 * load. Added groups get a group subscription plus one subscription per contact, removed groups
 * have their subscription flagged for deletion, and the panel goes back.
 */
using UnityEngine;
using System.Linq;
using System;

public class CampaignGroups : ScratchBehaviour {

    private Campaign campaign;

	public iGUI.iGUIScrollView scrollView;
	public CheckBoxTileHashTag prefabTile;

	private System.Collections.Generic.List<HashTag> selectedGroups,
													 groups,
													 originalGroups,
													 removedGroups;

	public override void Begin (object args)
	{
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);

		campaign = CampaignEdit.campaign;

		title = campaign.name;

		populateScrollView();
	}

	public override void onDoneButtonClicked ()
	{
		submitUpdate(root);
	}

	private void populateScrollView()
	{
		groups = BaseEntity.selectAll<HashTag>().Where(x => x.is_group == 1).ToList();

		string q = "SELECT `hash_tags`.* FROM `hash_tags` JOIN `group_campaign_subscriptions` ON hash_tags.id = group_campaign_subscriptions.hash_tag_id AND group_campaign_subscriptions.campaign_id = " + campaign.id;

		selectedGroups = Database.queryEntity<HashTag>(q).ToList();
		// Swaps the queried rows for the matching objects from groups, so selectedGroups holds the
		// same objects the tiles are built from.
		selectedGroups = groups.Where(g => selectedGroups.Any(s => g.id == s.id)).ToList();
		// A second query keeps an unchanged snapshot that submitUpdate compares against.
		originalGroups = Database.queryEntity<HashTag>(q).ToList();

		//Remove any invalid group associations

		selectedGroups.RemoveAll(x => x == null);

		scrollView.setTileList(groups, prefabTile, (HashTag group, ListBoxPrefabTile tile, ref object[] args) => {

			bool isSelected = selectedGroups.Any(g => g.id == group.id);

			var usableTile = tile as CheckBoxTileHashTag;

			string value = usableTile.label.label.text;

			// args passes the tile its starting checked state.
			args = new object[1] { isSelected };

			usableTile.onEntitySelected += (HashTag entity) => {
				if (!selectedGroups.Contains(entity)) {
					selectedGroups.Add(entity);
				}
			};

			usableTile.onEntityDeselected += (HashTag entity) =>
			{
				if (selectedGroups.Contains(entity)) {
					HashTag hashTag = selectedGroups.First(g => g.id == entity.id);
					selectedGroups.RemoveAll(g => g.id == entity.id);
				}
			};
		}, false, 0);
        // Once the scroll view is initialized, the current selection is applied to its tiles.
        this.scrollView.initCallback += (iGUI.iGUIElement caller) =>
        {
            CheckBoxTile<HashTag>.setSelectedEntities(this.scrollView, this.selectedGroups);
        };
	}

	private void submitUpdate(iGUI.iGUIElement e)
	{
		// Both comparisons match by id. With original A and B and selection B and C, C is added
		// and A is removed.
		System.Collections.Generic.List<HashTag> newGroups = selectedGroups.Where(entity => !originalGroups.Any(og => og.id == entity.id)).ToList();
		System.Collections.Generic.List<HashTag> removedGroups = originalGroups.Where(hashTag => selectedGroups.Count(s => s.id == hashTag.id) == 0).ToList();

		newGroups.ForEach(group => {

			GroupCampaignSubscription subscription = new GroupCampaignSubscription()
			{
				campaign_id = campaign.id.Value,
				hash_tag_id = group.id.Value,
				requires_forward_sync = 1
			};
			
			subscription.insert();
			
			// Each contact of an added group gets its own subscription row pointing at the group
			// subscription's id, so the group subscription is inserted first. It is forward synced
			// after its contacts.
			groups.First(g => g.id == group.id).getContacts().ToList().ForEach(contact => {

				CampaignSubscription contactSubscription = new CampaignSubscription()
				{
					campaign_id = campaign.id.Value,
					group_id = group.id,
					contact_id = contact.id.Value,
					group_subscription_id = subscription.id,
					requires_forward_sync = 1
				};

				int cs_id = contactSubscription.insert();

			});
			
			subscription.forwardSync();
		});
		
		removedGroups.ForEach(group => {
			// Only this group's subscription to this campaign is deleted, by flag and forwardSync;
			// the per contact rows are not touched here.
			group.getGroupCampaignSubscriptions().Where(s => s.campaign_id == campaign.id).ToList().ForEach(subscription => {
				subscription.requires_forward_delete = 1;
				subscription.forwardSync();
			});
		});

		Root.goBack(true);
	}

	// Update is called once per frame
	void Update()
	{
		// Renders the scroll view's tiles each frame.
		scrollView.smartRender<HashTag>();
	}

}
