/*
 * Sends screen views, events and exceptions to Google Analytics through one static tracker.
 * Initialize_NativeGAS must run before any Track call, because it creates the tracker they all
 * send on. GetGASInstance hands out one shared instance, and every instance uses the same static
 * tracker.
 */
using Android.Content;
using Android.Gms.Analytics;

[assembly: Xamarin.Forms.Dependency(typeof(TorteTix.Droid.GAService))]

namespace TorteTix.Droid
{
	/// <summary>
	/// Google Analytics tracking with Settings.GOOGLE_ANALYTICS_TRACKING_ID; the tracker is made
	/// once, when MainActivity starts.
	/// </summary>
	public class GAService : IGAService
	{
		static GAService instance;
		static Tracker tracker;

		public static GAService GetGASInstance()
		{
			return instance ?? (instance = new GAService());
		}

		public void Initialize_NativeGAS(Context context)
		{
			var analytics = GoogleAnalytics.GetInstance(context);
			// Queued hits are dispatched every ten seconds.
			analytics.LocalDispatchPeriod = 10;
			tracker = analytics.NewTracker(Settings.GOOGLE_ANALYTICS_TRACKING_ID);
		}

		public void TrackPage(string pageNameToTrack)
		{
			tracker.SetScreenName(pageNameToTrack);
			tracker.Send(new HitBuilders.ScreenViewBuilder().Build());
		}

		public void TrackEvent(GAEventCategory gaEventCategory, string eventToTrack, string eventLabel = "AppEvent")
		{
			// The category is the enum member's name, so GAEventCategory.SignOut is sent as
			// "SignOut".
			tracker.Send(new HitBuilders.EventBuilder().SetCategory(gaEventCategory.ToString()).SetAction(eventToTrack).SetLabel(eventLabel).Build());
		}

		public void TrackException(string exceptionMessageToTrack, bool isFatalException)
		{
			tracker.Send(new HitBuilders.ExceptionBuilder().SetDescription(exceptionMessageToTrack).SetFatal(isFatalException).Build());
		}
	}
}
