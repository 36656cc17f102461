/*
 * Shows one team's members, with controls chosen by the viewer's own role. Begin keeps the
 * arguments in a static, hides the role panels, and posts team_id to "team/view/". From the
 * response, the viewer's subscription becomes the static mySubscription that TeamMemberTile reads.
 * The role methods chain downward, so each role also gets the controls of the roles below it. The
 * view registers as the handler for tile permission and removal events and posts those changes to
 * the server.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using iGUI;

public class TeamsView : ScratchBehaviour
{
    public iGUIScrollView scrollView;
    public iGUIContainer cntLeaderTile;
    public iGUIPanel pnlTeamControls;
    public iGUIContainer cntSendAdd;
    public iGUIPanel pnlAdmin;
    public iGUIPanel pnlLeave;
    public iGUIPanel pnlAssignMembers;
    public iGUIPanel pnlMessageTeam;
    public iGUIButton btnEditTeam;
    public iGUIButton btnLeaveTeam;
    public iGUIButton btnAssignMembers;
    public iGUIButton btnMessageTeam;
    public iGUILabel lblEditTeam;
    public iGUILabel lblLeaveTeam;
    public iGUILabel lblAssignMembers;
    public iGUILabel lblMessageTeam;
    /// <summary>
    /// Static, so calling Begin with null reuses the team from the last call that passed Args.
    /// </summary>
    static Args args;
    Team team;
    List<TeamSubscription> subscriptions;
    public static TeamSubscription mySubscription;
    public TeamMemberTile tilePrefab;

    /// <summary>
    /// A struct, so Begin unboxes it with a cast; any other argument type throws
    /// InvalidCastException.
    /// </summary>
    public struct Args
    {
        public Team team { get; set; }
    }

    public override void Begin (object a)
    {
        if (a != null)
        {
            args = (Args)a;
        }

        team = args.team;
        Root.changePanelButtonState (Root.PanelButtonState.Back, Root.PanelAction.None);
        title = team.name;
        lblEditTeam.localize ("_Global.Edit");
        lblEditTeam.label.text = lblEditTeam.label.text.ToUpper ();
        lblLeaveTeam.localize ("_Global.Leave");
        lblLeaveTeam.label.text = lblLeaveTeam.label.text.ToUpper ();
        lblAssignMembers.localize ("Groups.AssignMembers");
        lblAssignMembers.label.text = lblAssignMembers.label.text.ToUpper ();
        lblMessageTeam.localize ("Teams.MessageTeam");
        lblMessageTeam.label.text = lblMessageTeam.label.text.ToUpper ();
        // Controls start collapsed at 0.1f height; enableUIAdministrator grows them to 0.25f.
        pnlTeamControls.setHeight (0.1f);
        // Every role-specific panel is switched off on each Begin and re-enabled only after the
        // response reveals the viewer's role.
        pnlAdmin.enabled = pnlAssignMembers.enabled = pnlMessageTeam.enabled = cntSendAdd.enabled =false;
        pnlLeave.enabled = true;
        initWebservice();
    }

    void onTeamListRetrieved(Response response)
    {
        LoadingIndicator.hide();
        var resData = response.data;
        subscriptions = response.getEntity<TeamSubscription[]>("team_subscriptions").ToList();
        // If the current user has no subscription in the list, an exception is thrown and no tiles
        // are built.
        if ((mySubscription = subscriptions.FirstOrDefault(s => s.user_id == User.currentUserId)) == null)
            throw new Exception("Something happened while trying to find a subscription for this team. Please verify.");
        
        // Member has no case, so members are left with only the leave panel.
        switch (mySubscription.permission_id)
        {
            case TeamSubscription.PermissionLevel.Leader:
                enableUILeader();
                break;
            case TeamSubscription.PermissionLevel.Administrator:
                enableUIAdministrator();
                break;
            case TeamSubscription.PermissionLevel.Coach:
                enableUICoach();
                break;
        }

        // Leaders get no leave button; enableUILeader has already hidden that panel.
        if (mySubscription.permission_id != TeamSubscription.PermissionLevel.Leader)
        {
            pnlLeave.setEnabled(true);
            btnLeaveTeam.clickCallback = onLeaveTeamButtonClicked;
        }

        initTiles ();
        refresh();
    }

    void initWebservice()
    {
        var qData = new WWWForm ();
        qData.AddField ("team_id", team.id.Value);
        LoadingIndicator.show ("Please Wait...");
        StartCoroutine(Router.genericRoute ("team/view/", qData, onTeamListRetrieved));
    }

    void initTiles()
    {
        // Sorts by permission_id ascending, then by full name within a level; this reruns on each
        // call, including after a removal.
        subscriptions = subscriptions.OrderBy(s => s.permission_id).ThenBy(s => s.user.full_name).ToList();
        scrollView.setTileList(subscriptions, tilePrefab);
        scrollView.triggerEvent ("Init");
        // Registered on every initTiles call, which binds the static tile events to this instance.
        TeamMemberTile.SetOnSubscriptionPermissionChangedHandler(OnSubscriptionPermissionChanged);
        TeamMemberTile.SetOnSubscriptionRemovedHandler (OnSubscriptionRemoved);
    }

    void OnSubscriptionPermissionChanged(int subscriptionId, TeamSubscription.PermissionLevel permissionId)
    {
        Debug.Log("Permission Changed: " + subscriptionId + " => " + permissionId);
        var pData = new WWWForm();
        pData.AddField("team_id", team.id.Value);
        pData.AddField("subscription_id", subscriptionId);
        pData.AddField("permission_id", (int)permissionId);
        // No response callback is given; the tile has already applied the change locally.
        StartCoroutine(Router.genericRoute("team/change-subscription-permission/", pData));
    }

    void OnSubscriptionRemoved(int subscriptionId)
    {
        Debug.Log("Removed: " + subscriptionId);
        var pData = new WWWForm();
        pData.AddField("team_id", team.id.Value);
        pData.AddField("subscription_id", subscriptionId);
        StartCoroutine(Router.genericRoute("team/remove-subscription/", pData));

        // The local list is filtered and the tiles are rebuilt right after the request starts,
        // without waiting for its result.
        subscriptions = subscriptions.Where(s => s.id != subscriptionId).ToList();
        initTiles();
    }

    void Update()
    {
        scrollView.smartRender<TeamSubscription>();
    }

    /// <summary>
    /// Leader calls Administrator, which calls Coach, so a leader gets all three sets of controls
    /// plus the edit button and a 0.9f scroll height.
    /// </summary>
    void enableUILeader()
    {
        pnlAdmin.setEnabled(true);
        pnlLeave.setEnabled(false);
        scrollView.setHeight(0.9f);
        btnEditTeam.clickCallback = onEditTeamButtonClicked;
        enableUIAdministrator();
    }

    void enableUIAdministrator()
    {
        pnlAssignMembers.setEnabled(true);
        pnlTeamControls.setHeight(0.25f);
        btnAssignMembers.clickCallback = onAssignMembersButtonClicked;
        enableUICoach();
    }

    void enableUICoach()
    {
        cntSendAdd.setEnabled(true);
        pnlMessageTeam.setEnabled(true);
        btnMessageTeam.clickCallback = onMessageTeamButtonClicked;
    }

    public override void onBackButtonClicked ()
    {
        // The back button first closes an open context menu instead of leaving the view.
        if (LongPressContextMenu.IsVisible)
        {
            LongPressContextMenu.hide();
            return;
        }

        base.onBackButtonClicked();
    }

    void onEditTeamButtonClicked (iGUIElement caller)
    {
        var eArgs = new TeamsEdit.Args
        {
            team = team,
            editMode = true
        };

        Root.loadContentPanel ("teams/team-edit", eArgs);
    }

    void onLeaveTeamButtonClicked (iGUIElement caller)
    {
        Alert.show (root, "Are you sure you want to leave this team?", "OK", "Cancel",() => {
            // A return of 1 from team.delete counts as success; the viewer's own subscription is
            // then removed through OnSubscriptionRemoved, which also posts the removal, before the
            // team index opens.
            if (team.delete (null) == 1)
            {
                OnSubscriptionRemoved(mySubscription.id.Value);
                Root.loadContentPanel("teams/index", true);
            }
        });    
    }

    public void onAssignMembersButtonClicked (iGUIElement e)
    {
        // The invite screen receives the current subscription list, which reflects any local
        // removals.
        var args = new TeamsInvite.Args
        {
            subscriptions = subscriptions
        };
        Root.loadContentPanel ("teams/team-invite", args);
    }

    void onMessageTeamButtonClicked (iGUIElement caller)
    {
        List<Team> teams = new List<Team> ();
        teams.Add (team);
        ConversationView.Args args = new ConversationView.Args {
            isNewMessage = false,
            recievedTeams = teams
        };

        Root.loadContentPanel ("messages/conversation-view", args);
    }

}
