/*
 * Models a tag that can act as a contact group, stored in hash_tags. It has helpers to reach its
 * contact group subscriptions, its contacts and its group campaign subscriptions. New and changed
 * tags queue insert or update transactions on SynctransactionHopper. When the server confirms the
 * first insert, child rows saved under the local id move to the server id, and the contact group
 * subscriptions are then forward synced.
 */
using System.Collections.Generic;
using System.Linq;

public class HashTag : BaseEntity
{
    public HashTag()
    {
        tableName = "hash_tags";
        // Lists each entity type that refers to a tag and the column holding that reference;
        // CampaignSubscription uses group_id rather than hash_tag_id.
        dependentTables = new Dictionary<System.Type, string>
        {
            {typeof(ContactGroupSubscription), "hash_tag_id"},
            {typeof(GroupCampaignSubscription), "hash_tag_id"},
            {typeof(CampaignSubscription), "group_id"}
        };
    }

    public string tag { get; set; }
    public int user_id { get; set; }
    public int is_group { get; set; }
    public string description { get; set; }

    [NotDatabaseField]
    public int groupSubscriptionCount = -1;

    public override string getGenericLabel()
    {
        return this.tag;
    }
    
    public override BaseEntity findLocalRecord<T>(string where)
    {
        return base.findLocalRecord<HashTag>(where);
    }

    public override ForwardSyncState forwardSync()
    {
        var state = base.forwardSync();
        if (state != ForwardSyncState.OkToSync) return state;

        var syncAction = "update";
        // A null or non-positive id means no server copy exists yet, so the transaction is an
        // insert.
        if (this.id == null || this.id <= 0)
        {
            syncAction = "insert";
        }
        SynctransactionHopper.add(new SyncTransaction("HashTag", syncAction, this));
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
        if (this.id == null || this.id <= 0)
        {

            // Children are read before id is replaced, because both queries filter on the current
            // local id.
            var contactGroups = this.getContactGroupSubscriptions();
            var groupCampaignSubscriptions = this.getGroupCampaignSubscriptions();
            this.id = (int)response.data["id"];

            foreach (ContactGroupSubscription con in contactGroups)
            {
                con.hash_tag_id = this.id.Value;
                con.update("local_id");
                // Contact group subscriptions are forward synced once they carry the server id;
                // group campaign subscriptions are only re-pointed and saved here.
                con.forwardSync();
            }

            foreach (GroupCampaignSubscription grp in groupCampaignSubscriptions)
            {
                grp.hash_tag_id = this.id.Value;
                grp.update("local_id");
            }
        }
        this.update("local_id");
        this.forwardSyncSuccess();
    }

    public ContactGroupSubscription[] getContactGroupSubscriptions()
    {
        ContactGroupSubscription[] contactGroups = Database.queryEntity<ContactGroupSubscription>("SELECT * FROM `contact_group_subscriptions` WHERE `hash_tag_id` = " + this.id);
        // Every call refreshes groupSubscriptionCount as a side effect.
        this.groupSubscriptionCount = contactGroups.Length;
        return contactGroups;
    }

    public Contact[] getContacts()
    {
        var contactGroupSubscriptions = this.getContactGroupSubscriptions();
        var contacts = new List<Contact>();
        foreach (var sub in contactGroupSubscriptions)
        {
            // Each subscription is forward synced while contacts are gathered. The first contacts
            // row for each subscription's contact_id is taken, in subscription order.
            sub.forwardSync();
            contacts.Add(Database.queryEntity<Contact>("SELECT * FROM `contacts` WHERE `id` = " + sub.contact_id)[0]);
        }
        return contacts.ToArray();
    }

    public GroupCampaignSubscription[] getGroupCampaignSubscriptions()
    {
        GroupCampaignSubscription[] groupCampaignSubscription = Database.queryEntity<GroupCampaignSubscription>("SELECT * FROM `group_campaign_subscriptions` WHERE `hash_tag_id` = " + this.id);
        return groupCampaignSubscription;
    }
}
