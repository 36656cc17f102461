/*
 * Checks the teams area in two ways: by running taps on the phone as ann, and by sending server
 * calls as the other users. Setup and checks go through Post, which logs the named user in with
 * secret1 and returns the data member of the JSON reply. Team, Invite, Members and SetRole build
 * on Post to create teams, invite and accept users, read permission ids and change roles. Every
 * phone run starts from the teams list, and the results are checked on the screens, in the phone's
 * local tables through Rows, and on the server.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// The teams area, through the Player as a user runs it. ann is the paid user on the phone; bob, cara and dan
// (same company, so linked to her) act through the server as the app would.
public class TeamsTests
{
	/// <summary>
	/// Extends the shared sign-in steps with opening Teams from the side menu, so every run built
	/// by Cmds starts on the teams list.
	/// </summary>
	static readonly string[] SignIn = Phone.SignIn.Concat(new[] { "tap btnHamburger", "tap Teams/Button" }).ToArray();
	static readonly string[] ReopenTeams = { "tap btnHamburger", "tap Dashboard/Button", "tap btnHamburger", "tap Teams/Button" };

	static string[] Cmds(params string[] more) { return SignIn.Concat(more).ToArray(); }

	static Phone Company()
	{
		// All three users share secret1, which Post uses for every login.
		return Phone.Paid(("bob", "secret1"), ("cara", "secret1"), ("dan", "secret1"));
	}

	internal static JToken Post(Phone phone, string who, string route, params string[] form)
	{
		Dictionary<string, string> fields = new Dictionary<string, string>();
		// The form is read as name and value pairs, so ("team_id", "7", "user_ids[]", "12") gives
		// two fields. An odd count makes form[i + 1] throw, and a repeated name keeps its last
		// value.
		for (int i = 0; i < form.Length; i += 2) fields[form[i]] = form[i + 1];
		// Each call logs in again, so any user can act between the phone's runs without sharing a
		// session.
		return JObject.Parse(phone.Post(route, fields, phone.Login(who, "secret1")))["data"];
	}

	/// <summary>
	/// The user/ route answers with the record of whoever is logged in, so this returns that user's
	/// own id.
	/// </summary>
	internal static string Id(Phone phone, string who) { return (string)Post(phone, who, "user/")["user"]["id"]; }

	// A team led by leader; the joined users accept their invitation, the invited ones are left pending.
	static string Team(Phone phone, string leader, string name, string[] joined, params string[] invited)
	{
		string team = (string)Post(phone, leader, "team/create/", "name", name)["team"]["id"];
		Invite(phone, leader, team, joined, invited);
		return team;
	}

	internal static void Invite(Phone phone, string leader, string team, string[] joined, params string[] invited)
	{
		// Each user gets a separate invite request carrying a single id, first the ones who will
		// join and then the ones left pending.
		foreach (string who in joined.Concat(invited))
			Post(phone, leader, "team/invite/", "team_id", team, "user_ids[]", Id(phone, who));
		foreach (string who in joined)
			Post(phone, who, "team/respond-to-invite/", "subscription_id", (string)Post(phone, who, "team/")["teams"].First(t => (string)t["id"] == team)["subscription_id"], "is_accepted", "1");
	}

	// The members of a team as its leader sees them: full name => permission_id.
	static Dictionary<string, int> Members(Phone phone, string leader, string team)
	{
		// ToDictionary throws if two members share a full name.
		return Post(phone, leader, "team/view/", "team_id", team)["team_subscriptions"].ToDictionary(s => (string)s["user"]["full_name"], s => (int)s["permission_id"]);
	}

	static void SetRole(Phone phone, string leader, string team, string who, int level)
	{
		// Names are matched as who plus " Tester", so "ann" finds "ann Tester", and the call sends
		// that subscription's id, not the user id.
		string sub = (string)Post(phone, leader, "team/view/", "team_id", team)["team_subscriptions"].First(s => (string)s["user"]["full_name"] == who + " Tester")["id"];
		Post(phone, leader, "team/change-subscription-permission/", "team_id", team, "subscription_id", sub, "permission_id", level.ToString());
	}

	[Fact]
	public void ListSearchAcceptAndDeclineInvitations()
	{
		using (Phone phone = Company())
		{
			string bravo = Team(phone, "bob", "Bravo", new[] { "cara" }, "ann");
			string delta = Team(phone, "dan", "Delta", new string[0], "ann");
			// With the Del search still set, Delta is the only row left, so Decline acts on it and
			// Accept then acts on Bravo.
			string output = phone.Run(Cmds("screen", "type btnSearch Del", "screen", "tap btnDecline", "screen", "tap btnAccept", "screen"));
			// Screens are split on blank lines, and TrimEnd stops a trailing blank line from
			// leaving an empty last piece.
			string[] screens = output.TrimEnd().Split("\n\n");
			string list = screens.First(x => x.Contains("TEAMS") && x.Contains("Delta")), last = Phone.LastScreen(output);
			// The counts leave out ann's pending invites: Bravo (2) is bob and cara, and Delta (1)
			// is dan.
			Assert.Contains("lblTeamName [label] Bravo (2)", list);
			Assert.Contains("Leader: bob Tester", list);
			Assert.Contains("lblTeamName [label] Delta (1)", list);
			Assert.Contains("Leader: dan Tester", list);
			Assert.Contains(screens, x => x.Contains("Delta (1)") && !x.Contains("Bravo"));
			// The declined invitation leaves the list at once; the accepted one loses its buttons.
			Assert.DoesNotContain("Delta", last);
			Assert.Contains("Bravo (2)", last);
			Assert.DoesNotContain("btnAccept", last);
			// Only the accepted team is marked verified in the phone's own table.
			Assert.Equal("Bravo", phone.Rows("SELECT name FROM teams WHERE is_verified = 1").Single()["name"]);
			// Accepting joins ann with permission 4, the level the role test below shows as a
			// plain member.
			Assert.Equal(4, Members(phone, "bob", bravo)["ann Tester"]);
			// Declining removes ann from Delta on the server as well, which leaves only dan.
			Assert.Equal(new[] { "dan Tester" }, Members(phone, "dan", delta).Keys);
		}
	}

	[Fact]
	public void CreateNeedsANameThenEditRenamesAndDeleteRemovesTheTeam()
	{
		using (Phone phone = Company())
		{
			// The first Done has no name, so it raises the required alert; after OK the team is
			// named Alpha, and a second Done opens the team page before MESSAGE TEAM is tapped.
			string output = phone.Run(Cmds("tap btnPlus", "tap btnDone", "screen", "tap btnConfirm", "type txtTeamName Alpha", "tap btnDone", "screen", "tap btnMessageTeam"));
			Assert.Contains(output.Split("\n\n"), x => x.Contains("NEWTEAM") && x.Contains("This field is required."));
			string view = output.Split("\n\n").Last(x => x.Contains("lblPageTitle [label] ALPHA"));
			foreach (string shown in new[] { "EDIT", "ASSIGN MEMBERS", "MESSAGE TEAM", "lblFullName [label] ann Tester", "lblTitle [label] Leader", "lblTodayCount" })
				Assert.Contains(shown, view);
			// The leader gets no LEAVE button.
			Assert.DoesNotContain("LEAVE", view);
			// MESSAGE TEAM opens the conversation page addressed to the team.
			Assert.Contains("lblTo [label] Alpha", Phone.LastScreen(output));
			string team = (string)Post(phone, "ann", "team/")["teams"].Single(t => (string)t["name"] == "Alpha")["id"];

			output = phone.Run(Cmds("tap btnTrigger", "tap btnEditTeam", "type txtTeamName Alpha Two", "tap btnDone"));
			Assert.Contains("lblPageTitle [label] ALPHA TWO", Phone.LastScreen(output));
			// The rename must reach both the phone's table and the server.
			Assert.Equal("Alpha Two", phone.Rows("SELECT name FROM teams").Single()["name"]);
			Assert.Equal("Alpha Two", (string)Post(phone, "ann", "team/")["teams"].Single()["name"]);

			// Delete asks for confirmation first; after OK the phone goes back to the list and the
			// team is gone from the phone and the server.
			output = phone.Run(Cmds("tap btnTrigger", "tap btnEditTeam", "tap btnDelete", "screen", "tap btnConfirm"));
			Assert.Contains("Are you sure you want to delete this?", output);
			Assert.Contains("lblPageTitle [label] TEAMS", Phone.LastScreen(output));
			Assert.DoesNotContain("Alpha", Phone.LastScreen(output));
			Assert.Empty(phone.Rows("SELECT name FROM teams"));
			Assert.Empty(Post(phone, "ann", "team/")["teams"]);
		}
	}

	[Fact]
	public void EachRoleGetsItsButtonsAndAMemberLeaves()
	{
		using (Phone phone = Company())
		{
			string bravo = Team(phone, "bob", "Bravo", new[] { "ann", "cara" });
			// Level 3 shows as Coach, and level 2 below shows as Administrator.
			SetRole(phone, "bob", bravo, "ann", 3);
			// A coach sees the points and may message the team, but gets no menu on a member.
			string coach = Phone.LastScreen(phone.Run(Cmds("tap btnTrigger", "tap btnTrigger")));
			foreach (string shown in new[] { "lblTitle [label] Coach", "lblTodayCount", "MESSAGE TEAM", "LEAVE" })
				Assert.Contains(shown, coach);
			// clickEater comes only with a member's menu, so its absence means a coach has no such
			// menu.
			foreach (string hidden in new[] { "EDIT", "ASSIGN MEMBERS", "clickEater" })
				Assert.DoesNotContain(hidden, coach);

			SetRole(phone, "bob", bravo, "ann", 2);
			string admin = Phone.LastScreen(phone.Run(Cmds("tap btnTrigger", "tap btnTrigger")));
			foreach (string shown in new[] { "lblTitle [label] Administrator", "ASSIGN MEMBERS", "MESSAGE TEAM", "LEAVE", "btnTrigger [button] Set as Coach" })
				Assert.Contains(shown, admin);
			Assert.DoesNotContain("EDIT", admin);

			SetRole(phone, "bob", bravo, "ann", 4);
			string output = phone.Run(Cmds("tap btnTrigger", "screen", "tap btnLeaveTeam", "screen", "tap btnConfirm"));
			// Picks the last Bravo screen that is not the leave confirmation, which is ann's team
			// page as a member.
			string member = output.Split("\n\n").Last(x => x.Contains("BRAVO") && !x.Contains("leave this team"));
			Assert.Contains("LEAVE", member);
			foreach (string hidden in new[] { "lblTodayCount", "MESSAGE TEAM", "ASSIGN MEMBERS", "EDIT" })
				Assert.DoesNotContain(hidden, member);
			Assert.Contains("Are you sure you want to leave this team?", output);
			Assert.Contains("lblPageTitle [label] TEAMS", Phone.LastScreen(output));
			Assert.DoesNotContain("Bravo", Phone.LastScreen(output));
			Assert.Empty(phone.Rows("SELECT name FROM teams"));
			// Leaving takes ann off the team on the server too, while bob still leads it.
			Assert.False(Members(phone, "bob", bravo).ContainsKey("ann Tester"));
		}
	}

	[Fact]
	public void InviteLinkedUsersAndDoneWithNobodyLeft()
	{
		using (Phone phone = Company())
		{
			// Creates Alpha and invites cara through the search, then three more rounds each tick
			// the first box shown until nobody is left, and finally opens the empty page and taps
			// Done.
			string output = phone.Run(Cmds("tap btnPlus", "type txtTeamName Alpha", "tap btnDone", "tap btnAssignMembers", "screen", "type btnSearch cara", "tap checkBox", "tap btnDone", "screen",
				"tap btnAssignMembers", "tap checkBox", "tap btnDone", "tap btnAssignMembers", "tap checkBox", "tap btnDone", "tap btnAssignMembers", "tap checkBox", "tap btnDone",
				"tap btnAssignMembers", "screen", "tap btnDone"));
			string[] screens = output.Split("\n\n");
			string offered = screens.First(x => x.Contains("INVITE USERS"));
			foreach (string name in new[] { "bob Tester", "cara Tester", "dan Tester", "Demo User" })
				Assert.Contains("label [label] " + name, offered);
			Assert.DoesNotContain("ann Tester", offered);
			Assert.Contains(screens, x => x.Contains("ALPHA") && x.Contains("cara Tester") && x.Contains("Member (Pending)") && !x.Contains("bob Tester"));
			// With everyone invited the page offers nobody, and Done still returns to the team.
			Assert.DoesNotContain("checkBox", screens.Last(x => x.Contains("INVITE USERS")));
			Assert.Contains("lblPageTitle [label] ALPHA", Phone.LastScreen(output));
			// Splitting on "(Pending)" gives one more piece than there are matches, so 5 pieces
			// means the four invited users are all pending.
			Assert.Equal(5, Phone.LastScreen(output).Split("(Pending)").Length);
			JToken invite = Post(phone, "cara", "team/")["teams"].Single();
			Assert.Equal("Alpha", (string)invite["name"]);
			// Cara has not answered, so her copy of the team is still unverified.
			Assert.Equal(0, (int)invite["is_verified"]);
		}
	}

	[Fact]
	public void LeaderChangesAMembersRoleThenRemovesThem()
	{
		using (Phone phone = Company())
		{
			string alpha = Team(phone, "ann", "Alpha", new[] { "bob", "cara" });
			// The listBox/1 and listBox/2 taps lead to the coach warning and the remove
			// confirmation, and the asserts below check both outcomes.
			string output = phone.Run(Cmds("tap btnTrigger", "tap btnTrigger", "screen", "tap listBox/1/btnTrigger", "screen", "tap btnConfirm", "screen",
				"tap btnTrigger", "tap listBox/2/btnTrigger", "screen", "tap btnConfirm"));
			string[] screens = output.Split("\n\n");
			string menu = screens.First(x => x.Contains("clickEater"));
			Assert.Contains("Set as Administrator", menu);
			Assert.Contains("Set as Coach", menu);
			Assert.Contains("Remove", menu);
			// The menu does not offer a member the role they already have.
			Assert.DoesNotContain("Set as Member", menu);
			Assert.Contains(screens, x => x.Contains("A coach can see the activity and points of every team member. Continue?"));
			// After the warning is confirmed, the member's title reads Coach and no dialog is
			// left.
			Assert.Contains(screens, x => x.Contains("lblTitle [label] Coach") && !x.Contains("btnConfirm"));
			Assert.Contains("Are you sure you want to remove this member from the team?", output);
			Assert.Contains("bob Tester", Phone.LastScreen(output));
			Assert.DoesNotContain("cara Tester", Phone.LastScreen(output));
			// The keys are sorted because a Dictionary gives no fixed order when enumerated.
			Assert.Equal(new[] { "ann Tester", "bob Tester" }, Members(phone, "ann", alpha).Keys.OrderBy(k => k));
		}
	}
}
