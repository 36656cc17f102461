/*
 * Shows one team subscription as a leaderboard row. The user's title is set to the permission name
 * plus a pending marker before the user is passed to LeaderboardTile.Begin. A long press opens a
 * menu for changing the member's permission or removing the member. That menu only opens for a
 * viewer at Administrator rank or above and for a member who ranks below the viewer. The code
 * treats a lower permission_id as a higher rank. Choices raise static events that TeamsView
 * registers for, and the server calls are made there.
 */
using UnityEngine;
using System.Collections.Generic;
using iGUI;

public class TeamMemberTile : LeaderboardTile
{
  public iGUIContainer cntStats;
  public iGUIButton btnTrigger;
  public iGUILabel lblRole;
  public iGUILabel lblToday;
  public iGUILabel lblWeek;

  TeamSubscription subscription;

  /// <summary>
  /// Each static event holds one handler set by the setters below; assignment replaces any earlier
  /// one, so only the most recently registered view is notified.
  /// </summary>
  public static event SubscriptionPermissionChange OnSubscriptionPermissionChanged;
  public static event SubscriptionRemove OnSubscriptionRemoved;
  /// <summary>
  /// Called with the member's subscription id and the new level.
  /// </summary>
  public delegate void SubscriptionPermissionChange(int subscriptionId, TeamSubscription.PermissionLevel permissionId);
  public delegate void SubscriptionRemove(int subscriptionId);

  protected override void Begin (object[] args)
  {
      subscription = (TeamSubscription)entity;
      // The title is written onto the subscription's own User object, which is then passed to
      // LeaderboardTile.Begin.
      user = subscription.user;
      string statusString = (subscription.is_verified == 0) ? " (" + Language.getString("_Global.Pending") + ")" : string.Empty;
      user.title = subscription.getPermissionName() + statusString;
      lblToday.localize ("_Global.Today");
      lblWeek.localize ("_Global.Week");

      // The stats container is enabled only for viewers at Coach rank or above.
      if (TeamsView.mySubscription.permission_id <= TeamSubscription.PermissionLevel.Coach)
      {
          cntStats.setEnabled(true);
      }

      // Plain assignment rather than += keeps recycled tiles from stacking handlers.
      btnTrigger.clickCallback = onBtnTriggerLongPress;
      base.Begin(new User[] {user});
  }

  public override void onRecycle (BaseEntity entity)
  {
      base.onRecycle(entity);
      Begin(null);
  }

  void onBtnTriggerLongPress (iGUIElement e)
  {
      // Example: an Administrator long-pressing another Administrator hits
      // subscription.permission_id <= mine and gets no menu, as does any viewer ranked below
      // Administrator.
      if (LongPressContextMenu.IsVisible || TeamsView.mySubscription.permission_id > TeamSubscription.PermissionLevel.Administrator ||
          subscription.permission_id <= TeamsView.mySubscription.permission_id) return;

      var permissionOptions = new Dictionary<string, LongPressContextMenu.OnItemSelected>();

      // Only levels that differ from the current one are offered, Leader is never offered, and
      // Remove is always added last.
      if (subscription.permission_id != TeamSubscription.PermissionLevel.Administrator)
          permissionOptions.Add(Language.getString("Permissions.SetAsAdministrator"), (item) => onPermissionSelected(TeamSubscription.PermissionLevel.Administrator));

      if (subscription.permission_id != TeamSubscription.PermissionLevel.Coach)
          permissionOptions.Add(Language.getString("Permissions.SetAsCoach"), (item) => onPermissionSelected(TeamSubscription.PermissionLevel.Coach));

      if (subscription.permission_id != TeamSubscription.PermissionLevel.Member)
          permissionOptions.Add(Language.getString("Permissions.SetAsMember"), (item) => onPermissionSelected(TeamSubscription.PermissionLevel.Member));

      // onDeleteSelected already matches OnItemSelected, so it is passed directly; its item id is
      // ignored.
      permissionOptions.Add(Language.getString("Teams.Remove"), onDeleteSelected);

      LongPressContextMenu.show(permissionOptions);
  }

  void onPermissionSelected(TeamSubscription.PermissionLevel permissionId)
  {
      // Promotions to Administrator or Coach need confirmation in an alert; demotion to Member
      // applies at once, and any other level does nothing.
      switch(permissionId)
      {
          case TeamSubscription.PermissionLevel.Administrator:
              Alert.show(iGUIRoot.instance, Language.getString("Permissions.AdministratorDescription"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), 
                         () => setNewPermissions(permissionId));
              break;
          case TeamSubscription.PermissionLevel.Coach:
              Alert.show(iGUIRoot.instance, Language.getString("Permissions.CoachDescription"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), 
                         () => setNewPermissions(permissionId));
              break;
          case TeamSubscription.PermissionLevel.Member:
              setNewPermissions(permissionId);
              break;
      }
  }

  void setNewPermissions(TeamSubscription.PermissionLevel permissionId)
  {
      // The local tile is updated and redrawn through onRecycle before the handler posts the
      // change, so the screen does not wait for the server.
      subscription.permission_id = permissionId;
      this.onRecycle(entity);

      if (OnSubscriptionPermissionChanged != null)
          OnSubscriptionPermissionChanged(subscription.id.Value, permissionId);
  }

  void onDeleteSelected(int itemId)
  {
      // Only raises the removal event after confirmation; the handler rebuilds the tile list.
      Alert.show(iGUIRoot.instance, Language.getString("Teams.RemoveMemberConfirm"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), 
                 () => { if (OnSubscriptionRemoved != null) OnSubscriptionRemoved(subscription.id.Value); });
  }

  public static void SetOnSubscriptionPermissionChangedHandler(SubscriptionPermissionChange handler)
  {
      OnSubscriptionPermissionChanged = handler;
  }

  public static void SetOnSubscriptionRemovedHandler(SubscriptionRemove handler)
  {
      OnSubscriptionRemoved = handler;
  }
}
