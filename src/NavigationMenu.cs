using System.Collections.Generic;
using UnityEngine;
using iGUI;

/// <summary>
/// Each entry holds a name, a localisation key and a panel path. The first entry has a fourth
/// element; a fifth names the entry's OnButtonClickSpecial.
/// </summary>
public class NavigationMenu : MonoBehaviour
{
	public iGUIListBox NavigationListBox;
	private List<string[]> _navMenuList;

	public NavigationMenu() 
	{
		_navMenuList = new List<string[]>();
		_navMenuList.Add(new string[] {"Dashboard","Dashboard.PageName","user/dashboard", "image link"});
		_navMenuList.Add(new string[] {"Messages","Messages.PageName","messages/index"});
		_navMenuList.Add(new string[] {"Teams","Teams.PageName","teams/index"});
		_navMenuList.Add(new string[] {"Settings", "Settings.PageName","settings/settings"});
		_navMenuList.Add(new string[] {"Help", "Support.HelpAndFeedback", "help/help"});
		_navMenuList.Add(new string[] {"Calendar", "Calendar.PageName", "calendar/calendar"});
		_navMenuList.Add(new string[] {"NewTask", "Calendar.NEWTASK", "calendar/calendar form", null, "NewEventButtonClickSpecial"});
		_navMenuList.Add(new string[] {"Groups", "Groups.PageName", "groups/groups", null, "NewGroupButtonClickSpecial"});
		_navMenuList.Add(new string[] {"NewCampaign", "Campaigns.NEWCAMPAIGN", "campaign/campaign form", null, "NewCampaignButtonClickSpecial"});
		_navMenuList.Add(new string[] {"Leaderboard", "Leaderboard.PageName", "social/leaderboard"});
		_navMenuList.Add(new string[] {"Followers", "Followers.PageName", "social/followers"});
		_navMenuList.Add(new string[] {"Following", "Following.PageName", "social/following"});
		_navMenuList.Add(new string[] {"Stats", "Stats.PageName", "stats/index"});
		_navMenuList.Add(new string[] {"Coach", "Coach.PageName", "coach/index"});
		_navMenuList.Add(new string[] {"ChangeImage", "ChangeImage.PageName", "settings/change-image"});
		_navMenuList.Add(new string[] {"SignOut", "_Global.SignOut", "", null, "LogoutButtonClickSpecial"});
	}

	void Start()
	{
		// One tile per entry: its name, the key of its label and the panel it opens.
		foreach (string[] entry in _navMenuList)
		{
			NavigationTile tile = this.loadPrefab<NavigationTile>("Custom Components/Navigation Tile");
			tile.name = entry[0];
			tile.LabelText = entry[1];
			tile.PanelToLoad = entry[2];
			tile.transform.parent = NavigationListBox.transform;
			// A fifth element names the OnButtonClickSpecial the entry runs first.
			if (entry.Length > 4)
				tile.gameObject.AddComponent(System.Type.GetType(entry[4]));
		}
		NavigationListBox.refreshRect();
	}
}
