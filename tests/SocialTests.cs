using System.Collections.Generic;
using System.Net.Http;
using Xunit;

// Social, stats, coach and help (issue 12), through the side menu as a user opens them.
public class SocialTests
{
	static readonly string[] signIn = { "type txtUsername ann", "type txtPassword secret1", "tap btnLogin" };

	static string Login(Phone phone, string username, string password)
	{
		using (HttpClient http = new HttpClient())
		{
			HttpResponseMessage reply = http.PostAsync(phone.Server.Url + "user/authenticate/1?XDEBUG_SESSION_START=test",
				new FormUrlEncodedContent(new Dictionary<string, string> { { "identity", username }, { "credential", password } })).Result;
			return string.Join("; ", reply.Headers.GetValues("Set-Cookie")).Split(';')[0];
		}
	}

	static Phone PaidAnnAndBob()
	{
		Phone phone = new Phone();
		phone.Register("ann", "secret1");
		phone.Register("bob", "secret2");
		phone.Server.SetPaid("ann", true);
		return phone;
	}

	[Fact]
	public void LeaderboardShowsPointsFromWhatUsersDid()
	{
		using (Phone phone = PaidAnnAndBob())
		{
			string bob = Login(phone, "bob", "secret2");
			phone.Post("crm/recruit/", new Dictionary<string, string> { { "full_name", "Rita Recruit" }, { "phone_number", "5559876543" } }, bob);
			phone.Run(signIn);
			string screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Leaderboard/Button"));
			Assert.Contains("lblPageTitle [label] LEADERBOARD", screen);
			Assert.Matches("bob Tester\\s+lblTodayCount \\[label\\] 1\\s+lblWeekCount \\[label\\] 1", screen);
			Assert.Contains("lblUserCount [label] 3", screen);
		}
	}

	[Fact]
	public void FollowBackThenUnfollow()
	{
		using (Phone phone = PaidAnnAndBob())
		{
			phone.Run(signIn);
			string ann = phone.Rows("SELECT id FROM users WHERE is_linked = 0")[0]["id"].ToString();
			phone.Post("social/follow/" + ann + "/", new Dictionary<string, string>(), Login(phone, "bob", "secret2"));
			string screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Followers/Button"));
			Assert.Contains("lblFollowerCount [label] 1", screen);
			Assert.Contains("btnFollowToggle [button] +", screen);
			Assert.Contains("btnFollowToggle [button] -", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Followers/Button", "tap btnFollowToggle")));
			screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Following/Button"));
			Assert.Contains("bob Tester", screen);
			screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Following/Button", "tap btnFollowToggle"));
			Assert.Contains("lblFollowingCount [label] 0", screen);
			Assert.DoesNotContain("bob Tester", screen);
			Assert.Contains("lblFollowingCount [label] 0", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Following/Button")));
		}
	}

	[Fact]
	public void StatsCoachAndHelpPagesOpen()
	{
		using (Phone phone = PaidAnnAndBob())
		{
			phone.Run(signIn);
			Assert.Contains("lblComingSoon [label] Coming soon!", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Stats/Button")));
			Assert.Contains("COACH", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Coach/Button")));
			string screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Help/Button"));
			Assert.Contains("lblPageTitle [label] HELP AND FEEDBACK", screen);
			Assert.Contains("lblDripsDescription [label] Drips are", screen);
		}
	}
}
