/*
 * Drives the app's groups screens end to end through a Phone, which plays scripted taps and
 * typing, prints each screen, and exposes both the local database and the server. Each test first
 * calls Account to seed a paid account with three contacts and one campaign on the server. It then
 * runs a command script that starts from sign-in and checks three things: the printed screens, the
 * local rows, and the server's full-sync answer. Screens flattens each printed screen to one line
 * so assertions can match across controls. AddBobCara starts on the details page that NewHot ends
 * on, so the two must run in that order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// The groups area, through the Player as a user runs it.
public class GroupsTests
{
	/// <summary>
	/// Set by Account and read by ServerRows, so Account must run before any server check; xUnit
	/// builds a new instance per test, so it is never shared between tests.
	/// </summary>
	string cookie;

	// A paid account whose contacts Bob, Cara, Dan and campaign "Spring Drive" are on the server before the app's first sync.
	Phone Account()
	{
		Phone phone = Phone.Paid();
		cookie = phone.Login("ann", "secret1");
		// Ids count down from -1 and numbers up from 5550001000: Bob gets id -1 and "5550001000",
		// and Dan (i = 2) gets id -3 and "5550001002".
		List<(string, object)> rows = new[] { "Bob", "Cara", "Dan" }.Select((name, i) => ("Contact", (object)new {
			id = -(i + 1), first_name = name, last_name = "Doe", phone_number = "555000" + (1000 + i), phone_type = "0" })).ToList();
		rows.Add(("Campaign", new { id = -1, name = "Spring Drive", keyword = "SPRING" }));
		phone.Seed(cookie, rows.ToArray());
		return phone;
	}

	// The rows of one table the server holds for the account (its full-sync answer).
	List<JsonElement> ServerRows(Phone phone, string table)
	{
		// An empty form asks sync/ for everything; each element is cloned because the JsonDocument
		// is disposed when the using ends, and uncloned elements would then be unreadable.
		using (JsonDocument sync = JsonDocument.Parse(phone.Post("sync/", new Dictionary<string, string>(), cookie)))
			return sync.RootElement.GetProperty("data").GetProperty(table).EnumerateArray().Select(e => e.Clone()).ToList();
	}

	// Each printed screen on one line.
	static List<string> Screens(string output) { return output.TrimEnd().Split("\n\n").Select(s => Regex.Replace(s, @"\s+", " ")).ToList(); }
	// From the dashboard's GROUPS: a new group "Hot", ending on its details page.
	static readonly string[] NewHot = { "tap btnGroups", "tap btnPlus", "type txtNewGroupName Hot", "type txtNewGroupDescription Warm leads", "tap btnNewGroupOk" };
	// From the details page: ASSIGN MEMBERS → ASSIGN MORE, Bob and Cara ticked, done (back on the members page).
	static readonly string[] AddBobCara = { "tap btnGroupMembers", "tap btnAddContacts", "tap 1-Contact/checkBox", "tap 2-Contact/checkBox", "tap btnDone" };

	/// <summary>
	/// First names of every contact in any group, sorted; a contact in two groups would appear
	/// twice.
	/// </summary>
	List<string> Memberships(Phone phone)
	{
		return phone.Rows("SELECT c.first_name FROM contact_group_subscriptions s JOIN contacts c ON c.id = s.contact_id ORDER BY 1").Select(r => (string)r["first_name"]).ToList();
	}

	/// <summary>
	/// Each campaign subscription as "campaign:first name", sorted, for example "Spring Drive:Bob".
	/// </summary>
	List<string> Subscriptions(Phone phone)
	{
		return phone.Rows("SELECT k.name || ':' || c.first_name AS s FROM campaign_subscriptions s JOIN contacts c ON c.id = s.contact_id JOIN campaign k ON k.id = s.campaign_id ORDER BY 1")
			.Select(r => (string)r["s"]).ToList();
	}

	[Fact]
	public void CreateGroup_ChecksBothFields_CancelCloses_OkStoresOpensDetailsAndSyncs()
	{
		using (Phone phone = Account())
		{
			// OK on an empty form raises the required alert; a name alone raises it again, since
			// the description is also required; Cancel closes the form. NewHot.Skip(1) then
			// creates Hot, skipping "tap btnGroups" because the list is already open.
			string output = phone.Run(Phone.Commands(Phone.SignIn, new[] { "tap btnGroups", "tap btnPlus", "tap btnNewGroupOk", "tap btnConfirm",
				"type txtNewGroupName Hot", "tap btnNewGroupOk", "tap btnConfirm", "tap btnNewGroupCancel" }, NewHot.Skip(1).ToArray()));
			List<string> screens = Screens(output);
			Assert.DoesNotContain("txtNewGroupName", screens.First(s => s.Contains("lblPageTitle [label] GROUPS")));
			// The last alert is the name-only attempt, so its screen still holds "Hot" while the
			// description shows only its placeholder.
			int alert = screens.FindLastIndex(s => s.Contains("This field is required."));
			Assert.Equal(2, screens.Count(s => s.Contains("This field is required.")));
			Assert.Contains("txtNewGroupName [textfield] \"Hot\" txtNewGroupDescription [textarea] \"Group Description\"", screens[alert]);
			// Two screens after that alert (confirm, then cancel) the dialog must be gone.
			Assert.DoesNotContain("txtNewGroupName", screens[alert + 2]);
			string screen = Phone.LastScreen(output);
			Assert.Contains("lblPageTitle [label] DETAILS", screen);
			Assert.Contains("txtGroupName [textfield] \"Hot\"", screen);
			// A positive id with requires_forward_sync cleared is what this test takes as the new
			// group having been sent and stored.
			Dictionary<string, object> row = phone.Rows("SELECT * FROM hash_tags").Single();
			Assert.True((long)row["id"] > 0);
			Assert.Equal(0L, row["requires_forward_sync"]);
			Assert.Equal("Warm leads", ServerRows(phone, "hash_tags").Single().GetProperty("description").GetString());
		}
	}

	[Fact]
	public void ListGroups_ShowsCountAndDescription_FromDashboardAndSideMenu_SearchByNameAndDescription()
	{
		using (Phone phone = Account())
		{
			// Creates Hot with Bob and Cara and Cold with none, leaving each page through the
			// confirm alert. It reaches GROUPS again from the side menu by way of the dashboard,
			// then searches "warm", which only Hot's description matches, and "col", which only
			// Cold's name matches.
			string output = phone.Run(Phone.Commands(Phone.SignIn, NewHot, AddBobCara, new[] { "tap btnDone", "back", "tap btnConfirm",
				"tap btnPlus", "type txtNewGroupName Cold", "type txtNewGroupDescription Old list", "tap btnNewGroupOk", "back", "tap btnConfirm",
				"tap btnHamburger", "tap Dashboard/Button", "tap btnHamburger", "tap Groups/Button", "type btnSearch warm", "type btnSearch col" }));
			List<string> screens = Screens(output);
			// The last three screens are the full list, the "warm" result and the "col" result;
			// the number in parentheses is the member count.
			string list = screens[screens.Count - 3];
			Assert.Contains("lblGroupName [label] Cold (0) lblGroupDescription [label] Old list", list);
			Assert.Contains("lblGroupName [label] Hot (2) lblGroupDescription [label] Warm leads", list);
			Assert.Contains("Hot (2)", screens[screens.Count - 2]);
			Assert.DoesNotContain("Cold", screens[screens.Count - 2]);
			Assert.Contains("Cold (0)", screens[screens.Count - 1]);
			Assert.DoesNotContain("Hot", screens[screens.Count - 1]);
		}
	}

	[Fact]
	public void EditGroup_DoneStoresAndSends_BackAsksToConfirm()
	{
		using (Phone phone = Account())
		{
			// Renames and re-describes the group, saves and dismisses the success alert, then
			// reopens details and presses back, which asks to leave; Cancel keeps the page.
			string output = phone.Run(Phone.Commands(Phone.SignIn, NewHot, new[] { "type txtGroupName Frozen", "type txtGroupDescription Ice cold", "tap btnDone",
				"tap btnConfirm", "tap btnGroupDetails", "back", "tap btnCancel" }));
			List<string> screens = Screens(output);
			Assert.Contains("lblGroupName [label] Frozen (0) lblGroupDescription [label] Ice cold", screens.Single(s => s.Contains("Group updated successfully.")));
			Assert.Contains("Your changes have not been saved. Leave this page?", screens[screens.Count - 2]);
			Assert.Contains("lblPageTitle [label] DETAILS", Phone.LastScreen(output));
			Dictionary<string, object> row = phone.Rows("SELECT * FROM hash_tags").Single();
			// SQLite integers come back as long, hence 0L.
			Assert.Equal(new object[] { "Frozen", "Ice cold", 0L }, new[] { row["tag"], row["description"], row["requires_forward_sync"] });
			Assert.Equal("Frozen", ServerRows(phone, "hash_tags").Single().GetProperty("tag").GetString());
		}
	}

	[Fact]
	public void DeleteGroup_Confirmed_RemovesItWithMembershipsAndCampaignSubscriptions()
	{
		using (Phone phone = Account())
		{
			// Gives Hot two members and assigns the first listed campaign to the whole group
			// before deleting the group; the final wait lets the deletion reach the server.
			string output = phone.Run(Phone.Commands(Phone.SignIn, NewHot, AddBobCara, new[] { "tap btnDone", "tap btnGroupCampaigns", "tap checkBox", "tap btnDone", "tap btnConfirm",
				"tap btnGroupDelete", "tap btnConfirm", "wait" }));
			// The screen before the last is the delete confirmation.
			Assert.Contains("Are you sure you want to delete this?", Screens(output).Reverse<string>().Skip(1).First());
			string screen = Phone.LastScreen(output);
			Assert.Contains("lblPageTitle [label] GROUPS", screen);
			Assert.DoesNotContain("Hot", screen);
			// Deleting the group must also clear its memberships, its group-campaign link and the
			// per-contact subscriptions that link created.
			foreach (string table in new[] { "hash_tags", "contact_group_subscriptions", "group_campaign_subscriptions", "campaign_subscriptions" })
				Assert.Empty(phone.Rows("SELECT * FROM " + table));
			Assert.Empty(ServerRows(phone, "hash_tags"));
		}
	}

	[Fact]
	public void Members_AddStoresAndSends_UntickRemoves_DoneWithNothingToPickGoesBack()
	{
		using (Phone phone = Account())
		{
			// Adds all three contacts, then opens ASSIGN MORE with nobody left to pick and presses
			// Done. It then searches "bob" and unticks the one row shown.
			string output = phone.Run(Phone.Commands(Phone.SignIn, NewHot, new[] { "tap btnGroupMembers", "tap btnAddContacts", "tap 1-Contact/checkBox", "tap 2-Contact/checkBox",
				"tap 3-Contact/checkBox", "tap btnDone", "tap btnAddContacts", "tap btnDone", "type btnSearch bob", "tap checkBox", "tap btnDone", "wait" }));
			List<string> screens = Screens(output);
			Assert.DoesNotContain("! ", output);
			// The ADD page with "None found" is followed by the members page titled HOT, listing
			// all three members.
			int empty = screens.FindIndex(s => s.Contains("lblPageTitle [label] ADD") && s.Contains("None found"));
			Assert.Matches("lblPageTitle \\[label\\] HOT .*Bob Doe .*Cara Doe .*Dan Doe .*Assign More", screens[empty + 1]);
			Assert.Contains("None found", screens[screens.Count - 2]);
			Assert.Contains("lblPageTitle [label] DETAILS", Phone.LastScreen(output));
			// Unticking Bob leaves Cara and Dan both locally and on the server.
			Assert.Equal(new[] { "Cara", "Dan" }, Memberships(phone));
			Assert.Equal(2, ServerRows(phone, "contact_group_subscriptions").Count);
		}
	}

	[Fact]
	public void AssignCampaignToWholeGroup_SubscribesEveryMemberAndSends_ContactsAddedLaterToo()
	{
		using (Phone phone = Account())
		{
			// After the whole-group assignment it adds Dan, the only contact not yet a member, so
			// the lone checkBox is his.
			string output = phone.Run(Phone.Commands(Phone.SignIn, NewHot, AddBobCara, new[] { "tap btnDone", "tap btnGroupCampaigns", "tap checkBox", "tap btnDone", "tap btnConfirm", "wait",
				"tap btnGroupMembers", "tap btnAddContacts", "tap checkBox", "tap btnDone", "wait" }));
			// Walking back from the end, the first screen holding btnConfirm is the
			// group-assignment dialog.
			Assert.Contains("attach the newly selected campaigns to the entire group", Screens(output).Reverse<string>().SkipWhile(s => !s.Contains("btnConfirm")).First());
			Assert.True((long)phone.Rows("SELECT id FROM group_campaign_subscriptions").Single()["id"] > 0);
			// Dan, added after the assignment, is subscribed as well, giving one subscription per
			// member.
			Assert.Equal(new[] { "Welcome:Bob", "Welcome:Cara", "Welcome:Dan" }, Subscriptions(phone));
			Assert.Single(ServerRows(phone, "group_campaign_subscriptions"));
			Assert.Equal(3, ServerRows(phone, "campaign_subscriptions").Count);
		}
	}

	[Fact]
	public void CustomizeGroupCampaign_SubscribesTickedMembers_BackReturnsWhereTheUserCameFrom()
	{
		using (Phone phone = Account())
		{
			// Searches "spr" so Spring Drive is the only campaign row, then picks Cancel on the
			// whole-group prompt so the member picker is shown instead; only Bob is ticked there.
			string output = phone.Run(Phone.Commands(Phone.SignIn, NewHot, AddBobCara, new[] { "tap btnDone", "tap btnGroupCampaigns", "type btnSearch spr", "tap checkBox",
				"tap btnDone", "tap btnCancel", "tap checkBox", "tap btnDone", "wait", "back" }));
			List<string> screens = Screens(output);
			string customize = screens[screens.Count - 3];
			// Type "0" prints as CELL and "5550001000" prints as "555-000-1000".
			Assert.Contains("Bob Doe lblNumber [label] CELL - 555-000-1000 checkBox [checkbox] [x] lblName [label] Cara Doe lblNumber [label] CELL - 555-000-1001 checkBox [checkbox] [ ]", customize);
			Assert.DoesNotContain("None found", customize);
			// Back from the group's campaign list returns to DETAILS, where the user came from.
			Assert.Contains("lblCampaignName [label] Spring Drive", screens[screens.Count - 2]);
			Assert.Contains("lblPageTitle [label] DETAILS", Phone.LastScreen(output));
			Assert.Equal(new[] { "Spring Drive:Bob" }, Subscriptions(phone));
			Assert.Single(ServerRows(phone, "campaign_subscriptions"));
		}
	}
}
