/*
 * Each test builds a Phone, posts to the server directly where it needs server-side data, runs the
 * app's commands, and reads the last screen or the phone's database.
 */
using System.Collections.Generic;
using Xunit;

// The backend stand-in with the app: sign-in, the billing check, full sync, the side menu.
public class BackendTests
{
	[Fact]
	public void WrongPasswordThenRightOneReachesTheDashboard()
	{
		using (Phone phone = Phone.Paid())
		{
			string output = phone.Run("type txtUsername ann", "type txtPassword wrong11", "tap btnLogin");
			// ann exists but wrong11 fails the password check, so the server answers invalidLogin
			// and the app shows this message.
			Assert.Contains("Invalid username or password.", Phone.LastScreen(output));
			string screen = Phone.LastScreen(phone.Run(Phone.SignIn));
			Assert.Contains("lblPageTitle [label] DASHBOARD", screen);
			Assert.Contains("Welcome, ann!", screen);
		}
	}

	[Fact]
	public void PaidSyncBringsRowsMadeEarlier()
	{
		using (Phone phone = Phone.Paid())
		{
			string cookie = phone.Login("ann", "secret1");
			// The recruit is made on the server before the phone's first sign-in, so only the sync
			// can bring it down; its positive id is the server's.
			phone.Post("crm/recruit/", new Dictionary<string, string> { { "full_name", "Rita Recruit" }, { "phone_number", "5559876543" } }, cookie);
			Assert.Contains("DASHBOARD", Phone.LastScreen(phone.Run(Phone.SignIn)));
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
			string screen = Phone.LastScreen(phone.Run(Phone.SignIn));
			Assert.DoesNotContain("DASHBOARD", screen);
			// The lower-cased screen only has to mention billing somewhere.
			Assert.Contains("billing", screen.ToLower());
		}
	}

	[Fact]
	public void SideMenuOpensAPage()
	{
		using (Phone phone = Phone.Paid())
		{
			phone.Run(Phone.SignIn);
			string output = phone.Run("tap btnHamburger");
			Assert.Contains("Settings", Phone.LastScreen(output));
			Assert.Contains("lblPageTitle [label] SETTINGS", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Settings/Button")));
			Assert.Contains("lblPageTitle [label] DASHBOARD", Phone.LastScreen(phone.Run("swipe right", "tap Dashboard/Button")));
		}
	}
}
