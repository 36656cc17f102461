/*
 * Links a campaign to a hash tag group and keeps the campaign subscriptions that point at it in
 * step. Forward sync waits on both parents. While campaign_id or hash_tag_id is negative, that
 * parent's sync is started and this record reports RequiresParentSync; otherwise an insert or
 * update is queued on SynctransactionHopper. When the server confirms a first insert, campaign
 * subscriptions filed under the local id move to the server id, are flagged for sync, and their
 * contacts are posted to the server.
 */
using UnityEngine;
public class GroupCampaignSubscription : BaseEntity {
    public GroupCampaignSubscription()
	{
	    this.tableName = "group_campaign_subscriptions";
	}
    public int campaign_id { get; set; }
    public int hash_tag_id { get; set; }

    public override int delete(string where = null)
    {
        // Child campaign subscriptions under this id are deleted first, passing "no need for
        // sync", and then the row itself.
        this.getCampaignSubscriptions().delete("no need for sync");
        return base.delete(where);
    }
        
    public override ForwardSyncState forwardSync()
    {
        var state = base.forwardSync();
        if (state != ForwardSyncState.OkToSync) return state;

        // A negative campaign id means the campaign is unsynced. The campaign is checked before
        // the hash tag, so when both parents are unsynced only the campaign's sync starts on this
        // call.
        if(this.campaign_id < 0)
        {
            this.getCampaign().forwardSync();
            return ForwardSyncState.RequiresParentSync;
        }
        if (this.hash_tag_id < 0)
        {
            this.getHashTag().forwardSync();
            return ForwardSyncState.RequiresParentSync;
        }

        var syncAction = "update";
        // A null or non-positive id means the server has never stored this row, so the transaction
        // is an insert.
        if (this.id == null || this.id <= 0)
        {
            syncAction = "insert";
        }
        SynctransactionHopper.add(new SyncTransaction("GroupCampaignSubscription", syncAction, this));
        return ForwardSyncState.NoSyncNeeded;
    }
 
    public override void onForwardSync(Response response)
    {
        base.onForwardSync(response);
        
        if (response.responseType == "fail")
        {
            this.forwardSyncFail();
            return;
        }

        this.requires_forward_sync = 0;
        // Only a first insert re-points children. They are read before id is replaced, because
        // getCampaignSubscriptions filters on the current local id.
        if (this.id == null || this.id <= 0)
        {
            var subscriptions = (this.getCampaignSubscriptions());
            this.id = (int)response.data["id"];
            if (subscriptions.Length > 0)
            {
                // One request covers every child subscription, with one contact_id[] entry each.
                // It is sent without a callback, so its result is not checked here.
                var form = new WWWForm();
                form.AddField("campaign_id", this.campaign_id);
                form.AddField("group_id", this.hash_tag_id);
                form.AddField("group_subscription_id", this.id.Value);
                form.AddField("value", "true");

                foreach (CampaignSubscription subscription in subscriptions)
                {
                    subscription.group_subscription_id = this.id;
                    subscription.requires_forward_sync = 1;
                    subscription.update("local_id");
                    form.AddField("contact_id[]", subscription.contact_id);
                }
                StartCoroutine(Router.genericRoute("crm/jquery-update-campaign-subscription/", form));
            }
        }
        this.update("local_id");
        this.forwardSyncSuccess();
    }

    public CampaignSubscription[] getCampaignSubscriptions(int? contactId = null)
    {
        string extra = string.Empty;
        // Example: contactId 7 appends " AND `contact_id` = 7" to the filter; null returns every
        // subscription under this id.
        if (contactId != null) extra = " AND `contact_id` = " + contactId;
        CampaignSubscription[] campaignSubscriptions = Database.queryEntity<CampaignSubscription> ("SELECT * FROM `campaign_subscriptions` WHERE `group_subscription_id` = " + this.id + extra);
        return campaignSubscriptions;
    }

    public HashTag getHashTag() {
        HashTag[] hashTag = Database.queryEntity<HashTag>("SELECT * FROM `hash_tags` WHERE `id` = " + this.hash_tag_id + " LIMIT 1");
        // Returns null unless exactly one row matched.
        return (hashTag.Length == 1) ? hashTag[0] : null;
    }

    public Campaign getCampaign() {
        Campaign[] campaign = Database.queryEntity<Campaign>("SELECT * FROM `campaign` WHERE `id` = " + this.campaign_id);
        // Indexes [0] directly, so at least one matching campaign row must exist.
        return campaign[0];
    }
}
