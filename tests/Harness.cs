using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A phone with the app on it: the Player started as a user starts it (fresh APP_DATA), fed typed
// commands, against the backend stand-in running in the test's own process.
public sealed class Phone : IDisposable
{
	public readonly BackendServer Server = new BackendServer();
	public readonly string AppData = Directory.CreateTempSubdirectory("phone").FullName;
	public string ServiceUrl;
	// Further settings for the Player (e.g. PHONE_CONTACTS).
	public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();

	// ann's sign-in as the user types it on the login screen.
	public static readonly string[] SignIn = { "type txtUsername ann", "type txtPassword secret1", "tap btnLogin" };

	public Phone(bool serverUp = true)
	{
		if (serverUp)
		{
			Server.Start();
			ServiceUrl = Server.Url;
		}
		else
			ServiceUrl = "http://127.0.0.1:9/";
	}

	// Runs the Player once with these commands and returns everything it printed.
	public string Run(params string[] commands)
	{
		return Run(commands, null);
	}

	// The same, with the test acting (e.g. as another user) once the first commands are done, before the rest.
	public string Run(string[] first, Action between, params string[] rest)
	{
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"")
		{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		start.Environment["APP_DATA"] = AppData;
		start.Environment["SERVICE_URL"] = ServiceUrl;
		foreach (KeyValuePair<string, string> setting in Settings)
			start.Environment[setting.Key] = setting.Value;
		using (Process player = Process.Start(start))
		{
			player.StandardError.ReadToEndAsync();
			foreach (string command in first)
				player.StandardInput.WriteLine(command);
			string output = "";
			if (between != null)
			{
				// The Player answers an unknown command at once, after the ones before it: a mark to wait for.
				player.StandardInput.WriteLine("mark");
				player.StandardInput.Flush();
				string line;
				while ((line = player.StandardOutput.ReadLine()) != null && line != "! unknown command: mark")
					output += line + "\n";
				between();
				foreach (string command in rest)
					player.StandardInput.WriteLine(command);
			}
			player.StandardInput.Close();
			output += player.StandardOutput.ReadToEnd();
			player.WaitForExit();
			return output;
		}
	}

	// The last screen the Player printed.
	public static string LastScreen(string output)
	{
		string[] screens = output.TrimEnd().Split("\n\n");
		return screens[screens.Length - 1];
	}

	// Posts a form to the backend the way the app does; returns the reply text.
	public string Post(string route, Dictionary<string, string> form, string cookie = null)
	{
		using (HttpClient http = new HttpClient())
		{
			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, Server.Url + route + "1?XDEBUG_SESSION_START=test") { Content = new FormUrlEncodedContent(form) };
			if (cookie != null)
				request.Headers.Add("Cookie", cookie);
			return http.Send(request).Content.ReadAsStringAsync().Result;
		}
	}

	// Registers an account on the backend, as the register page does.
	public void Register(string username, string password, string email = null)
	{
		Post("user/register/1default/", new Dictionary<string, string> {
			{ "username", username }, { "password", password }, { "passwordVerify", password },
			{ "email", email ?? username + "@mail.example.com" }, { "full_name", username + " Tester" },
			{ "phone_number", "5551234567" }, { "company", "default" }, { "time_zone", "America/Chicago" } });
	}

	// A phone whose server has ann's paid account (password secret1), registered first, then these further accounts.
	public static Phone Paid(params (string username, string password)[] others)
	{
		Phone phone = new Phone();
		phone.Register("ann", "secret1");
		foreach ((string username, string password) in others)
			phone.Register(username, password);
		phone.Server.SetPaid("ann", true);
		return phone;
	}

	// Signs in on the backend as the app does and returns the session cookie.
	public string Login(string username, string password)
	{
		using (HttpClient http = new HttpClient())
		{
			HttpResponseMessage reply = http.PostAsync(Server.Url + "user/authenticate/1?XDEBUG_SESSION_START=test",
				new FormUrlEncodedContent(new Dictionary<string, string> { { "identity", username }, { "credential", password } })).Result;
			return string.Join("; ", reply.Headers.GetValues("Set-Cookie")).Split(';')[0];
		}
	}

	// Puts rows (entity type, fields) on the server as the app's forward sync inserts them, transaction ids counting
	// from 1, for the session of this cookie; returns the reply text.
	public string Seed(string cookie, params (string entityType, object entity)[] rows)
	{
		return Post("sync/forward/", new Dictionary<string, string> { { "transactions", JsonConvert.SerializeObject(rows.Select((t, i) => new { entityType = t.entityType, operation = "insert", entity = t.entity, transactionId = i + 1 })) } }, cookie);
	}

	// One command list from commands and command lists.
	public static string[] Commands(params object[] parts)
	{
		return parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
	}

	// Rows of the app's local database.
	public List<Dictionary<string, object>> Rows(string sql)
	{
		List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
		using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(AppData, "Database", "qr.s3db")))
		{
			db.Open();
			SqliteCommand command = db.CreateCommand();
			command.CommandText = sql;
			using (SqliteDataReader reader = command.ExecuteReader())
				while (reader.Read())
				{
					Dictionary<string, object> row = new Dictionary<string, object>();
					for (int i = 0; i < reader.FieldCount; i++)
						row[reader.GetName(i)] = reader.GetValue(i);
					rows.Add(row);
				}
		}
		SqliteConnection.ClearAllPools();
		return rows;
	}

	public void Dispose()
	{
		Server.Stop();
		try { Directory.Delete(AppData, true); } catch (IOException) { }
	}
}
