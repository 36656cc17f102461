using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// Campaigns (issue 8): list, create of each type, edit, view, delete, drips, groups, copy to SMS, through the Player.
public class CampaignsTests
{
	readonly ITestOutputHelper log;
	public CampaignsTests(ITestOutputHelper log) { this.log = log; }

	static Phone Paid()
	{
		Phone phone = new Phone();
		phone.Register("ann", "secret1");
		phone.Server.SetPaid("ann", true);
		return phone;
	}

	// Signs in (first run only), opens CAMPAIGNS and runs the commands.
	string Run(Phone phone, params string[] commands)
	{
		List<string> all = File.Exists(Path.Combine(phone.AppData, "Database", "qr.s3db")) ? new List<string>()
			: new List<string> { "type txtUsername ann", "type txtPassword secret1", "tap btnLogin" };
		all.Add("tap btnCampaigns");
		all.AddRange(commands);
		string output = phone.Run(all.ToArray());
		log.WriteLine(output);
		string file = Path.Combine(phone.AppData, "log.txt");
		if (File.Exists(file))
			log.WriteLine(string.Join("\n", File.ReadAllLines(file).Where(l => l.Contains("xception") || l.Contains("rror"))));
		return output;
	}

	// A new campaign of a type with name, keyword and message; dates in the next month (week, column) for single and drip.
	static string[] New(string type, string name, string keyword, string message, params string[] more)
	{
		List<string> c = new List<string> { "tap btnPlus", "tap Btn" + type + "Type", "type txtName " + name, "type txtKeyword " + keyword, "type txtAdditionalMessage " + message };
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
			string output = Run(phone, New("Single", "Spring", "spring", "Hi <firstname> from <ufirstname>", "tap btnDone", "wait", "screen"));
			Assert.Contains("lblCampaignName [label] Spring", Phone.LastScreen(output));
			Assert.Contains("lblCampaignName [label] Welcome", Phone.LastScreen(output));
			var rows = Rows(phone, "SELECT * FROM campaign WHERE name = 'Spring'");
			Assert.Equal("single", rows[0]["type"]);
			Assert.True((long)rows[0]["id"] > 1);
			Assert.Equal(0L, rows[0]["requires_forward_sync"]);
			Assert.Single(Rows(phone, "SELECT * FROM campaign WHERE name = 'Welcome' AND user_id IS NULL"));
		}
	}

	[Fact]
	public void RepeatCampaignEditedAndDeleted()
	{
		using (Phone phone = Paid())
		{
			Run(phone, New("Repeating", "Yearly", "yearly", "Yearly hello", "select txtRepeatIncrements MONTHLY", "select txtRepeatTimeHour 7", "select txtRepeatTimeMinute 30", "select txtRepeatTimeAMPM PM",
				"tap btnRepeatStartDate", "tap btnNextMonth", "tap 2/2/btnButton", "tap btnDone", "wait"));
			var rows = Rows(phone, "SELECT * FROM campaign WHERE name = 'Yearly'");
			Assert.Matches("^30 19 [0-9]{2} \\* \\*$", (string)rows[0]["cron_string"]);
			string output = Run(phone, "tap btnEditCampaign", "screen", "type txtName Yearly2", "tap btnDone", "wait");
			Assert.Contains("txtRepeatIncrements [dropdown] MONTHLY", output);
			Assert.Contains("txtRepeatTimeHour [dropdown] 7", output);
			Assert.Contains("txtRepeatTimeAMPM [dropdown] PM", output);
			Assert.Single(Rows(phone, "SELECT * FROM campaign WHERE name = 'Yearly2'"));
			output = Run(phone, "tap btnEditCampaign", "tap btnDeleteCampaign", "tap btnConfirm", "wait", "screen");
			Assert.Empty(Rows(phone, "SELECT * FROM campaign WHERE name LIKE 'Yearly%'"));
		}
	}

	[Fact]
	public void FormChecks()
	{
		using (Phone phone = Paid())
		{
			string output = Run(phone, "tap btnPlus", "tap BtnSingleType", "tap btnDone", "tap btnConfirm", "type txtName Dup", "type txtKeyword welcome", "type txtAdditionalMessage x", "tap btnCampaignDeliveryDate", "tap btnNextMonth", "tap 3/2/btnButton",
				"tap btnCampaignStopDate", "tap btnNextMonth", "tap 2/2/btnButton", "screen", "tap btnConfirm", "tap btnCloseCalendar", "tap btnDone", "screen", "tap btnConfirm");
			Assert.Contains("This field is required.", output);
			Assert.Contains("Your end date must be greater than your start date.", output);
			Assert.Contains("The keyword 'welcome' is already in use by campaign 'Welcome'.", output);
			Assert.Empty(Rows(phone, "SELECT * FROM campaign WHERE name = 'Dup'"));
		}
	}

	[Fact]
	public void DripCampaignWithDripsBeforeItIsStored()
	{
		using (Phone phone = Paid())
		{
			string output = Run(phone, New("Sequential", "Autumn", "autumn", "Fall hello", "tap btnDrips", "tap btnAddAnother", "type txtDripMessage First drip", "select txtDripTimeHour 3", "select txtDripTimeMinute 30", "select txtDripTimeAMPM PM", "type numberField 2",
				"tap btnAddAnother", "type txtDripMessage Second drip", "tap btnUp", "tap btnUp", "tap btnUp", "tap btnAddAnother", "tap btnRemove", "tap btnConfirm", "tap btnDone", "tap btnDone", "wait", "screen"));
			long id = (long)Rows(phone, "SELECT * FROM campaign WHERE name = 'Autumn'")[0]["id"];
			var drips = Rows(phone, "SELECT * FROM campaign_drips WHERE campaign_id = " + id + " ORDER BY local_id");
			Assert.Equal(2, drips.Count);
			Assert.Equal("3:30:PM", drips[0]["drip_time"]);
			Assert.Equal(3L, drips[1]["drip_days"]);
		}
	}
}
