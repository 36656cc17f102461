/*
 * Requests the user's followers, shows their count and adds a FollowerTile for each with args
 * true, so the tiles stay in place and redraw their sign when toggled. refresh runs once after all
 * tiles are added.
 */
using iGUI;

public class SocialFollowers : ScratchBehaviour
{
	private User[] users;

	public iGUIListBox lstList;
	public iGUILabel lblFollowerCount;
	
	public override void Begin (object args)
	{
		title = "Followers.PageName";
		StartCoroutine (Router.genericRoute ("social/followers/", onResponse));
	}
	
	void onResponse (Response response)
	{
		users = response.getEntity<User[]> ("followers");
		lblFollowerCount.label.text = users.Length.ToString();
		
		foreach (User user in users) {
			FollowerTile tile = Extensions.loadPrefab<FollowerTile> (this, "Content Panels/social/etc/Follower Tile");
			tile.initialize (lstList, user, new object[]{ true });
		}
		
		refresh ();
	}
}
