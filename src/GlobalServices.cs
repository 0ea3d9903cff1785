/*
 * Fetches the global configuration with a GET to the service's Configurations endpoint and turns
 * the JSON body into a GlobalConfigurations object. A non-OK status is reported to Insights and
 * yields null. Any exception is reported and then rethrown to the caller.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Auth;
using System.Net;
using System.IO;
using Xamarin;

namespace TorteTix
{
	public class GlobalServices : IGlobalServices
	{
		public GlobalServices ()
		{
		}
		public async Task<GlobalConfigurations> GetGlobalConfigurationsAsync() {
			var request = WebRequest.Create(string.Format(Settings.ServiceUrl + @"/Configurations/"));
			request.ContentType = "application/json";
			request.Headers.Add ("api_token", "YOUR_API_TOKEN");
			request.Method = "GET";
			try {
				// For many error statuses GetResponseAsync throws a WebException, so those
				// responses reach the catch rather than the status check.
				using (var response = await request.GetResponseAsync () as HttpWebResponse) {
					if (response.StatusCode != HttpStatusCode.OK) {
						Insights.Report(new Exception("GetGlobalConfigurations failed"));
						return null;
					}
					string responseString;
					using (var reader = new StreamReader (response.GetResponseStream ())) {
						responseString = reader.ReadToEnd ();
					}

					//JSON to Object
					GlobalConfigurations globalConfigurations = JsonConvert.DeserializeObject<GlobalConfigurations> (responseString);
					return globalConfigurations;
				}
			} catch (Exception e) {
				Insights.Report(e);
				throw e;
			}
		}
	}
}
