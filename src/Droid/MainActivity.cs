/*
 * Starts the Android app by initializing Xamarin.Forms, maps, user dialogs and analytics, then
 * loading the shared App. It then passes any JSON push payload from the launching intent to the
 * master-detail page.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using TorteTix.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Gms.Analytics;
using Acr.UserDialogs;
using Xamarin;
using TorteTix;
using Newtonsoft.Json;

namespace TorteTix.Droid
{
    /// <summary>
    /// Listing orientation and screen-size changes keeps the activity alive on rotation instead of
    /// recreating it.
    /// </summary>
    [Activity(Label = "Bum a Lift", Icon = "@drawable/icon", 
        MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/TortetixTheme")]
    public class MainActivity : FormsApplicationActivity
    {
		public MainActivity()
		{

		}
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
			Xamarin.FormsMaps.Init(this, savedInstanceState);
            {
                    Insights.Initialize("YOUR_INSIGHTS_API_KEY", this);
            }

            UserDialogs.Init(this);

			GAService.GetGASInstance().Initialize_NativeGAS(this);
			// Push handling comes after this call, so the shared App is loaded before
			// App.MasterDetailPage is used.
			LoadApplication(new App());

            string param = this.Intent.GetStringExtra("param");
            // A missing or empty "param" extra means an ordinary launch, so no push is handled.
            if (!string.IsNullOrEmpty(param))
            {
                PushParam p = JsonConvert.DeserializeObject<PushParam>(param);
                App.MasterDetailPage.HandlePush(p);
            }

		}
	}
}
