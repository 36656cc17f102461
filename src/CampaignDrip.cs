/*
 * Stores one timed message of a campaign (a day offset, a time and text) and syncs it through the
 * shared transaction queue. If the drip's campaign has no server id yet, the drip syncs the
 * campaign instead and reports RequiresParentSync. The campaign's reply handler later rewrites
 * campaign_id and syncs the drip again.
 */
using UnityEngine;

public class CampaignDrip : BaseEntity {
	public CampaignDrip() {
		tableName = "campaign_drips";
	}

	public int campaign_id { get; set; }
	public int drip_days { get; set; }
	public string drip_time { get; set; }
	public string drip_message { get; set; }

	/**
	 * Find the local record
	 */
	public override BaseEntity findLocalRecord<T>(string where = null) {
		return base.findLocalRecord<CampaignDrip>(where);
	}

	/**
	 * Sync the drip remotely
	 * - insert it if id is a negative number or 0, otherwise useupdate
	 */
	public override BaseEntity.ForwardSyncState forwardSync() {
		var baseResult = base.forwardSync();
		
		if (baseResult != BaseEntity.ForwardSyncState.OkToSync) return baseResult;
		
		// A negative campaign_id means the parent is still local only, so the drip cannot be sent
		// yet.
		if (campaign_id < 0) {
			var campaign = getCampaign();
			campaign.forwardSync();
			return BaseEntity.ForwardSyncState.RequiresParentSync;
		}
		
		var syncType = "update";
		
		if (id == null || id <= 0) {
			syncType = "insert";
		}
		
		SynctransactionHopper.add(new SyncTransaction("CampaignDrip", syncType, this));
		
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
		
		// The id from the reply is taken for inserts and updates alike.
		id = (int)response.data["id"];
		
		update("local_id");
		
		forwardSyncSuccess();
	}
	
	public Campaign getCampaign() {
		// An empty result makes [0] throw, so the campaign row must exist locally.
		return Database.queryEntity<Campaign>("SELECT * FROM `campaign` WHERE `id` = " + campaign_id + " LIMIT 1")[0];
	}
}
