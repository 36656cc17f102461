/*
 * Checkbox tile that labels itself with its campaign's name; a recycle reruns Begin with null
 * args.
 */
using UnityEngine;
using iGUI;

public class RecruitCampaignSubscriptionTile : CheckBoxTile <Campaign>
{

	public iGUILabel lblCampaignName;

	public Campaign campaign;
	public Contact contact;

	protected override void Begin (object[] args) {
		base.Begin(args);
		campaign = entity as Campaign;

		lblCampaignName.label.text = campaign.name;
	}

	public override void onRecycle(BaseEntity entity) {
		base.onRecycle(entity);
		Begin (null);
	}
}
