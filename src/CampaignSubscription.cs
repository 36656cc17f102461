/*
 * Records that a contact is subscribed to a campaign, optionally through a group, and identifies
 * rows by the contact and campaign pair instead of by id. insert skips a pair that already exists,
 * and update and findLocalRecord match on the pair. delete queues a remote delete unless it is
 * given the NO_NEED_FOR_SYNC marker. forwardSync first makes sure the linked campaign, contact,
 * group and group subscription have server ids, syncing whichever is missing, and only then posts
 * the subscription directly.
 */
using UnityEngine;

public class CampaignSubscription : BaseEntity {
	[NotDatabaseField]
	public const string NO_NEED_FOR_SYNC = "no need for sync";
	
	public CampaignSubscription() {
		tableName = "campaign_subscriptions";
	}
	
	public int campaign_id { get; set; }
	public int contact_id { get; set; }
	public int? group_id { get; set; }
	public int? group_subscription_id { get; set; }
	public int? subscription_date { get; set; }
	public int? next_drip_id { get; set; }
	public int? next_drip_date { get; set; }

	/**
	 * Inserts
	 */
	public override int insert() {
		// For example, with campaign 4 and contact 9 already stored as a pair, the method returns
		// 0 and writes nothing.
		var check = Database.queryEntity<CampaignSubscription>("SELECT * FROM `" + tableName + "` WHERE `campaign_id` = " + campaign_id + " AND `contact_id` = " + contact_id + " LIMIT 1");
		
		if (check.Length > 0) {
			// Already inserted
			return 0;
		}
		
		return base.insert();
	}
	
	public override int delete(string where = null) {
		
		// The where argument serves only as this flag; base.delete is called with its default.
		if (where != NO_NEED_FOR_SYNC) {
			SynctransactionHopper.add(new SyncTransaction("CampaignSubscription", "delete", this));
		}
		
		return base.delete();
	}
	
	/**
	 * Forcibly sets the where
	 */
	public override int update(string where = null, bool explicitClause = false) {
		// Without a where argument the key pair is the match.
		return where != null ? base.update(where, explicitClause) : base.update("`contact_id` = " + contact_id + " AND `campaign_id` = " + campaign_id, true);
	}
	
	/**
	 * Sync the subscription remotely
	 */
	public override BaseEntity.ForwardSyncState forwardSync() {
		var baseResult = base.forwardSync();
		
		if (baseResult != BaseEntity.ForwardSyncState.OkToSync) return baseResult;
		
		if (campaign_id < 0) {
			var campaign = getCampaign();
			
			// The handler copies the campaign's new server id in and calls forwardSync again, so
			// the subscription syncs once its parent has succeeded.
			campaign.onForwardSyncSuccess += delegate(BaseEntity entity) {
				campaign_id = (int)entity.id;
				forwardSync();
			};
			
			campaign.forwardSync();
			
			return BaseEntity.ForwardSyncState.RequiresParentSync;
		}
		
		// The campaign is checked first, so a subscription with both ids negative waits for the
		// campaign and then, on the retry, for the contact.
		if (contact_id < 0) {
			var contact = getContact();
			
			contact.onForwardSyncSuccess += delegate(BaseEntity entity) {
				contact_id = (int)entity.id;
				forwardSync();
			};
			
			contact.forwardSync();
			
			return BaseEntity.ForwardSyncState.RequiresParentSync;
		}
		
		WWWForm form = new WWWForm();
		
		form.AddField("campaign_id", campaign_id);
		// The single contact id is sent as one element of the contact_id[] array field.
		form.AddField("contact_id[]", contact_id);
		
		// Group fields are sent only when both are set. A group id of zero or less, or a negative
		// group subscription id, syncs that parent and returns without registering a retry
		// handler.
		if (group_id != null && group_subscription_id != null) {
			
			if (group_id <= 0) {
				var group = Database.queryEntity<HashTag>("SELECT * FROM `hash_tags` WHERE `id` = " + group_id + " LIMIT 1")[0];
				group.forwardSync();
				return BaseEntity.ForwardSyncState.RequiresParentSync;
			}

			if (group_subscription_id < 0) {
				var groupCampaignSubscription = Database.queryEntity<GroupCampaignSubscription>("SELECT * FROM `group_campaign_subscriptions` WHERE `id` = " + group_subscription_id + " LIMIT 1")[0];
				groupCampaignSubscription.forwardSync();
				return BaseEntity.ForwardSyncState.RequiresParentSync;
			}
			
			form.AddField("group_id", (int)group_id);
			form.AddField("group_subscription_id", (int)group_subscription_id);
		}
		
		form.AddField("value", "true");
		// The reply releases the lock; no server id comes back.
		StartCoroutine(Router.genericRoute("crm/jquery-update-campaign-subscription/", form, onForwardSync));
		
		return BaseEntity.ForwardSyncState.NoSyncNeeded;
	}
	
	/**
	 * Find the local record
	 */
	public override BaseEntity findLocalRecord<T>(string where = null) {
		// The where argument is ignored; the contact and campaign pair is always the match.
		return base.findLocalRecord<CampaignSubscription>("`contact_id` = " + contact_id + " AND `campaign_id` = " + campaign_id);
	}
	
	public Campaign getCampaign() {
		return Database.queryEntity<Campaign>("SELECT * FROM `campaign` WHERE `id` = " + campaign_id + " LIMIT 1")[0];
	}
	
	public Contact getContact() {
		return Database.queryEntity<Contact>("SELECT * FROM `contacts` WHERE `id` = " + contact_id + " LIMIT 1")[0];
	}
	
	public GroupCampaignSubscription getGroupCampaignSubscription() {
		if (group_subscription_id == null) return null;
		return Database.queryEntity<GroupCampaignSubscription>("SELECT * FROM `group_campaign_subscriptions` WHERE `id` = " + group_subscription_id + " LIMIT 1")[0];
	}
	
	public HashTag getGroup() {
		if (group_id == null) return null;
		return Database.queryEntity<HashTag>("SELECT * FROM `hash_tags` WHERE `id` = " + group_id + " LIMIT 1")[0];
	}
}
