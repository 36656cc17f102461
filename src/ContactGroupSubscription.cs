/*
 * Links a contact to a hash tag row, which may be a group, and syncs that link through the shared
 * transaction queue. Deleting a link also deletes the contact's campaign subscriptions that came
 * through the tag's group campaign subscriptions. forwardSync first syncs the tag or the contact
 * if either still has a negative id, and returns RequiresParentSync. After the reply, a new link
 * takes its server id.
 */
using UnityEngine;
using System.Linq;

public class ContactGroupSubscription : BaseEntity {
	public ContactGroupSubscription() {
		tableName = "contact_group_subscriptions";
	}

	public int hash_tag_id { get; set; }
	public int contact_id { get; set; }
	public int user_id { get; set; }
	
	
	public override int delete (string @where = null)
	{

		var contactId = this.contact_id;
		var hashtag = this.getHashTag();
		
		// For each group campaign linked to this tag, the contact's subscriptions from it are
		// removed before this row is deleted.
		hashtag.getGroupCampaignSubscriptions().ToList().ForEach(delegate(GroupCampaignSubscription subscription) {
			
			subscription.getCampaignSubscriptions(contactId).delete();
		});


		return base.delete(@where);
	}

	/**
	 * Sync the subscription remotely
	 * - insert it if id is a negative number or 0, otherwise useupdate
	 */
	public override BaseEntity.ForwardSyncState forwardSync() {
		var baseResult = base.forwardSync();
		
		if (baseResult != BaseEntity.ForwardSyncState.OkToSync) return baseResult;
		
		var syncType = "update";
		
		if (id == null || id <= 0) {
			syncType = "insert";
		}
		

		// The tag is checked before the contact, so a link with both ids negative syncs only the
		// tag on this call.
		if (hash_tag_id < 0) {
			var hashTag = getHashTag();
			hashTag.forwardSync();
			return  BaseEntity.ForwardSyncState.RequiresParentSync;
		}
		
		if (contact_id < 0) {
			var contact = getContact();
			contact.forwardSync();
			return  BaseEntity.ForwardSyncState.RequiresParentSync;
		}

		SynctransactionHopper.add(new SyncTransaction("ContactGroupSubscription", syncType, this));
		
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
		
		// Only a new link takes its id from the reply.
		if (id == null || id <= 0 || id == null) {
			id = (int)response.data["id"];
		}
		
		update("local_id");
		
		forwardSyncSuccess();
	}
	
	public HashTag getHashTag() {
		return Database.queryEntity<HashTag>("SELECT * FROM `hash_tags` WHERE `id` = " + hash_tag_id)[0];
	}
	
	public Contact getContact() {
		return Database.queryEntity<Contact>("SELECT * FROM `contacts` WHERE `id` = " + contact_id)[0];
	}
}
