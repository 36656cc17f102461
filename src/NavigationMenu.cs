using System.Collections.Generic;
using UnityEngine;
using iGUI;

/// <summary>
/// Each entry holds a name, a localisation key and a panel path. The first entry has a fourth
/// element.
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
		}
		NavigationListBox.refreshRect();
	}
}
