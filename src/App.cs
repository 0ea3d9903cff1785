/*
 * Builds the starting navigation stack at launch and holds app-wide state in static properties.
 * The constructor sets invariant culture and, when online, loads global configuration
 * synchronously. It then pushes one page: an error page when offline or without configuration, a
 * forced-update error page when the installed version is older than the platform's required one,
 * the master-detail page for a saved profile, or the splash page for sign-in. Other classes read
 * the statics RootPage, MasterDetailPage and IsAppRunning, and LogOut and SuccessfulLoginAction
 * later reset or advance the same stack.
 */
using Xamarin.Forms;

namespace TorteTix
{
	using System;
	using System.Threading.Tasks;
	using Plugin.Connectivity;

	public class App : global::Xamarin.Forms.Application
	{
		#region Constructor
		public App()
		{
			// Invariant culture keeps number and date parsing on this thread independent of the
			// device locale.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			Simple.OData.Client.V4Adapter.Reference();
			AutoMapperConfiguration.Configure();
			RootPage = new RootPage();
			if (CrossConnectivity.Current.IsConnected)
			{
				// Task.Run moves the async call off the UI context, and Result blocks the
				// constructor until the configuration arrives.
				Settings.GlobalConfigs = Task.Run(async () => await GlobalServices.GetGlobalConfigurationsAsync()).Result;
			}
			// A null configuration also covers a failed fetch, so both cases end on the same error
			// page with no further setup.
			if (Settings.GlobalConfigs == null || !CrossConnectivity.Current.IsConnected)
			{
				ErrorPage errorPage = new ErrorPage(false);
				NavigationPage.SetHasNavigationBar(errorPage, false);
				RootPage.Navigation.PushAsync(errorPage);
				MainPage = RootPage;
				return;
			}
			var version = ApplicationServices.GetApplicationVersion();
			var installedVersion = new Version(version);
			// The required version comes from the iOS or Android field of the configuration,
			// depending on the running platform.
			var updateVersion = new Version(Device.OnPlatform(Settings.GlobalConfigs.IOSVersion, Settings.GlobalConfigs.AndroidVersion, string.Empty));
			// Example: installed 1.2.0 against required 1.3 compares minor 2 < 3, giving a
			// negative result, so with ForceUpdate set the update page is shown.
			var result = installedVersion.CompareTo(updateVersion);
			if (Settings.GlobalConfigs.ForceUpdate && result < 0)
			{
				ErrorPage errorPage = new ErrorPage(true);
				NavigationPage.SetHasNavigationBar(errorPage, false);
				RootPage.Navigation.PushAsync(errorPage);
			}
			else
			{
				InitOAuthSettings();
				// Profile is cleared so that only Init can set it from the stored id.
				Profile = null;
				// LogOut stores -1, so after logging out this test sends the next launch to the
				// splash page.
				if (Settings.ProfileId > 0)
				{
					Init(Settings.ProfileId);
				}
				else
				{
					AuthenticateUser();
				}
			}
			MainPage = RootPage;
		}
		#endregion

		#region Properties
		public static RootPage RootPage { get; set; }
		public static BaseMasterDetailPage MasterDetailPage { get; set; }
		public static OAuthSettings OAuthSettings { get; set; }
		public static string Token { get; set; } 
		public static Profile Profile { get; set; }  
		public static bool IsAppRunning { get; set; }
		public static int CurrentDriverId { get; set; }
		#endregion

		#region Services
		public static IProfileService ProfileService = new ProfileService();
		IGlobalServices GlobalServices = new GlobalServices();
		IApplicationServices ApplicationServices = DependencyService.Get<IApplicationServices>();
		IAutoMapperConfiguration AutoMapperConfiguration = DependencyService.Get<IAutoMapperConfiguration>();
		readonly IPushNotificationServices pushNotificationServices = DependencyService.Get<IPushNotificationServices>();
		#endregion

		#region Work Methods
		private void Init(int profileId)
		{
			// Blocking fetch; a null profile falls back to the sign-in splash page.
			Profile = Task.Run(async () => await ProfileService.GetAsync(profileId)).Result;
			if (Profile == null)
			{
				AuthenticateUser();
			}
			else
			{
				// Push registration starts only once a profile has loaded.
				pushNotificationServices.RegisterPushNotificationServices();
				MasterDetailPage = new BaseMasterDetailPage();
				NavigationPage.SetHasBackButton(MasterDetailPage, false);
				NavigationPage.SetHasNavigationBar(MasterDetailPage, false);
				RootPage.Navigation.PushAsync(MasterDetailPage);
			}
		}
		private void AuthenticateUser()
		{
			SplashPage splashPage = new SplashPage();
			NavigationPage.SetHasNavigationBar(splashPage, false);
			RootPage.Navigation.PushAsync(splashPage);
		}
		public static void InitOAuthSettings()
		{
			// Reads Settings.GlobalConfigs, so it must run after the configuration check; the
			// scope is left empty and FacebookUrl serves as the redirect URL.
			OAuthSettings = new OAuthSettings(Settings.GlobalConfigs.FacebookAppId,
				string.Empty,
				"https://m.facebook.com/dialog/oauth/",
				Settings.GlobalConfigs.FacebookUrl);
		}

		public static void SaveToken(string token)
		{
			Token = token;
		}

		public static void LogOut()
		{
			// Any value of 0 or less makes the constructor skip Init on the next start.
			Settings.ProfileId = -1;
			Profile = null;
			RootPage.Navigation.PopToRootAsync();
			SplashPage splashPage = new SplashPage();
			NavigationPage.SetHasNavigationBar(splashPage, false);
			RootPage.Navigation.PushAsync(splashPage);
		}

		/// <summary>
		/// Each read returns a new delegate that closes the top modal page, ignoring any exception,
		/// then pushes the profile page if Profile is set or the unauthorised page (given a null
		/// Profile) if not.
		/// </summary>
		public static Action SuccessfulLoginAction
		{
			get
			{
				return new Action(() =>
					{
						try
						{
							RootPage.Navigation.PopModalAsync();
						}
						catch (Exception ex)
						{
						}
						if (Profile != null)
						{
							ProfilePage profilePage = new ProfilePage(false);
							NavigationPage.SetHasBackButton(profilePage, false);
							RootPage.PushAsync(profilePage);
						}
						else
						{
							UnauthorisedAccessPage unauthorisedAccessPage = new UnauthorisedAccessPage(Profile);
							NavigationPage.SetHasBackButton(unauthorisedAccessPage, false);
							RootPage.PushAsync(unauthorisedAccessPage);
						}
					});
			}
		}
		#endregion
		#region App LifeCycle
		/// <summary>
		/// IsAppRunning tracks foreground state, and the Android push handler uses it to choose
		/// between in-app handling and a system notification.
		/// </summary>
		protected override void OnStart()
		{
			IsAppRunning = true;
		}

		protected override void OnSleep()
		{
			IsAppRunning = false;
		}

		protected override void OnResume()
		{
			IsAppRunning = true;
		}
		#endregion
	}
}
