/*
 * Map subclass that lets callers raise tap and user-location-click events and publish the visible
 * centre as Position. Tap(Position) and UserLocationClick() wrap their data in event args and pass
 * it to protected virtual raisers, which subclasses can override. UpdatePosition shares the new
 * centre both through the Position property and a MessagingCenter broadcast.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorteTix
{
	public class GeocodeMap : Map
	{
		public GeocodeMap ()
		{

		}

		public GeocodeMap (MapSpan region)
			: base(region)
		{

		}

		public event EventHandler<TapEventArgs> OnTap;

		public event EventHandler<UserLocationClickEventArgs> OnUserLocationClick;

		public Position Position {
			get;
			set;
		}

		public void Tap (Position coordinate)
		{
			this.Tap (new TapEventArgs { Position = coordinate });
		}

		protected virtual void Tap (TapEventArgs e)
		{
			// Copying the delegate first means an unsubscribe between the null check and the call
			// cannot leave a null handler.
			var handler = this.OnTap;
			if (handler != null) {
				handler (this, e);
			}
		}

		public void UserLocationClick ()
		{
			this.UserLocationClick (new UserLocationClickEventArgs());
		}

		protected virtual void UserLocationClick (UserLocationClickEventArgs e)
		{
			var handler = this.OnUserLocationClick;
			if (handler != null) {
				handler (this, e);
			}
		}

		public void UpdatePosition ()
		{
			// With no visible region, Position keeps its old value and no message is sent;
			// subscribers must listen for "UpdatePosition" from sender type GeocodeMap.
			if (this.VisibleRegion != null) {
				this.Position = this.VisibleRegion.Center;
				MessagingCenter.Send<GeocodeMap> (this, "UpdatePosition");
			}
		}
	}
}
