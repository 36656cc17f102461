/*
 * Lists the user's teams by joining locally stored teams with the server's list. Begin loads the
 * local teams, sends their ids as known_ids[], and waits for onResponse. onResponse appends the
 * remote teams, saves verified ones and their leaders, and updates subscription counts. sortTeams
 * and initTiles then rebuild the list, and search and invite declines reuse the same two steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iGUI;
using UnityEngine;

public class TeamsIndex : ScratchBehaviour {
	public iGUIScrollView lstTeams;
	public TeamIndexTile tilePrefab;

	private List<Team> localTeams = new List<Team>();
	private List<Team> remoteTeams;
	/// <summary>
	/// Holds every team shown or searched: local teams first, then the ones the server returns.
	/// </summary>
	private List<Team> mergedTeams = new List<Team>(); 
	private Team[] sortedTeams;

	override public void Begin(object args) {
		Root.changePanelButtonState(Root.PanelButtonState.ActionWithSearch, Root.PanelAction.Custom);
		title = "Teams.PageName";
		WWWForm param = new WWWForm();
		localTeams = BaseEntity.selectAll<Team>().ToList();
		mergedTeams.AddRange(localTeams);

		foreach (Team team in localTeams) {
			param.AddField("known_ids[]", (int)team.id);
		}
		LoadingIndicator.show("Please Wait...");
		// The form is sent only when local teams exist; otherwise the request carries null.
		StartCoroutine(
			Router.genericRoute("team/", localTeams.Count > 0 ? param : null, onResponse)
		);
	}

	public override void onPlusButtonClicked() {
		Root.loadContentPanel("teams/team-edit");
	}

	private void onResponse(Response response) {
		
		LoadingIndicator.hide();
		if (response != null) {
			Dictionary<string, string>[] knownCounts = response.getEntity<Dictionary<string, string>[]>("known");
			remoteTeams = response.getEntity<Team[]>("teams").ToList();

			mergedTeams.AddRange(remoteTeams);
			// Only verified teams are saved locally. Their leader is marked linked and saved,
			// unless the leader is the current user.
			foreach (Team team in remoteTeams.Where(t => t.is_verified == 1).ToList()) {
				team.sync();
				if (team.leader_object.id != User.currentUserId) {
					team.leader_object.is_linked = 1;
					team.leader_object.sync();
				}
			}

			foreach (Dictionary<string, string> known in knownCounts) {
				// Single throws unless exactly one local team's id is a key in this entry. Each
				// entry is expected to map one known team id to its count.
				Team myLocalSubscribedTeam = localTeams.Single(t => known.ContainsKey(t.id.ToString()));
				myLocalSubscribedTeam.subscription_count = Int32.Parse(known[myLocalSubscribedTeam.id.ToString()]);
			}

			sortTeams();
			initTiles();
		}
	}

	public void onTeamInviteDeclined(Team team) {
		mergedTeams.Remove(team);
		sortTeams();
		initTiles();
	}

	private void initTiles() {
		// Orders by is_verified, so 0 comes before 1, and then by name. This overrides the
		// name-only order from sortTeams or from search.
		List<Team> tileContents = (from t in sortedTeams
			orderby t.is_verified, t.name
			select t).ToList();


		lstTeams.removeAll();
		lstTeams.setTileList(tileContents, tilePrefab);
		lstTeams.triggerEvent("Init");
		refresh();
	}

	/// <summary>
	/// Called every frame to render the visible tiles.
	/// </summary>
	private void Update() {
		lstTeams.smartRender<Team>();
	}

	protected override void initSearch(iGUIElement button) {
		// Search runs on the team names in mergedTeams, and its results replace sortedTeams before
		// the tiles are rebuilt.
		initSearch(mergedTeams, new [] { "name" }, (string searchText, List<Team> results) => {
			sortedTeams = results.ToArray();
			initTiles();
		});
	}

	private void sortTeams() {
		sortedTeams =
			(from g in mergedTeams
				orderby g.name
				select g).ToArray();
	}
}
