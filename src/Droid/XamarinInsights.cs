/*
 * Holds the Insights API key constant for the Android project.
 */
namespace TorteTix.Droid
{
	class XamarinInsights
	{
		public const string ApiKey = "YOUR_INSIGHTS_API_KEY";
	}
}
