// Stands in for the app's backend web service: conversations between users and internal messages.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class BackendServer
{
	private HashSet<int> MyConversations(Call c)
	{
		return new HashSet<int>(db.Where("conversation_subscriptions", s => s.I("user_id") == c.me).Select(s => s.I("conversation_id")));
	}

	private JObject JoinConversation(int conversationId, int userId)
	{
		return db.T("conversation_subscriptions").FirstOrDefault(s => s.I("conversation_id") == conversationId && s.I("user_id") == userId)
			?? db.Insert("conversation_subscriptions", new JObject { ["conversation_id"] = conversationId, ["user_id"] = userId, ["contact_id"] = null, ["timestamp"] = Now });
	}

	// conversation/send/: a conversation id of 0 or less (the message's own local id) or one the
	// server does not know starts a new conversation.
	private JObject SendMessage(Call c)
	{
		string text = c.F("message");
		List<int> invitees = c.AInt("invitees");
		if (string.IsNullOrEmpty(text) || invitees.Any(u => db.Find("users", u) == null)) return Fail("Something bad happened");
		JObject conversation = db.Find("conversations", c.FInt("conversation_id"));
		bool created = conversation == null;
		if (created) conversation = db.Insert("conversations", new JObject { ["user_id"] = c.me, ["timestamp"] = Now });
		int conversationId = conversation.I("id");
		if (!created && !MyConversations(c).Contains(conversationId)) return Fail("Something bad happened");
		JoinConversation(conversationId, c.me);
		JArray newSubscriptionIds = new JArray();
		foreach (int userId in invitees) newSubscriptionIds.Add(JoinConversation(conversationId, userId).I("id"));
		foreach (int teamId in c.AInt("teams"))
		{
			if (!db.T("team_subscriptions").Any(s => s.I("team_id") == teamId && s.I("user_id") == c.me && s.I("is_verified") == 1)) continue;
			foreach (JObject member in db.Where("team_subscriptions", s => s.I("team_id") == teamId && s.I("is_verified") == 1)) JoinConversation(conversationId, member.I("user_id"));
		}
		JObject message = db.Insert("conversation_messages", new JObject
		{
			["conversation_id"] = conversationId, ["user_id"] = c.me, ["contact_id"] = null, ["timestamp"] = Now, ["message"] = text, ["is_read"] = 0
		});
		AddPoints(c.me);
		JObject data = new JObject { ["id"] = message.I("id"), ["conversation_id"] = conversationId, ["timestamp"] = message.I("timestamp") };
		// The app hands these ids, in order, to the pending subscriptions it made for invitees[].
		if (created && newSubscriptionIds.Count > 0) data["new_subscription_ids"] = newSubscriptionIds;
		return Ok(data);
	}

	private JObject RetrieveNew(Call c)
	{
		int highest = c.FInt("highest_id") ?? 0;
		HashSet<int> knownUsers = new HashSet<int>(c.AInt("known_subscribers"));
		HashSet<int> knownSubscriptions = new HashSet<int>(c.AInt("known_sub_ids"));
		HashSet<int> conversations = MyConversations(c);
		List<JObject> messages = db.Where("conversation_messages", m => conversations.Contains(m.I("conversation_id")) && m.I("id") > highest);
		List<JObject> subscriptions = db.Where("conversation_subscriptions", s => conversations.Contains(s.I("conversation_id")) && !knownSubscriptions.Contains(s.I("id")));
		HashSet<int> userIds = new HashSet<int>(messages.Select(m => m.I("user_id")).Concat(subscriptions.Select(s => s.I("user_id"))));
		userIds.ExceptWith(knownUsers);
		userIds.Remove(c.me);
		return Ok(new JObject
		{
			["linked_users"] = new JArray(db.Where("users", u => userIds.Contains(u.I("id"))).Select(u => UserOut(u, 1))),
			["conversation_subscriptions"] = List("conversation_subscriptions", subscriptions),
			["conversation_messages"] = List("conversation_messages", messages)
		});
	}

	private JObject Unsubscribe(Call c)
	{
		int? conversationId = c.FInt("conversation_id");
		db.Delete("conversation_subscriptions", s => s.I("conversation_id") == conversationId && s.I("user_id") == c.me);
		return Ok();
	}

	private JObject UserShell(Call c)
	{
		JObject user = db.Find("users", c.FInt("user_id"));
		return user == null ? Fail("notFound") : Ok(new JObject { ["linked_user"] = UserOut(user, user.I("id") == c.me ? 0 : 1) });
	}

	private JObject MarkRead(Call c)
	{
		JObject message = db.Find("internal_messages", c.FInt("internal_message_id"));
		if (message == null || message.I("to_user_id") != c.me) return Fail("notFound");
		message["is_read"] = 1;
		return Ok(Id(message.I("id")));
	}
}
