/*
 * Drives the app through the Player with scripted taps, typing and back presses, then checks the
 * printed screens, the phone's database rows through phone.Rows, its prefs.json and, through
 * direct posts, the server. Most tests start from Phone.Paid, whose ann account signs in with
 * secret1, and Then puts the sign-in commands ahead of a test's own. ForgetSession edits
 * prefs.json between runs, so the next run has to sign in from stored credentials; that is how the
 * tests see whether the phone kept a changed password. Phone.LastScreen is the screen left after a
 * run's last command.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

// Account, sync, settings and the side menu, through the Player as a user runs it.
public class AccountTests
{
	static string[] Then(params string[] commands)
	{
		return Phone.Commands(Phone.SignIn, commands);
	}

	/// <summary>
	/// Reads one column of the signed-in user's row, which the phone marks with is_linked 0;
	/// indexing [0] throws if no such row exists.
	/// </summary>
	static object User(Phone phone, string column)
	{
		return phone.Rows("SELECT `" + column + "` FROM users WHERE is_linked = 0")[0][column];
	}

	// Sign-in from the stored credentials alone: the session token is dropped as if it had expired.
	static void ForgetSession(Phone phone)
	{
		string prefs = Path.Combine(phone.AppData, "prefs.json");
		// The pattern removes the key, its quoted value and one following comma, so
		// {"a":1,"session_token":"x","b":2} becomes {"a":1,"b":2}. Every other stored value, the
		// saved credentials included, stays as it was.
		File.WriteAllText(prefs, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(prefs), "\"session_token\":\"[^\"]*\",?", ""));
	}

	[Fact]
	public void RegisterChecksFieldsThenSignsUp()
	{
		using (Phone phone = new Phone())
		{
			// ann is registered first so that the username ann typed below is already taken.
			phone.Register("ann", "secret1");
			// Fields keep their text between submits, so each round types only what changes. Round
			// one fails on bob@mail, which has no dot before its closing letters, on the taken
			// username and on the 3-character password. Round two fixes the email, but secret98
			// does not match secret99. Round three matches the passwords but still has ann. The
			// last round, with bobby, passes every check.
			string output = phone.Run("tap btnSignUp", "type txtName Bob Builder", "type txtEmail bob@mail", "type txtUsername ann",
				"type txtPhone 5551234567", "type txtPassword abc", "type txtVerifyPassword abc", "tap btnSubmit", "screen", "tap btnConfirm",
				"type txtEmail bob@mail.example.com", "type txtPassword secret99", "type txtVerifyPassword secret98", "tap btnSubmit", "screen", "tap btnConfirm",
				"type txtVerifyPassword secret99", "tap btnSubmit", "screen", "tap btnConfirm", "type txtUsername bobby", "tap btnSubmit");
			Assert.Contains("Please enter a valid email address.", output);
			Assert.Contains("The password must be at least 6 characters long.", output);
			Assert.Contains("The fields do not match.", output);
			Assert.Contains("The username you provided is already registered.", output);
			string last = Phone.LastScreen(output);
			Assert.Contains("SIGN IN", last);
			Assert.Contains("A verification link was sent", last);
			// The new account works on the server itself: authenticating as bobby with secret99
			// answers success.
			Assert.Contains("\"success\"", phone.Post("user/authenticate/", new Dictionary<string, string> { { "identity", "bobby" }, { "credential", "secret99" } }));
		}
	}

	[Fact]
	public void ForgotPasswordAnswersEachEmail()
	{
		using (Phone phone = new Phone())
		{
			phone.Register("ann", "secret1");
			string output = phone.Run("tap btnForgotPassword", "type txtEmail abc", "tap btnSubmit", "screen", "tap btnConfirm",
				"type txtEmail nobody@mail.example.com", "tap btnSubmit", "screen", "tap btnConfirm", "type txtEmail ann@mail.example.com", "tap btnSubmit");
			Assert.Contains("Please enter a valid email address.", output);
			Assert.Contains("No account is registered with that email address.", output);
			string last = Phone.LastScreen(output);
			Assert.Contains("SIGN IN", last);
			Assert.Contains("A password reset link was sent to ann@mail.example.com", last);
		}
	}

	[Fact]
	public void ResumeGoesToDashboardFromSessionOrStoredCredentials()
	{
		using (Phone phone = Phone.Paid())
		{
			// The first run signs in and stores a session token, so the next run starts from it
			// and opens straight on the dashboard.
			phone.Run(Phone.SignIn);
			string resumed = Phone.LastScreen(phone.Run("screen"));
			Assert.Contains("DASHBOARD", resumed);
			Assert.Contains("Welcome, ann!", resumed);
			// With the token gone, the app signs in from stored credentials, and that sign-in
			// writes a new session_token into prefs.json.
			ForgetSession(phone);
			Assert.Contains("DASHBOARD", Phone.LastScreen(phone.Run("screen")));
			Assert.Contains("session_token", File.ReadAllText(Path.Combine(phone.AppData, "prefs.json")));
		}
	}

	[Fact]
	public void ChangeEmailAndPasswordUpdateServerAndPhone()
	{
		using (Phone phone = Phone.Paid())
		{
			// Email round one fails because the two new addresses differ, round two because the
			// password is wrong, and round three succeeds. On the password page, a wrong old
			// password is refused; after it is corrected, the change goes through with the new
			// passwords typed earlier.
			string output = phone.Run(Then("tap btnHamburger", "tap Settings/Button", "tap btnEmail",
				"type txtNewEmail new@mail.example.com", "type txtVerifyNewEmail other@mail.example.com", "type txtPassword secret1", "tap btnDone", "screen", "tap btnConfirm",
				"type txtVerifyNewEmail new@mail.example.com", "type txtPassword wrongpw", "tap btnDone", "screen", "tap btnConfirm",
				"type txtPassword secret1", "tap btnDone", "screen", "tap btnConfirm",
				"tap btnPassword", "type txtOldPassword wrongpw", "type txtNewPassword secret2", "type txtVerifyNewPassword secret2", "tap btnDone", "screen", "tap btnConfirm",
				"type txtOldPassword secret1", "tap btnDone"));
			Assert.Contains("The fields do not match.", output);
			Assert.Contains("The password you entered is incorrect.", output);
			Assert.Contains("Email updated successfully.", output);
			Assert.Contains("Your old password is incorrect.", output);
			string last = Phone.LastScreen(output);
			Assert.Contains("SETTINGS", last);
			Assert.Contains("Password updated successfully.", last);
			// The phone's own user row carries the new address, not only the server.
			Assert.Equal("new@mail.example.com", User(phone, "email"));
			// The app signs in again by itself with the new password.
			ForgetSession(phone);
			Assert.Contains("DASHBOARD", Phone.LastScreen(phone.Run("screen")));
		}
	}

	[Fact]
	public void PersonalInformationAndLanguageKeepValidValues()
	{
		using (Phone phone = Phone.Paid())
		{
			// The first Done is refused with a required-field message. The fields are then filled,
			// and option 0 of ddlTimezone, which the asserts show is Pacific/Wake, is chosen.
			string output = phone.Run(Then("tap btnHamburger", "tap Settings/Button", "tap btnPersonalInfo", "tap btnDone", "screen", "tap btnConfirm",
				"type txtWebsiteURL http://ann.example.com", "type txtFullName Ann Smith", "type txtPhone 5559876543", "select ddlTimezone 0", "tap btnDone"));
			Assert.Contains("This field is required.", output);
			Assert.Contains("updated successfully.", Phone.LastScreen(output));
			Dictionary<string, object> user = phone.Rows("SELECT * FROM users WHERE is_linked = 0")[0];
			Assert.Equal("Ann Smith", user["full_name"]);
			// The last name comes from the full name Ann Smith, split at its first space.
			Assert.Equal("Smith", user["last_name"]);
			Assert.Equal("5559876543", user["phone_number"]);
			Assert.Equal("http://ann.example.com", user["website_url"]);
			Assert.Equal("Pacific/Wake", user["time_zone"]);
			// Spanish, confirmed, then leaving without Done: the page opens again and the stored values stay valid.
			output = phone.Run("tap btnHamburger", "tap Settings/Button", "tap btnPersonalInfo", "select ddlLanguage español", "tap btnConfirm",
				"back", "tap btnConfirm", "screen", "tap btnPersonalInfo");
			// The language is stored as soon as the choice is confirmed. The screens turn Spanish,
			// and after leaving through the alert, the reopened page shows the saved name and
			// language, with locale es on the user row.
			Assert.Contains("AJUSTES", output);
			Assert.Contains("Cerrar sesión", output);
			string last = Phone.LastScreen(output);
			Assert.Contains("txtFullName [textfield] \"Ann Smith\"", last);
			Assert.Contains("ddlLanguage [dropdown] español", last);
			Assert.Equal("es", User(phone, "locale"));
			Assert.Equal("Pacific/Wake", User(phone, "time_zone"));
			// Done while the server cannot be reached: the failure leaves the page usable.
			output = phone.Run(new[] { "tap btnHamburger", "tap Settings/Button", "tap btnPersonalInfo" }, () => phone.Server.Stop(), "tap btnDone", "screen");
			Assert.Contains("txtFullName", Phone.LastScreen(output));
			Assert.DoesNotContain("loadingIndicator", Phone.LastScreen(output));
		}
	}

	[Fact]
	public void SettingsPagesSmsLegalDebugDataAndImage()
	{
		// The file goes where the app's file browser opens, /mnt/sdcard as the browser panel
		// shows, so it can be picked there; it is deleted after the phone is disposed.
		Directory.CreateDirectory("/mnt/sdcard");
		File.WriteAllBytes("/mnt/sdcard/ann-avatar.png", System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAFklEQVR4nGP4z8DAwMDAxMDAwMDAAAANHQEDasKb6QAAAABJRU5ErkJggg=="));
		using (Phone phone = Phone.Paid())
		{
			string output = phone.Run(Then("tap btnHamburger", "tap Settings/Button", "tap btnSMSBucketTokens", "screen", "back",
				"tap btnLegal", "tap btnSubmitDebugData", "back", "tap btnHamburger", "tap ChangeImage/Button", "screen"));
			// The SMS page, the legal page, the debug-data page and the browser opened from the
			// side menu each leave their mark in the output.
			Assert.Contains("lblNextDueDate [label] Unavailable", output);
			Assert.Contains("http://app.example/settings/legal", output);
			Assert.Contains("support@app.example", output);
			Assert.Contains("DEBUG DATA DUMP", output);
			string last = Phone.LastScreen(output);
			Assert.Contains("browser [panel] /mnt/sdcard", last);
			// FileBrowser names its tiles by their place in the list: the "up" tile, the folders, then the images in name order.
			List<string> images = new List<string>(Directory.GetFiles("/mnt/sdcard", "*.png"));
			images.AddRange(Directory.GetFiles("/mnt/sdcard", "*.gif"));
			images.AddRange(Directory.GetFiles("/mnt/sdcard", "*.jpg"));
			images.AddRange(Directory.GetFiles("/mnt/sdcard", "*.tiff"));
			images.Sort();
			// For example, with no subfolders and ann-avatar.png as the only image, index is 1 + 0
			// + 0 = 1, and the tap goes to 1-ann-avatar.png/button.
			int index = 1 + Directory.GetDirectories("/mnt/sdcard").Length + images.IndexOf("/mnt/sdcard/ann-avatar.png");
			phone.Run("tap btnHamburger", "tap ChangeImage/Button", "tap " + index + "-ann-avatar.png/button", "wait");
			// The stored avatar name is ann.png, not the picked file's name.
			Assert.Equal("ann.png", User(phone, "avatar_location"));
		}
		File.Delete("/mnt/sdcard/ann-avatar.png");
	}

	[Fact]
	public void FullSyncAgainAndAnotherUserLeaveOneCurrentUser()
	{
		using (Phone phone = Phone.Paid())
		{
			// bob is a second paid account on the same server, used after ann signs out.
			phone.Register("bob", "secret2");
			phone.Server.SetPaid("bob", true);
			phone.Run(Phone.SignIn);
			// The counts are taken after the first sync; the full sync must replace these rows,
			// not add to them.
			int users = phone.Rows("SELECT * FROM users").Count, drips = phone.Rows("SELECT * FROM campaign_drips").Count;
			string output = phone.Run("tap btnHamburger", "tap Settings/Button", "tap btnFullDataSync", "wait");
			Assert.Contains("Welcome, ann!", Phone.LastScreen(output));
			Assert.Equal(users, phone.Rows("SELECT * FROM users").Count);
			Assert.Equal(drips, phone.Rows("SELECT * FROM campaign_drips").Count);
			Assert.Single(phone.Rows("SELECT * FROM users WHERE is_linked = 0"));
			output = phone.Run("tap btnHamburger", "tap Settings/Button", "tap btnSignOut", "screen");
			// Signing out keeps the last username in the sign-in form.
			Assert.Contains("txtUsername [textfield] \"ann\"", Phone.LastScreen(output));
			output = phone.Run("type txtUsername bob", "type txtPassword secret2", "tap btnLogin", "wait");
			Assert.Contains("Welcome, bob!", Phone.LastScreen(output));
			Assert.Equal("bob", User(phone, "username"));
			output = phone.Run("tap btnHamburger", "tap SignOut/Button");
			Assert.Contains("SIGN IN", Phone.LastScreen(output));
			// Signing out from the side menu drops the stored session token.
			Assert.DoesNotContain("session_token", File.ReadAllText(Path.Combine(phone.AppData, "prefs.json")));
			// ann's session ends and her password is changed elsewhere: the full sync cannot sign in again and says so.
			phone.Run(Phone.SignIn);
			// Reads ann's session token from prefs.json so the logout post can end that session on
			// the server. The password change goes through a separate login, which leaves the
			// phone's stored credentials stale.
			string session = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Path.Combine(phone.AppData, "prefs.json")), "\"session_token\":\"([^\"]*)\"").Groups[1].Value;
			phone.Post("user/logout/", new Dictionary<string, string>(), session);
			phone.Post("user/change-password/", new Dictionary<string, string> { { "credential", "secret1" }, { "newCredential", "secret9" }, { "newCredentialVerify", "secret9" } }, phone.Login("ann", "secret1"));
			output = phone.Run("tap btnHamburger", "tap Settings/Button", "tap btnFullDataSync", "wait");
			// With no live session and a stale password, the full sync cannot sign in again and
			// shows the account-problem message.
			Assert.Contains("There is a problem with your account.", Phone.LastScreen(output));
		}
	}

	[Fact]
	public void SideMenuAndHeaderBack()
	{
		using (Phone phone = Phone.Paid())
		{
			// Positions 4, 6, 8 and 10 of the split output hold the menu open, closed after
			// tapping outside it, open after a right swipe and closed after a left swipe. Later,
			// Back in the personal information header raises the leave-page alert and Cancel keeps
			// the page. The back key raises the alert again, and Confirm leaves for Settings
			// before a final back reaches the dashboard.
			string output = phone.Run(Then("tap btnHamburger", "screen", "tap btnClickConsumer", "screen", "swipe right", "screen", "swipe left", "screen",
				"tap btnHamburger", "tap Settings/Button", "tap btnPersonalInfo", "tap btnBack", "screen", "tap btnCancel", "back", "screen", "tap btnConfirm", "screen", "back", "screen"));
			string[] screens = output.TrimEnd().Split("\n\n");
			Assert.Contains("Label [label] Help and Feedback", screens[4]);
			Assert.DoesNotContain("Help and Feedback", screens[6]);
			Assert.Contains("Label [label] Help and Feedback", screens[8]);
			Assert.DoesNotContain("Help and Feedback", screens[10]);
			Assert.Contains("Your changes have not been saved. Leave this page?", output);
			Assert.Contains("SETTINGS", screens[screens.Length - 3]);
			string last = Phone.LastScreen(output);
			Assert.Contains("DASHBOARD", last);
		}
	}

	[Fact]
	public void DemoSignInAndDashboardButtons()
	{
		using (Phone phone = new Phone())
		{
			// The seeded Demo1 user is marked paid so that its sign-in gets past the billing check
			// that stops unpaid accounts.
			phone.Server.SetPaid("Demo1", true);
			string output = phone.Run("tap btnDemoLogin", "screen", "tap btnPeople", "screen", "back", "tap btnGroups", "screen", "back", "tap btnCampaigns", "screen",
				"tap btnHamburger", "tap Settings/Button", "tap btnPersonalInfo", "tap btnBack", "back", "screen");
			string[] screens = output.TrimEnd().Split("\n\n");
			// The greeting uses the first name: the server splits Demo User into Demo and User.
			Assert.Contains(screens, s => s.Contains("Welcome, Demo!"));
			Assert.Contains(screens, s => s.Contains("lblPageTitle [label] PEOPLE"));
			Assert.Contains(screens, s => s.Contains("lblPageTitle [label] GROUPS"));
			Assert.Contains(screens, s => s.Contains("lblPageTitle [label] CAMPAIGNS"));
			// The back key does nothing while the leave-page alert shows.
			Assert.Contains("Your changes have not been saved. Leave this page?", Phone.LastScreen(output));
			Assert.Contains("PERSONAL INFORMATION", Phone.LastScreen(output));
		}
	}
}
