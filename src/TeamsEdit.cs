/*
 * Edits a team or creates a new one: it binds the name field, validates it when Done is pressed,
 * and posts to the create or edit route. The reply updates the local team or replaces it, and then
 * the team view opens. In edit mode a delete button is shown. After confirmation it deletes the
 * local team, posts the delete, and returns to the team list.
 */
using iGUI;
using UnityEngine;

public class TeamsEdit : ScratchBehaviour {
	public iGUITextfield txtTeamName;
	public iGUILabel lblGroupMembers;
	public iGUILabel lblGroupCampaigns;
	public iGUILabel lblDelete;
	public iGUIButton btnGroupMembers;
	public iGUIButton btnGroupCampaigns;
	public iGUIButton btnDelete;
	public iGUIContainer cntDelete;

	/// <summary>
	/// Passed to Begin. editMode defaults to false, so a caller that passes only a team opens the
	/// page in create mode.
	/// </summary>
	public struct Args {
		public Team team {
			get;
			set;
		}

		public bool editMode {
			get;
			set;
		}
	}

	private Team team;
	private Args args;

	override public void Begin(object a) {
		// With no arguments, a blank Team is created and the page works in create mode.
		if (a == null) {
			args = new Args {team = new Team()};
		}
		else {
			// This unboxing cast throws InvalidCastException when anything other than an Args is
			// passed.
			args = (Args)a;
		}

		team = args.team;
		requiresBackConfirmation = true;
		Root.changePanelButtonState(Root.PanelButtonState.Back, Root.PanelAction.Done);
		// The title always joins "New" and "Team" in uppercase, in edit mode too.
		title = Language.getString("_Global.New").ToUpper() + Language.getString("Teams.Team").ToUpper();
		lblDelete.localize("_Global.Delete");
		lblDelete.label.text = lblDelete.label.text.ToUpper();
		// A null id marks a team that has not been saved yet, so the member and chat labels are
		// set only for teams that already exist.
		if (team.id != null) {
			lblGroupMembers.label.text = Language.getString("_Global.AddMembers").ToUpper();
			lblGroupCampaigns.label.text = Language.getString("Teams.TeamChat").ToUpper();
		}
		txtTeamName.bind(team, "name", Language.getString("Teams.TeamName"), TouchScreenKeyboardType.Default);

		// The delete container and its callback are enabled only in edit mode.
		if (args.editMode) {
			cntDelete.enabled = true;
			btnDelete.clickCallback = deleteButtonClicked;
		}
	}
	
	public override void onDoneButtonClicked() {
		validate();
	}

	/// <summary>
	/// Uses the same message-merging approach as the other forms, but marks failing fields by their
	/// label colour.
	/// </summary>
	private void validate() {
		ValidatedForm validated = new ValidatedForm();
		validated.add("name", txtTeamName.value, new [] { ValidatedForm.ValidationType.NotNullOrEmpty }, txtTeamName);

		if (validated.isValid()) {
			submit();
		}
		else {
			string errMsg = "";
			int errCnt = validated.errors.Count;
			string nl = "";
			if (errCnt > 0) {
				nl = "\n\n";
			}
			foreach (ValidatedForm.ValidatedItem item in validated.errors) {
				foreach (string err in item.validationErrors) {
					Debug.Log(item.key + ": " + err);
					if (errMsg.Contains(err)) {
						Debug.Log("Following message already exists in string: " + err);
					}
					else {
						errMsg += err + nl;
					}
				}
			}

			Alert.show(root, errMsg, "OK", null, null, null);

			foreach (ValidatedForm.ValidatedItem vi in validated.errors) {
				if (vi.fieldObject == null) {
					continue;
				}
				vi.fieldObject.setLabelColor(Color.red);
			}
		}
	}

	private void submit() {
		WWWForm p = new WWWForm();
		// Either "team/edit/" or "team/create/", depending on editMode.
		string url = "team/" + (args.editMode ? "edit" : "create") + "/";
		p.AddField("name", team.name);
		if (team.id != null) {
			// The cast unboxes the nullable id, so this runs only when the id is set.
			p.AddField("team_id", (int)team.id);
		}

		LoadingIndicator.show("Please Wait...");
		StartCoroutine(Router.genericRoute(url,p, onTeamCreate));
	}

	private void onTeamCreate(Response response) {
	    LoadingIndicator.hide();
		Team newTeam = response.getEntity<Team>("team");
	    // An existing team keeps the same object: only its name is copied and saved locally, keyed
	    // by "local_id". A new team is replaced by the one the server returns.
	    if (team.id != null) { //if editing, edit local team
		    team.name = newTeam.name;
			team.update("local_id");
	    }
	    else {
		    team = newTeam;
	    }

		Root.loadContentPanel("teams/team-view", new TeamsView.Args { team = team});	
	}

	private void deleteButtonClicked(iGUIElement e) {
		Alert.show(Root.instance.root, Language.getString("_Global.AreYouSureDelete"), Language.getString("_Global.Ok"), Language.getString("_Global.Cancel"), deleteConfirmed, deleteCancelled);
	}

	private void deleteConfirmed() {
		LoadingIndicator.show("");
		WWWForm p = new WWWForm();
		p.AddField("team_id", (int)team.id);
		// The local record is deleted before the server request starts. The callback ignores the
		// response and always goes to the team list.
		team.delete();
		StartCoroutine(Router.genericRoute("team/delete/", p, (r) => {
			LoadingIndicator.hide();
			Root.loadContentPanel ("teams/index", true);
		}));
	}

	private void deleteCancelled() {
		Debug.Log("Group Deletion Cancelled");
	}
}
