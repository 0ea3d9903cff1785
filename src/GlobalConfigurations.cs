/*
 * Holds app-wide settings that GlobalServices fills by deserializing the configuration endpoint's
 * JSON: store links and versions per platform, a force-update flag, Facebook identifiers and
 * notification hub details.
 */
namespace TorteTix
{
	public class GlobalConfigurations
	{
		public GlobalConfigurations ()
		{
		}
		public string MembershipUrl { get; set; }
		public bool ForceUpdate { get; set; }
		public string PlaystoreUrl { get; set; }
		public string AppstoreUrl { get; set; }
		public string FacebookUrl { get; set; }
		public string FacebookAppId { get; set; }
		public string AndroidVersion { get; set; }
		public string IOSVersion { get; set; }
		public string NotificationHubName { get; set; }
		public string NotificationHubConnectionString { get; set; }
	}
}
