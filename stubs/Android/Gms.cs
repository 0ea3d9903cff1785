// Stand-ins for Google Play services on the device: the native map view (Android.Gms.Maps) and
// Google Analytics (Android.Gms.Analytics). The map only keeps its camera and raises the events a
// user's touches would; analytics hits are printed, nothing is sent.
using System;
using System.Collections.Generic;

namespace Android.Gms.Maps.Model
{
	public class LatLng
	{
		/// <summary>
		/// Stores both coordinates as given, unlike the Android LatLng, which clamps latitude to
		/// −90..90 and wraps longitude into −180..180.
		/// </summary>
		public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
		public double Latitude { get; }
		public double Longitude { get; }
	}

	public class LatLngBounds
	{
		/// <summary>
		/// The corners are not checked here, while the Android class throws when the southwest
		/// latitude is above the northeast one.
		/// </summary>
		public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
		public LatLng Southwest { get; }
		public LatLng Northeast { get; }
		public LatLng Center => new LatLng((Southwest.Latitude + Northeast.Latitude) / 2, (Southwest.Longitude + Northeast.Longitude) / 2);
	}

	public class CameraPosition
	{
		public LatLng Target { get; set; }
	}
}

namespace Android.Gms.Maps
{
	using Android.Gms.Maps.Model;

	public class CameraUpdate
	{
		internal LatLngBounds Bounds;
	}

	public static class CameraUpdateFactory
	{
		/// <summary>
		/// Padding is ignored because the update keeps only the bounds, while the Android factory
		/// leaves that many pixels of room around them.
		/// </summary>
		public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate { Bounds = bounds };
	}

	public class Projection
	{
		public VisibleRegion VisibleRegion { get; internal set; }
	}

	public class VisibleRegion
	{
		public LatLngBounds LatLngBounds { get; internal set; }
	}

	/// <summary>The native map: moving the camera raises CameraChange, as the real one does once it settles.</summary>
	public class GoogleMap
	{
		public class MapClickEventArgs : EventArgs { public LatLng Point { get; set; } }
		public class CameraChangeEventArgs : EventArgs { public CameraPosition Position { get; set; } }
		public class MyLocationButtonClickEventArgs : EventArgs { }

		/// <summary>The map that is on screen, for the launcher's touches.</summary>
		public static GoogleMap Shown { get; private set; }

		public GoogleMap() { Shown = this; }

		public event EventHandler<MapClickEventArgs> MapClick;
		public event EventHandler<CameraChangeEventArgs> CameraChange;
		public event EventHandler<MyLocationButtonClickEventArgs> MyLocationButtonClick;

		public bool MyLocationEnabled { get; set; }
		public Projection Projection { get; } = new Projection { VisibleRegion = new VisibleRegion() };
		public CameraPosition CameraPosition { get; } = new CameraPosition();

		public void MoveCamera(CameraUpdate update)
		{
			var bounds = update.Bounds;
			Projection.VisibleRegion.LatLngBounds = bounds;
			CameraPosition.Target = bounds.Center;
			CameraChange?.Invoke(this, new CameraChangeEventArgs { Position = CameraPosition });
		}

		/// <summary>A touch on the map at this point.</summary>
		public void Click(double latitude, double longitude) => MapClick?.Invoke(this, new MapClickEventArgs { Point = new LatLng(latitude, longitude) });

		public void ClickMyLocationButton() => MyLocationButtonClick?.Invoke(this, new MyLocationButtonClickEventArgs());
	}
}

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics
	{
		static readonly GoogleAnalytics instance = new GoogleAnalytics();
		public static GoogleAnalytics GetInstance(Content.Context context) => instance;
		public int LocalDispatchPeriod { get; set; }
		public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
	}

	public class Tracker
	{
		readonly string trackingId;
		internal Tracker(string trackingId) { this.trackingId = trackingId; }
		public void SetScreenName(string name) { ScreenName = name; }
		public string ScreenName { get; private set; }

		public void Send(IDictionary<string, string> hit)
		{
			var parts = new List<string>();
			foreach (var kv in hit) parts.Add($"{kv.Key}={kv.Value}");
			App.DeviceScreen.Print($"[analytics {trackingId}] {(ScreenName != null ? "screen=" + ScreenName + " " : "")}{string.Join(" ", parts)}");
		}
	}

	public static class HitBuilders
	{
		public class EventBuilder
		{
			readonly Dictionary<string, string> hit = new Dictionary<string, string> { ["t"] = "event" };
			public EventBuilder SetCategory(string value) { hit["category"] = value; return this; }
			public EventBuilder SetAction(string value) { hit["action"] = value; return this; }
			public EventBuilder SetLabel(string value) { hit["label"] = value; return this; }
			public IDictionary<string, string> Build() => hit;
		}

		public class ScreenViewBuilder
		{
			public IDictionary<string, string> Build() => new Dictionary<string, string> { ["t"] = "screenview" };
		}

		public class ExceptionBuilder
		{
			readonly Dictionary<string, string> hit = new Dictionary<string, string> { ["t"] = "exception" };
			public ExceptionBuilder SetDescription(string value) { hit["description"] = value; return this; }
			public ExceptionBuilder SetFatal(bool value) { hit["fatal"] = value.ToString(); return this; }
			public IDictionary<string, string> Build() => hit;
		}
	}
}
