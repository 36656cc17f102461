// Stands in for the app's backend web service: accounts, sign-in, settings and points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

public partial class BackendServer
{
	private const int MinPasswordLength = 6;

	private void Seed()
	{
		db.Insert("companies", new JObject { ["key"] = "default", ["name"] = "Default", ["time_zone"] = "America/Chicago", });
		CreateUser("Demo1", "DEMO_PASSWORD", "demo1@demo.example", "Demo User", "5555550100", "default", "America/Chicago");
		JObject campaign = db.Insert("campaign", new JObject
		{
			["type"] = "drip", ["name"] = "Welcome", ["keyword"] = "WELCOME", ["description"] = "Welcome new recruits", ["additional_message"] = "Welcome to the team!",
			["time_zone"] = "America/Chicago", ["company"] = "default", ["campaign_delivery_date"] = Now,
			["campaign_stop_date"] = int.MaxValue, ["cron_string"] = "00 09 * * *"
		});
		db.Insert("campaign_drips", new JObject { ["campaign_id"] = campaign.I("id"), ["drip_days"] = 1, ["drip_time"] = "9:00:AM", ["drip_message"] = "Welcome aboard! Glad to have you." });
		db.Insert("campaign_drips", new JObject { ["campaign_id"] = campaign.I("id"), ["drip_days"] = 7, ["drip_time"] = "9:00:AM", ["drip_message"] = "How is your first week going?" });
	}

	private JObject CreateUser(string username, string password, string email, string fullName, string phone, string companyKey, string timeZone)
	{
		string[] names = SplitName(fullName);
		string salt = NewToken();
		JObject company = db.T("companies").First(x => x.S("key") == companyKey);
		return db.Insert("users", new JObject
		{
			["username"] = username, ["email"] = email, ["display_name"] = fullName, ["state"] = 1, ["company"] = companyKey,
			["company_id"] = company.I("id"), ["full_name"] = fullName, ["first_name"] = names[0], ["last_name"] = names[1],
			["phone_number"] = phone, ["time_zone"] = timeZone, ["registration_stamp"] = Now, ["locale"] = "en_US",
			["salt"] = salt, ["password"] = Hash(password, salt)
		});
	}

	private static string[] SplitName(string fullName)
	{
		string[] parts = (fullName ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
		return new[] { parts.Length > 0 ? parts[0] : "", parts.Length > 1 ? parts[1].Trim() : "" };
	}

	private static string Digits(string text)
	{
		return new string((text ?? "").Where(char.IsDigit).ToArray());
	}

	private static bool Same(string a, string b)
	{
		return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
	}

	private JObject FindUser(string identity)
	{
		if (string.IsNullOrEmpty(identity)) return null;
		return db.T("users").FirstOrDefault(u => Same(u.S("username"), identity))
			?? db.T("users").FirstOrDefault(u => Same(u.S("email"), identity));
	}

	private static bool CheckPassword(JObject user, string password)
	{
		return password != null && user.S("password") == Hash(password, user.S("salt"));
	}

	private static TimeZoneInfo Zone(string id)
	{
		try { return TimeZoneInfo.FindSystemTimeZoneById(id ?? ""); }
		catch { return null; }
	}

	private JObject UserOut(JObject user, int isLinked)
	{
		JObject o = Store.Out("users", user);
		o["is_linked"] = isLinked;
		TimeZoneInfo zone = Zone(user.S("time_zone")) ?? TimeZoneInfo.Utc;
		DateTime local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, zone).Date;
		// Today and this week (from Monday) start at local midnight in the user's time zone.
		Func<DateTime, int> since = d => db.T("action_points").Where(p => p.I("user_id") == user.I("id") && p.I("time_stamp") >= Stamp(d, zone)).Count();
		o["pointsToday"] = since(local);
		o["pointsThisWeek"] = since(local.AddDays(-(((int)local.DayOfWeek + 6) % 7)));
		return o;
	}

	private static int Stamp(DateTime localTime, TimeZoneInfo zone)
	{
		return (int)new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), zone), TimeSpan.Zero).ToUnixTimeSeconds();
	}

	private void AddPoints(int userId)
	{
		db.Insert("action_points", new JObject { ["user_id"] = userId, ["time_stamp"] = Now });
	}

	private static readonly Dictionary<string, string> RuleTexts = new Dictionary<string, string>
	{
		{ "isEmpty", "Value is required and can't be empty" }, { "recordFound", "A record matching the input was found" },
		{ "stringLengthTooShort", "The input is too short" }, { "notSame", "The two given tokens do not match" },
		{ "notInArray", "The input was not found in the haystack" }, { "emailAddressInvalidFormat", "The input is not a valid email address" }
	};

	// A field's failed validation rule, as the app reads it: { rule: text }.
	private static JObject Rule(string rule)
	{
		return new JObject { [rule] = RuleTexts[rule] };
	}

	private static bool ValidEmail(string email)
	{
		return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[A-Za-z]{2,}$");
	}

	private JObject Register(Call c)
	{
		JObject errors = new JObject();
		string fullName = c.F("full_name"), email = c.F("email"), username = c.F("username"), phone = c.F("phone_number");
		string password = c.F("password"), verify = c.F("passwordVerify"), timeZone = c.F("time_zone");
		string company = (c.F("company") ?? "").Trim();
		foreach (var field in new[] { "full_name", "email", "username", "phone_number", "password", "passwordVerify", "company", "time_zone" })
		{
			if (string.IsNullOrWhiteSpace(field == "company" ? company : c.F(field))) errors[field] = Rule("isEmpty");
		}
		if (errors["email"] == null && !ValidEmail(email)) errors["email"] = Rule("emailAddressInvalidFormat");
		else if (errors["email"] == null && db.T("users").Any(u => Same(u.S("email"), email))) errors["email"] = Rule("recordFound");
		if (errors["username"] == null && FindUser(username) != null) errors["username"] = Rule("recordFound");
		if (errors["password"] == null && password.Length < MinPasswordLength) errors["password"] = Rule("stringLengthTooShort");
		if (errors["passwordVerify"] == null && verify != password) errors["passwordVerify"] = Rule("notSame");
		if (errors["company"] == null && !db.T("companies").Any(x => x.S("key") == company)) errors["company"] = Rule("notInArray");
		if (errors["time_zone"] == null && Zone(timeZone) == null) errors["time_zone"] = Rule("notInArray");
		if (errors.Count > 0) return Fail("validationFailed", errors);
		CreateUser(username.Trim(), password, email.Trim(), fullName.Trim(), phone, company, timeZone);
		return Ok();
	}

	private JObject Authenticate(Call c)
	{
		JObject user = FindUser(c.F("identity"));
		if (user == null || !CheckPassword(user, c.F("credential"))) return Fail("invalidLogin");
		string token = NewToken();
		db.sessions[token] = user.I("id");
		c.user = user;
		c.me = user.I("id");
		c.setCookie = "sid=" + token;
		return Ok();
	}

	private JObject Logout(Call c)
	{
		if (c.cookie != null) db.sessions.Remove(c.cookie);
		c.user = null;
		return Ok();
	}

	private JObject ForgotPassword(Call c)
	{
		string email = c.F("email");
		JObject user = db.T("users").FirstOrDefault(u => Same(u.S("email"), email));
		if (user == null) return Fail("notFound", new JObject { ["message"] = "No account is registered with that email address." });
		return Ok();
	}

	private JObject ChangeEmail(Call c)
	{
		if (!CheckPassword(c.user, c.F("credential"))) return Fail("validationFailed", new JObject { ["general_failure"] = "Password denied" });
		string email = c.F("newIdentity");
		JObject errors = new JObject();
		if (string.IsNullOrWhiteSpace(email)) errors["newIdentity"] = Rule("isEmpty");
		else if (!ValidEmail(email)) errors["newIdentity"] = Rule("emailAddressInvalidFormat");
		else if (db.T("users").Any(u => u != c.user && Same(u.S("email"), email))) errors["newIdentity"] = Rule("recordFound");
		if (c.F("newIdentityVerify") != email) errors["newIdentityVerify"] = Rule("notSame");
		if (errors.Count > 0) return Fail("validationFailed", errors);
		c.user["email"] = email.Trim();
		return Ok();
	}

	private JObject ChangePassword(Call c)
	{
		if (!CheckPassword(c.user, c.F("credential"))) return Fail("validationFailed", new JObject { ["general_failure"] = "Old password invalid" });
		string password = c.F("newCredential") ?? "";
		JObject errors = new JObject();
		if (password.Length < MinPasswordLength) errors["newCredential"] = Rule("stringLengthTooShort");
		if (c.F("newCredentialVerify") != password) errors["newCredentialVerify"] = Rule("notSame");
		if (errors.Count > 0) return Fail("validationFailed", errors);
		c.user["password"] = Hash(password, c.user.S("salt"));
		return Ok();
	}

	private JObject ChangePersonalInformation(Call c)
	{
		JObject errors = new JObject();
		if (string.IsNullOrWhiteSpace(c.F("full_name"))) errors["full_name"] = Rule("isEmpty");
		if (Zone(c.F("time_zone")) == null) errors["time_zone"] = Rule("notInArray");
		if (string.IsNullOrWhiteSpace(c.F("locale"))) errors["locale"] = Rule("isEmpty");
		if (errors.Count > 0) return Fail("validationFailed", errors);
		string[] names = SplitName(c.F("full_name"));
		c.user["full_name"] = c.F("full_name").Trim();
		c.user["first_name"] = c.F("first_name") ?? names[0];
		c.user["last_name"] = c.F("last_name") ?? names[1];
		foreach (string field in new[] { "phone_number", "website_url", "time_zone", "locale" })
		{
			if (c.F(field) != null) c.user[field] = c.F(field);
		}
		return Ok();
	}

	private JObject ChangeImage(Call c)
	{
		KeyValuePair<string, byte[]> file;
		if (!c.files.TryGetValue("image-file", out file) || file.Value.Length == 0)
			return Fail("validationFailed", new JObject { ["image-file"] = Rule("isEmpty") });
		string name = System.IO.Path.GetFileName(file.Key);
		if (string.IsNullOrEmpty(name)) name = c.user.S("username") + ".png";
		c.user["avatar_location"] = name;
		return Ok();
	}
}
