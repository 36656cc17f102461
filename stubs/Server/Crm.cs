// Stands in for the app's backend web service: people and recruits, campaign subscriptions,
// company campaigns and the calendar.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class BackendServer
{
	private JObject MyContact(Call c, int? id)
	{
		JObject r = db.Find("contacts", id);
		return r != null && r.I("contact_owner_id") == c.me ? r : null;
	}

	private JObject MyTag(Call c, int? id)
	{
		JObject r = db.Find("hash_tags", id);
		return r != null && r.I("user_id") == c.me ? r : null;
	}

	private JObject MyCampaign(Call c, int? id)
	{
		JObject r = db.Find("campaign", id);
		return r != null && r.N("user_id") == c.me ? r : null;
	}

	// The user's own campaigns and the company's (those with no user_id).
	private static bool CampaignVisible(Call c, JObject campaign)
	{
		return campaign != null && (campaign.N("user_id") == c.me || (campaign.N("user_id") == null && campaign.S("company") == c.user.S("company")));
	}

	private bool PhoneTaken(Call c, string phone, int? exceptId)
	{
		string digits = Digits(phone);
		return digits.Length > 0 && db.T("contacts").Any(r => r.I("contact_owner_id") == c.me && r.I("id") != exceptId && Digits(r.S("phone_number")) == digits);
	}

	private void OwnContact(Call c, JObject contact)
	{
		contact["contact_owner_id"] = c.me;
		contact["company_id"] = c.user.I("company_id");
		contact["phone_number"] = Digits(contact.S("phone_number"));
		if (MyContact(c, contact.N("referral_id")) == null) contact["referral_id"] = null;
		string digits = contact.S("phone_number");
		JObject linked = digits.Length == 0 ? null : db.T("users").FirstOrDefault(u => u.I("id") != c.me && Digits(u.S("phone_number")) == digits);
		contact["linked_user_id"] = linked == null ? null : (int?)linked.I("id");
	}

	private JObject AddContact(Call c, JObject contact)
	{
		OwnContact(c, contact);
		if (contact.I("local_creation_stamp") <= 0) contact["local_creation_stamp"] = Now;
		if (contact["contact_progress"] == null) contact["contact_progress"] = 50;
		db.Insert("contacts", contact);
		AddPoints(c.me);
		return contact;
	}

	// linked_user goes out only when the app does not hold that user yet: it inserts it as new.
	private JObject ContactReply(JObject contact, JObject referrals, HashSet<int> knownUsers)
	{
		JObject linked = db.Find("users", contact.N("linked_user_id"));
		if (linked != null && knownUsers.Contains(linked.I("id"))) linked = null;
		return new JObject
		{
			["id"] = contact.I("id"),
			["referrals"] = referrals,
			["linked_user"] = linked == null ? null : UserOut(linked, 1)
		};
	}

	private static JObject RecruitFields(Call c, JObject contact)
	{
		string[] names = SplitName(c.F("full_name"));
		contact["first_name"] = names[0];
		contact["last_name"] = names[1];
		contact["phone_number"] = Digits(c.F("phone_number"));
		contact["phone_type"] = string.IsNullOrEmpty(c.F("phone_type")) ? "mobile" : c.F("phone_type");
		contact["contact_progress"] = c.FInt("contact_progress") ?? 50;
		foreach (string field in new[] { "facebook", "linkedin", "twitter" }) contact[field] = c.F(field) ?? "";
		return contact;
	}

	private JObject Recruit(Call c)
	{
		if (PhoneTaken(c, c.F("phone_number"), null)) return Fail("Number already in use");
		HashSet<int> knownUsers = new HashSet<int>(LinkedUsers(c).Select(u => u.I("id")));
		JObject contact = AddContact(c, RecruitFields(c, new JObject()));
		JObject referrals = new JObject();
		List<string> names = c.A("refer_friend_name"), phones = c.A("refer_friend_phone"), ids = c.A("refer_id");
		for (int i = 0; i < ids.Count; i++)
		{
			string phone = i < phones.Count ? phones[i] : "";
			string[] name = SplitName(i < names.Count ? names[i] : "");
			if (Digits(phone).Length == 0 || PhoneTaken(c, phone, null)) { referrals[ids[i]] = 0; continue; }
			JObject referral = AddContact(c, new JObject
			{
				["first_name"] = name[0], ["last_name"] = name[1], ["phone_number"] = phone, ["phone_type"] = "mobile",
				["contact_progress"] = 50, ["referral_id"] = contact.I("id")
			});
			referrals[ids[i]] = referral.I("id");
		}
		foreach (int campaignId in c.AInt("campaign_id").Distinct())
		{
			if (CampaignVisible(c, db.Find("campaign", campaignId))) Subscribe(campaignId, contact.I("id"), null, null);
		}
		return Ok(ContactReply(contact, referrals, knownUsers));
	}

	private JObject EditRecruit(Call c, int id)
	{
		JObject contact = MyContact(c, id);
		if (contact == null) return Fail("notFound");
		if (PhoneTaken(c, c.F("phone_number"), id)) return Fail("Number already in use");
		RecruitFields(c, contact);
		OwnContact(c, contact);
		return Ok();
	}

	private JObject ContactDetails(Call c, int id)
	{
		// The app reads nothing from this reply.
		return MyContact(c, id) == null ? Fail("notFound") : Ok();
	}

	// One subscription per (campaign, contact); its next drip is the campaign's first.
	private JObject Subscribe(int campaignId, int contactId, int? groupId, int? groupSubscriptionId)
	{
		JObject row = db.T("campaign_subscriptions").FirstOrDefault(r => r.I("campaign_id") == campaignId && r.I("contact_id") == contactId)
			?? db.Insert("campaign_subscriptions", new JObject { ["campaign_id"] = campaignId, ["contact_id"] = contactId, ["subscription_date"] = Now });
		if (groupId != null)
		{
			row["group_id"] = groupId;
			row["group_subscription_id"] = groupSubscriptionId;
		}
		if (row.N("next_drip_id") == null)
		{
			JObject drip = db.Where("campaign_drips", d => d.I("campaign_id") == campaignId).OrderBy(d => d.I("drip_days")).ThenBy(d => d.I("id")).FirstOrDefault();
			if (drip != null)
			{
				row["next_drip_id"] = drip.I("id");
				row["next_drip_date"] = row.I("subscription_date") + drip.I("drip_days") * 86400;
			}
		}
		return row;
	}

	private JObject UpdateCampaignSubscription(Call c)
	{
		int? campaignId = c.FInt("campaign_id");
		if (!CampaignVisible(c, db.Find("campaign", campaignId))) return Fail("notFound");
		int? groupId = c.FInt("group_id"), groupSubscriptionId = c.FInt("group_subscription_id");
		if (groupId != null && (MyTag(c, groupId) == null || db.Find("group_campaign_subscriptions", groupSubscriptionId) == null)) groupId = groupSubscriptionId = null;
		foreach (int contactId in c.AInt("contact_id").Distinct())
		{
			if (MyContact(c, contactId) == null) continue;
			Subscribe(campaignId.Value, contactId, groupId, groupSubscriptionId);
		}
		return Ok();
	}

	private JObject CompanyCampaigns(Call c)
	{
		return Ok(new JObject { ["company_campaigns"] = List("campaign", db.Where("campaign", r => r.N("user_id") == null && CampaignVisible(c, r))) });
	}

	// calendar/new/ and calendar/edit/{id}/: schedule_date comes as "yyyy-MM-dd" and is kept as the
	// midnight that starts that day in the user's time zone.
	private JObject SaveCalendarEvent(Call c, int? id)
	{
		JObject calendarEvent = id == null ? new JObject() : db.Find("calendar_events", id);
		if (calendarEvent == null || (id != null && calendarEvent.I("owner_id") != c.me)) return Fail("notFound");
		DateTime day;
		if (!DateTime.TryParseExact(c.F("schedule_date"), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day))
			return Fail("validationFailed", new JObject { ["schedule_date"] = Rule("isEmpty") });
		calendarEvent["schedule_date"] = Stamp(day, Zone(c.user.S("time_zone")) ?? TimeZoneInfo.Utc);
		calendarEvent["name"] = c.F("name") ?? "";
		calendarEvent["description"] = c.F("description");
		calendarEvent["location"] = c.F("location");
		calendarEvent["owner_id"] = c.me;
		calendarEvent["company"] = c.user.S("company");
		if (id == null) db.Insert("calendar_events", calendarEvent);
		int eventId = calendarEvent.I("id");
		db.Delete("calendar_subscriptions", r => r.I("calendar_event_id") == eventId);
		foreach (string guest in c.A("guests").Distinct())
		{
			int contactId;
			if (guest.StartsWith("contact_") && int.TryParse(guest.Substring(8), out contactId) && MyContact(c, contactId) != null)
				db.Insert("calendar_subscriptions", new JObject { ["calendar_event_id"] = eventId, ["contact_id"] = contactId, ["user_id"] = null, ["has_confirmed_subscription"] = 0 });
		}
		return Ok(Id(eventId));
	}
}
