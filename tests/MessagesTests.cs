/*
 * Covers the messages screens with a paid account that also has a second user, zoe. Send posts
 * straight to the server as any user, acting as the far side of a conversation. UserId reads an id
 * from the app's local users table, so a user must already be synced there. Tests interleave
 * scripted app commands with such server calls, sometimes passed as callbacks between commands.
 * They then check the printed screens, the local conversation rows, and what the server returns to
 * the other user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

// Messages: conversations list, start, open and reply, receive (polling and push), leave, times.
public class MessagesTests
{
	static readonly string[] OpenList = { "tap btnHamburger", "tap Messages/Button" };

	static Phone NewPhone()
	{
		// The extra user zoe with password "secret2" is what the tests later log in as.
		return Phone.Paid(("zoe", "secret2"));
	}

	/// <summary>
	/// Sends with conversation id "0" start a new conversation, and the answer's
	/// data.conversation_id is reused for follow-ups. Each invitee becomes its own invitees[] form
	/// field, and the session cookie is attached by hand.
	/// </summary>
	static JsonElement Send(Phone phone, string cookie, string conversationId, string message, params string[] invitees)
	{
		var form = new List<KeyValuePair<string, string>> { new("conversation_id", conversationId), new("message", message) };
		form.AddRange(invitees.Select(i => new KeyValuePair<string, string>("invitees[]", i)));
		using (HttpClient http = new HttpClient())
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, phone.Server.Url + "conversation/send/1") { Content = new FormUrlEncodedContent(form) };
			request.Headers.Add("Cookie", cookie);
			// The JsonDocument is left undisposed, so the returned data element stays readable
			// after return.
			return JsonDocument.Parse(http.Send(request).Content.ReadAsStringAsync().Result).RootElement.GetProperty("data");
		}
	}

	/// <summary>
	/// Returns the id as text for splicing into later SQL and form values; the name must already be
	/// stored locally.
	/// </summary>
	static string UserId(Phone phone, string name) => phone.Rows("SELECT id FROM users WHERE username = '" + name + "'")[0]["id"].ToString();

	[Fact]
	public void StartConversation_EmptyMessageRefused_ThenSentStoredAndListed()
	{
		using (Phone phone = NewPhone())
		{
			// Sending with no text shows the required alert and stores no message.
			string output = phone.Run(Phone.Commands(Phone.SignIn, OpenList, "tap btnPlus", "tap btnSend"));
			Assert.Contains("This field is required.", Phone.LastScreen(output));
			Assert.Empty(phone.Rows("SELECT * FROM conversation_messages"));

			// zoe's tile is the last one (linked users by name: Demo User, zoe Tester).
			string screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Messages/Button", "tap btnPlus", "type txtMessage Hello zoe", "tap checkBox", "tap btnSend", "screen"));
			Assert.Contains("lblName [label] ann Tester", screen);
			Assert.Contains("lblMessage [label] Hello zoe", screen);

			// The stored message has been sent and carries its server conversation id, and zoe's
			// pending subscription shares that id.
			var message = phone.Rows("SELECT * FROM conversation_messages").Single();
			Assert.Equal(0L, message["requires_forward_sync"]);
			Assert.True((long)message["conversation_id"] > 0);
			var pending = phone.Rows("SELECT * FROM conversation_subscriptions WHERE user_id = " + UserId(phone, "zoe")).Single();
			Assert.Equal(message["conversation_id"], pending["conversation_id"]);

			// The server has the message and zoe's subscription under the id the app stored.
			string zoe = phone.Login("zoe", "secret2");
			// highest_id 0 asks for all of zoe's messages.
			string news = phone.Post("conversation/retrieve-new/", new Dictionary<string, string> { { "highest_id", "0" } }, zoe);
			Assert.Contains("\"message\":\"Hello zoe\"", news);
			// The server's subscription JSON must start with the same id, conversation id and user
			// id the app stored.
			Assert.Contains("{\"id\":" + pending["id"] + ",\"conversation_id\":" + pending["conversation_id"] + ",\"user_id\":" + UserId(phone, "zoe"), news);
		}
	}

	[Fact]
	public void SentAgainAfterTheServerWasAway_OneSubscriptionTakesTheServerId()
	{
		using (Phone phone = NewPhone())
		{
			// Signs in while the server is up, then stops it so the first send fails.
			phone.Run(Phone.SignIn);
			int port = phone.Server.Port;
			phone.Server.Stop();
			// The callback restarts the server on the same port, so the app's stored URL works for
			// the second send.
			string output = phone.Run(Phone.Commands(OpenList, "tap btnPlus", "type txtMessage Hello zoe", "tap checkBox", "tap btnSend", "wait"), () => phone.Server.Start(port), "tap btnSend", "wait");
			Assert.Contains("lblMessage [label] Hello zoe", Phone.LastScreen(output));
			// Exactly one subscription for zoe, now with a positive id, shows the resend did not
			// add a duplicate.
			Assert.True((long)phone.Rows("SELECT * FROM conversation_subscriptions WHERE user_id = " + UserId(phone, "zoe")).Single()["id"] > 0);
		}
	}

	[Fact]
	public void ReceivedConversations_ListedNewestFirst_OpenShowsInOrder_ReplyThenLeave()
	{
		using (Phone phone = NewPhone())
		{
			// Sets the app's zone west of UTC so local and UTC clock times differ.
			phone.Settings["TZ"] = "America/Chicago";
			phone.Run(Phone.SignIn);
			string zoe = phone.Login("zoe", "secret2"), ann = UserId(phone, "ann");
			// The first conversation invites ann and the follow-up adds no invitees. The
			// one-second sleep gives the second conversation a later whole-second time, so
			// newest-first order is fixed.
			string first = Send(phone, zoe, "0", "First topic", ann).GetProperty("conversation_id").ToString();
			Send(phone, zoe, first, "More on first");
			System.Threading.Thread.Sleep(1100);
			string second = Send(phone, zoe, "0", "Second topic", ann).GetProperty("conversation_id").ToString();

			string screen = Phone.LastScreen(phone.Run(OpenList));
			// Each tile shows only its conversation's latest message, so "First topic" is hidden
			// behind "More on first".
			Assert.Matches("zoe Tester\\s+lblMessage \\[label\\] Second topic[\\s\\S]*zoe Tester\\s+lblMessage \\[label\\] More on first", screen);
			Assert.DoesNotContain("First topic", screen);
			Assert.Equal(3, phone.Rows("SELECT * FROM conversation_messages").Count);

			// The bottom tile is the first conversation: its messages in order, then a reply (a second
			// later than the second topic, as times are whole seconds).
			System.Threading.Thread.Sleep(1100);
			string output = phone.Run(Phone.Commands(OpenList, "tap btnButton", "type txtMessage Thanks zoe", "tap btnSend"));
			Assert.Matches("First topic\\s+.*More on first\\s+.*ann Tester \\(.*\\): Thanks zoe", Phone.LastScreen(output));
			long sent = (long)phone.Rows("SELECT * FROM conversation_messages WHERE message = 'Thanks zoe' AND requires_forward_sync = 0 AND conversation_id = " + first).Single()["timestamp"];
			// The reply just sent shows the local clock time (west of UTC), as zoe's phone shows the server's time.
			Func<long, string> local = t => TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(t), TimeZoneInfo.FindSystemTimeZoneById("America/Chicago")).ToString("h:mm tt");
			string shown = Regex.Match(Phone.LastScreen(output), "ann Tester \\((.*)\\): Thanks zoe").Groups[1].Value;
			// The screen's time may come from the local clock a second before the stored
			// timestamp, so both minutes are accepted; they differ only when the stored second is
			// the first of a minute.
			Assert.Contains(shown, new[] { local(sent), local(sent - 1) });

			// The reply put the first conversation on top, so the bottom tile (left) is the second.
			screen = Phone.LastScreen(phone.Run(Phone.Commands(OpenList, "tap btnDelete")));
			Assert.Contains("Thanks zoe", screen);
			Assert.DoesNotContain("Second topic", screen);
			Assert.Empty(phone.Rows("SELECT * FROM conversation_messages WHERE conversation_id = " + second));
			Assert.Contains("ann Tester (" + shown + "): Thanks zoe", phone.Run(Phone.Commands(OpenList, "tap btnButton")));
			// After ann has left, posting to that conversation returns the server's error text.
			string news = phone.Post("conversation/send/", new Dictionary<string, string> { { "conversation_id", second }, { "message", "still there?" } }, phone.Login("ann", "secret1"));
			Assert.Contains("Something bad happened", news);
		}
	}

	[Fact]
	public void PushFromUnknownSender_ShownAtOnceWithFetchedNameAndOlderDate()
	{
		using (Phone phone = NewPhone())
		{
			phone.Run(Phone.Commands(Phone.SignIn, OpenList));
			phone.Register("cid", "secret3");
			// cid exists only on the server, so the app first meets this user through the push.
			int cid = JsonDocument.Parse(phone.Post("user/", new Dictionary<string, string>(), phone.Login("cid", "secret3"))).RootElement.GetProperty("data").GetProperty("user").GetProperty("id").GetInt32();
			// The push body is JSON nested inside a string, hence the escaped quotes; one message
			// has a fixed past time and the other the current time.
			string message = "{\\\"i\\\":900,\\\"ci\\\":77,\\\"u\\\":" + cid + ",\\\"m\\\":\\\"Old news\\\",\\\"t\\\":1583323200}";
			string today = "{\\\"i\\\":901,\\\"ci\\\":78,\\\"u\\\":" + cid + ",\\\"m\\\":\\\"Fresh news\\\",\\\"t\\\":" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "}";
			string screen = Phone.LastScreen(phone.Run(Phone.Commands(OpenList,
				"push {\"u\":\"{\\\"custom\\\":{\\\"m\\\":" + message + "}}\"}",
				"push {\"u\":\"{\\\"custom\\\":{\\\"m\\\":" + today + "}}\"}", "wait", "screen")));
			// A message from today shows a clock time, while the older one shows month and day.
			Assert.Matches("cid Tester\\s+lblMessage \\[label\\] Fresh news\\s+lblTime \\[label\\] \\d{1,2}:\\d\\d [AP]M", screen);
			Assert.Matches("cid Tester\\s+lblMessage \\[label\\] Old news\\s+lblTime \\[label\\] Mar 4", screen);
			Assert.Equal(2, phone.Rows("SELECT * FROM conversation_messages WHERE user_id = " + cid).Count);
			// The app fetched and stored the unknown sender's full name.
			Assert.Single(phone.Rows("SELECT * FROM users WHERE full_name = 'cid Tester' AND id = " + cid));
		}
	}

	[Fact]
	public void MessageTeam_GoesToTheTeam()
	{
		using (Phone phone = Phone.Paid(("bob", "secret1")))
		{
			// bob joins the new team on the server before ann messages it.
			string output = phone.Run(Phone.Commands(Phone.SignIn, "tap btnHamburger", "tap Teams/Button", "tap btnPlus", "type txtTeamName Coders", "tap btnDone"),
				() => TeamsTests.Invite(phone, "ann", (string)TeamsTests.Post(phone, "ann", "team/")["teams"].Single()["id"], new[] { "bob" }),
				"tap btnMessageTeam", "type txtMessage Hi team", "tap btnSend", "screen");
			Assert.Contains("lblTo [label] Coders", output);
			string screen = Phone.LastScreen(output);
			Assert.Contains("lblMessage [label] Hi team", screen);
			Assert.Single(phone.Rows("SELECT * FROM conversation_messages WHERE message = 'Hi team' AND requires_forward_sync = 0"));
			Assert.Contains("\"message\":\"Hi team\"", phone.Post("conversation/retrieve-new/", new Dictionary<string, string> { { "highest_id", "0" } }, phone.Login("bob", "secret1")));
		}
	}

	[Fact]
	public void MessageArrivingWhileAwayShowsOnResume()
	{
		using (Phone phone = NewPhone())
		{
			phone.Run(Phone.SignIn);
			string ann = UserId(phone, "ann");
			// The message is sent while the list is open; "screen" prints the stale list, and only
			// "resume" shows the message.
			string output = phone.Run(OpenList, () => Send(phone, phone.Login("zoe", "secret2"), "0", "Are you there?", ann), "screen", "resume");
			// Everything before the last page title, that is, every screen before the final one,
			// must lack the message.
			Assert.DoesNotContain("Are you there?", output.Substring(0, output.LastIndexOf("lblPageTitle")));
			Assert.Contains("lblMessage [label] Are you there?", Phone.LastScreen(output));
		}
	}
}
