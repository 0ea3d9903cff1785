// Stand-in for Android's location manager and geocoder. The device has no location until the
// launcher's `gps LAT LON` sets one; the geocoder answers with the nearest place in places.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Android.Locations
{
	public class Location
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}

	public class Criteria { }

	public class LocationManager
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		public static readonly LocationManager Instance = new LocationManager();

		/// <summary>The device's fix; null until the launcher sets one.</summary>
		public static Location Fix { get; set; }

		public bool IsProviderEnabled(string provider) => Fix != null;
		public string GetBestProvider(Criteria criteria, bool enabledOnly) => !enabledOnly || Fix != null ? GpsProvider : null;
		public Location GetLastKnownLocation(string provider) => Fix;
	}

	public class Address
	{
		readonly List<string> lines = new List<string>();
		public int MaxAddressLineIndex => lines.Count - 1;
		public string GetAddressLine(int index) => lines[index];
		public void SetAddressLine(int index, string line) { while (lines.Count <= index) lines.Add(null); lines[index] = line; }
	}

	/// <summary>Reverse geocoding over a small data file of places: the nearest place within 3 km.</summary>
	public class Geocoder
	{
		class Place { public string Street; public string Town; public string Country; public double Latitude; public double Longitude; }
		static List<Place> places;
		const double MaxKm = 3;

		public Geocoder(Content.Context context) { }

		public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
		{
			places = places ?? JsonConvert.DeserializeObject<List<Place>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")));
			var nearest = places.OrderBy(p => Km(latitude, longitude, p.Latitude, p.Longitude)).FirstOrDefault();
			var results = new List<Address>();
			if (nearest == null || Km(latitude, longitude, nearest.Latitude, nearest.Longitude) > MaxKm) return results;
			// Most detailed first: street, then town, then country, each with the lines above it left out.
			var parts = new[] { nearest.Street, nearest.Town, nearest.Country }.Where(s => !string.IsNullOrEmpty(s)).ToList();
			for (int skip = 0; skip < parts.Count && results.Count < maxResults; skip++)
			{
				var address = new Address();
				for (int i = skip; i < parts.Count; i++) address.SetAddressLine(i - skip, parts[i]);
				results.Add(address);
			}
			return results;
		}

		public static double Km(double lat1, double lon1, double lat2, double lon2)
		{
			double rad(double d) => d * Math.PI / 180;
			var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
			return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
		}
	}
}
