/*
 * Feeds simulated pushes to the running app. In the foreground a chat push opens that chat once, a
 * news push shows an alert and a new-parent push opens the results. In the background a push
 * becomes a notification that opens the chat when tapped. Pushes with another tag, an empty
 * message or no payload leave the screen unchanged, and each start replaces the hub registration.
 */
using System.Linq;
using TorteTix.Droid;
using WindowsAzure.Messaging;
using Xunit;

namespace TorteTix.Tests
{
	public class PushTests
	{
		/// <summary>
		/// The command's parts are title, message and a JSON payload in which Type 1 opens a chat
		/// and SenderId names the other person.
		/// </summary>
		const string FromPeter = "push Chat | Peter says hi | {\"Type\":1,\"SenderId\":2}";

		[Fact]
		public void ForegroundPush_OpensWhatItIsAbout()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 1;
				h.Start();
				Assert.Contains("== CHAT ==", h.Do(FromPeter));
				Assert.Equal(2, App.CurrentDriverId);
				var pages = App.RootPage.Navigation.NavigationStack.Count;
				// A second push for the chat already open must not add another page.
				h.Do(FromPeter);
				Assert.Equal(pages, App.RootPage.Navigation.NavigationStack.Count);

				h.Do("back");
				Assert.Contains("ALERT Bum a Lift: School is closed [ok: OK]", h.Do("push News | School | {\"Type\":3,\"NotificationMessage\":\"School is closed\"}"));
				h.Do("alert ok");
				Assert.Contains("GREAT NEWS", h.Do("push New parent | Someone joined | {\"Type\":2}"));
			}
		}

		[Fact]
		public void BackgroundPush_IsANotification_ThatOpensTheAppOnIt()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 1;
				h.Start();
				h.Do("home", "push Chat | Maria says hi | {\"Type\":1,\"SenderId\":3}");
				Assert.Contains("[notification] Chat: Maria says hi", h.Printed);
				Assert.Contains("== CHAT ==", h.Do("notification"));
				Assert.Equal(3, App.CurrentDriverId);
			}
		}

		[Fact]
		public void PushRules_OtherTagsAndIncompletePushesAreDropped_RegistrationReplacesTheOldOne()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 1;
				var screen = h.Start();
				var first = Settings.PNSId;
				Assert.Contains(NotificationHub.Registrations["ridesharehub"], r => r.PNSHandle == first && r.Tags.Single() == MyBroadcastReceiver.TAG);

				Assert.Equal(screen, h.Do("push Chat | hi | {\"Type\":1,\"SenderId\":2} | someone-else"));
				Assert.Equal(screen, h.Do("push Chat |  | {\"Type\":1,\"SenderId\":2}"));
				Assert.Equal(screen, h.Do("push Chat | hi | "));

				h.Start();
				Assert.NotEqual(first, Settings.PNSId);
				Assert.DoesNotContain(NotificationHub.Registrations["ridesharehub"], r => r.PNSHandle == first);
			}
		}
	}
}
