/*
 * Tests the results page reached from the main menu. It shows the nearby parents of the same
 * school, nearest first, with invites and a membership alert for unpaid members. When the service
 * is down it toasts and leaves no spinner. Each parent can be invited once. It also covers viewing
 * another parent's profile and the membership prompt that opens the website.
 */
using System.Linq;
using Xunit;

namespace TorteTix.Tests
{
	public class ResultsTests
	{
		/// <summary>
		/// Sets the person's paid flag on the service before the start, so the app loads that flag
		/// with the profile; each caller disposes the returned harness through using.
		/// </summary>
		static Harness SignedInAs(int id, bool paid = false)
		{
			var h = new Harness();
			h.Data.Persons.Single(p => p.Id == id).IsPaid = paid;
			Settings.ProfileId = id;
			h.Start();
			return h;
		}

		[Fact]
		public void Results_ShowTheNearbyParentsOfTheSchool_NearestFirst()
		{
			using (var h = SignedInAs(1))
			{
				var screen = h.Do("select 1 RESULTS");
				Assert.Contains("We found 4 other parents going from Birkirkara to Hillside School", screen);
				// Parent names are the button lines left after the action buttons are excluded;
				// their order checks that the nearest parent comes first.
				var names = screen.Split('\n').Where(l => l.Contains("button \"") && !l.Contains("View Profile") && !l.Contains("Chat") && !l.Contains("Invite") && !l.Contains("OK")).ToList();
				Assert.Equal(new[] { "Peter", "John", "Maria", "Anna" }, names.Select(l => l.Split('"')[1]));
				Assert.Contains("label \"7, 12 years old\"", screen);
				// Two of the four parents are not registered, so each gets an Invite button and
				// the not-yet-registered text.
				Assert.Equal(2, screen.Split('\n').Count(l => l.EndsWith("button \"Invite\"")));
				Assert.Equal(2, screen.Split('\n').Count(l => l.Contains("not yet on Bum a Lift")));
				Assert.Contains("ALERT Wait: You need to have a paid membership", screen);
			}
			using (var h = SignedInAs(7))
			{
				// Person 7 gets a message that registrations are still being collected instead of
				// the list.
				Assert.Contains("still collecting registrations", h.Do("select 1 RESULTS"));
			}
		}

		[Fact]
		public void Results_WithTheServiceOutOfReach_ToastAndLeaveNoSpinner()
		{
			using (var h = SignedInAs(1))
			{
				h.Service.StopAsync().GetAwaiter().GetResult();
				Assert.DoesNotContain("(loading)", h.Do("select 1 RESULTS"));
				Assert.Contains("[toast] We could not load the other parents. Please try again.", h.Printed);
			}
		}

		[Fact]
		public void Invite_IsRecordedOnce_AndTheOverlayHides()
		{
			using (var h = SignedInAs(1, paid: true))
			{
				var screen = h.Do("select 1 RESULTS");
				Assert.DoesNotContain("ALERT", screen);
				Assert.DoesNotContain("not yet on Bum a Lift", h.Tap("button \"OK\""));
				screen = h.Tap("button \"Invite\"");
				Assert.Contains("[toast] Your invite has been sent", h.Printed);
				Assert.Contains("button \"Invite\" (disabled)", screen);
				// Exactly one invite is stored, from person 1 to person 4.
				Assert.Equal((1, 4), h.Data.Invites.Select(i => (i.SenderId, i.RecipientId)).Single());

				h.Do("select 1 MAP");
				// After the results reload, the invited parent's button stays disabled, leaving
				// one enabled Invite button out of two.
				Assert.Single(h.Do("select 1 RESULTS").Split('\n'), l => l.EndsWith("button \"Invite\""));

				h.Service.StopAsync().GetAwaiter().GetResult();
				// Skip 1 picks the second Invite line, the enabled one; with the service stopped
				// the tap fails with the generic error toast and that button stays enabled.
				Assert.Single(h.Tap("button \"Invite\"", 1).Split('\n'), l => l.EndsWith("button \"Invite\""));
				Assert.Contains("[toast] The app encountered an error", h.Printed);
			}
		}

		[Fact]
		public void ViewProfile_ShowsTheOtherParent()
		{
			using (var h = SignedInAs(1, paid: true))
			{
				h.Do("select 1 RESULTS");
				var screen = h.Tap("View Profile", 1);
				foreach (var text in new[] { "== Maria Camilleri ==", "maria.camilleri@mail.example", "99000003", "\"Female\"", "Number of Children: 2", "Child #1's age: 7", "Child #2's age: 12", "button \"Chat\"" })
					Assert.Contains(text, screen);
			}
		}

		[Fact]
		public void MembershipPrompt_OnTheMainScreenShowsThePanel_PushedFromTheMapItClosesAndRefreshes()
		{
			using (var h = SignedInAs(1))
			{
				h.Do("select 1 RESULTS");
				// Accepting the alert opens the membership page with the profile id as pid, and
				// the list is replaced by the website panel.
				var screen = h.Do("alert ok");
				Assert.Contains("[browser] opened https://rideshare.example/membership?pid=1", h.Printed);
				Assert.Contains("Go to Website", screen);
				Assert.DoesNotContain("View Profile", screen);

				h.Do("select 1 MAP", "select 1 RESULTS");
				var opened = h.Printed.Count(l => l.StartsWith("[browser]"));
				// The second time, cancel also leaves the panel showing but opens no browser.
				Assert.Contains("Go to Website", h.Do("alert cancel"));
				Assert.Equal(opened, h.Printed.Count(l => l.StartsWith("[browser]")));
			}
			using (var h = new Harness())
			{
				h.Start();
				h.SignIn("daniel.brook@mail.example", "password1");
				h.Tap("Save");
				Assert.Contains("ALERT Wait", h.Tap("Set Home"));
				// Here the map was pushed from the profile, so accepting the alert after the
				// service marks the person paid must close back to the map and refresh the profile
				// until IsPaid is true.
				h.Data.Persons[0].IsPaid = true;
				Assert.Contains("== MAP ==", h.Do("alert ok"));
				Harness.Until(() => App.Profile.IsPaid);
			}
		}
	}
}
