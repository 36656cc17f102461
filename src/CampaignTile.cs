/*
 * Shows one campaign as a list tile, with a colour marker only for campaigns that have no user;
 * the keyword label is filled but hidden. Edit hands the campaign to the form in edit mode.
 */
using iGUI;
using UnityEngine;

public class CampaignTile : ListBoxPrefabTile
{
	public Campaign campaign;
	public iGUILabel lblCampaignName, lblCampaignKeyword;
	public iGUIButton btnEditCampaign;
	public iGUIImage imgColorIndicator;
	protected override void Begin (params object[] args)
	{
		campaign = entity as Campaign;
		imgColorIndicator.enabled = campaign.user_id == null;
		lblCampaignName.label.text = campaign.name;
		lblCampaignKeyword.label.text = campaign.keyword;
		lblCampaignKeyword.enabled = false;

		btnEditCampaign.clickCallback = delegate {
			CampaignEdit.campaign = campaign;
			CampaignEdit.operation = "edit";
			Root.loadContentPanel ("campaign/campaign form", true);
		};
	}

	public override void onRecycle (BaseEntity entity)
	{
		base.onRecycle (entity);
		Begin (null);
	}
}
