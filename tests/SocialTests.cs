/*
 * Checks the side-menu pages by reading the screen text the phone shows after each run of taps.
 * Bob's actions go straight to the server with his login token, and then the phone signs in and
 * opens a page, so the page has to show what he did. Each test builds its own phone and disposes
 * it at the end of its using block.
 */
using System.Collections.Generic;
using Xunit;

// Social, stats, coach and help, through the side menu as a user opens them.
public class SocialTests
{
	/// <summary>
	/// Only bob is passed here; ann is the phone's own user, and the tests find her as the users
	/// row with is_linked = 0.
	/// </summary>
	static Phone PaidAnnAndBob()
	{
		return Phone.Paid(("bob", "secret2"));
	}

	[Fact]
	public void LeaderboardShowsPointsFromWhatUsersDid()
	{
		using (Phone phone = PaidAnnAndBob())
		{
			string bob = phone.Login("bob", "secret2");
			// Bob posts one recruit before the phone signs in, so the leaderboard must count it: 1
			// today and 1 this week.
			phone.Post("crm/recruit/", new Dictionary<string, string> { { "full_name", "Rita Recruit" }, { "phone_number", "5559876543" } }, bob);
			phone.Run(Phone.SignIn);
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
			phone.Run(Phone.SignIn);
			string ann = phone.Rows("SELECT id FROM users WHERE is_linked = 0")[0]["id"].ToString();
			// Bob follows ann through the server, so her Followers page shows one follower and a +
			// toggle to follow him back.
			phone.Post("social/follow/" + ann + "/", new Dictionary<string, string>(), phone.Login("bob", "secret2"));
			string screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Followers/Button"));
			Assert.Contains("lblFollowerCount [label] 1", screen);
			Assert.Contains("btnFollowToggle [button] +", screen);
			// The menu is opened again before the tap, and the toggle flips from + to -, which
			// shows that ann now follows bob.
			Assert.Contains("btnFollowToggle [button] -", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Followers/Button", "tap btnFollowToggle")));
			screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Following/Button"));
			Assert.Contains("bob Tester", screen);
			// Unfollowing from the Following page drops bob from the list at once.
			screen = Phone.LastScreen(phone.Run("tap btnHamburger", "tap Following/Button", "tap btnFollowToggle"));
			Assert.Contains("lblFollowingCount [label] 0", screen);
			Assert.DoesNotContain("bob Tester", screen);
			// Reopening the page shows the count stays at zero, so the unfollow was kept and did
			// more than change the list on screen.
			Assert.Contains("lblFollowingCount [label] 0", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Following/Button")));
		}
	}

	[Fact]
	public void StatsCoachAndHelpPagesOpen()
	{
		using (Phone phone = PaidAnnAndBob())
		{
			phone.Run(Phone.SignIn);
			Assert.Contains("lblComingSoon [label] Coming soon!", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Stats/Button")));
			Assert.Contains("COACH", Phone.LastScreen(phone.Run("tap btnHamburger", "tap Coach/Button")));
			// Help opens at the page of the panel seen before it: People's.
			string screen = Phone.LastScreen(phone.Run("tap btnPeople", "tap btnHamburger", "tap Help/Button"));
			Assert.Contains("lblPageTitle [label] HELP AND FEEDBACK", screen);
			Assert.Contains("lblPeopleDescription [label] People lists your contacts.", screen);
			// The Drips text must be absent, so Help shows only the page of the panel it was
			// opened from.
			Assert.DoesNotContain("lblDripsDescription", screen);
		}
	}
}
