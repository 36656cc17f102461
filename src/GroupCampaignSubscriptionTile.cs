using System.Linq;
using iGUI;
using UnityEngine;

public class GroupCampaignSubscriptionTile : CheckBoxTile<Campaign>
{
    public iGUILabel lblCampaignName;
    public Campaign campaign;
    public HashTag group;

	/// <summary>
	/// Shows only the campaign name; the group field is never set here.
	/// </summary>
	protected override void Begin(params object[] args)
	{
		base.Begin(args);
		campaign = (Campaign)this.entity;
		//Setting up Tile Header from the campaign - only has a header
		lblCampaignName.label.text = campaign.name;
	}

    /// <summary>
    /// Tiles are reused while scrolling, so Begin runs again to show the new entity.
    /// </summary>
    public override void onRecycle(BaseEntity entity)
    {
        base.onRecycle(entity);
        Begin(null);
    }
}
