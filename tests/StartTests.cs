/*
 * Checks what a start shows, going by the service's configuration and the stored profile id: the
 * splash page with nobody signed in, a forced store update for an older installed version, the
 * main screen and push registration for a known profile, and the connection-error page with no
 * configuration or no network.
 */
using TorteTix.Droid;
using Xunit;

namespace TorteTix.Tests
{
	public class StartTests
	{
		[Fact]
		public void NobodySignedIn_ReadsTheConfigurationAndShowsTheSplashPage()
		{
			using (var h = new Harness())
			{
				Assert.Contains("or login using your email", h.Start());
				Assert.Equal("https://rideshare.example/membership", Settings.GlobalConfigs.MembershipUrl);
			}
		}

		[Fact]
		public void OlderInstalledVersion_IsSentToTheStoreOnlyWhileUpdatesAreForced()
		{
			using (var h = new Harness())
			{
				// A configured version above the installed one forces the update page while
				// ForceUpdate is on; once it is turned off, a start reaches the splash page.
				h.Data.Configuration["AndroidVersion"] = "1.2.0";
				Assert.Contains("Download Now", h.Start());
				h.Tap("Download Now");
				Assert.Contains("[browser] opened https://play.google.com/store/apps/details?id=com.example.rideshare", h.Printed);

				h.Data.Configuration["ForceUpdate"] = false;
				Assert.Contains("or login using your email", h.Start());
			}
		}

		[Fact]
		public void SignedInProfile_OpensTheMainScreenAndRegistersForPush_UnknownOneSignsIn()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 1;
				var screen = h.Start();
				Assert.Contains("== MAP ==", screen);
				Assert.Equal("Daniel", App.Profile.FirstName);
				Assert.Contains(h.Printed, l => l.StartsWith("[hub ridesharehub] registered") && l.EndsWith(MyBroadcastReceiver.TAG));

				// An id with no person on the service falls back to the sign-in page.
				Settings.ProfileId = 99;
				Assert.Contains("or login using your email", h.Start());
			}
		}

		[Fact]
		public void NoConfigurationOrNoConnection_ShowsTheConnectionErrorPage()
		{
			using (var h = new Harness())
			{
				h.Data.Configuration = null;
				Assert.Contains("stable internet connection", h.Start());
			}
			using (var h = new Harness())
			{
				Plugin.Connectivity.CrossConnectivity.RadioOff = true;
				Assert.Contains("stable internet connection", h.Start());
			}
		}
	}
}
