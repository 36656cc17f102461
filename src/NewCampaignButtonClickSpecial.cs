/// <summary>
/// Sets the campaign editor to create a fresh campaign.
/// </summary>
public class NewCampaignButtonClickSpecial : OnButtonClickSpecial
{
	public override void invoke ()
	{
		CampaignEdit.operation = "create";
		CampaignEdit.freshCampaign = true;
	}
}
