// Stand-ins for Xamarin.Insights (crash reporting), Acr.UserDialogs and the Xamarin.Forms.Maps
// platform start-up (Xamarin.FormsMaps): nothing is sent anywhere; reports are printed.
using System;
using System.Collections.Generic;

namespace Xamarin
{
	public static class Insights
	{
		public static string IdentifiedAs { get; private set; }
		public static void Initialize(string apiKey, Android.Content.Context context) { }

		public static void Identify(string id, IDictionary<string, string> traits)
		{
			IdentifiedAs = id;
			Android.App.DeviceScreen.Print($"[insights] identified {id}");
		}

		public static void Report(Exception exception) => Android.App.DeviceScreen.Print($"[insights] report: {exception?.Message}");
	}

	public static class FormsMaps
	{
		/// <summary>Points Xamarin.Forms.Maps' geocoder at the device's geocoder, as the Android platform does.</summary>
		public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
		{
			Forms.Maps.Geocoder.GetAddressesForPositionFuncAsync = position => System.Threading.Tasks.Task.Run(() =>
			{
				var addresses = new Android.Locations.Geocoder(activity).GetFromLocation(position.Latitude, position.Longitude, 5);
				var lines = new List<string>();
				foreach (var a in addresses)
				{
					var parts = new List<string>();
					for (int i = 0; i <= a.MaxAddressLineIndex; i++) parts.Add(a.GetAddressLine(i));
					lines.Add(string.Join("\n", parts));
				}
				return (IEnumerable<string>)lines;
			});
		}
	}
}

namespace Acr.UserDialogs
{
	public static class UserDialogs
	{
		public static void Init(Android.App.Activity activity) { }
	}
}
