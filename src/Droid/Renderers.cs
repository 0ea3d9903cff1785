/*
 * Android renderers and the Facebook Graph service. LoginPageRenderer opens the Xamarin.Auth
 * OAuth2 screen when the page is first attached. On success it saves the token, passes it to
 * FacebookServices, reads the Facebook profile and looks up the app's profile by that id, then
 * runs App.SuccessfulLoginAction; on cancel it pops the modal page. FacebookServices adds the
 * token to every Graph request it makes. GeocodeMapRenderer forwards the Google map's events to
 * its GeocodeMap element.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Gms.Maps;
using Newtonsoft.Json;
using Xamarin.Auth;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TorteTix.LoginPage), typeof(TorteTix.Droid.LoginPageRenderer))]
[assembly: ExportRenderer(typeof(TorteTix.GeocodeMap), typeof(TorteTix.Droid.GeocodeMapRenderer))]
[assembly: Dependency(typeof(TorteTix.Droid.FacebookServices))]

namespace TorteTix.Droid
{
	/// <summary>
	/// Runs the Facebook sign-in when LoginPage shows: the token is kept, the Facebook profile is
	/// read, and the app's profile is looked up by its Facebook id.
	/// </summary>
	public class LoginPageRenderer : PageRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
		{
			base.OnElementChanged(e);
			// Continues only on first attachment, so swapping or detaching the element does not
			// start another sign-in.
			if (e.OldElement != null || e.NewElement == null)
			{
				return;
			}

			var activity = Context as Activity;
			var auth = new OAuth2Authenticator(
				App.OAuthSettings.ClientId,
				App.OAuthSettings.Scope,
				new Uri(App.OAuthSettings.AuthorizeUrl),
				new Uri(App.OAuthSettings.RedirectUrl));
			auth.Completed += async (sender, args) =>
			{
				// On cancel or failure, the modal login page just closes and nothing is saved.
				if (!args.IsAuthenticated)
				{
					await App.RootPage.Navigation.PopModalAsync();
					return;
				}
				await SignInAsync(args.Account);
				// Runs even when no app profile matched the Facebook id, in which case App.Profile
				// is null.
				App.SuccessfulLoginAction();
			};
			activity.StartActivity(auth.GetUI(activity));
		}

		static async Task SignInAsync(Account account)
		{
			var token = account.Properties["access_token"];
			App.SaveToken(token);
			var facebook = DependencyService.Get<IFacebookServices>();
			facebook.Token = token;
			var facebookProfile = await facebook.GetProfile();
			// The Graph profile's "id" entry is the Facebook id that the profile service is asked
			// for.
			App.Profile = await App.ProfileService.GetByFacebookIdAsync(facebookProfile["id"].ToString());
			if (App.Profile != null)
			{
				Settings.ProfileId = App.Profile.Id;
				// The account is remembered under "Facebook" only when an app profile was found.
				DependencyService.Get<IAccountStoreServices>().Add("Facebook", account.Username);
			}
		}
	}

	/// <summary>
	/// Facebook Graph calls with the signed-in user's token.
	/// </summary>
	public class FacebookServices : IFacebookServices
	{
		const string Graph = "https://graph.facebook.com/";

		public string Token { get; set; }

		public Task<string> GetPicture(string userId, int width = 0, int height = 0)
		{
			// The size is added only when both values are positive: 100 and 100 give
			// "?width=100&height=100", and otherwise the plain picture URL comes back. No request
			// is made.
			var size = width > 0 && height > 0 ? string.Format("?width={0}&height={1}", width, height) : string.Empty;
			return Task.FromResult(Graph + userId + "/picture" + size);
		}

		public async Task<IDictionary<string, object>> GetProfile()
		{
			return JsonConvert.DeserializeObject<Dictionary<string, object>>(await RequestAsync("GET", "me"));
		}

		public async Task<bool> Share(string message)
		{
			await RequestAsync("POST", "me/feed", new Dictionary<string, string> { { "message", message } });
			// Returns true whenever the request completes; the response is not inspected.
			return true;
		}

		public async Task<IList<object>> GetFriends()
		{
			var friends = JsonConvert.DeserializeObject<Dictionary<string, List<object>>>(await RequestAsync("GET", "me/friends"));
			// Only the reply's data array is returned.
			return friends["data"];
		}

		async Task<string> RequestAsync(string method, string path, IDictionary<string, string> parameters = null)
		{
			parameters = parameters ?? new Dictionary<string, string>();
			// Overwrites any access_token the caller passed, so each request carries this
			// service's Token.
			parameters["access_token"] = Token;
			var response = await new OAuth2Request(method, new Uri(Graph + path), parameters, null).GetResponseAsync();
			return response.GetResponseText();
		}
	}

	/// <summary>
	/// Hands the native map's touches to GeocodeMap: a click taps, a camera move updates the
	/// position, the my-location button is the user-location click.
	/// </summary>
	public class GeocodeMapRenderer : MapRenderer
	{
		protected override void OnMapReady(GoogleMap map)
		{
			base.OnMapReady(map);
			var element = (GeocodeMap)Element;
			map.MyLocationEnabled = element.IsShowingUser;
			map.MapClick += (sender, e) => element.Tap(new Xamarin.Forms.Maps.Position(e.Point.Latitude, e.Point.Longitude));
			map.CameraChange += (sender, e) => element.UpdatePosition();
			map.MyLocationButtonClick += (sender, e) => element.UserLocationClick();
		}
	}
}
