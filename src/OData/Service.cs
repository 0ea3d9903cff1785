/*
 * Builds new OData client settings on every read, pointing at Settings.ServiceUrl and adding an
 * api_token header to each outgoing request.
 */
using System;
using Simple.OData.Client;

namespace TorteTix.OData
{
    public static class Service
    {
		public static ODataClientSettings ODataSettings
		{
			get
			{
				var oDataSettings =  new ODataClientSettings 
				   { 
						BaseUri = new Uri(Settings.ServiceUrl)
				   };

				oDataSettings.BeforeRequest+= (request) => {
					request.Headers.Add("api_token", "YOUR_API_TOKEN");
				};

                return oDataSettings;
			}
		}
    }
}
