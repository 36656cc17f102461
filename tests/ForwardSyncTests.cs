using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The app's own forward-sync and re-sign-in paths in this process (RulesBase's fresh engine and
// database) against the backend stand-in, for an unpaid account "ann".
public abstract class ServerBase : RulesBase, IDisposable
{
	protected readonly Phone phone = new Phone();

	protected ServerBase()
	{
		// The session id is a static field, so it would carry a cookie over from an earlier test
		// in the same process; clearing it makes every test begin with no session.
		typeof(Request).GetField("_sessionId", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		phone.Register("ann", "secret1");
		Environment.SetEnvironmentVariable("SERVICE_URL", phone.Server.Url);
		// A limit of 10 leaves the local server ample time to answer; RequestRules shows that a
		// request left unanswered past this limit ends as a handshake-timeout failure.
		new GameObject("Router").AddComponent<Router>().wwwHandshakeTimeout = 10;
		new GameObject("Hopper").AddComponent<SynctransactionHopper>();
		Engine.Frame();
	}

	public void Dispose()
	{
		phone.Dispose();
	}

	// The full sync download for the app's current session, read back raw.
	protected JObject Download()
	{
		// Posts an empty form to sync/ under the app's own session cookie and keeps only the
		// reply's data object, which holds one array per table such as hash_tags and contacts.
		return (JObject)JObject.Parse(phone.Post("sync/", new Dictionary<string, string>(), Request.GetSessionId()))["data"];
	}
}

public class ForwardSyncRules : ServerBase
{
	[Fact]
	public void OneBatch_InsertsGetServerIds_ChangeAndDeleteReachTheServer()
	{
		WWWForm login = new WWWForm();
		login.AddField("identity", "ann");
		login.AddField("credential", "secret1");
		Response signedIn = null;
		// Signs in through the app's own route so that the session the forward sync later uses is
		// the one the app holds.
		Router.instance.StartCoroutine(Router.userAuthenticate(login, r => signedIn = r));
		Engine.RunUntilIdle();
		Assert.Equal("success", signedIn.responseType);

		// Two rows already on the server, stored locally as a full sync stores them.
		JObject seeded = (JObject)JObject.Parse(phone.Seed(Request.GetSessionId(),
			("HashTag", new { id = -1, tag = "old", is_group = 1 }), ("Contact", new { id = -1, first_name = "Gone", phone_number = "5550000002" })))["data"];
		// Seed numbers its transactions from 1, so keys "1" and "2" of the reply data answer the
		// hash tag and the contact in that order; their ids are the server ids to store locally.
		int oldId = (int)seeded["1"]["data"]["id"], goneId = (int)seeded["2"]["data"]["id"];
		// Stored with server ids and no pending flags, so only the edits below mark them for
		// forwarding.
		new HashTag { id = oldId, tag = "old", is_group = 1 }.insert();
		new Contact { id = goneId, first_name = "Gone", phone_number = "5550000002" }.insert();

		HashTag fresh = new HashTag { tag = "fresh", is_group = 1, requires_forward_sync = 1 };
		fresh.insert();
		Contact rita = new Contact { first_name = "Rita", phone_number = "5559876543", requires_forward_sync = 1 };
		rita.insert();
		HashTag old = Database.queryEntity<HashTag>("SELECT * FROM `hash_tags` WHERE `id` = " + oldId)[0];
		old.tag = "renamed";
		old.requires_forward_sync = 1;
		old.update();
		Contact gone = Database.queryEntity<Contact>("SELECT * FROM `contacts` WHERE `id` = " + goneId)[0];
		gone.requires_forward_delete = 1;
		Assert.True(fresh.id < 0 && rita.id < 0);

		// Queues all four changes first; propagate and RunUntilIdle then carry them to the server
		// before any result is read.
		foreach (BaseEntity e in new BaseEntity[] { fresh, rita, old, gone })
			e.forwardSync();
		SynctransactionHopper.propagate();
		Engine.RunUntilIdle();

		// Each row prints as local_id:id:tag:flags. The seeded row has local_id 1 and keeps its
		// server id, so with id 5 it reads "1:5:renamed:00". Any other positive id prints as '+',
		// so "2:+:fresh:00" shows the new tag got a server id and both flags were cleared.
		Assert.Equal(new[] { "1:" + oldId + ":renamed:00", "2:+:fresh:00" },
			Column("SELECT `local_id` || ':' || CASE WHEN `local_id` = 1 THEN `id` WHEN `id` > 0 THEN '+' ELSE `id` END || ':' || `tag` || ':' || `requires_forward_sync` || `is_busy` FROM `hash_tags` ORDER BY `local_id`"));
		Assert.Equal(new[] { "2:+:Rita:00" },
			Column("SELECT `local_id` || ':' || CASE WHEN `id` > 0 THEN '+' ELSE `id` END || ':' || `first_name` || ':' || `requires_forward_sync` || `is_busy` FROM `contacts`"));

		JObject server = Download();
		Assert.Equal(Column("SELECT `id` || ':' || `tag` FROM `hash_tags` ORDER BY `id`"),
			server["hash_tags"].Select(t => (int)t["id"] + ":" + (string)t["tag"]).OrderBy(s => int.Parse(s.Split(':')[0])).ToArray());
		Assert.Equal(Column("SELECT `id` || ':' || `first_name` FROM `contacts`"),
			server["contacts"].Select(c => (int)c["id"] + ":" + (string)c["first_name"]).ToArray());
	}
}

public class ServerRules : ServerBase
{
	[Fact]
	public void NoSession_LoginRequiredIsAnsweredBySilentReSignInAndOneRetry()
	{
		PlayerPrefs.SetString("last_username", "ann");
		PlayerPrefs.SetString("last_password", "secret1");
		List<Response> got = new List<Response>();
		Router.instance.StartCoroutine(Router.genericRoute("user/", r => got.Add(r)));
		Engine.RunUntilIdle();

		// Only one callback arrives, so the failed first try never reaches the caller and only the
		// retried request answers.
		Response reply = Assert.Single(got);
		Assert.Equal("success", reply.responseType);
		Assert.Equal("ann", ((Dictionary<string, object>)reply.data["user"])["username"]);
		Assert.StartsWith("sid=", Request.GetSessionId());
	}

	[Fact]
	public void NoSession_StalePassword_EndsTheBatchAndReleasesItsRowsForALaterTry()
	{
		PlayerPrefs.SetString("last_username", "ann");
		// This password does not match ann's, so the silent re-sign-in fails.
		PlayerPrefs.SetString("last_password", "changed9");
		HashTag pending = new HashTag { tag = "pending", is_group = 1, requires_forward_sync = 1 };
		pending.insert();
		pending.forwardSync();
		SynctransactionHopper.propagate();

		// A result under the 2000 limit shows that the run went idle, meaning the failed
		// re-sign-in did not keep retrying.
		Assert.True(Engine.RunUntilIdle(2000) < 2000, "the re-sign-in never ended");
		// The row keeps local id -1 and its pending flag, and is_busy is back to 0, so a later
		// batch can send it again.
		Assert.Equal(new[] { "-1:pending:1:0" },
			Column("SELECT `id` || ':' || `tag` || ':' || `requires_forward_sync` || ':' || `is_busy` FROM `hash_tags`"));
	}
}
