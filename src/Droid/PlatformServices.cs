/*
 * Android implementations of the app's platform services, registered for DependencyService by the
 * assembly attributes: version, toasts, browser and settings intents, location, GCM push
 * registration, a Xamarin.Auth account store, and the GCM receiver. Most take the Android context
 * from Forms.Context on each call. LocationService instead holds a LocationManager, which
 * RefreshLocationManager must fetch before IsEnabled or GetCurrentLocation is called.
 */
using System.Linq;
using Android.Content;
using Android.Locations;
using Gcm.Client;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(TorteTix.Droid.ApplicationServices))]
[assembly: Dependency(typeof(TorteTix.Droid.ToastService))]
[assembly: Dependency(typeof(TorteTix.Droid.BrowserService))]
[assembly: Dependency(typeof(TorteTix.Droid.LocationService))]
[assembly: Dependency(typeof(TorteTix.Droid.PushNotificationServices))]
[assembly: Dependency(typeof(TorteTix.Droid.AccountStoreServices))]

namespace TorteTix.Droid
{
	/// <summary>
	/// The installed version, as the manifest names it.
	/// </summary>
	public class ApplicationServices : IApplicationServices
	{
		public string GetApplicationVersion()
		{
			var context = Forms.Context;
			return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
		}
	}

	public class ToastService : IToastService
	{
		public void MakeText(string message, ToastLength duration)
		{
			// Any duration other than Short maps to Android's Long.
			Android.Widget.Toast.MakeText(Forms.Context, message, duration == ToastLength.Short ? Android.Widget.ToastLength.Short : Android.Widget.ToastLength.Long).Show();
		}
	}

	public class BrowserService : IBrowserService
	{
		public void OpenUrl(string url)
		{
			Forms.Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
		}

		public void OpenLocationSettings()
		{
			Forms.Context.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
		}
	}

	public class LocationService : ILocationService
	{
		LocationManager locationManager;

		public bool IsEnabled()
		{
			// Either GPS or network location counts as enabled.
			return locationManager.IsProviderEnabled(LocationManager.GpsProvider) || locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
		}

		/// <summary>
		/// The last known fix of the best provider; with fallback, of any provider at all.
		/// </summary>
		public Location GetCurrentLocation(bool fallback)
		{
			// The second argument is enabledOnly. Without fallback, only an enabled provider is
			// picked; with it, a disabled provider may be chosen, and its last fix can still be
			// known.
			var provider = locationManager.GetBestProvider(new Criteria(), !fallback);
			var fix = provider == null ? null : locationManager.GetLastKnownLocation(provider);
			// Only the coordinates are copied, and the app Location's other fields keep their
			// defaults. No provider, or no fix, gives null.
			return fix == null ? null : new Location { Latitude = fix.Latitude, Longitude = fix.Longitude };
		}

		public void RefreshLocationManager()
		{
			locationManager = (LocationManager)Forms.Context.GetSystemService(Context.LocationService);
		}
	}

	/// <summary>
	/// Registers the device with GCM; PushHandlerService then registers it with the hub.
	/// </summary>
	public class PushNotificationServices : IPushNotificationServices
	{
		public void RegisterPushNotificationServices()
		{
			GcmClient.CheckDevice(Forms.Context);
			GcmClient.CheckManifest(Forms.Context);
			GcmClient.Register(Forms.Context, MyBroadcastReceiver.SENDER_IDS);
		}

		public void UnRegisterPushNotificationServices()
		{
			GcmClient.UnRegister(Forms.Context);
		}
	}

	public class AccountStoreServices : IAccountStoreServices
	{
		/// <summary>
		/// A new store is created on every use, so each call reads the saved accounts afresh.
		/// </summary>
		AccountStore Store => AccountStore.Create(Forms.Context);

		public void Add(string serviceId, string username)
		{
			// The saved account holds only the username; no token or other properties are stored
			// with it.
			Store.Save(new Account(username), serviceId);
		}

		public Account Get(string serviceId, string username)
		{
			return Store.FindAccountsForService(serviceId).FirstOrDefault(a => a.Username == username);
		}

		/// <summary>
		/// Makes the service's saved account the token the app signs in with.
		/// </summary>
		public void SignIn(string serviceId)
		{
			// Takes the first account saved for the service. With none, or one without an
			// access_token property, the saved token stays as it was.
			var account = Store.FindAccountsForService(serviceId).FirstOrDefault();
			if (account != null && account.Properties.ContainsKey("access_token"))
			{
				App.SaveToken(account.Properties["access_token"]);
			}
		}

		public void Clear(string serviceId)
		{
			foreach (var account in Store.FindAccountsForService(serviceId))
			{
				Store.Delete(account, serviceId);
			}
		}
	}

	/// <summary>
	/// The GCM receiver: hands the messages for this app to PushHandlerService.
	/// </summary>
	public class MyBroadcastReceiver : GcmBroadcastReceiverBase<PushHandlerService>
	{
		public static string[] SENDER_IDS = new string[] { "YOUR_GCM_SENDER_ID" };

		public const string TAG = "TorteTix-GCM";
	}
}
