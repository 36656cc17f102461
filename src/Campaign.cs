/*
 * Stores a campaign and runs its sync with the server together with its drips and group links.
 * forwardSync only queues an insert or update transaction. When the reply arrives, onForwardSync
 * gives a new campaign its server id, pushes that id down to its drips and group campaign
 * subscriptions, and syncs each one. An existing campaign only syncs the drips still flagged for
 * sync. Child entities that point to a negative campaign_id wait for this step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Campaign : BaseEntity {
	private CampaignTextValues _campaignTextValues = new CampaignTextValues();
	private List<CampaignDrip> _tempCampaignDrips = new List<CampaignDrip>();
	
	public Campaign() {
		tableName = "campaign";
		// Maps each dependent type to the column in it that holds this campaign's id.
		dependentTables = new Dictionary<Type, string> {
			{ typeof(CampaignSubscription), "campaign_id" },
			{ typeof(CampaignDrip), "campaign_id"},
			{ typeof(GroupCampaignSubscription), "campaign_id"}
		};
	}
	
	public string type { get; set; }
	public string name { get; set; }
	public string keyword { get; set; }
	public string description { get; set; }
	public string attached_files { get; set; }
	public string additional_message { get; set; }
	public string time_zone { get; set; }
	public int campaign_delivery_date { get; set; }
	public int campaign_stop_date { get; set; }
	public string cron_string { get; set; }
	
	public string company { get; set; }
	public int? user_id { get; set; }
	
	[NotDatabaseField]
	public CampaignTextValues campaignTextValues { get { return _campaignTextValues; } set { _campaignTextValues = value; } }	
	
	[NotDatabaseField]
	public List<CampaignDrip> tempCampaignDrips { get { return _tempCampaignDrips; } set { _tempCampaignDrips = value; } }	
	
	/**
	 * Find the local record
	 */
	public override BaseEntity findLocalRecord<T>(string where = null) {
		return base.findLocalRecord<Campaign>(where);
	}
	
	/**
	 * Sync the campaign remotely
	 * - insert it if id is a negative number or 0, otherwise useupdate
	 */
	public override BaseEntity.ForwardSyncState forwardSync() {
		var baseResult = base.forwardSync();
		
		if (baseResult != BaseEntity.ForwardSyncState.OkToSync) return baseResult;
		
		var syncType = "update";
		
		// A null, zero or negative id means the server has no copy of this campaign yet, so the
		// transaction is queued as an insert.
		if (id == null || id <= 0) {
			syncType = "insert";
		}
		
		SynctransactionHopper.add(new SyncTransaction("Campaign", syncType, this));
		
		return BaseEntity.ForwardSyncState.NoSyncNeeded;
	}
	
	/**
	 * After successful forward sync
	 */
	public override void onForwardSync(Response response) {
		base.onForwardSync(response);
		
		if (response.responseType == "fail") {
			forwardSyncFail();
			return;
		}
		
		requires_forward_sync = 0;
		
		if (id == null || id <= 0) {
			// Both lists are read before id is replaced, since their queries filter on the old
			// local id and would match nothing afterwards.
			var campaignDrips = getCampaignDrips();
			var groupCampaignSubscriptions = getGroupCampaignSubscriptions();
			
			id = (int)response.data["id"];
			
			// Each drip is saved with the new positive id before its own forwardSync, so that call
			// no longer stops at RequiresParentSync.
			foreach (var campaignDrip in campaignDrips) {
				campaignDrip.campaign_id = (int)id;
				campaignDrip.update("local_id");
				campaignDrip.forwardSync();
			}
			
			foreach (var groupCampaignSubscription in groupCampaignSubscriptions) {
				groupCampaignSubscription.campaign_id = (int)id;
				groupCampaignSubscription.update("local_id");
				groupCampaignSubscription.forwardSync();
			}
		} else {
			getUnsynchedCampaignDrips().sync();
		}
		
		update("local_id");
		
		forwardSyncSuccess();
	}
	
	public CampaignDrip[] getCampaignDrips() {
		return Database.queryEntity<CampaignDrip>("SELECT * FROM `campaign_drips` WHERE `campaign_id` = " + id);
	}
	
	public CampaignDrip[] getUnsynchedCampaignDrips() {
		return Database.queryEntity<CampaignDrip>("SELECT * FROM `campaign_drips` WHERE `campaign_id` = " + id + " AND `requires_forward_sync` = 1");
	}
	
	public GroupCampaignSubscription[] getGroupCampaignSubscriptions() {
		return Database.queryEntity<GroupCampaignSubscription>("SELECT * FROM `group_campaign_subscriptions` WHERE `campaign_id` = " + id);
	}
	
	public HashTag[] getGroups() {
		var groupCampaignSubscriptions = getGroupCampaignSubscriptions();
		var temp = new List<HashTag>();
		
		// One HashTag is added per group campaign subscription, in query order, and repeats are
		// kept.
		foreach (var groupSubscription in groupCampaignSubscriptions) {
			temp.Add(groupSubscription.getHashTag());
		}
		
		
		return temp.ToArray();
	}
	
	public class CampaignTextValues {
		public string campaign_delivery_date { get; set; }
		public string campaign_stop_date { get; set; }
	}
}
