/*
 * Edits which groups the contact from CrmRecruit belongs to. populateScrollView lists every group
 * and checks the ones the contact is subscribed to, and the tile handlers keep selectedGroups
 * current. On Done, submitUpdate compares the selection with originalGroups. It first confirms and
 * syncs any removals, then calls itself again to confirm the additions. Each addition inserts the
 * contact's group subscription and one campaign subscription for each campaign on that group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;

using UnityEngine;
using iGUI;

public class RecruitGroups : ScratchBehaviour {
	
	private Contact _contact;
	public iGUIScrollView scrollView;
	public CheckBoxTileHashTag prefabTile;
	
	private List<HashTag> selectedGroups;
	private List<HashTag> groups;
	private List< HashTag > originalGroups;
	private List< HashTag > removedGroups;
	
	override public void Begin (object args) {

		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);

		_contact = CrmRecruit.contact;
		title = _contact.full_name;
		
		populateScrollView();
	}

	override public void onDoneButtonClicked () {
		submitUpdate(root);
	}
	
	// Loads groups into scroll view and marks the ones the contact already belongs to
	void populateScrollView () {
		// Only hash tags with is_group == 1 are listed as groups.
		groups = HashTag.selectAll <HashTag>().Where (x => x.is_group == 1).ToList();
		// Selects the hash tags that have a group subscription row for this contact.
		string query = "SELECT `hash_tags`.* FROM `hash_tags` JOIN `contact_group_subscriptions` ON hash_tags.id = contact_group_subscriptions.hash_tag_id AND contact_group_subscriptions.contact_id = " + _contact.id;
		selectedGroups = Database.queryEntity<HashTag>(query).ToList();
		// The query result is swapped for the matching objects from groups, so Contains and Remove
		// by reference find the entities the tiles hand back.
		selectedGroups = groups.Where (g => selectedGroups.Any(s => s.id == g.id)).ToList();
		// The query runs a second time to build the baseline; submitUpdate compares these objects
		// with the selection by id.
		originalGroups = Database.queryEntity<HashTag>(query).ToList();
		selectedGroups.RemoveAll(x => x == null);
		this.scrollView.setTileList <HashTag> (
			groups,
			this.prefabTile, 
			delegate(HashTag g, ListBoxPrefabTile tile, ref object[] args) {

				// Arguments passed to the prefab.
				var isSelected = selectedGroups.Any (x => x.id == g.id);
				var tilePrefab = tile as CheckBoxTileHashTag;
				var name = tilePrefab.label.label.text;

				// The tile's Begin receives whether this group starts checked.
				args = new object[] {
					isSelected
				};

				tilePrefab.onEntitySelected += delegate(HashTag entity) {
					if (!selectedGroups.Contains (entity)) {
						selectedGroups.Add (entity);
					}
				};

				tilePrefab.onEntityDeselected += delegate(HashTag entity) {
					if (selectedGroups.Contains (entity)) {
						var tag = selectedGroups.First (x => x.id == entity.id);
						// Removal goes by id, so every entry with that id leaves the list.
						selectedGroups.RemoveAll (x => x.id == entity.id);
					}
				};

			},
			false
		);

		this.scrollView.initCallback += delegate (iGUIElement caller) {
			CheckBoxTile<HashTag>.setSelectedEntities (this.scrollView, this.selectedGroups);
		};

	}
	
	void submitUpdate (iGUIElement e) {
		
		List< HashTag > uniqueNewGroups = selectedGroups.Where (
			entity => !originalGroups.Any (
					og => og.id == entity.id
				)
			).ToList();
		
		// Example: original {A, B} and selected {B, C} give removed {A} and new {C}.
		var removedGroups = originalGroups.Where (hashTag => (selectedGroups.Count (s => s.id == hashTag.id) == 0))
			.ToList ();
		
		// Removals are confirmed before additions, and the method returns here until the user
		// answers.
		if (removedGroups.Count > 0) {
			
			Alert.show (root, this._contact.full_name + " will be removed from " + removedGroups.Count + " Groups. Are you sure?", 
				Language.getString ("_Global.Ok"),
				Language.getString ("_Global.Cancel"),
				delegate {
					foreach (var group in removedGroups) {
						// Single throws unless exactly one of the contact's group subscriptions
						// has this group's id.
						ContactGroupSubscription contactGroupSubscription = _contact.getContactGroupSubscriptions().Single(x => x.hash_tag_id == group.id);
						contactGroupSubscription.requires_forward_delete = 1;
						contactGroupSubscription.forwardSync();
					}
					// The removed groups leave the baseline; groups to add, if any, are confirmed next.
					originalGroups.RemoveAll (g => removedGroups.Contains (g));
					// The second pass finds no removals, so it goes on to the add step or goes
					// back.
					submitUpdate (e);
				}
			);
			return;
		}
		
		if (uniqueNewGroups.Count == 0) {
			Root.goBack(false);
			return;
		}
		
		int campaignSubscriptionCount = 0;
		string campaignSubscriptionNames = string.Empty;
		foreach (var group in uniqueNewGroups) {
			// The total counts every group campaign subscription across the new groups and is used
			// only in the message.
			campaignSubscriptionCount += group.getGroupCampaignSubscriptions().Count();
		}	
		
		
		Alert.show (root,
			this._contact.full_name + " will be added to " + uniqueNewGroups.Count + " Group(s) and will recieve " + campaignSubscriptionCount + " campaign messages assigned to those groups. Are you sure?",
			Language.getString ("_Global.Ok"),
			Language.getString ("_Global.Cancel"),
			delegate {
				
				foreach (var group in uniqueNewGroups) {
					
					var newGroupSubscription = new ContactGroupSubscription {
						contact_id = this._contact.id.Value,
						hash_tag_id = group.id.Value,
						user_id = User.currentUser.id.Value,
						requires_forward_sync = 1
					};
					newGroupSubscription.insert ();
					// Each new group subscription is inserted and then synced at once.
					newGroupSubscription.forwardSync ();
					

					// Handle campaign assignment for customized contacts
					var campaignSubscriptions = group.getGroupCampaignSubscriptions().ToList();
					campaignSubscriptions.ForEach (groupSubscription => {
						
						var s1 = new CampaignSubscription() {
							campaign_id = groupSubscription.campaign_id,
							group_id = group.id,
							contact_id = _contact.id.Value,
							group_subscription_id = groupSubscription.id,
							requires_forward_sync = 1
						};
						// A campaign subscription is synced only when its insert returns a nonzero
						// row id.
						if (s1.insert () != 0) {
							s1.forwardSync ();
						}
					});
					
				}
				
				Root.goBack(true);

			}
		);

	}
	
	void Update () {
		this.scrollView.smartRender <HashTag> ();
	}
}
