/*
 * Covers the profile page. On first sign-in it is filled from the service, and saving sends the
 * edited contact details, gender and a resized child list back before the map opens. The main menu
 * reopens it for in-place edits and signs out. Saving is refused for a bad email, a short number,
 * a non-numeric age, zero children or an unreachable service, each with its own toast.
 */
using System.Linq;
using Xunit;

namespace TorteTix.Tests
{
	public class ProfileTests
	{
		[Fact]
		public void SavedProfile_ReplacesTheServicesRecordAndChildren_AndOpensTheMap()
		{
			using (var h = new Harness())
			{
				h.Start();
				var screen = h.SignIn("daniel.brook@mail.example", "password1");
				Assert.Contains("picker [male|female] selected: male", screen);
				Assert.Contains("entry [Age] \"11\"", screen);
				// Picker index 1 is female, as the later "selected: female" and the stored Gender
				// "1" show.
				h.Do($"type {h.N("Email address")} dan@mail.example", $"type {h.N("Contact number")} 21000001", $"pick {h.N("picker")} 1");
				// Raising the stepper to 3 adds a third age entry; the [Age] entry at skip 2 is
				// that third child's.
				h.Do($"step {h.N("stepper")} 3");
				h.Do($"type {h.N("[Age]", 2)} 5");
				// Going down to 2, back up to 3 and retyping 6 must still save exactly three
				// children, 11, 8 and 6, so the drop and re-add leave no extra record.
				h.Do($"step {h.N("stepper")} 2", $"step {h.N("stepper")} 3", $"type {h.N("[Age]", 2)} 6");
				Assert.Contains("== MAP ==", h.Tap("button \"Save"));

				// Saving returns to the map before the service holds the new data, so the test
				// polls for both the three children and the new email.
				Harness.Until(() => h.Data.Children.Count(c => c.ParentId == 1) == 3 && h.Data.Persons[0].Email == "dan@mail.example");
				var person = h.Data.Persons[0];
				Assert.Equal(("21000001", "1"), (person.MobileNumber, person.Gender));
				Assert.Equal(new[] { 11, 8, 6 }, h.Data.Children.Where(c => c.ParentId == 1).Select(c => c.Age));

				h.Start();
				screen = h.Do("select 1 YOUR PROFILE");
				Assert.Contains("\"dan@mail.example\"", screen);
				Assert.Contains("selected: female", screen);
				Assert.Contains("Child #3's age: ", screen);
			}
		}

		[Fact]
		public void MainScreenMenu_EditsTheProfileInPlace_AndSignsOut()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 1;
				Assert.Contains("list: YOUR PROFILE | MAP* | RESULTS | SIGN OUT", h.Start());
				Assert.Contains("GREAT NEWS", h.Do("select 1 RESULTS"));
				h.Do("alert cancel");
				var screen = h.Do("select 1 YOUR PROFILE");
				// Opened from the menu, the page shows no save button until a field changes; after
				// the number is typed, Save Changes appears.
				Assert.DoesNotContain("Save", screen);
				Assert.Equal("0", App.Profile.Gender);

				h.Do($"type {h.N("Contact number")} 21000002");
				Assert.Contains("== MAP ==", h.Tap("Save Changes"));
				Harness.Until(() => h.Data.Persons[0].MobileNumber == "21000002");

				Assert.Contains("or login using your email", h.Do("select 1 SIGN OUT"));
				Assert.Contains(h.Printed, l => l.Contains("category=SignOut"));
				Assert.Contains("or login using your email", h.Start());
			}
		}

		[Fact]
		public void SaveRules_RefuseBadEmailNumberAgeAndNoChildren()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 1;
				h.Start();
				h.Do("select 1 YOUR PROFILE");
				h.Do($"type {h.N("Email address")} dan@mail");
				h.Tap("Save Changes");
				h.Do($"type {h.N("Email address")} dan@mail.example", $"type {h.N("Contact number")} 2100000");
				h.Tap("Save Changes");
				// Both attempts are refused with the same toast, counted as 2: an email without a
				// dotted domain, then a seven-digit number.
				Assert.Equal(2, h.Printed.Count(l => l == "[toast] Please complete all fields"));

				h.Do($"type {h.N("Contact number")} 21000001", $"type {h.N("[Age]")} ten");
				h.Tap("Save Changes");
				Assert.Contains("[toast] Please input your children's age", h.Printed);

				// Stepping to 1 and then to 0 leaves no children; the save is refused, the page
				// stays, and the earlier email is not stored.
				h.Do($"step {h.N("stepper")} 1", $"step {h.N("stepper")} 0");
				Assert.Contains("== YOUR PROFILE ==", h.Tap("Save Changes"));
				Assert.Contains("[toast] You must have at least one child", h.Printed);
				Assert.Equal("daniel.brook@mail.example", h.Data.Persons[0].Email);

				h.Do($"step {h.N("stepper")} 1");
				h.Do($"type {h.N("[Age]")} 10");
				// With valid input but no service, the failure toast appears and the page stays
				// open.
				h.Service.StopAsync().GetAwaiter().GetResult();
				Assert.Contains("== YOUR PROFILE ==", h.Tap("Save Changes"));
				Assert.Contains("[toast] We could not save your profile. Please try again.", h.Printed);
			}
		}
	}
}
