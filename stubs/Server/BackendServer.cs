// Stands in for the app's backend web service: HTTP on 127.0.0.1, the app's forms, sessions by
// cookie and the reply envelope {responseType, message, billingIsPastDue, data}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class BackendServer
{
	private HttpListener listener;
	private readonly string dataFile;
	private Store db;
	// Billing state: every account is unpaid unless a test's own call sets it paid.
	private readonly HashSet<int> paidUsers = new HashSet<int>();

	public int Port { get; private set; }
	public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

	public BackendServer(string dataFile = null)
	{
		this.dataFile = dataFile;
		db = Store.Load(dataFile);
		if (db == null)
		{
			db = new Store();
			Seed();
		}
	}

	public void Start(int port = 0)
	{
		if (port == 0)
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Port = port;
		listener = new HttpListener();
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(AcceptLoop) { IsBackground = true }.Start();
	}

	public void Stop()
	{
		try { listener.Stop(); listener.Close(); } catch { }
	}

	public bool SetPaid(string username, bool paid)
	{
		lock (db)
		{
			JObject user = FindUser(username);
			if (user == null) return false;
			if (paid) paidUsers.Add(user.I("id")); else paidUsers.Remove(user.I("id"));
			return true;
		}
	}

	private void AcceptLoop()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			try { context = listener.GetContext(); }
			catch { return; }
			ThreadPool.QueueUserWorkItem(_ => Serve(context));
		}
	}

	private class Call
	{
		public string route;
		public string[] seg;
		public Dictionary<string, List<string>> form = new Dictionary<string, List<string>>();
		public Dictionary<string, KeyValuePair<string, byte[]>> files = new Dictionary<string, KeyValuePair<string, byte[]>>();
		public string cookie;
		public JObject user;
		public int me;
		public string setCookie;

		public string F(string name)
		{
			List<string> v;
			return form.TryGetValue(name, out v) ? v[0] : null;
		}

		public int? FInt(string name)
		{
			int i;
			return int.TryParse(F(name), out i) ? i : (int?)null;
		}

		public List<string> A(string name)
		{
			List<string> v;
			return form.TryGetValue(name + "[]", out v) ? v : new List<string>();
		}

		public List<int> AInt(string name)
		{
			int i;
			return A(name).Where(s => int.TryParse(s, out i)).Select(int.Parse).ToList();
		}
	}

	private void Serve(HttpListenerContext context)
	{
		string json;
		Call call = null;
		try
		{
			call = Read(context.Request);
			JObject reply;
			lock (db)
			{
				reply = Handle(call);
				reply["billingIsPastDue"] = call.user == null || !paidUsers.Contains(call.me);
				if (dataFile != null) db.Save(dataFile);
			}
			json = reply.ToString(Formatting.None);
		}
		catch (Exception e)
		{
			Console.Error.WriteLine(e);
			json = Fail("serverError").ToString(Formatting.None);
		}
		try
		{
			HttpListenerResponse response = context.Response;
			response.StatusCode = 200;
			response.ContentType = "application/json; charset=utf-8";
			if (call != null && call.setCookie != null) response.AppendHeader("Set-Cookie", call.setCookie + "; path=/");
			byte[] bytes = Encoding.UTF8.GetBytes(json);
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
		catch { }
	}

	private Call Read(HttpListenerRequest request)
	{
		Call call = new Call();
		// The app posts to BASE + route + "1?…": the query is ignored and the trailing "1" stripped.
		string path = request.Url.AbsolutePath.Trim('/');
		if (path.EndsWith("1")) path = path.Substring(0, path.Length - 1);
		call.route = path.Trim('/');
		call.seg = call.route.Split('/');

		byte[] body;
		using (MemoryStream ms = new MemoryStream())
		{
			request.InputStream.CopyTo(ms);
			body = ms.ToArray();
		}
		string type = request.ContentType ?? "";
		if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase)) ReadMultipart(call, body, type);
		else ReadUrlEncoded(call, Encoding.UTF8.GetString(body).Replace("\0", ""));

		string header = request.Headers["Cookie"];
		if (!string.IsNullOrEmpty(header))
		{
			foreach (string part in header.Split(';').Select(s => s.Trim()))
			{
				if (part.StartsWith("sid=")) call.cookie = part.Substring(4);
			}
		}
		return call;
	}

	private static void Add(Call call, string name, string value)
	{
		List<string> list;
		if (!call.form.TryGetValue(name, out list)) call.form[name] = list = new List<string>();
		list.Add(value);
	}

	private static void ReadUrlEncoded(Call call, string text)
	{
		foreach (string pair in text.Split('&'))
		{
			if (pair.Length == 0) continue;
			int eq = pair.IndexOf('=');
			string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
			Add(call, name, eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1)));
		}
	}

	private static void ReadMultipart(Call call, byte[] body, string contentType)
	{
		string boundary = contentType.Split(';').Select(s => s.Trim())
			.Where(s => s.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
			.Select(s => s.Substring(9).Trim('"')).FirstOrDefault();
		if (boundary == null) return;
		byte[] marker = Encoding.ASCII.GetBytes("--" + boundary);
		int pos = IndexOf(body, marker, 0);
		while (pos >= 0)
		{
			int start = pos + marker.Length;
			if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
			int next = IndexOf(body, marker, start);
			if (next < 0) break;
			int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
			if (headEnd < 0 || headEnd > next) { pos = next; continue; }
			string head = Encoding.UTF8.GetString(body, start, headEnd - start);
			int dataStart = headEnd + 4, dataEnd = next;
			if (dataEnd >= 2 && body[dataEnd - 2] == '\r' && body[dataEnd - 1] == '\n') dataEnd -= 2;
			byte[] data = new byte[Math.Max(0, dataEnd - dataStart)];
			Array.Copy(body, dataStart, data, 0, data.Length);
			string name = HeaderParam(head, "name"), filename = HeaderParam(head, "filename");
			// The app's only multipart form (settings/change-image/) holds just the file.
			if (name != null && filename != null) call.files[name] = new KeyValuePair<string, byte[]>(filename, data);
			pos = next;
		}
	}

	private static string HeaderParam(string head, string key)
	{
		foreach (string part in head.Split(new[] { ';', '\r', '\n' }).Select(s => s.Trim()))
		{
			if (part.StartsWith(key + "=")) return part.Substring(key.Length + 1).Trim('"');
		}
		return null;
	}

	private static int IndexOf(byte[] hay, byte[] needle, int from)
	{
		for (int i = from; i <= hay.Length - needle.Length; i++)
		{
			int j = 0;
			while (j < needle.Length && hay[i + j] == needle[j]) j++;
			if (j == needle.Length) return i;
		}
		return -1;
	}

	private static JObject Envelope(string type, string message, JObject data)
	{
		return new JObject
		{
			["responseType"] = type,
			["message"] = message,
			["billingIsPastDue"] = true,
			["data"] = data ?? new JObject()
		};
	}

	private static JObject Ok(JObject data = null) { return Envelope("success", null, data); }
	private static JObject Fail(string message, JObject data = null) { return Envelope("fail", message, data); }

	private static int Now { get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

	private JObject Handle(Call c)
	{
		int uid;
		if (c.cookie != null && db.sessions.TryGetValue(c.cookie, out uid)) c.user = db.Find("users", uid);
		if (c.user != null) c.me = c.user.I("id");
		string r = c.route;
		if (r.StartsWith("user/register/")) return Register(c);
		if (r == "user/authenticate") return Authenticate(c);
		if (r == "user/logout") return Logout(c);
		if (r == "support/forgot-password") return ForgotPassword(c);
		if (c.user == null) return Fail("loginRequired");
		int? id = null;
		int parsed;
		if (int.TryParse(c.seg.Last(), out parsed)) id = parsed;
		switch (r)
		{
			case "user": return Ok(new JObject { ["user"] = UserOut(c.user, 0) });
			case "user/change-email": return ChangeEmail(c);
			case "user/change-password": return ChangePassword(c);
			case "settings/change-personal-information": return ChangePersonalInformation(c);
			case "settings/change-image": return ChangeImage(c);
			case "sync": return SyncDownload(c);
			case "sync/forward": return SyncForward(c);
			case "crm/recruit": return Recruit(c);
			case "crm/jquery-update-campaign-subscription": return UpdateCampaignSubscription(c);
			case "campaign": return CompanyCampaigns(c);
			case "calendar/new": return SaveCalendarEvent(c, null);
			case "conversation/send": return SendMessage(c);
			case "conversation/retrieve-new": return RetrieveNew(c);
			case "conversation/unsubscribe": return Unsubscribe(c);
			case "social/retrieve-user-shell": return UserShell(c);
			case "internal-messaging/mark-read": return MarkRead(c);
			case "social/leaderboard": return Leaderboard(c);
			case "social/followers": return Followers(c);
			case "social/following": return Following(c);
			case "team": return TeamIndex(c);
			case "team/create": return TeamSave(c, false);
			case "team/edit": return TeamSave(c, true);
			case "team/delete": return TeamDelete(c);
			case "team/view": return TeamView(c);
			case "team/invite": return TeamInvite(c);
			case "team/respond-to-invite": return TeamRespond(c);
			case "team/change-subscription-permission": return TeamPermission(c);
			case "team/remove-subscription": return TeamRemove(c);
		}
		if (id != null && c.seg.Length == 3)
		{
			switch (c.seg[0] + "/" + c.seg[1])
			{
				case "crm/edit-recruit": return EditRecruit(c, id.Value);
				case "calendar/edit": return SaveCalendarEvent(c, id.Value);
				case "social/follow": return Follow(c, id.Value, true);
				case "social/unfollow": return Follow(c, id.Value, false);
			}
		}
		if (id != null && r.StartsWith("crm/people/details/") && c.seg.Length == 4) return ContactDetails(c, id.Value);
		return Fail("unknownRoute");
	}

	private static string Hash(string password, string salt)
	{
		using (SHA256 sha = SHA256.Create())
			return Convert.ToHexString(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + ":" + password)));
	}

	private static string NewToken()
	{
		return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
	}
}
