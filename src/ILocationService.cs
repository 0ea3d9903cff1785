namespace TorteTix
{
	/// <summary>
	/// Contract for location availability, current location with fallback, and refresh.
	/// </summary>
	public interface ILocationService
	{
		bool IsEnabled ();

		Location GetCurrentLocation (bool fallback);

		void RefreshLocationManager ();
	}
}
