/*
 * Analytics contract tracking pages, categorised events whose label defaults to "AppEvent", and
 * exceptions flagged fatal or not.
 */
namespace TorteTix
{
	public enum GAEventCategory
	{
		Results,
		Map,
		Unauthorized,
		SignOut
	}

	public interface IGAService
	{
		void TrackPage (string pageNameToTrack);

		void TrackEvent (GAEventCategory gaEventCategory, string eventToTrack, string eventLabel = "AppEvent");

		void TrackException (string exceptionMessageToTrack, bool isFatalException);
	}
}
