/*
 * Fills a reusable list tile from a group: its name with member count, its description, and a
 * details button that stores the group in GroupDetails.group and opens the details panel.
 * onRecycle re-runs Begin so a reused tile shows its new entity.
 */
using iGUI;
using UnityEngine;

public class GroupTile : ListBoxPrefabTile
{
    public iGUIImage imgGroup;
    public iGUIImage imgFavorite;
    public iGUILabel lblGroupName;
    public iGUILabel lblGroupDescription;
    public iGUILabel lblMoreDetails;
    public iGUIButton btnFavoriteToggle;
    public iGUIButton btnGroupDetails;

    public HashTag group;

    protected override void Begin(params object[] args)
    {
        group = (HashTag)this.entity;

        int contactGroupSubscriptionCount = group.groupSubscriptionCount;

        // A count of -1 means none is stored, so the subscriptions are counted instead; tag Team
        // with 3 subscriptions shows Team (3).
        if (contactGroupSubscriptionCount == -1)
            contactGroupSubscriptionCount = group.getContactGroupSubscriptions().Length;

        this.lblGroupName.label.text = group.tag + " (" + contactGroupSubscriptionCount + ")";
        this.lblGroupDescription.label.text = group.description;
		
		lblMoreDetails.label.localize("_Global.MoreDetails");

        btnFavoriteToggle.clickCallback = (iGUIElement a) =>
        {
        };

        btnGroupDetails.clickCallback = (iGUIElement a) =>
        {
            GroupDetails.group = group;
            Root.loadContentPanel("groups/group-details", true);
        };
    }

    public override void onRecycle(BaseEntity entity)
    {
        base.onRecycle(entity);
        Begin(null);
    }

}
