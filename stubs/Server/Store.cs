// Stands in for the app's backend web service: its tables, the entity shapes it answers with, and
// the file it may keep them in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Store
{
	public Dictionary<string, int> nextIds = new Dictionary<string, int>();
	public Dictionary<string, List<JObject>> tables = new Dictionary<string, List<JObject>>();
	public Dictionary<string, int> sessions = new Dictionary<string, int>();

	// The fields each entity goes out with, named as the app's entity classes name them.
	// i = int, n = int or null, f = float, s = string or null, S = string never null.
	public static readonly Dictionary<string, string> Shapes = new Dictionary<string, string>
	{
		{ "users", "username:S,email:S,display_name:s,state:i,company:S,full_name:S,first_name:S,last_name:S,phone_number:S,facebook:s,linkedin:s,twitter:s,title:S,time_zone:S,avatar_location:s,website_url:s,registration_stamp:i,sms_bucket:f,sms_tokens:f,is_beta:i,is_archived:i,is_linked:i,locale:S" },
		{ "companies", "name:S,time_zone:S,website_url:s,is_sms_enabled:i" },
		{ "hash_tags", "tag:S,user_id:i,is_group:i,description:s" },
		{ "contact_group_subscriptions", "hash_tag_id:i,contact_id:i,user_id:i" },
		{ "contacts", "first_name:s,last_name:s,phone_number:S,phone_type:s,phone_number_norm:s,email:s,facebook:s,linkedin:s,twitter:s,geo_location:s,notes:s,contact_owner_id:i,company_id:i,is_blacklisted:i,contact_progress:i,local_creation_stamp:i,linked_user_id:n,referral_id:n" },
		{ "calendar_events", "name:S,description:s,company:s,location:s,guest_name:s,guest_phone:s,schedule_date:i,owner_id:i,group_id:n" },
		{ "calendar_subscriptions", "calendar_event_id:i,user_id:n,contact_id:n,has_confirmed_subscription:n" },
		{ "campaign", "type:S,name:S,keyword:s,description:s,attached_files:s,additional_message:s,time_zone:s,company:s,campaign_delivery_date:i,campaign_stop_date:i,cron_string:s,user_id:n" },
		{ "campaign_drips", "campaign_id:i,drip_days:i,drip_time:S,drip_message:S" },
		{ "campaign_subscriptions", "campaign_id:i,contact_id:i,group_id:n,group_subscription_id:n,subscription_date:n,next_drip_id:n,next_drip_date:n" },
		{ "group_campaign_subscriptions", "campaign_id:i,hash_tag_id:i" },
		{ "conversation_messages", "conversation_id:n,user_id:n,contact_id:n,timestamp:n,message:S,is_read:i" },
		{ "conversation_subscriptions", "conversation_id:n,user_id:n,contact_id:n,timestamp:n" },
		{ "internal_messages", "is_retrieved:i,is_read:i,from_user_id:i,to_user_id:i,subject:s,message:s,timestamp:i" },
		{ "teams", "name:S,owner_id:i" },
		{ "team_subscriptions", "user_id:i,team_id:i,permission_id:i,is_verified:i" },
	};

	public List<JObject> T(string table)
	{
		List<JObject> rows;
		if (!tables.TryGetValue(table, out rows)) tables[table] = rows = new List<JObject>();
		return rows;
	}

	public JObject Insert(string table, JObject row)
	{
		int id;
		nextIds.TryGetValue(table, out id);
		nextIds[table] = ++id;
		row["id"] = id;
		T(table).Add(row);
		return row;
	}

	public JObject Find(string table, int? id)
	{
		return id == null ? null : T(table).FirstOrDefault(r => r.I("id") == id);
	}

	public List<JObject> Where(string table, Func<JObject, bool> match)
	{
		return T(table).Where(match).ToList();
	}

	public int Delete(string table, Func<JObject, bool> match)
	{
		return T(table).RemoveAll(r => match(r));
	}

	// The row as the app's entity class reads it: id plus the shape's fields, typed.
	public static JObject Out(string table, JObject row)
	{
		JObject o = new JObject();
		o["id"] = row.I("id");
		foreach (string f in Shapes[table].Split(','))
		{
			string[] p = f.Split(':');
			o[p[0]] = Coerce(p[1], row[p[0]]);
		}
		return o;
	}

	// Copies the shape's fields that the app sent into a stored row.
	public static void Fill(string table, JObject row, JObject entity)
	{
		foreach (string f in Shapes[table].Split(','))
		{
			string[] p = f.Split(':');
			if (entity[p[0]] != null) row[p[0]] = Coerce(p[1], entity[p[0]]);
		}
	}

	public static JToken Coerce(string type, JToken v)
	{
		bool empty = v == null || v.Type == JTokenType.Null || v.Type == JTokenType.Undefined;
		switch (type)
		{
			case "i":
			case "n":
				int i;
				if (!empty && int.TryParse(v.ToString(), out i)) return i;
				return type == "i" ? new JValue(0) : JValue.CreateNull();
			case "f":
				double d;
				return !empty && double.TryParse(v.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0.0;
			default:
				if (empty) return type == "S" ? new JValue("") : JValue.CreateNull();
				return v.Type == JTokenType.String ? v.ToString() : v.ToString(Formatting.None);
		}
	}

	public void Save(string file)
	{
		string tmp = file + ".tmp";
		File.WriteAllText(tmp, JsonConvert.SerializeObject(this));
		File.Move(tmp, file, true);
	}

	public static Store Load(string file)
	{
		return file != null && File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) : null;
	}
}

public static class RowExtensions
{
	public static int? N(this JObject r, string f)
	{
		JToken t = r[f];
		if (t == null || t.Type == JTokenType.Null) return null;
		int i;
		return int.TryParse(t.ToString(), out i) ? i : (int?)null;
	}

	public static int I(this JObject r, string f)
	{
		return r.N(f) ?? 0;
	}

	public static string S(this JObject r, string f)
	{
		JToken t = r[f];
		return t == null || t.Type == JTokenType.Null ? null : t.ToString();
	}
}
