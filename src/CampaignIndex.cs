/*
 * Lists campaigns as name-ordered tiles that can be searched by name and keyword. Begin starts a
 * server request for company campaigns. It loads company campaigns (no user) and user campaigns
 * from the local database, forward-syncing each user campaign, and merges both sets into
 * allCampaigns. It then sorts them and fills the scroll view. Search results replace
 * sortedCampaigns and refill the same list.
 */
using iGUI;
using System;
using System.Collections.Generic;
using System.Linq;

public class CampaignIndex : ScratchBehaviour
{
	public iGUIScrollView lstCampaigns;
	public CampaignTile campaignTilePrefab;
	Campaign[] companyCampaigns;
	Campaign[] userCampaigns;
	Campaign[] allCampaigns;
	Campaign[] sortedCampaigns;

	public override void Begin (System.Object args)
	{
		// On success, onResponse replaces companyCampaigns with the server's list and syncs it
		// into the local store.
		StartCoroutine (Router.genericRoute ("campaign/", onResponse));
		title = "Campaigns.PageName";
		Root.changePanelButtonState (Root.PanelButtonState.ActionWithSearch, Root.PanelAction.NewCampaign);
		Database.queryEntity<Campaign> ("SELECT * FROM `campaign` WHERE `user_id` IS NULL").onPopulate (delegate (BaseEntity[] entities) {
			companyCampaigns = entities as Campaign[];
		});
		Database.queryEntity<Campaign> ("SELECT * FROM `campaign` WHERE `user_id` IS NOT NULL").onPopulate (delegate (BaseEntity[] entities) {
			userCampaigns = entities as Campaign[];
			foreach (Campaign c in userCampaigns) {
				c.forwardSync ();
			}
		});
		Database.queryEntity<Campaign> ("SELECT * FROM `campaign`").onPopulate (delegate (BaseEntity[] entities) {
			// The tiles hold the same objects that forwardSync gives their server id above.
			allCampaigns = companyCampaigns.Concat (userCampaigns).ToArray ();
		});
		sortCampaigns ();
		populateListBox ();
	}

	void onResponse (Response response)
	{
		if (response.responseType == "fail") {
			return;
		}
		companyCampaigns = response.getEntity<Campaign[]> ("company_campaigns");
		lstCampaigns.triggerEvent ("Init");
		companyCampaigns.sync ();
	}

	void populateListBox ()
	{
		lstCampaigns.removeAll ();
		// Campaigns flagged for forward delete are hidden. The list is ordered by name again here,
		// so search results also appear alphabetically.
		lstCampaigns.setTileList<Campaign> (sortedCampaigns.Where (x => x.requires_forward_delete == 0).OrderBy (x=>x.name).ToList (), campaignTilePrefab);
		lstCampaigns.triggerEvent ("Init");
		ScratchBehaviour.refresh ();
	}

	void Update ()
	{
		lstCampaigns.smartRender<Campaign> ();
	}

	protected override void initSearch (iGUIElement button)
	{
		// The search always runs over allCampaigns, not over the previous result.
		base.initSearch<Campaign> (allCampaigns.ToList (), new string[]{ "name", "keyword" }, delegate (string searchText, List<Campaign> results) {
			sortedCampaigns = results.ToArray ();
			populateListBox ();
		});
	}

	void sortCampaigns ()
	{
		sortedCampaigns = allCampaigns.OrderBy (c => c.name).ToArray ();
	}
}
