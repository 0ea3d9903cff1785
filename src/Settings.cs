using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Newtonsoft.Json;

namespace TorteTix
{
	/// <summary>
	/// This is the Settings static class that can be used in your Core solution or in any
	/// of your client applications. All settings are laid out the same exact way with getters
	/// and setters. 
	/// </summary>
	public static class Settings
	{
		static ISettings AppSettings {
			get {
				return CrossSettings.Current;
			}
		}
					
		#region Setting Constants
		const string SettingsKey = "settings_key";
		const string ProfileIdKey = "ProfileIdKey";
		const string PNSKey = "PNSKey";
		const string UsernameKey = "UsernameKey";
		const string PasswordKey = "PasswordKey";

		static readonly string SettingsDefault = string.Empty;
		static readonly int ProfileIdKeyDefault = -1;
		static readonly string PNSKeyDefault = string.Empty;
		#endregion

		#region Application settings
		public const string GOOGLE_ANALYTICS_TRACKING_ID = "YOUR_GA_TRACKING_ID";

		public const string Token = "YOUR_API_TOKEN";

		public static GlobalConfigurations GlobalConfigs {
			get {
				var json = AppSettings.GetValueOrDefault (SettingsKey, default(string));

				if (string.IsNullOrEmpty (json)) {

#if DEBUG
					return new GlobalConfigurations () {
						MembershipUrl = "http://staging.rideshare.example/membership",
						ForceUpdate = true,
						PlaystoreUrl = "https://play.google.com/store/apps/details?id=com.example.rideshare",
						AppstoreUrl = "https://play.google.com/store/apps/details?id=com.example.rideshare",
						FacebookUrl = "https://www.facebook.com/ExampleRideShare",
						FacebookAppId = "YOUR_FACEBOOK_APP_ID",
						AndroidVersion = "1.1.1",
						IOSVersion = "1.1.0",
						NotificationHubName = "ridesharehub",
						NotificationHubConnectionString = "Endpoint=sb://ridesharehub.servicebus.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY"
					} ;
#else
					return new GlobalConfigurations () {
						MembershipUrl = "http://rideshare.example/membership",
						ForceUpdate = false,
						PlaystoreUrl = "https://play.google.com/store/apps/details?id=com.example.rideshare",
						AppstoreUrl = "https://play.google.com/store/apps/details?id=com.example.rideshare",
						FacebookUrl = "https://www.facebook.com/ExampleRideShare",
						FacebookAppId = "YOUR_FACEBOOK_APP_ID",
						AndroidVersion = "1.1.1",
						IOSVersion = "1.1.0",
						NotificationHubName = "ridesharehub",
						NotificationHubConnectionString = "Endpoint=sb://ridesharehub.servicebus.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY"
					} ;
#endif
				 
				}
					
				return JsonConvert.DeserializeObject<GlobalConfigurations> (json);
			}

			set {
				var json = JsonConvert.SerializeObject (value);

				AppSettings.AddOrUpdateValue (SettingsKey, json);
			}
		}

		public static int ProfileId {
			get {
				return AppSettings.GetValueOrDefault (ProfileIdKey, ProfileIdKeyDefault);
			}
			set {
				AppSettings.AddOrUpdateValue (ProfileIdKey, value);
			}
		}

		/// <summary>
		/// The email sign-in's username and password, kept so the results page can refresh the
		/// profile.
		/// </summary>
		public static string Username {
			get {
				return AppSettings.GetValueOrDefault (UsernameKey, string.Empty);
			}
			set {
				AppSettings.AddOrUpdateValue (UsernameKey, value);
			}
		}

		public static string Password {
			get {
				return AppSettings.GetValueOrDefault (PasswordKey, string.Empty);
			}
			set {
				AppSettings.AddOrUpdateValue (PasswordKey, value);
			}
		}

		public static string PNSId {
			get {
				return AppSettings.GetValueOrDefault (PNSKey, PNSKeyDefault);
			}
			set {
				AppSettings.AddOrUpdateValue (PNSKey, value);
			}
		}

		public const string GoogleApiId = "YOUR_GOOGLE_API_ID";
		public static string ChatHubUrl = "http://mobileapi.rideshare.example/";
		public const string ChatHubName = "ChatHub";

		public static string ServiceUrl = "https://mobileapi.rideshare.example";

		public const string INSIGHTS_API_KEY = "YOUR_INSIGHTS_API_KEY";
		#endregion
	}
}
