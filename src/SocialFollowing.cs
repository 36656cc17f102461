/*
 * Requests the users being followed, shows their count and adds a FollowerTile for each with args
 * false, so every tile starts as followed and is removed from the list once toggled.
 */
using iGUI;

public class SocialFollowing : ScratchBehaviour
{
	private User[] users;

	public iGUIListBox lstList;
	public iGUILabel lblFollowingCount;
	
	public override void Begin (object args)
	{
		title = "Following.PageName";
		StartCoroutine (Router.genericRoute ("social/following/", onResponse));
	}
	
	void onResponse (Response response)
	{
		users = response.getEntity<User[]> ("following");
		lblFollowingCount.label.text = users.Length.ToString();
		
		foreach (User user in users) {
			FollowerTile tile = Extensions.loadPrefab<FollowerTile> (this, "Content Panels/social/etc/Follower Tile");
			tile.initialize (lstList, user, new object[]{ false });
			// Always decrements: each tile here starts followed and is removed after its first
			// toggle, so its single event is an unfollow; a count of 5 becomes 4.
			tile.onFollowStatusChanged += (isFollowing) => 
			{
				int newVal = int.Parse(lblFollowingCount.label.text);
				newVal--;
				lblFollowingCount.label.text = newVal.ToString();
			};
		}
		
		refresh ();
	}
}
