/*
 * Exercises the map page for signed-in profile 6: reverse-geocoded address labels, the Set Home
 * action that stores the town on the service and notifies matching parents, the failure toast when
 * the service is stopped, starting from the device GPS fix when there is no home, and the rules
 * for a spot with no address or with only a country.
 */
using System.Linq;
using Xunit;

namespace TorteTix.Tests
{
	public class MapTests
	{
		[Fact]
		public void SetHome_SavesTheClickedSpotsTown_TellsTheTown_AndOpensTheResults()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 6;
				Assert.Contains("map centre 35.883301, 14.5", h.Start());
				// The address label fills in after a lookup that can finish after Start returns,
				// so it is polled for.
				Harness.Until(() => h.Phone.Screen().Contains("\"Triq Aldo Moro, Marsa, Malta\""));

				var screen = h.Do("map 35.8990 14.4548");
				Assert.Contains("map centre 35.899, 14.4548", screen);
				Assert.Contains("\"Triq il-Wied, Balzan, Malta\"", screen);
				screen = h.Tap("Set Home");
				Assert.Contains("We found 5 other parents going from Balzan to Hillside School", screen);
				Assert.Contains(h.Printed, l => l.Contains("category=Map action=Set Home"));
				var home = h.Data.Locations.Single(l => l.PersonId == 6);
				Assert.Equal(("Balzan", "Triq il-Wied, Balzan, Malta", "35.899"), (home.CityName, home.StreetAddress, home.Latitude));
				// Exactly one notification is stored, and it names only person 2, although five
				// parents were reported.
				Assert.Equal(new[] { 2 }, h.Data.Notifications.Single().Notified);
				Assert.Equal("Balzan", App.Profile.Locations.Single().City);

				// The results alert must be dismissed before the map takes input again; the second
				// Set Home replaces the town rather than adding a location, as Single proves.
				h.Do("alert cancel", "map 35.8903 14.4425");
				h.Tap("Set Home");
				Assert.Equal("Attard", h.Data.Locations.Single(l => l.PersonId == 6).CityName);
			}
		}

		[Fact]
		public void SetHome_WithTheServiceOutOfReach_ToastsAndHidesTheOverlay()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 6;
				h.Start();
				Harness.Until(() => h.Phone.Screen().Contains("\"Triq Aldo Moro, Marsa, Malta\""));
				// With the service stopped the request fails, and the loading overlay must still
				// be removed.
				h.Service.StopAsync().GetAwaiter().GetResult();
				var screen = h.Tap("Set Home");
				Assert.Contains("== MAP ==", screen);
				Assert.DoesNotContain("(loading)", screen);
				Assert.Contains("[toast] We could not set your home. Please try again.", h.Printed);
			}
		}

		[Fact]
		public void MapStart_FollowsTheDeviceLocation_WhenThereIsNoHome()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 6;
				h.Phone.Run("gps 35.9092 14.4256");
				h.Start();
				Harness.Until(() => h.Phone.Screen().Contains("\"Triq il-Kostituzzjoni, Mosta, Malta\""));
			}
		}

		[Fact]
		public void TownRules_ASpotWithoutAddressIsRefused_ASingleResultIsTheTown()
		{
			using (var h = new Harness())
			{
				Settings.ProfileId = 6;
				// This spot yields no street address, so Set Home refuses it with a toast and
				// stores nothing.
				h.Phone.Run("gps 35.95 14.20");
				h.Start();
				Assert.Contains("== MAP ==", h.Tap("Set Home"));
				Assert.Contains("[toast] Please select a valid location", h.Printed);
				Assert.DoesNotContain(h.Data.Locations, l => l.PersonId == 6);

				Assert.Contains("\"Malta\"", h.Do("map 35.7875 14.4100"));
				h.Tap("Set Home");
				Assert.Equal("Malta", h.Data.Locations.Single(l => l.PersonId == 6).CityName);
			}
		}
	}
}
