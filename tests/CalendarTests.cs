/*
 * Creates, views and edits calendar tasks through the Player, then checks the phone's
 * calendar_events and calendar_subscriptions rows and what the server's sync returns. Paid builds
 * every test's phone: it sets the Player's TZ, posts three recruits as ann and signs in so they
 * sync down. Pick and Task turn a date and a list of attendees into the taps a user would make.
 * today is computed in the same zone, so picked dates and asserted day labels agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// Calendar: view, create and edit tasks with attendees. The Player runs in a zone east of
// UTC whose offset differs from its 1970 one, so day shifts between local dates and stored seconds show.
public class CalendarTests
{
	const string Zone = "Asia/Singapore";
	static readonly DateTime today = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(Zone)).Date;

	// A paid account with three contacts on the server, signed in on the phone.
	static Phone Paid(out string cookie)
	{
		Phone phone = Phone.Paid();
		// The Player gets the same zone that today is computed in.
		phone.Settings["TZ"] = Zone;
		cookie = phone.Login("ann", "secret1");
		foreach (string[] c in new[] { new[] { "Rita Recruit", "5559876543" }, new[] { "Bob Builder", "5551112222" }, new[] { "Rob Ritter", "5553334444" } })
			phone.Post("crm/recruit/", new Dictionary<string, string> { { "full_name", c[0] }, { "phone_number", c[1] } }, cookie);
		phone.Run(Phone.SignIn);
		return phone;
	}

	// The date picker opened, moved to the day's month and the day's cell (cntWeeks/<week>/<column>) tapped.
	static string[] Pick(DateTime d)
	{
		// i is the day's cell in a grid whose weeks start on Sunday, with the 1st placed in the
		// column of its weekday. For a month starting on a Wednesday (3), day 10 gives i = 12,
		// which is week 2, column 6. months counts the month buttons to press from today's month
		// and is negative for earlier months.
		int i = (int)new DateTime(d.Year, d.Month, 1).DayOfWeek + d.Day - 1, months = (d.Year - today.Year) * 12 + d.Month - today.Month;
		return new[] { "tap btnScheduleDate" }.Concat(Enumerable.Repeat(months < 0 ? "tap btnLastMonth" : "tap btnNextMonth", Math.Abs(months)))
			.Append("tap cntWeeks/" + (i / 7 + 1) + "/" + (i % 7 + 1) + "/btnButton").ToArray();
	}

	// The form filled; each attendee is found by the contact search and its one result tapped.
	static string[] Task(string name, string description, string location, DateTime day, params string[] attendees)
	{
		var l = new List<string> { "type txtName " + name, "type txtDescription " + description, "type txtLocation " + location };
		l.AddRange(Pick(day));
		foreach (string a in attendees)
			l.AddRange(new[] { "type txtContactSearch " + a, "tap btnButton" });
		return l.ToArray();
	}

	/// <summary>
	/// Submit, then the confirmation that follows it.
	/// </summary>
	static readonly string[] Submit = { "tap btnSubmit", "tap btnConfirm" };

	static string Guests(Phone phone, string task)
	{
		// Names of the contacts subscribed to the task, sorted and joined, so Bob,Rita means
		// exactly those two.
		return string.Join(",", phone.Rows("SELECT c.first_name FROM calendar_subscriptions s JOIN contacts c ON c.id = s.contact_id JOIN calendar_events e ON e.id = s.calendar_event_id WHERE e.name = '" + task + "' ORDER BY c.first_name").Select(r => r["first_name"]));
	}

	[Fact]
	public void CreateTasksWithAttendees_EmptyFieldsRefused_AbandonedAttendeesDropped()
	{
		using (Phone phone = Paid(out string cookie))
		{
			// A one-word name (last_name null) stored on the phone: it matches on its first name, the others still match.
			string output = phone.Run(Phone.Commands("tap btnPeople", "tap btnPlus", "type txtFullName Cher", "type txtPhoneNumber 5554440002", "tap btnDone", "tap btnConfirm",
				"tap btnHamburger", "tap NewTask/Button", "type txtContactSearch che", "tap btnSubmit"));
			// Searching che finds Cher, who exists only on the phone. Submitting the otherwise
			// empty form then shows her as the attendee, along with a required-field error.
			Assert.Contains("txtName [label] Cher", Phone.LastScreen(output));
			Assert.Contains("This field is required.", Phone.LastScreen(output));
			// rob is picked on a form that is then left with back. The next form's attendees come
			// only from its own searches, and one of its three is removed before submitting.
			output = phone.Run(Phone.Commands("tap btnHamburger", "tap NewTask/Button", "type txtContactSearch rob", "tap btnButton", "back",
				"tap btnHamburger", "tap NewTask/Button", Task("Call", "First call", "Office", today, "rita", "bob", "rob"), "tap btnRemove", Submit));
			output = phone.Run(Phone.Commands("tap btnHamburger", "tap Calendar/Button", "tap btnNewTask", "type txtContactSearch rob", "tap btnButton", "back",
				"tap btnNewTask", Task("Coffee", "Meet up", "Cafe", today.AddDays(3), "bob"), Submit, "screen"));
			string screen = Phone.LastScreen(output);
			Assert.Contains("lblDay [label] " + today.ToString("dd"), screen);
			Assert.Contains("lblDay [label] " + today.AddDays(3).ToString("dd"), screen);
			// First call, set for today, must appear before Meet up, set three days later.
			Assert.InRange(screen.IndexOf("First call"), 0, screen.IndexOf("Meet up"));
			Assert.Contains("lblLocation [label] Cafe", screen);
			Assert.Equal("Bob,Rita", Guests(phone, "Call"));
			Assert.Equal("Bob", Guests(phone, "Coffee"));
			// Both tasks have server ids and nothing left to send.
			Assert.Equal(2, phone.Rows("SELECT id FROM calendar_events WHERE id > 0 AND requires_forward_sync = 0").Count);
			Assert.Contains("\"Coffee\"", phone.Post("sync/", new Dictionary<string, string>(), cookie));
		}
	}

	[Fact]
	public void ViewCalendar_TaskMadeOfflineWaitsForServerId_PastAndLaterTasksHidden()
	{
		using (Phone phone = Paid(out string cookie))
		{
			string live = phone.ServiceUrl;
			// Nothing answers at this address, so the three tasks are saved locally with negative
			// ids and marked to send.
			phone.ServiceUrl = "http://127.0.0.1:9/";
			string screen = Phone.LastScreen(phone.Run(Phone.Commands("tap btnHamburger", "tap Calendar/Button",
				"tap btnNewTask", Task("Past", "Gone", "Old", today.AddDays(-1)), Submit,
				"tap btnNewTask", Task("Far", "Later", "Away", today.AddMonths(1).AddDays(1)), Submit,
				"tap btnNewTask", Task("Month", "Review", "Hall", today.AddDays(9), "rita"), Submit, "screen")));
			Assert.Contains("lblName [label] Month", screen);
			Assert.Contains("lblDay [label] " + today.AddDays(9).ToString("dd"), screen);
			// Yesterday's task and the one a month and a day ahead stay off the calendar page,
			// while the one nine days ahead shows.
			Assert.DoesNotContain("Past", screen);
			Assert.DoesNotContain("Far", screen);
			Assert.Equal(3, phone.Rows("SELECT id FROM calendar_events WHERE id < 0 AND requires_forward_sync = 1").Count);
			phone.ServiceUrl = live;
			// With the live address back, opening the calendar sends the waiting tasks and
			// replaces their ids with the server's.
			phone.Run("tap btnHamburger", "tap Calendar/Button");
			Assert.Empty(phone.Rows("SELECT id FROM calendar_events WHERE id < 0 OR requires_forward_sync = 1"));
			Assert.Equal("Rita", Guests(phone, "Month"));
			Assert.Contains("\"Review\"", phone.Post("sync/", new Dictionary<string, string>(), cookie));
		}
	}

	[Fact]
	public void EditTask_FormFilled_ChangesStoredAndSent()
	{
		using (Phone phone = Paid(out string cookie))
		{
			phone.Run(Phone.Commands("tap btnHamburger", "tap NewTask/Button", Task("Call", "First call", "Office", today.AddDays(2), "rita", "bob"), Submit));
			// The only task's tile is named button, so tapping it opens the task's edit form.
			string screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Calendar/Button", "tap button"));
			Assert.Contains("EDIT TASK", screen);
			Assert.Contains("txtScheduleDate [textfield] \"" + today.AddDays(2).ToString("yyyy-MM-dd") + "\"", screen);
			Assert.Contains("txtLocation [textfield] \"Office\"", screen);
			Assert.Contains("Rita Recruit", screen);
			Assert.Contains("Bob Builder", screen);
			// Changes the location, removes one attendee, adds rob and moves the date to today.
			screen = Phone.LastScreen(phone.Run(Phone.Commands("tap btnHamburger", "tap Calendar/Button", "tap button", "type txtLocation Home", "tap btnRemove",
				"type txtContactSearch rob", "tap btnButton", Pick(today), "tap btnSubmit")));
			Assert.Contains("updated successfully.", screen);
			Assert.Contains("lblLocation [label] Home", screen);
			Assert.Contains("lblDay [label] " + today.ToString("dd"), screen);
			Assert.Equal("Rita,Rob", Guests(phone, "Call"));
			// The edited task is stored under its server id with nothing left to send.
			Assert.Single(phone.Rows("SELECT id FROM calendar_events WHERE id > 0 AND requires_forward_sync = 0 AND location = 'Home'"));
			Assert.Contains("\"Home\"", phone.Post("sync/", new Dictionary<string, string>(), cookie));
		}
	}
}
