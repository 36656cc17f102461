/*
 * Lets the user pick linked users to invite to a team. Begin keeps the linked local users who are
 * not yet in the passed subscriptions, sorted by name, and builds checkbox tiles for them. Done
 * posts the distinct selected ids with the team id and goes back when the reply arrives. Search
 * replaces the shown list and rebuilds the tiles.
 */
using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

public class TeamsInvite : ScratchBehaviour {

	public struct Args {
		public List<TeamSubscription> subscriptions {
			get;
			set;
		}
	}

	public iGUIScrollView scrollView;
	public CheckBoxTileUser tilePrefab;

	private List<User> filteredUsers;
	private List<User> sortedUsers;
	private Args args;

	override public void Begin(object a) {
		// The unboxing cast throws when anything other than an Args is passed.
		args = (Args)a;
		Root.changePanelButtonState(Root.PanelButtonState.BackWithSearch, Root.PanelAction.Done);
		title = "Teams.InviteUsers";
		// A user is kept only when they are linked and none of the subscriptions has their id.
		filteredUsers = BaseEntity.selectAll<User>().Where(u => u.is_linked == 1 && args.subscriptions.All((s) => s.user_id != u.id)).OrderBy(u => u.full_name).ToList();
		sortUsers();
		initTiles();
	}
	
	public override void onDoneButtonClicked() {
		LoadingIndicator.show(string.Empty);
		WWWForm p = new WWWForm();

		// Distinct removes duplicate ids in case one user is selected in more than one tile.
		IEnumerable<int?> users = CheckBoxTile<User>.getSelectedEntities(scrollView).Select(u => u.id).Distinct();
		
		// The team id comes from the static TeamsView.mySubscription, so that has to be set before
		// this page is used.
		p.AddField("team_id", TeamsView.mySubscription.team_id);

		foreach (int? user in users) {
			// Casting the nullable id throws if a selected user has no id.
			p.AddField("user_ids[]", (int)user);
		}

		// The response is ignored: the page hides the indicator and goes back however the request
		// turns out.
		StartCoroutine(Router.genericRoute("team/invite/", p, r => {
			LoadingIndicator.hide();
			Root.goBack(true);
		}));
	}

	private void initTiles() {
		scrollView.removeAll();
		scrollView.setTileList(sortedUsers, tilePrefab);
		scrollView.triggerEvent("Init");
		refresh();
	}

	protected override void initSearch(iGUIElement button) {
		initSearch(filteredUsers, new [] { "full_name" }, (string searchText, List<User> results) => {
			sortedUsers = new List<User>(results.ToArray());
			initTiles();
		});
	}

	private void sortUsers() {
		// Orders filteredUsers by full_name again, and the result becomes the initial tile list.
		sortedUsers =
			new List<User>(
				from g in filteredUsers
				orderby g.full_name
				select g);
	}

	/// <summary>
	/// Called every frame to render the visible tiles.
	/// </summary>
	private void Update() {
		scrollView.smartRender<User>();
	}
}
