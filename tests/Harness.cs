using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using Microsoft.Data.Sqlite;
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
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"")
		{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
		start.Environment["APP_DATA"] = AppData;
		start.Environment["SERVICE_URL"] = ServiceUrl;
		foreach (KeyValuePair<string, string> setting in Settings)
			start.Environment[setting.Key] = setting.Value;
		using (Process player = Process.Start(start))
		{
			foreach (string command in commands)
				player.StandardInput.WriteLine(command);
			player.StandardInput.Close();
			player.StandardError.ReadToEndAsync();
			string output = player.StandardOutput.ReadToEnd();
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
