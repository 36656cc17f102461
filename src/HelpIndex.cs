/*
 * Help screen that localizes each section description and opens the slide panel at the static
 * helpPanelIndex, read each time Begin runs.
 */
using iGUI;
using UnityEngine;

public class HelpIndex : ScratchBehaviour
{
	public iGUISlidePanel sldMain;
	internal static int helpPanelIndex;
	static HelpIndex instance;

	public iGUILabel lblDashboardDescription;
	public iGUILabel lblPeopleDescription;
	public iGUILabel lblGroupsDescription;
	public iGUILabel lblCampaignsDescription;
	public iGUILabel lblDripsDescription;
	
	public override void Begin(object args)
	{
		title = "Support.HelpAndFeedback";
		
		instance = this;
		
		lblDashboardDescription.localize("Help.Dashboard");
		lblPeopleDescription.localize("Help.People");
		lblGroupsDescription.localize("Help.Groups");
		lblCampaignsDescription.localize("Help.Campaigns");
		lblDripsDescription.localize("Help.Drips");

		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.None);
		
		sldMain.setActivePanel(helpPanelIndex);
	}

	public static void goToHelpPage()
	{
		// A negative index leaves the current screen as it is; otherwise the help panel loads and
		// its Begin shows that slide.
		if (helpPanelIndex < 0) return;
		Root.loadContentPanel("help/help", true);
	}
}
