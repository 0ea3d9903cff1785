// Replacement for Xamarin.Forms.Maps (not served): Map, MapSpan, Position and a Geocoder that asks
// the platform's geocoder (set by Xamarin.FormsMaps.Init), and the Android MapRenderer base that
// hosts the device's native map (the Android.Gms.Maps stand-in).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
	public struct Position
	{
		public Position(double latitude, double longitude)
		{
			Latitude = Math.Min(Math.Max(latitude, -90), 90);
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
		public override string ToString() => FormattableString.Invariant($"{Latitude:0.######}, {Longitude:0.######}");
	}

	public class MapSpan
	{
		public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
		{
			Center = center;
			LatitudeDegrees = latitudeDegrees;
			LongitudeDegrees = longitudeDegrees;
		}

		public Position Center { get; }
		public double LatitudeDegrees { get; }
		public double LongitudeDegrees { get; }
	}

	public class Map : View
	{
		internal const string MoveMessageName = "MapMoveToRegion";

		public Map() { }
		public Map(MapSpan region) { LastMoveToRegion = region; }

		public bool IsShowingUser { get; set; }

		/// <summary>What the native map shows; null until the platform has placed it.</summary>
		public MapSpan VisibleRegion { get; private set; }

		public MapSpan LastMoveToRegion { get; private set; }

		public void MoveToRegion(MapSpan mapSpan)
		{
			LastMoveToRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
			MessagingCenter.Send(this, MoveMessageName, mapSpan);
		}

		/// <summary>Set by the platform's renderer when the native camera moves.</summary>
		public void SetVisibleRegion(MapSpan region)
		{
			VisibleRegion = region;
			OnPropertyChanged(nameof(VisibleRegion));
		}
	}

	public class Geocoder
	{
		internal static Func<Position, Task<IEnumerable<string>>> GetAddressesForPositionFuncAsync;

		public Task<IEnumerable<string>> GetAddressesForPositionAsync(Position position)
		{
			if (GetAddressesForPositionFuncAsync == null)
				throw new InvalidOperationException("You must call Xamarin.FormsMaps.Init() prior to using the Geocoder class");
			return GetAddressesForPositionFuncAsync(position);
		}
	}
}

namespace Xamarin.Forms.Maps.Android
{
	using global::Android.Gms.Maps;
	using global::Android.Gms.Maps.Model;
	using Xamarin.Forms.Platform.Android;

	public class MapView
	{
		public GoogleMap Map { get; } = new GoogleMap();
	}

	/// <summary>Hosts the native map for a Map element: the element's region moves the camera, the camera tells the element what it shows.</summary>
	public class MapRenderer : ViewRenderer<Map, MapView>
	{
		protected GoogleMap NativeMap { get; private set; }

		protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null) return;
			SetNativeControl(new MapView());
			NativeMap = Control.Map;
			NativeMap.CameraChange += (s, args) =>
			{
				var b = NativeMap.Projection.VisibleRegion.LatLngBounds;
				Element.SetVisibleRegion(new MapSpan(new Position(b.Center.Latitude, b.Center.Longitude),
					b.Northeast.Latitude - b.Southwest.Latitude, b.Northeast.Longitude - b.Southwest.Longitude));
			};
			MessagingCenter.Subscribe<Map, MapSpan>(this, Map.MoveMessageName, (map, span) => { if (map == Element) MoveTo(span); }, e.NewElement);
			OnMapReady(NativeMap);
			if (Element.LastMoveToRegion != null) MoveTo(Element.LastMoveToRegion);
		}

		protected virtual void OnMapReady(GoogleMap map) { }

		void MoveTo(MapSpan span)
		{
			var c = span.Center;
			NativeMap.MoveCamera(CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(
				new LatLng(c.Latitude - span.LatitudeDegrees / 2, c.Longitude - span.LongitudeDegrees / 2),
				new LatLng(c.Latitude + span.LatitudeDegrees / 2, c.Longitude + span.LongitudeDegrees / 2)), 0));
		}
	}
}
