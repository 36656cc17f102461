using System.Collections.Generic;
using System.Net.Http;
using Xunit;

// The backend stand-in with the app (issue 4): sign-in, the billing check, full sync, the side menu.
public class BackendTests
{
	static readonly string[] signIn = { "type txtUsername ann", "type txtPassword secret1", "tap btnLogin" };

	// Signs in on the backend as the app does and returns the session cookie.
	static string Login(Phone phone, string username, string password)
	{
		using (HttpClient http = new HttpClient())
		{
			HttpResponseMessage reply = http.PostAsync(phone.Server.Url + "user/authenticate/1?XDEBUG_SESSION_START=test",
				new FormUrlEncodedContent(new Dictionary<string, string> { { "identity", username }, { "credential", password } })).Result;
			return string.Join("; ", reply.Headers.GetValues("Set-Cookie")).Split(';')[0];
		}
	}

	[Fact]
	public void WrongPasswordThenRightOneReachesTheDashboard()
	{
		using (Phone phone = new Phone())
		{
			phone.Register("ann", "secret1");
			phone.Server.SetPaid("ann", true);
			string output = phone.Run("type txtUsername ann", "type txtPassword wrong11", "tap btnLogin");
			Assert.Contains("Invalid username or password.", Phone.LastScreen(output));
			string screen = Phone.LastScreen(phone.Run(signIn));
			Assert.Contains("lblPageTitle [label] DASHBOARD", screen);
			Assert.Contains("Welcome, ann!", screen);
		}
	}

	[Fact]
	public void PaidSyncBringsRowsMadeEarlier()
	{
		using (Phone phone = new Phone())
		{
			phone.Register("ann", "secret1");
			phone.Server.SetPaid("ann", true);
			string cookie = Login(phone, "ann", "secret1");
			phone.Post("crm/recruit/", new Dictionary<string, string> { { "full_name", "Rita Recruit" }, { "phone_number", "5559876543" } }, cookie);
			Assert.Contains("DASHBOARD", Phone.LastScreen(phone.Run(signIn)));
			List<Dictionary<string, object>> contacts = phone.Rows("SELECT first_name, id FROM contacts");
			Assert.Single(contacts);
			Assert.Equal("Rita", contacts[0]["first_name"]);
			Assert.True((long)contacts[0]["id"] > 0);
			Assert.Single(phone.Rows("SELECT id FROM users WHERE is_linked = 0"));
		}
	}

	[Fact]
	public void UnpaidSyncIsRefusedByTheApp()
	{
		using (Phone phone = new Phone())
		{
			phone.Register("ann", "secret1");
			string screen = Phone.LastScreen(phone.Run(signIn));
			Assert.DoesNotContain("DASHBOARD", screen);
			Assert.Contains("billing", screen.ToLower());
		}
	}

	[Fact]
	public void SideMenuOpensAPage()
	{
		using (Phone phone = new Phone())
		{
			phone.Register("ann", "secret1");
			phone.Server.SetPaid("ann", true);
			phone.Run(signIn);
			string output = phone.Run("tap btnHamburger");
			Assert.Contains("Settings", Phone.LastScreen(output));
			Assert.Contains("lblPageTitle [label] SETTINGS", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Settings/Button")));
			Assert.Contains("lblPageTitle [label] DASHBOARD", Phone.LastScreen(phone.Run("swipe right", "tap Dashboard/Button")));
		}
	}
}
