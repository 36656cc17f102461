/*
 * Tests the app's entity, JSON and request rules through its own classes in this process.
 * RulesBase gives every test its own temp APP_DATA and a reset engine. It also empties the static
 * id counters, outgoing requests and queued sync transactions, then creates the Database object
 * and applies the schema. EntityRules covers local ids, updates, cascading deletes and sync
 * merges. JsonRules covers reading rows and reply dictionaries into objects. RequestRules serves
 * canned replies from a local HttpListener and checks how genericRoute turns them, and a port that
 * never answers, into Response values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, through the app's own classes in this process: a fresh APP_DATA,
// engine and database (schema applied as Router.syncIndex does) for every test.
public abstract class RulesBase
{
	protected RulesBase()
	{
		Environment.SetEnvironmentVariable("APP_DATA", Directory.CreateTempSubdirectory("rules").FullName);
		Engine.Reset();
		// Static state survives between tests in one process, so the ids handed out and the queues
		// of an earlier test are cleared here.
		BaseEntity.nextIds.Clear();
		Router.outgoingRequests.Clear();
		((List<SyncTransaction>)typeof(SynctransactionHopper).GetField("syncTransactions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
		new GameObject("Database").AddComponent<Database>().sqlightSchema = (TextAsset)Resources.Load("Database/schema", typeof(TextAsset));
		Engine.Frame();
		// Creates the tables from the loaded schema, so every test starts on empty tables.
		Database.execute(Database.sqlSchema, null);
	}

	protected static string[] Column(string sql)
	{
		// Returns the first column of each row as a string, in query order; a NULL, such as a
		// concatenation with a NULL part, comes back as an empty string.
		return Database.query(sql).Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToString(r[0])).ToArray();
	}
}

public class EntityRules : RulesBase
{
	[Fact]
	public void Insert_NumbersLocalIdsFromTableMaxAndCountsLocalOnlyIdsDownFromMinusOne()
	{
		// New rows number from the table's highest local_id, so after 9 come 10, 11 and 12. Rows
		// with no id get local-only ids counting down from -1, while a given id such as 40 is
		// kept.
		Database.execute("INSERT INTO `hash_tags` (`id`, `local_id`, `tag`) VALUES (5, 9, 'old')");
		Assert.Equal(10, new HashTag { tag = "a" }.insert());
		Assert.Equal(11, new HashTag { tag = "b" }.insert());
		Assert.Equal(12, new HashTag { id = 40, tag = "c" }.insert());
		// Local ids are counted per table: contacts is empty, so its first row gets 1.
		Assert.Equal(1, new Contact { phone_number = "1" }.insert());
		Assert.Equal(new[] { "9:5:old", "10:-1:a", "11:-2:b", "12:40:c" },
			Column("SELECT `local_id` || ':' || `id` || ':' || `tag` FROM `hash_tags` ORDER BY `local_id`"));
	}

	[Fact]
	public void Update_MatchesById_OrByLocalIdWhenTheServerIdArrives()
	{
		// This row takes local_id 1 and id -1, so the next one gets local_id 2 and id -2, and its
		// first update matches by id.
		new HashTag { tag = "other" }.insert();
		HashTag tag = new HashTag { tag = "a" };
		tag.insert();
		tag.tag = "renamed";
		Assert.Equal(1, tag.update());
		tag.id = 77;
		// The row is still stored under id -2, so once id 77 is set the match has to go by
		// local_id.
		Assert.Equal(1, tag.update("local_id"));
		Assert.Equal(new[] { "-1:other", "77:renamed" }, Column("SELECT `id` || ':' || `tag` FROM `hash_tags` ORDER BY `local_id`"));
		Assert.Equal("renamed", ((HashTag)tag.findLocalRecord<HashTag>(null)).tag);
		Assert.Equal("other", ((HashTag)tag.findLocalRecord<HashTag>("`tag` = 'other'")).tag);
	}

	[Fact]
	public void Delete_RemovesDependentRowsThroughReferrals()
	{
		// Contact 10 has a referral whose referral_id is 10. Deleting 10 must also remove that
		// referral and the subscriptions of both, while contact 11 and its subscription stay.
		new Contact { id = 10, phone_number = "1" }.insert();
		Contact referral = new Contact { referral_id = 10, phone_number = "2" };
		referral.insert();
		new Contact { id = 11, phone_number = "3" }.insert();
		new ContactGroupSubscription { hash_tag_id = 1, contact_id = referral.id.Value }.insert();
		new ContactGroupSubscription { hash_tag_id = 1, contact_id = 10 }.insert();
		new ContactGroupSubscription { hash_tag_id = 1, contact_id = 11 }.insert();
		new CampaignSubscription { campaign_id = 1, contact_id = 10 }.insert();

		// Read back from the table so that the entity carries its stored ids when delete runs.
		Contact stored = Database.queryEntity<Contact>("SELECT * FROM `contacts` WHERE `id` = 10")[0];
		stored.delete();

		Assert.Equal(new[] { "11" }, Column("SELECT `id` FROM `contacts`"));
		Assert.Equal(new[] { "11" }, Column("SELECT `contact_id` FROM `contact_group_subscriptions`"));
		Assert.Empty(Column("SELECT `id` FROM `campaign_subscriptions`"));
	}

	[Fact]
	public void Sync_InsertsMissing_UpdatesClean_AndForwardsRowsWithPendingChanges()
	{
		new HashTag { id = 7, tag = "x" }.insert();
		// sync returns 2 when the row was missing and got inserted, and 1 when a clean stored row
		// got updated.
		Assert.Equal(2, new HashTag { id = 40, tag = "server" }.sync());
		Assert.Equal(1, new HashTag { id = 40, tag = "server2" }.sync());
		Assert.Equal("server2", Column("SELECT `tag` FROM `hash_tags` WHERE `id` = 40").Single());

		// A fresh server copy of a row with pending changes sends the stored row on, not itself.
		Database.execute("UPDATE `hash_tags` SET `tag` = 'mine', `requires_forward_sync` = 1 WHERE `id` = 40");
		// Returns 0 and leaves the tag 'mine'; is_busy 1 marks the stored row as being forwarded.
		Assert.Equal(0, new HashTag { id = 40, tag = "server3" }.sync());
		Assert.Equal("mine:1", Column("SELECT `tag` || ':' || `is_busy` FROM `hash_tags` WHERE `id` = 40").Single());
	}
}

public class JsonRules : RulesBase
{
	[Fact]
	public void Hydrate_FillsEntitiesByColumn_NullIntsKeepTheirDefault()
	{
		// NULL int columns leave the entity's defaults in place, so contact_progress stays 50 and
		// is_blacklisted stays 0, while nullable ones like referral_id come back null.
		Database.execute("INSERT INTO `contacts` (`id`, `local_id`, `first_name`, `phone_number`, `contact_progress`, `is_blacklisted`, `referral_id`, `linked_user_id`) VALUES (5, 2, 'Ann', '5551234567', NULL, NULL, NULL, 9)");
		Contact c = Assert.Single(Database.query("SELECT * FROM `contacts`").hydrate<Contact>());
		Assert.Equal(((int?)5, 2, "Ann", "5551234567", 50, 0, (int?)null, (int?)9),
			(c.id, c.local_id, c.first_name, c.phone_number, c.contact_progress, c.is_blacklisted, c.referral_id, c.linked_user_id));

		// The float column sms_bucket reads as 2.5f, and a NULL state keeps 0.
		Database.execute("INSERT INTO `users` (`id`, `local_id`, `username`, `sms_bucket`, `state`) VALUES (3, 1, 'ann', 2.5, NULL)");
		User u = Database.queryEntity<User>("SELECT * FROM `users`").Single();
		Assert.Equal(("ann", 2.5f, 0), (u.username, u.sms_bucket, u.state));

		// An empty result hydrates to an empty collection rather than null.
		Assert.Empty(Database.query("SELECT * FROM `contacts` WHERE 0").hydrate<Contact>());
	}

	[Fact]
	public void ToEntity_ReadsReplyDictionariesIntoEntitiesResponsesAndMaps()
	{
		// A key with no matching field, such as extra, is passed over, and a null leaves
		// description unset; the 3 dependent tables come from the HashTag type, not from the
		// dictionary.
		HashTag tag = new Dictionary<string, object> { { "id", 12 }, { "tag", "recruits" }, { "is_group", 1 }, { "description", null }, { "extra", "x" } }.toEntity<HashTag>();
		Assert.Equal(((int?)12, "recruits", 1, 3), (tag.id, tag.tag, tag.is_group, tag.dependentTables.Count));

		object result = new Dictionary<string, object> { { "responseType", "success" }, { "data", new Dictionary<string, object> { { "id", 31 } } } };
		Response r = result.toEntity<Response>();
		Assert.Equal(("success", 31), (r.responseType, (int)r.data["id"]));

		// A plain map converts as well, with its string keys kept, so "-1" reads 55.
		object referrals = new Dictionary<string, object> { { "-1", 55 }, { "-2", 0 } };
		Assert.Equal(55, referrals.toEntity<Dictionary<string, int>>()["-1"]);
	}
}

public class RequestRules : RulesBase, IDisposable
{
	readonly HttpListener http = new HttpListener();
	readonly TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
	/// <summary>
	/// Replies by route; Send overwrites, so a second reply for the same route would replace the
	/// first.
	/// </summary>
	readonly Dictionary<string, Response> got = new Dictionary<string, Response>();

	/// <summary>
	/// Keyed by the first path segment of the request, so routes ok, fail, blank and html each get
	/// their own body.
	/// </summary>
	static readonly Dictionary<string, string> replies = new Dictionary<string, string> {
		{ "ok", "{\"responseType\":\"success\",\"message\":\"saved\",\"billingIsPastDue\":false,\"data\":{\"id\":7,\"hash_tags\":[{\"id\":3,\"tag\":\"a\"}]}}" },
		{ "fail", "{\"responseType\":\"fail\",\"message\":\"invalidLogin\",\"billingIsPastDue\":false,\"data\":{}}" },
		{ "blank", "" }, { "html", "<html>Sign in to the network</html>" } };

	public RequestRules()
	{
		// Port 0 lets the OS pick a free port, and stopping at once frees it for the HttpListener;
		// the timeout test later listens on it again.
		silent.Start();
		int port = ((IPEndPoint)silent.LocalEndpoint).Port;
		silent.Stop();
		http.Prefixes.Add("http://127.0.0.1:" + port + "/");
		http.Start();
		// Exceptions, such as GetContext failing once Dispose closes the listener, are swallowed,
		// and the loop ends when IsListening turns false.
		Task.Run(() => {
			while (http.IsListening)
			{
				try
				{
					HttpListenerContext c = http.GetContext();
					// For a path beginning /ok/, Segments[1] is "ok/", which is trimmed to the key
					// "ok".
					byte[] body = Encoding.UTF8.GetBytes(replies[c.Request.Url.Segments[1].TrimEnd('/')]);
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				}
				catch { }
			}
		});
		Environment.SetEnvironmentVariable("SERVICE_URL", "http://127.0.0.1:" + port + "/");
		new GameObject("Router").AddComponent<Router>().wwwHandshakeTimeout = 10;
		Engine.Frame();
	}

	public void Dispose()
	{
		http.Close();
		silent.Stop();
	}

	void Send(string route)
	{
		Router.instance.StartCoroutine(Router.genericRoute(route + "/", r => got[route] = r));
	}

	[Fact]
	public void GenericRoute_ReadsTheSuccessEnvelopeAndItsData()
	{
		// Request's private static table of requests in flight, read by reflection so the test can
		// check that it shrinks back to its earlier size.
		System.Collections.IDictionary inFlight = (System.Collections.IDictionary)typeof(Request).GetField("requests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		int before = inFlight.Count;
		Send("ok");
		Engine.RunUntilIdle();
		// An answered request is let go.
		Assert.Equal(before, inFlight.Count);
		Response r = got["ok"];
		Assert.Equal(("success", "saved", false, 7), (r.responseType, r.message, r.billingIsPastDue, (int)r.data["id"]));
		Assert.Equal("a", r.getEntity<HashTag[]>("hash_tags").Single().tag);
	}

	[Fact]
	public void GenericRoute_FailAndBlankRepliesReachTheCallbackAsFailures()
	{
		Send("fail");
		Send("blank");
		Send("html");
		Engine.RunUntilIdle();
		// A body that is not JSON, like this HTML page, becomes a fail with no message.
		Assert.Equal(("fail", (string)null), (got["html"].responseType, got["html"].message));
		Assert.Equal(("fail", "invalidLogin", false), (got["fail"].responseType, got["fail"].message, got["fail"].billingIsPastDue));
		// An empty body also fails, with no message or data, and billingIsPastDue reads true.
		Assert.Equal(("fail", (string)null, true, (Dictionary<string, object>)null), (got["blank"].responseType, got["blank"].message, got["blank"].billingIsPastDue, got["blank"].data));
	}

	[Fact]
	public void GenericRoute_UnansweredRequestEndsAsHandshakeTimeoutAfterWwwHandshakeTimeout()
	{
		// silent now accepts connections but never answers, so the request can only end by the
		// handshake timeout.
		silent.Start();
		Environment.SetEnvironmentVariable("SERVICE_URL", "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
		// With a 0.04 s limit, the two frames right after sending end before the timeout, so got
		// is still empty; RunUntilIdle then runs past it.
		Router.instance.wwwHandshakeTimeout = 0.04f;
		Send("ok");
		Engine.Frame();
		Engine.Frame();
		Assert.Empty(got);
		Engine.RunUntilIdle();
		Assert.Equal(("fail", Response.MESSAGE_HANDSHAKE_TIMEOUT), (got["ok"].responseType, got["ok"].message));
		// A handshake timeout also marks the app as having no working internet.
		Assert.False(Router.HasActiveInternet);
	}
}
