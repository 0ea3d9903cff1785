/*
 * Holds the client id, scope, authorize URL and redirect URL for OAuth; App fills it from the
 * global configuration.
 */
namespace TorteTix
{
	public class OAuthSettings
	{
		#region Constructor
		/// <summary>
		/// Values are stored as given, with no validation; App passes an empty scope.
		/// </summary>
		public OAuthSettings(string clientId, string scope, string authorizeUrl, string redirectUrl)
		{
			ClientId = clientId;
			Scope = scope;
			AuthorizeUrl = authorizeUrl;
			RedirectUrl = redirectUrl;
		}
		#endregion

		#region Properties
		public string ClientId { get; private set; }
		public string Scope { get; private set; }
		public string AuthorizeUrl { get; private set; }
		public string RedirectUrl { get; private set; }
		#endregion
	}
}
