// Stands in for the app's backend web service: the full sync download (sync/) and the batch of
// queued changes the app forwards (sync/forward/).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class BackendServer
{
	private JObject SyncDownload(Call c)
	{
		int me = c.me;
		List<JObject> tags = db.Where("hash_tags", r => r.I("user_id") == me);
		HashSet<int> tagIds = new HashSet<int>(tags.Select(r => r.I("id")));
		List<JObject> contacts = db.Where("contacts", r => r.I("contact_owner_id") == me);
		HashSet<int> contactIds = new HashSet<int>(contacts.Select(r => r.I("id")));
		List<JObject> events = db.Where("calendar_events", r => r.I("owner_id") == me);
		HashSet<int> eventIds = new HashSet<int>(events.Select(r => r.I("id")));
		List<JObject> campaigns = db.Where("campaign", r => CampaignVisible(c, r));
		HashSet<int> campaignIds = new HashSet<int>(campaigns.Select(r => r.I("id")));
		HashSet<int> conversations = MyConversations(c);

		JObject data = new JObject
		{
			["users"] = UserOut(c.user, 0),
			["companies"] = Store.Out("companies", db.Find("companies", c.user.I("company_id"))),
			["hash_tags"] = List("hash_tags", tags),
			["contact_group_subscriptions"] = List("contact_group_subscriptions", db.Where("contact_group_subscriptions", r => contactIds.Contains(r.I("contact_id")) || tagIds.Contains(r.I("hash_tag_id")))),
			["contacts"] = List("contacts", contacts),
			["calendar_events"] = List("calendar_events", events),
			["calendar_subscriptions"] = List("calendar_subscriptions", db.Where("calendar_subscriptions", r => eventIds.Contains(r.I("calendar_event_id")))),
			["campaign"] = List("campaign", campaigns),
			["campaign_drips"] = List("campaign_drips", db.Where("campaign_drips", r => campaignIds.Contains(r.I("campaign_id")))),
			["campaign_subscriptions"] = List("campaign_subscriptions", db.Where("campaign_subscriptions", r => contactIds.Contains(r.I("contact_id")))),
			["group_campaign_subscriptions"] = List("group_campaign_subscriptions", db.Where("group_campaign_subscriptions", r => tagIds.Contains(r.I("hash_tag_id")))),
			["linked_users"] = new JArray(LinkedUsers(c).Select(u => UserOut(u, 1))),
			["conversation_messages"] = List("conversation_messages", db.Where("conversation_messages", r => conversations.Contains(r.I("conversation_id")))),
		};
		return Ok(data);
	}

	private static JArray List(string table, IEnumerable<JObject> rows)
	{
		return new JArray(rows.Select(r => Store.Out(table, r)));
	}

	// Everyone the user works with: the same company, team mates, conversation partners, users
	// linked to the user's contacts and users the user follows.
	private List<JObject> LinkedUsers(Call c)
	{
		HashSet<int> ids = new HashSet<int>(db.Where("users", u => u.S("company") == c.user.S("company")).Select(u => u.I("id")));
		HashSet<int> teams = new HashSet<int>(db.Where("team_subscriptions", s => s.I("user_id") == c.me).Select(s => s.I("team_id")));
		ids.UnionWith(db.Where("team_subscriptions", s => teams.Contains(s.I("team_id"))).Select(s => s.I("user_id")));
		HashSet<int> conversations = MyConversations(c);
		ids.UnionWith(db.Where("conversation_subscriptions", s => conversations.Contains(s.I("conversation_id"))).Select(s => s.I("user_id")));
		ids.UnionWith(db.Where("contacts", r => r.I("contact_owner_id") == c.me && r.N("linked_user_id") != null).Select(r => r.I("linked_user_id")));
		ids.UnionWith(db.Where("follow_pairs", f => f.I("follower_id") == c.me).Select(f => f.I("followee_id")));
		ids.Remove(c.me);
		return db.Where("users", u => ids.Contains(u.I("id")));
	}

	private JObject SyncForward(Call c)
	{
		JArray transactions;
		try { transactions = JArray.Parse(c.F("transactions") ?? "[]"); }
		catch { return Fail("invalidTransactions"); }
		JObject results = new JObject();
		foreach (JObject t in transactions.OfType<JObject>())
		{
			JObject entity = t["entity"] as JObject ?? new JObject();
			JObject result;
			try { result = Forward(c, t.S("entityType"), t.S("operation"), entity); }
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				result = Fail("serverError");
			}
			result["billingIsPastDue"] = !paidUsers.Contains(c.me);
			// The app looks each answer up by its entity's transaction_id (the same as transactionId).
			results[(entity.N("transaction_id") ?? t.I("transactionId")).ToString()] = result;
		}
		return Ok(results);
	}

	private static JObject Id(int? id)
	{
		return new JObject { ["id"] = id ?? 0 };
	}

	private JObject Forward(Call c, string type, string op, JObject e)
	{
		int me = c.me;
		switch (type)
		{
			case "HashTag":
				return Generic("hash_tags", op, e, r => r.I("user_id") == me, r => r["user_id"] = me);
			case "ContactGroupSubscription":
				if (op == "insert")
				{
					JObject existing = db.T("contact_group_subscriptions").FirstOrDefault(r => r.I("hash_tag_id") == e.I("hash_tag_id") && r.I("contact_id") == e.I("contact_id"));
					if (existing != null && MyTag(c, e.N("hash_tag_id")) != null) return Ok(Id(existing.I("id")));
				}
				return Generic("contact_group_subscriptions", op, e, r => r.I("user_id") == me, r => r["user_id"] = me,
					x => MyTag(c, x.N("hash_tag_id")) == null || MyContact(c, x.N("contact_id")) == null ? "parentNotSynced" : null);
			case "Contact":
				// Updates go by crm/edit-recruit/{id}/.
				if (op == "delete") return Generic("contacts", op, e, r => r.I("contact_owner_id") == me);
				if (op != "insert") return Fail("unknownOperation");
				if (PhoneTaken(c, e.S("phone_number"), null)) return Fail("Number already in use");
				HashSet<int> knownUsers = new HashSet<int>(LinkedUsers(c).Select(u => u.I("id")));
				JObject contact = new JObject();
				Store.Fill("contacts", contact, e);
				return Ok(ContactReply(AddContact(c, contact), new JObject(), knownUsers));
			case "Campaign":
				return Generic("campaign", op, e, r => r.N("user_id") == me, r => { r["user_id"] = me; r["company"] = c.user.S("company"); });
			case "CampaignDrip":
				return Generic("campaign_drips", op, e, r => MyCampaign(c, r.N("campaign_id")) != null, null,
					x => MyCampaign(c, x.N("campaign_id")) == null ? "parentNotSynced" : null);
			case "GroupCampaignSubscription":
				return Generic("group_campaign_subscriptions", op, e, r => MyTag(c, r.N("hash_tag_id")) != null, null,
					x => MyTag(c, x.N("hash_tag_id")) == null || !CampaignVisible(c, db.Find("campaign", x.N("campaign_id"))) ? "parentNotSynced" : null);
			case "CampaignSubscription":
				// Only deleted this way (created by crm/jquery-update-campaign-subscription/). Its
				// identity is the pair (campaign_id, contact_id); the app's id is often local.
				if (op != "delete") return Fail("unknownOperation");
				if (MyContact(c, e.N("contact_id")) != null)
					db.Delete("campaign_subscriptions", r => r.I("campaign_id") == e.I("campaign_id") && r.I("contact_id") == e.I("contact_id"));
				return Ok(Id(e.N("id")));
			case "InternalMessage":
				if (op == "insert")
				{
					if (db.Find("users", e.N("to_user_id")) == null) return Fail("notFound");
					JObject message = new JObject();
					Store.Fill("internal_messages", message, e);
					message["from_user_id"] = me;
					message["timestamp"] = Now;
					message["is_read"] = message["is_retrieved"] = 0;
					return Ok(Id(db.Insert("internal_messages", message).I("id")));
				}
				JObject row = db.Find("internal_messages", e.N("id"));
				if (op != "update" || row == null || (row.I("to_user_id") != me && row.I("from_user_id") != me)) return Fail("notFound");
				if (row.I("to_user_id") == me)
				{
					row["is_read"] = e.I("is_read");
					row["is_retrieved"] = e.I("is_retrieved");
				}
				return Ok(Id(row.I("id")));
		}
		return Fail("unknownEntityType");
	}

	// Insert, update or delete of one row the session's user owns. Deletes are idempotent and
	// always echo the id the app sent.
	private JObject Generic(string table, string op, JObject e, Func<JObject, bool> owns, Action<JObject> own = null, Func<JObject, string> check = null)
	{
		int? id = e.N("id");
		JObject row = id > 0 ? db.Find(table, id) : null;
		if (op == "delete")
		{
			if (row == null) return Ok(Id(id));
			if (!owns(row)) return Fail("notAllowed");
			DeleteRow(table, row);
			return Ok(Id(id));
		}
		if (op != "insert" && op != "update") return Fail("unknownOperation");
		string problem = check == null ? null : check(e);
		if (problem != null) return Fail(problem);
		if (op == "update" && (row == null || !owns(row))) return Fail("notFound");
		if (op == "insert") row = new JObject();
		Store.Fill(table, row, e);
		if (own != null) own(row);
		if (op == "insert") db.Insert(table, row);
		return Ok(Id(row.I("id")));
	}

	// The rows that go with a deleted row, as the app cascades its own deletes: "table.field"
	// pointing at the deleted row's id.
	private static readonly Dictionary<string, string[]> Cascades = new Dictionary<string, string[]>
	{
		{ "hash_tags", new[] { "contact_group_subscriptions.hash_tag_id", "group_campaign_subscriptions.hash_tag_id", "campaign_subscriptions.group_id" } },
		{ "contacts", new[] { "calendar_subscriptions.contact_id", "contact_group_subscriptions.contact_id", "campaign_subscriptions.contact_id", "contacts.referral_id" } },
		{ "campaign", new[] { "campaign_subscriptions.campaign_id", "campaign_drips.campaign_id", "group_campaign_subscriptions.campaign_id" } },
		{ "group_campaign_subscriptions", new[] { "campaign_subscriptions.group_subscription_id" } },
		{ "teams", new[] { "team_subscriptions.team_id" } },
	};

	private void DeleteRow(string table, JObject row)
	{
		db.T(table).Remove(row);
		string[] children;
		if (!Cascades.TryGetValue(table, out children)) return;
		foreach (string[] child in children.Select(f => f.Split('.')))
		{
			foreach (JObject r in db.Where(child[0], x => x.N(child[1]) == row.I("id"))) DeleteRow(child[0], r);
		}
	}
}
