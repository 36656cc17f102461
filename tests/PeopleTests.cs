/*
 * Exercises the people screens against a seeded server. NewPhone stores five contacts, a tag, two
 * groups, two drip campaigns, memberships and a group-campaign link in one Seed call. Tests rely
 * on the order of those rows, using contact ids 1 to 5 and campaign ids 2 and 3. Run signs in and
 * opens PEOPLE before each script. Names turns a screen's full-name labels into one comma list, so
 * that order, search and filter results can be compared as one string.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The people area: list, search, sort/filter, add, edit, delete, call/text, groups,
// campaigns and import, through the Player as a user runs it.
public class PeopleTests
{
	// Carl Brown, Amy Zed (#vip), Bea Young, Dan Xu (group Leads), Eve Wong; group Alumni with campaign
	// Followup; campaigns Welcome (id 2) and Followup (id 3), each with a drip.
	static Phone NewPhone(bool seed = true)
	{
		Phone phone = Phone.Paid();
		// With no seeding the account starts with an empty contact list.
		if (!seed)
			return phone;
		List<(string, object)> tx = new List<(string, object)>();
		void add(string type, object entity) => tx.Add((type, entity));
		// tx.Count is read before each add, so contacts must come first: Carl gets "5552220001"
		// and Eve "5552220005".
		foreach (string[] c in new[] { new[] { "Carl", "Brown" }, new[] { "Amy", "Zed" }, new[] { "Bea", "Young" }, new[] { "Dan", "Xu" }, new[] { "Eve", "Wong" } })
			add("Contact", new { first_name = c[0], last_name = c[1], phone_number = "555222000" + (tx.Count + 1), phone_type = "mobile", contact_progress = 50 });
		add("HashTag", new { tag = "vip", is_group = 0 });
		add("HashTag", new { tag = "Leads", is_group = 1 });
		add("HashTag", new { tag = "Alumni", is_group = 1 });
		add("Campaign", new { type = "drip", name = "Welcome", keyword = "hi" });
		add("Campaign", new { type = "drip", name = "Followup", keyword = "fu" });
		// Tag 1 (vip) on contact 2 (Amy); the next row puts Dan in Leads.
		add("ContactGroupSubscription", new { hash_tag_id = 1, contact_id = 2 });
		add("ContactGroupSubscription", new { hash_tag_id = 2, contact_id = 4 });
		add("CampaignDrip", new { campaign_id = 2, drip_days = 1, drip_time = "9:30:AM", drip_message = "Hello" });
		add("CampaignDrip", new { campaign_id = 3, drip_days = 2, drip_time = "3:15:PM", drip_message = "Again" });
		// Group Alumni (3) carries campaign Followup (3), which is what a contact joining Alumni
		// gets.
		add("GroupCampaignSubscription", new { hash_tag_id = 3, campaign_id = 3 });
		phone.Seed(phone.Login("ann", "secret1"), tx.ToArray());
		return phone;
	}

	static string Run(Phone phone, params string[] commands)
	{
		return phone.Run(Phone.Commands(Phone.SignIn, "tap btnPeople", commands));
	}

	static string Names(string screen)
	{
		// Keeps the text after "] ": "txtFullName [label] Amy Zed" gives "Amy Zed".
		return string.Join(",", screen.Split('\n').Where(l => l.Contains("txtFullName [label]")).Select(l => l.Substring(l.IndexOf("]") + 2)));
	}

	[Fact]
	public void ListSearchSortAndFilter()
	{
		using (Phone phone = NewPhone())
		{
			// The screens are the initial list, the search for "bea", the Last Name sort, the #vip
			// filter, Untagged, and a digit search that matches only Dan's number.
			string[] screens = Run(phone, "screen", "type btnSearch bea", "select lstContactFieldsSelector Last Name", "select lstHashTagSelector #vip",
				"select lstHashTagSelector Untagged", "type btnSearch 0004").TrimEnd().Split("\n\n");
			string list = screens.First(s => s.Contains("[label] PEOPLE") && s.Contains("Eve Wong"));
			Assert.Equal("Amy Zed,Bea Young,Carl Brown,Dan Xu,Eve Wong", Names(list));
			// The line after Carl's name holds his formatted number: "5552220001" shows as
			// "555-222-0001".
			Assert.Equal("555-222-0001", list.Split('\n').SkipWhile(l => !l.Contains("Carl Brown")).ElementAt(1).Split("] ")[1]);
			Assert.Contains(screens, s => Names(s) == "Bea Young");
			// Sorting by last name gives Brown, Wong, Xu, Young, Zed.
			Assert.Contains(screens, s => Names(s) == "Carl Brown,Eve Wong,Dan Xu,Bea Young,Amy Zed" && s.Contains("[dropdown] Last Name"));
			Assert.Contains(screens, s => Names(s) == "Amy Zed" && s.Contains("[dropdown] #vip"));
			// Untagged leaves out Amy (#vip) and Dan (group Leads), so a group counts as a tag
			// here.
			Assert.Contains(screens, s => Names(s) == "Carl Brown,Eve Wong,Bea Young" && s.Contains("[dropdown] Untagged"));
			Assert.Equal("Dan Xu", Names(screens.Last()));
		}
	}

	[Fact]
	public void EmptyListShowsNoneFoundAndSearchKeepsThePage()
	{
		using (Phone phone = NewPhone(seed: false))
		{
			string output = Run(phone, "type btnSearch zed", "screen");
			Assert.Contains("[label] None found", Phone.LastScreen(output));
			// The empty search must not have logged an exception.
			Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(phone.AppData, "log.txt")));
		}
	}

	[Fact]
	public void AddRecruitChecksThenStoresAndSends()
	{
		using (Phone phone = NewPhone())
		{
			// The first try has an empty name, a five-digit phone and a bad email, giving three
			// messages; the second reuses Bea's number; the third succeeds.
			string[] screens = Run(phone, "tap btnPlus", "type txtPhoneNumber 555 12", "type txtEmail abc", "tap btnDone", "tap btnConfirm",
				"type txtFullName Zoe Quinn", "type txtPhoneNumber (555) 222-0003", "type txtEmail zoe@mail.example.com", "tap btnDone", "tap btnConfirm",
				"type txtPhoneNumber 555 444 0001", "type txtNotes met at fair", "tap btnDone", "wait").TrimEnd().Split("\n\n");
			Assert.Contains(screens, s => s.Contains("This field is required. /  / A phone number needs at least 9 digits. /  / Please enter a valid email address."));
			Assert.Contains(screens, s => s.Contains("The phone number '(555) 222-0003' is already in your contact list."));
			Assert.Contains("Contact added: / Zoe Quinn", screens.Last());
			Assert.Equal("Amy Zed,Bea Young,Carl Brown,Dan Xu,Eve Wong,Zoe Quinn", Names(screens.Last()));
			Dictionary<string, object> zoe = phone.Rows("SELECT * FROM contacts WHERE first_name = 'Zoe'").Single();
			// The new contact takes id 6 after the five seeded rows, and its phone is stored as
			// digits only.
			Assert.Equal(6L, zoe["id"]);
			Assert.Equal(0L, zoe["requires_forward_sync"]);
			Assert.Equal("5554440001", zoe["phone_number"]);
			Assert.Equal("met at fair", zoe["notes"]);
		}
	}

	[Fact]
	public void EditCallTextAndDeleteARecruit()
	{
		using (Phone phone = NewPhone())
		{
			// Eve becomes Eva; Bea's call and text buttons open tel: and sms: with her digits,
			// then she is deleted.
			string output = Run(phone, "type btnSearch eve", "tap btnButton", "type txtFullName Eva Wong", "type txtEmail eva@mail.example.com", "tap btnDone", "screen", "tap btnConfirm",
				"type btnSearch bea", "tap btnButton", "tap btnCall", "tap btnSendMessage", "tap btnContactDelete", "screen", "tap btnConfirm", "wait", "screen");
			Assert.Contains("Contact updated successfully.", output);
			Assert.Contains("Eva Wong", output);
			Assert.Contains("open URL tel:5552220003\n", output);
			Assert.Contains("open URL sms:5552220003\n", output);
			Assert.Contains("Are you sure you want to delete this?", output);
			Assert.Equal("Amy Zed,Carl Brown,Dan Xu,Eva Wong", Names(Phone.LastScreen(output)));
			// Id 5 is Eve and id 3 is Bea, from the seeding order.
			Assert.Equal("eva@mail.example.com", phone.Rows("SELECT email FROM contacts WHERE id = 5").Single()["email"]);
			Assert.Empty(phone.Rows("SELECT * FROM contacts WHERE id = 3"));
			Assert.Equal(4, phone.Rows("SELECT * FROM contacts").Count);
		}
	}

	[Fact]
	public void RecruitGroupsSwapWithBothConfirmations()
	{
		using (Phone phone = NewPhone())
		{
			// The two ticks swap Dan out of Leads and into Alumni; each change has its own alert,
			// confirmed in turn.
			string output = Run(phone, "type btnSearch dan", "tap btnButton", "tap btnGroups", "tap 9-HashTag/checkBox", "tap 10-HashTag/checkBox", "tap btnDone", "screen", "tap btnConfirm", "tap btnConfirm", "wait");
			Assert.Contains("Dan Xu will be removed from 1 Groups. Are you sure?", output);
			// The one campaign counted is Alumni's Followup.
			Assert.Contains("Dan Xu will be added to 1 Group(s) and will recieve 1 campaign messages assigned to those groups. Are you sure?", output);
			// One alert after the other, then back to the contact once.
			Assert.Contains("[label] EDIT CONTACT", Phone.LastScreen(output));
			Assert.Equal("3", string.Join(",", phone.Rows("SELECT hash_tag_id FROM contact_group_subscriptions WHERE contact_id = 4").Select(r => r["hash_tag_id"])));
			Assert.Equal(3L, phone.Rows("SELECT * FROM campaign_subscriptions WHERE contact_id = 4").Single()["campaign_id"]);
		}
	}

	[Fact]
	public void RecruitCampaignsSubscribeAndUnsubscribe()
	{
		using (Phone phone = NewPhone())
		{
			// Searching "follow" leaves Followup as the only row, so the lone checkBox subscribes
			// Carl to it.
			string output = Run(phone, "type btnSearch carl", "tap btnButton", "tap btnCampaigns", "type btnSearch follow", "tap checkBox", "tap btnDone", "screen", "tap btnConfirm");
			Assert.Contains("1 campaign(s) will be sent to this contact. Continue?", output);
			Dictionary<string, object> sub = phone.Rows("SELECT * FROM campaign_subscriptions WHERE contact_id = 1").Single();
			Assert.Equal(3L, sub["campaign_id"]);
			Assert.Equal(4L, sub["next_drip_id"]);
			Assert.NotEqual(System.DBNull.Value, sub["next_drip_date"]);
			// Running the same steps again unticks Followup; unsubscribing asks nothing and
			// returns to the contact.
			output = Run(phone, "type btnSearch carl", "tap btnButton", "tap btnCampaigns", "type btnSearch follow", "tap checkBox", "tap btnDone", "wait");
			Assert.Contains("[label] EDIT CONTACT", Phone.LastScreen(output));
			Assert.Empty(phone.Rows("SELECT * FROM campaign_subscriptions"));
		}
	}

	[Fact]
	public void ImportPhoneContacts()
	{
		using (Phone phone = NewPhone())
		{
			string book = Path.Combine(phone.AppData, "book.json");
			// Carl's number is already a contact, so his entry is not offered, and Ida has no
			// phone_type.
			File.WriteAllText(book, "[{\"first_name\":\"Hal\",\"last_name\":\"Ives\",\"phone_number\":\"(555) 333-0002\",\"phone_type\":\"3\"},{\"first_name\":\"Gil\",\"last_name\":\"Hart\",\"phone_number\":\"555-333-0001\",\"phone_type\":\"0\"},"
				+ "{\"first_name\":\"Carl\",\"last_name\":\"Brown\",\"phone_number\":\"5552220001\",\"phone_type\":\"2\"},{\"first_name\":\"Ida\",\"last_name\":\"Jones\",\"phone_number\":\"5553330003\"}]");
			phone.Settings["PHONE_CONTACTS"] = book;
			// Select all, then none, then Ida and Hal are ticked one at a time through search.
			string output = Run(phone, "tap btnImportContacts", "screen", "tap btnSelectAll", "tap btnSelectNone", "type btnSearch ida", "tap checkBox", "type btnSearch hal", "tap checkBox", "tap btnDone", "wait", "screen");
			Assert.Contains("lblName [label] Gil Hart\n", output);
			// Hal's type "3" shows as WORK with the number reformatted.
			Assert.Contains("lblNumber [label] WORK - 555-333-0002\n", output);
			Assert.DoesNotContain("lblName [label] Carl Brown", output);
			Assert.Contains("2 contacts imported.", Phone.LastScreen(output));
			Assert.Equal("Amy Zed,Bea Young,Carl Brown,Dan Xu,Eve Wong,Hal Ives,Ida Jones", Names(Phone.LastScreen(output)));
			Assert.Equal(2, phone.Rows("SELECT * FROM contacts WHERE id > 5 AND requires_forward_sync = 0").Count);
		}
	}

	[Fact]
	public void OfflineRecruitKeepsItsCampaignsWhenItGetsItsServerId()
	{
		using (Phone phone = NewPhone())
		{
			Run(phone, "screen");
			// Nothing listens at this address, so the app works offline from here on.
			phone.ServiceUrl = "http://127.0.0.1:9/";
			phone.Run("tap btnPeople", "tap btnPlus", "type txtFullName Zoe Quinn", "type txtPhoneNumber 5554440001", "tap btnDone", "tap btnConfirm",
				"type btnSearch zoe", "tap btnButton", "tap btnCampaigns", "type btnSearch welc", "tap checkBox", "tap btnDone", "tap btnConfirm", "wait");
			// While offline, the new contact keeps a negative local id, and the subscription
			// points at it.
			Assert.True((long)phone.Rows("SELECT contact_id FROM campaign_subscriptions").Single()["contact_id"] < 0);
			phone.ServiceUrl = phone.Server.Url;
			// With the real URL back, opening People and waiting syncs the contact to id 6, and
			// its subscription follows the new id.
			phone.Run("tap btnPeople", "wait");
			Assert.Equal(6L, phone.Rows("SELECT id FROM contacts WHERE first_name = 'Zoe'").Single()["id"]);
			Assert.Equal(6L, phone.Rows("SELECT contact_id FROM campaign_subscriptions").Single()["contact_id"]);
		}
	}
}
