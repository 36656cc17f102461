/*
 * Checks the sign-in screen before anyone logs in: its fields and version label, the
 * required-field alert when Login is tapped with empty fields, and the connection alert when the
 * phone is built with serverUp set to false.
 */
using Xunit;

// The start: the login screen and its checks, through the Player as a user runs it.
public class StartTests
{
	[Fact]
	public void LoginScreenShows()
	{
		using (Phone phone = new Phone())
		{
			string screen = Phone.LastScreen(phone.Run("screen"));
			Assert.Contains("lblPageTitle [label] SIGN IN", screen);
			Assert.Contains("txtUsername [textfield] \"Username\"", screen);
			Assert.Contains("btnLogin [button]", screen);
			Assert.Contains("lblVersionNumber [label] Version", screen);
			// The side menu only exists after sign-in.
			Assert.DoesNotContain("btnHamburger", screen);
		}
	}

	[Fact]
	public void EmptyFieldsGiveTheAppsAlert()
	{
		using (Phone phone = new Phone())
		{
			string screen = Phone.LastScreen(phone.Run("tap btnLogin"));
			Assert.Contains("This field is required.", screen);
			Assert.Contains("btnConfirm [button] OK", screen);
			// With empty fields the alert is only the required-field one, and no connection error
			// comes with it.
			Assert.DoesNotContain("Unable to connect", screen);
		}
	}

	[Fact]
	public void NoServerGivesCantConnectAlert()
	{
		using (Phone phone = new Phone(serverUp: false))
		{
			string screen = Phone.LastScreen(phone.Run("type txtUsername bob", "type txtPassword secret1", "tap btnLogin"));
			Assert.Contains("Unable to connect to the server", screen);
			// After the failure the loading indicator is gone, so the screen does not stay stuck
			// loading.
			Assert.DoesNotContain("loadingIndicator", screen);
		}
	}
}
