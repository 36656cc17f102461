/*
 * Shows the leaderboard. A loading indicator stays up from the request until the response has
 * become one LeaderboardTile per user and the list has been refreshed, and lblUserCount shows how
 * many users came back.
 */
using iGUI;

public class SocialIndex : ScratchBehaviour
{
	private User[] users;
	public iGUIListBox lstList;
	
	public override void Begin (object args)
	{
		title = "Leaderboard.PageName";

		LoadingIndicator.show (string.Empty);
		StartCoroutine (Router.genericRoute ("social/leaderboard/", onResponse));
	}
	
	void onResponse (Response response)
	{
		users = response.getEntity<User[]> ("user_list");
		lblUserCount.label.text = users.Length.ToString();
		
		foreach (User user in users) 
		{
			LeaderboardTile tile = Extensions.loadPrefab<LeaderboardTile> (this, "Content Panels/social/etc/Leaderboard Tile");
			tile.initialize (lstList, user);
		}
		
		refresh ();
		LoadingIndicator.hide ();
	}

	public iGUILabel lblUserCount;
	public LeaderboardTile leaderboardTilePrefab;
}
