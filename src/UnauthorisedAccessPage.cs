/*
 * Shown when sign-in cannot go on. With a profile, it explains that access is by invitation and
 * offers sign-out; without one, it sends the user to register on the website. Construction logs a
 * tracking event when there is a profile and sets Settings.ProfileId to -1. Every time the page
 * appears, it clears App.Token and the stored Facebook account.
 */
using System;
using Xamarin.Forms;

namespace TorteTix
{
	public class UnauthorisedAccessPage : BaseContentPage
	{
		private readonly IGAService GAService = DependencyService.Get<IGAService>();
		private readonly IAccountStoreServices AccountStoreService = DependencyService.Get<IAccountStoreServices>();
		private readonly IBrowserService BrowserService = DependencyService.Get<IBrowserService>();

		public UnauthorisedAccessPage (Profile profile)
		{
			// This must run before InitUI, which picks the layout from _profile.
			_profile = profile;

			if (profile != null)
			{
				// The field labelled "Name" in this event actually carries the profile Id.
				GAService.TrackEvent(GAEventCategory.Unauthorized, "PageLoad", string.Format("Name: {0} - School Name: {1}", profile.Id, profile.SchoolName));
			}

			Title = "UNAUTHORISED";

			InitUI ();

			// A non-positive ProfileId is what the login page treats as having no profile for push
			// registration.
			Settings.ProfileId = -1;

			// This runs on every appearance, not only the first, so coming back to the page clears
			// the token again.
			Appearing += (sender, e) => 
			{
				App.Token = string.Empty;
                AccountStoreService.Clear("Facebook");
			};
		}

		#region [Bind Props]
		private Profile _profile  { get; set; }
		#endregion

		private void InitUI()
		{
			this.stackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
			this.stackLayout.HorizontalOptions = LayoutOptions.CenterAndExpand;
			this.stackLayout.Padding = new Thickness (10);
			this.stackLayout.Spacing = 20;

			if (_profile != null) 
			{
                var desc = new Label
				{
                    Text = "Sorry, currently Bum a Lift is available by invitation only. Kindly contact your school administration for more information.",
					XAlign = TextAlignment.Center
				};

				this.stackLayout.Children.Add(desc);

				var signOutButton = new FormButton {	
                    Text = "Sign Out",
					WidthRequest =  Device.OS == TargetPlatform.iOS ? 100 : 200
				};

				this.stackLayout.Children.Add (signOutButton);
				signOutButton.Clicked += SignOutButton_Clicked;
			} 
			else
			{
                var desc = new Label
                {
                    Text = "You have not registered yet. Please register from our website by clicking the button below. See you later!",
                    XAlign = TextAlignment.Center
                };

                this.stackLayout.Children.Add(desc);

				var registerButton = new FormButton {	
					Text = "Register",
					WidthRequest =  Device.OS == TargetPlatform.iOS ? 100 : 200
				};

				this.stackLayout.Children.Add (registerButton);
                registerButton.Clicked += RegisterButton_Clicked;
			}
		}

		#region [Action Handlers]

		void SignOutButton_Clicked (object sender, EventArgs e)
		{
			App.LogOut ();
		}

		void RegisterButton_Clicked (object sender, EventArgs e)
		{
			// Opens the membership URL from the global settings through the platform browser
			// service.
			BrowserService.OpenUrl (Settings.GlobalConfigs.MembershipUrl);
		}

		#endregion

	}
}
