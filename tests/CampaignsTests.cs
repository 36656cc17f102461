/*
 * Runs campaign screens through the Player and checks the printed screens and the phone's
 * campaign, campaign_drips and subscription tables. Paid can seed server rows before the first
 * sign-in's sync. Run signs in only while the phone has no database file yet and always opens
 * CAMPAIGNS first, and New builds the taps for a new campaign. Every run's output, the selected
 * rows and any error lines from the app's log.txt go to the test output. The server's company
 * campaign Welcome, id 1, with keyword WELCOME and two drips, is what several asserts compare
 * against.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// Campaigns: list, create of each type, edit, view, delete, drips, groups, copy to SMS, through the Player.
public class CampaignsTests
{
	readonly ITestOutputHelper log;
	public CampaignsTests(ITestOutputHelper log) { this.log = log; }

	// Optionally with server rows (entity type, fields) that the first sign-in's sync brings in.
	static Phone Paid(params (string, object)[] seed)
	{
		Phone phone = Phone.Paid();
		if (seed.Length > 0)
			phone.Seed(phone.Login("ann", "secret1"), seed);
		return phone;
	}

	// Signs in (first run only), opens CAMPAIGNS and runs the commands.
	string Run(Phone phone, params string[] commands)
	{
		// qr.s3db exists after the first sign-in, so later calls skip the sign-in commands.
		List<string> all = File.Exists(Path.Combine(phone.AppData, "Database", "qr.s3db")) ? new List<string>()
			: new List<string>(Phone.SignIn);
		all.Add("tap btnCampaigns");
		all.AddRange(commands);
		string output = phone.Run(all.ToArray());
		log.WriteLine(output);
		string file = Path.Combine(phone.AppData, "log.txt");
		// Keeps only lines containing xception or rror, which match Exception and Error whatever
		// the case of their first letter.
		if (File.Exists(file))
			log.WriteLine(string.Join("\n", File.ReadAllLines(file).Where(l => l.Contains("xception") || l.Contains("rror"))));
		return output;
	}

	// A new campaign of a type with name, keyword and message; dates in the next month (week, column) for single and drip.
	static string[] New(string type, string name, string keyword, string message, params string[] more)
	{
		List<string> c = new List<string> { "tap btnPlus", "tap Btn" + type + "Type", "type txtName " + name, "type txtKeyword " + keyword, "type txtAdditionalMessage " + message };
		// Delivery falls in week 2 and the stop date in week 3 of next month's grid, both in
		// column 2, so the stop date is a week after delivery.
		if (type != "Repeating")
			c.AddRange(new[] { "tap btnCampaignDeliveryDate", "tap btnNextMonth", "tap 2/2/btnButton", "tap btnCampaignStopDate", "tap btnNextMonth", "tap 3/2/btnButton" });
		c.AddRange(more);
		return c.ToArray();
	}

	List<Dictionary<string, object>> Rows(Phone phone, string sql)
	{
		List<Dictionary<string, object>> rows = phone.Rows(sql);
		foreach (Dictionary<string, object> r in rows)
			log.WriteLine(string.Join(", ", r.Select(kv => kv.Key + "=" + kv.Value)));
		return rows;
	}

	[Fact]
	public void CreateSingleListSearchAndCompanyCampaign()
	{
		using (Phone phone = Paid())
		{
			string output = Run(phone, New("Single", "Spring", "bloom", "Hi <firstname> from <ufirstname>", "tap btnDone", "wait", "screen"));
			Assert.Contains("lblCampaignName [label] Spring", Phone.LastScreen(output));
			Assert.Contains("lblCampaignName [label] Welcome", Phone.LastScreen(output));
			// Search by name, then by keyword; a company campaign opens read-only.
			output = Run(phone, "type btnSearch spr", "type btnSearch wel", "type btnSearch BLO", "type btnSearch wel", "tap btnEditCampaign", "tap btnCampaignDeliveryDate");
			// The first list and each search leave one screen each. BLO matches Spring's keyword
			// bloom regardless of case, while spr and wel match names.
			Assert.Equal("Spring,Welcome|Spring|Welcome|Spring|Welcome", string.Join("|", output.TrimEnd().Split("\n\n").Where(x => x.Contains("lblCampaignName"))
				.Select(x => string.Join(",", x.Split('\n').Where(l => l.Contains("lblCampaignName")).Select(l => l.Substring(l.IndexOf(']') + 2))))));
			Assert.Contains("lblPageTitle [label] VIEW ONLY", output = Phone.LastScreen(output));
			Assert.Contains("txtName [textfield] \"Welcome\"", output);
			Assert.DoesNotContain("btnDone", output);
			Assert.DoesNotContain("btnDeleteCampaign", output);
			// No window panel means tapping the delivery date opened no calendar on the read-only
			// page.
			Assert.DoesNotContain("window [panel]", output);
			var rows = Rows(phone, "SELECT * FROM campaign WHERE name = 'Spring'");
			Assert.Equal("single", rows[0]["type"]);
			// Id 1 belongs to Welcome, so Spring's server id is larger, and Spring has nothing
			// left to send.
			Assert.True((long)rows[0]["id"] > 1);
			Assert.Equal(0L, rows[0]["requires_forward_sync"]);
			Assert.Single(Rows(phone, "SELECT * FROM campaign WHERE name = 'Welcome' AND user_id IS NULL"));
			output = Run(phone, "type btnSearch wel", "tap btnEditCampaign", "tap btnAdvanced", "tap btnCloneCampaign", "tap btnClose", "tap btnDrips");
			// No clone row in ADVANCED; a company campaign's drips show, with nothing to add or save.
			Assert.Contains("! nothing named btnCloneCampaign on the screen", output);
			// These are the two drip messages the server seeds for Welcome.
			Assert.Contains("\"Welcome aboard! Glad to have you.\"", output = Phone.LastScreen(output));
			Assert.Contains("\"How is your first week going?\"", output);
			Assert.False(output.Contains("btnAddAnother") || output.Contains("btnDone"));
		}
	}

	[Fact]
	public void RepeatCampaignEditedAndDeleted()
	{
		using (Phone phone = Paid())
		{
			// New gives repeating campaigns no delivery or stop dates, so their start date is
			// picked here.
			Run(phone, New("Repeating", "Yearly", "yearly", "Yearly hello", "select txtRepeatIncrements MONTHLY", "select txtRepeatTimeHour 7", "select txtRepeatTimeMinute 30", "select txtRepeatTimeAMPM PM",
				"tap btnRepeatStartDate", "tap btnNextMonth", "tap 2/2/btnButton", "tap btnDone", "wait"));
			var rows = Rows(phone, "SELECT * FROM campaign WHERE name = 'Yearly'");
			// Monthly at 7:30 PM gives minute 30, hour 19 and the start date's day of the month.
			Assert.Matches("^30 19 [0-9]{2} \\* \\*$", (string)rows[0]["cron_string"]);
			string output = Run(phone, "type btnSearch yearly", "tap btnEditCampaign", "screen", "type txtName Yearly2", "tap btnDone", "wait");
			Assert.Contains("txtRepeatIncrements [dropdown] MONTHLY", output);
			Assert.Contains("txtRepeatTimeHour [dropdown] 7", output);
			Assert.Contains("txtRepeatTimeAMPM [dropdown] PM", output);
			Assert.Single(Rows(phone, "SELECT * FROM campaign WHERE name = 'Yearly2'"));
			output = Run(phone, "type btnSearch yearly", "tap btnEditCampaign", "tap btnDeleteCampaign", "tap btnConfirm", "wait", "screen");
			Assert.Empty(Rows(phone, "SELECT * FROM campaign WHERE name LIKE 'Yearly%'"));
			// After the delete, only Welcome is listed.
			Assert.Equal("Welcome", Phone.LastScreen(output).Split('\n').Single(l => l.Contains("lblCampaignName")).Split("] ")[1]);
		}
	}

	[Fact]
	public void FormChecks()
	{
		using (Phone phone = Paid())
		{
			// The form is tried in order: Done on an empty form; a 161-character message, one over
			// the limit; a stop date a week before delivery; then Done with the keyword welcome,
			// already taken by Welcome's WELCOME.
			string output = Run(phone, "tap btnPlus", "tap BtnSingleType", "tap btnDone", "tap btnConfirm", "type txtName Dup", "type txtKeyword welcome", "type txtAdditionalMessage " + new string('x', 161), "tap btnConfirm", "type txtAdditionalMessage x", "tap btnCampaignDeliveryDate", "tap btnNextMonth", "tap 3/2/btnButton",
				"tap btnCampaignStopDate", "tap btnNextMonth", "tap 2/2/btnButton", "screen", "tap btnConfirm", "tap btnCloseCalendar", "tap btnDone", "screen", "tap btnConfirm");
			Assert.Contains("This field is required.", output);
			Assert.Contains("label [label] Messages cannot be longer than 160 characters.", output);
			Assert.Contains("lblCharactersRemaining [label] -1 Characters Left", output);
			Assert.Contains("Your end date must be greater than your start date.", output);
			Assert.Contains("The keyword 'welcome' is already in use by campaign 'Welcome'.", output);
			// None of the refusals stored a row.
			Assert.Empty(Rows(phone, "SELECT * FROM campaign WHERE name = 'Dup'"));
		}
	}

	[Fact]
	public void DripCampaignThenSideMenuNewDripTimesAndDelete()
	{
		using (Phone phone = Paid(("Contact", new { first_name = "Cy", last_name = "Lane", phone_number = "5552220001", phone_type = "mobile" })))
		{
			// Two drips are kept: the first at 3:30 PM on day 2, and the second raised three times
			// with btnUp. A third is added, then removed after its confirmation.
			string output = Run(phone, New("Sequential", "Autumn", "autumn", "Fall hello", "tap btnDrips", "tap btnAddAnother", "type txtDripMessage First drip", "select txtDripTimeHour 3", "select txtDripTimeMinute 30", "select txtDripTimeAMPM PM", "type numberField 2",
				"tap btnAddAnother", "type txtDripMessage Second drip", "tap btnUp", "tap btnUp", "tap btnUp", "tap btnAddAnother", "tap btnRemove", "tap btnConfirm", "tap btnDone", "tap btnDone", "wait", "tap btnHamburger", "tap NewCampaign/Button"));
			// The side menu's new campaign is a fresh one, not the campaign just stored after the drips visit.
			Assert.Contains("txtName [textfield] \"Name\"", Phone.LastScreen(output));
			Assert.Contains("lblSelectCampaignType [label]", Phone.LastScreen(output));
			long id = (long)Rows(phone, "SELECT * FROM campaign WHERE name = 'Autumn'")[0]["id"];
			var drips = Rows(phone, "SELECT * FROM campaign_drips WHERE campaign_id = " + id + " ORDER BY local_id");
			Assert.Equal(2, drips.Count);
			// Drip times are stored as h:mm:AM/PM text, the same form as the seeded 9:00:AM.
			Assert.Equal("3:30:PM", drips[0]["drip_time"]);
			Assert.Equal(3L, drips[1]["drip_days"]);
			// Subscribing a recruit sets the first drip's time: Autumn 3:30 PM, Welcome 9:00 AM.
			log.WriteLine(phone.Run("tap btnPeople", "type btnSearch cy", "tap btnButton", "tap btnCampaigns", "type btnSearch aut", "tap checkBox", "type btnSearch wel", "tap checkBox", "tap btnDone", "tap btnConfirm", "wait"));
			// next_drip_date is read in the test machine's local time. Each subscription's time of
			// day is its campaign's first drip time: 15:30 for Autumn's 3:30 PM and 09:00 for
			// Welcome's 9:00 AM.
			Assert.Equal("Autumn 15:30:00,Welcome 09:00:00", string.Join(",", Rows(phone, "SELECT c.name, s.next_drip_date FROM campaign_subscriptions s JOIN campaign c ON c.id = s.campaign_id ORDER BY 1")
				.Select(r => r["name"] + " " + DateTimeOffset.FromUnixTimeSeconds((long)r["next_drip_date"]).LocalDateTime.TimeOfDay)));
			// A drip added to the stored ones leaves their tiles whole.
			Assert.Equal(3, Phone.LastScreen(Run(phone, "type btnSearch aut", "tap btnEditCampaign", "tap btnDrips", "tap btnAddAnother")).Split("lblCharactersLeft").Length - 1);
			// Deleting it removes its drips and subscriptions once the server confirms; the company campaign's stay.
			Run(phone, "type btnSearch aut", "tap btnEditCampaign", "tap btnDeleteCampaign", "tap btnConfirm", "wait");
			Assert.Empty(Rows(phone, "SELECT * FROM campaign WHERE name = 'Autumn'"));
			Assert.Empty(Rows(phone, "SELECT * FROM campaign_drips WHERE campaign_id = " + id));
			// The one subscription left is Cy's to Welcome, campaign 1, whose two drips remain.
			Assert.Equal(1L, Rows(phone, "SELECT campaign_id FROM campaign_subscriptions").Single()["campaign_id"]);
			Assert.Equal(2, Rows(phone, "SELECT * FROM campaign_drips WHERE campaign_id = 1").Count);
		}
	}

	[Fact]
	public void AssignGroupsUntickOneCampaignAndCopyToSms()
	{
		using (Phone phone = Paid(("Contact", new { first_name = "Bob", last_name = "Doe", phone_number = "5550001000", phone_type = "mobile" }), ("HashTag", new { tag = "Hot", is_group = 1 }),
			("ContactGroupSubscription", new { hash_tag_id = 1, contact_id = 1 })))
		{
			string output = Run(phone, New("Single", "Spring", "spring", "Hi <firstname> from <ufirstname>", "tap btnDone", "wait", "type btnSearch spr", "tap btnEditCampaign", "tap btnGroups", "tap checkBox", "tap btnDone", "wait",
				"tap btnAdvanced", "tap btnCopyToSMS"));
			// <firstname> has no recipient here and becomes empty, <ufirstname> becomes ann, and
			// spaces are encoded as +. "Hi", two spaces, "from ann" therefore gives Hi++from+ann.
			Assert.Contains("open URL sms:?body=Hi++from+ann\n", output);
			long id = (long)Rows(phone, "SELECT id FROM campaign WHERE name = 'Spring'")[0]["id"];
			// Hot assigned to Welcome too, then unticked there: Spring keeps its group and member subscriptions.
			Run(phone, "type btnSearch wel", "tap btnEditCampaign", "tap btnGroups", "tap checkBox", "tap btnDone", "wait", "tap btnGroups", "tap checkBox", "tap btnDone", "wait");
			var groupSubs = Rows(phone, "SELECT * FROM group_campaign_subscriptions");
			// Unticking Hot on Welcome removed only Welcome's group subscription, leaving Spring's
			// with its server id.
			Assert.Equal(id, groupSubs.Single()["campaign_id"]);
			Assert.True((long)groupSubs[0]["id"] > 0 && (long)groupSubs[0]["requires_forward_sync"] == 0);
			// Bob, the member of Hot, stays subscribed to Spring alone.
			Assert.Equal(id, Rows(phone, "SELECT * FROM campaign_subscriptions WHERE contact_id = 1").Single()["campaign_id"]);
		}
	}
}
