/*
 * Notifies the backend that a new user registered by sending a GET with the API token header to
 * its new-user endpoint. Any exception is reported to Insights and rethrown.
 */
using System;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(TorteTix.NotificationServices))]

namespace TorteTix
{
	public class NotificationServices : INotificationServices
	{
		readonly System.Net.Http.HttpClient client;

		public NotificationServices ()
			: base()
		{
			client = new System.Net.Http.HttpClient();
			client.MaxResponseContentBufferSize = 30000;
		}

		public async Task SendNewRegistrationNotificationAsync(int id)
		{
			try
			{
				// The id fills the placeholder, so for id 42 the request goes to ServiceUrl
				// followed by "/Notifications/NewUser/42".
				var request = System.Net.WebRequest.Create (String.Format(Settings.ServiceUrl + "/Notifications/NewUser/{0}", id));

				request.ContentType = "application/json";

				request.Headers.Add ("api_token", Settings.Token);

				request.Method = "GET";

				using (var response = await request.GetResponseAsync() as System.Net.HttpWebResponse) {
					// A non-OK status is only reported; the body is still read and discarded and
					// the method completes normally.
					if (response.StatusCode != System.Net.HttpStatusCode.OK) {
						Xamarin.Insights.Report (new Exception ("New Registration Notification failed"));
					}

					using (var reader = new System.IO.StreamReader (response.GetResponseStream ())) {
						var result = reader.ReadToEnd ();
					}
				}
			}
			catch (Exception e) {
				Xamarin.Insights.Report (e);
				throw e;
			} 
		}
	}
}
