/*
 * Renders one team in a team list. Each row shows the name with its subscription count and the
 * leader's name. Accept and decline buttons appear only while the invite is unverified, and
 * tapping the row opens the team view only once the team is verified.
 */
using UnityEngine;
using iGUI;

public class TeamIndexTile : ListBoxPrefabTile
{
	public iGUILabel lblTeamName;
	public iGUILabel lblAdminNames;
	public iGUIContainer cntGroupMembershipIndicator;
	public iGUIButton btnTrigger;
	public iGUIContainer cntVerifyButtons;
	public iGUIButton btnAccept;
	public iGUIButton btnDecline;
	Team team;

	protected override void Begin (object[] args)
	{
	    team = (Team)entity;
        lblTeamName.label.text = team.name + " (" + team.subscription_count + ")";
		lblAdminNames.label.text = Language.getString ("Teams.Leader") + ": " + team.leader_object.full_name;
		cntVerifyButtons.enabled = (team.is_verified == 0);

		// Accept and decline share one handler, which passes this userData (1 or 0) straight to
		// respondToInvite.
		btnAccept.userData = 1;
		btnDecline.userData = 0;
		btnAccept.clickCallback = btnDecline.clickCallback = onBtnVerifyClick;
		btnTrigger.clickCallback = onBtnTriggerClick;
	}

	void onBtnVerifyClick (iGUIElement e)
	{
		team.respondToInvite ((int)e.userData);
		// Accepting hides the buttons and refreshes the tile's rect; declining asks the current
		// TeamsIndex screen to drop the team.
		if (e == btnAccept)
		{
			cntVerifyButtons.enabled = false;
			container.refreshRect ();
		} else {
			((TeamsIndex)(ScratchBehaviour.scratchInstance)).onTeamInviteDeclined (team);
		}
	}

	void onBtnTriggerClick (iGUIElement e)
	{
	    if (team.is_verified == 0)
	    {
	        return;
	    }

		TeamsView.Args args = new TeamsView.Args {
            team = team
		};

		Root.loadContentPanel ("teams/team-view", args);
	}

	public override void onRecycle (BaseEntity entity)
	{
		base.onRecycle (entity);
		// Recycled tiles rerun Begin so the labels and callbacks match the new entity.
		Begin(null);
	}

	void Update()
	{
		// Every frame, the tile is resized to the scroll view whenever the widths differ.
		float sW = scrollView.areaWidth;
		float cW = container.getAbsoluteRect().width;
        if (cW != sW)
            container.setWidth(scrollView.getAbsoluteRect().width);
	}
}
