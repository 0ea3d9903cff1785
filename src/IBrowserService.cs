/*
 * Contract for opening a URL externally or the device's location settings.
 */
namespace TorteTix
{
	public interface IBrowserService
	{
		void OpenUrl (string url);

		void OpenLocationSettings ();
	}
}
