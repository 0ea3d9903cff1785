/*
 * Builds a sign-in form whose email and password entries carry validator behaviors, and on tap
 * looks up a profile by those credentials. A verified profile is stored on App, reported to
 * Insights with a few traits, saved in Settings, and then the app's login action runs before push
 * registration. An unverified profile opens the unauthorised page, and a missing one gets a
 * platform-specific message. The inherited loading layout is shown while the lookup is pending.
 */
using System;
using System.Collections.Generic;
using Plugin.Connectivity.Abstractions;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;

namespace TorteTix
{
	public class LoginEmailPage : BaseContentPage
	{
		private FormEntry emailEntry;
		private FormEntry passwordEntry;
		private FormButton loginButton;
		private LabelButton forgotPassowrdLabelButton;

        private readonly IToastService ToastService = DependencyService.Get<IToastService>();
	    private readonly IProfileService ProfileService = new ProfileService();
        private IPushNotificationServices pushNotificationServices = DependencyService.Get<IPushNotificationServices>();

        public LoginEmailPage()
		{
			Title = "SIGN IN";

			InitUI ();
		}

		private void InitUI()
		{
			var loginFormStackLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(10), 
				Spacing = 10
			};

			emailEntry = new FormEntry {	
				Placeholder = "Email address", 
				Keyboard= Keyboard.Email,
			};
			// The click handler reads Text straight from the entries, not from these bound
			// property names.
			emailEntry.SetBinding(Entry.TextProperty, "Email");
            emailEntry.Behaviors.Add(new EmailValidatorBehavior(emailEntry));
			loginFormStackLayout.Children.Add (emailEntry);

			passwordEntry = new FormEntry {	
				Placeholder = "Password", 
				Keyboard= Keyboard.Default, 
				IsPassword = true
			};
			passwordEntry.SetBinding(Entry.TextProperty, "Password");
            // Passwords shorter than eight characters fail this behavior, and IsValid checks the
            // entries' flags before any lookup runs.
            passwordEntry.Behaviors.Add(new MinLengthValidatorBehavior(passwordEntry){ MinLength = 8 });
			loginFormStackLayout.Children.Add (passwordEntry);

			loginButton = new FormButton {	
				Text = "Sign In", 
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			loginFormStackLayout.Children.Add (loginButton);
			loginButton.Clicked += loginButton_Clicked;

			forgotPassowrdLabelButton = new LabelButton{
				Text = "Forgot Password?",
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			loginFormStackLayout.Children.Add (forgotPassowrdLabelButton);
			forgotPassowrdLabelButton.Clicked += forgotPasswordLabelButton_Clicked;

			this.stackLayout.Children.Add (loginFormStackLayout);
		}
			
		#region [Click Handlers]

        private async void loginButton_Clicked (object sender, EventArgs e)
		{
            // When the input is invalid, IsValid has already shown the message, and the loading
            // layout is never made visible.
            if (IsValid()) 
            {
				loadingLayout.IsVisible = true;

				var username = emailEntry.Text;
				var password = passwordEntry.Text;

                var profile = await ProfileService.GetByUsernamePassAsync(username, password);
                if (profile != null && profile.IsVerified)
                {
                    App.Profile = profile;
					// The identity sent to Insights is the email as typed, not the profile Id.
					string id = username;
					var traits = new Dictionary<string, string> ();
					
					traits.Add ("email", profile.Email);
					traits.Add ("name", profile.FullName);
					traits.Add ("phone", profile.Telephone);
					traits.Add ("gender", profile.Gender);
                    // Locality is the City of the first Home location, or "N/A" when there is
                    // none. Locations itself must be non-null.
                    traits.Add("Locality", profile.Locations.FirstOrDefault(n => n.Type == LocationType.Home) != null ? profile.Locations.FirstOrDefault(n => n.Type == LocationType.Home).City : "N/A");
					Insights.Identify (id, traits);

                    App.Profile = profile;

                    Settings.ProfileId = profile.Id;
                    Settings.Username = username;
                    Settings.Password = password;

                    // Push registration comes after the login action and only for a positive
                    // ProfileId. For example, a profile with Id 0 skips it.
                    App.SuccessfulLoginAction();

					if (Settings.ProfileId > 0)
					{
                        pushNotificationServices.RegisterPushNotificationServices();
					}

                } 
                else if (profile != null && !profile.IsVerified)
                { 
                    // Passing the profile makes the unauthorised page show its sign-out variant
                    // rather than the register one.
                    var unauthorizeAccessPage = new UnauthorisedAccessPage(profile);
                    NavigationPage.SetHasNavigationBar(unauthorizeAccessPage, false);
                    await App.RootPage.Navigation.PushAsync(unauthorizeAccessPage);
                }
                else // profile not found
                {
                    // Android shows a short toast and iOS an alert. Any other platform gets no
                    // message.
                    if (Device.OS == TargetPlatform.Android)
                    {
                        ToastService.MakeText("We could not find your account. Please try again.", ToastLength.Short);
                    }

                    if (Device.OS == TargetPlatform.iOS)
                    {
						await DisplayAlert ("Email login", "We could not find your account.", "Please try again");
                    }
                }

				loadingLayout.IsVisible = false;
			}
		}

		private void forgotPasswordLabelButton_Clicked (object sender, EventArgs e)
		{
			var forgotPasswordPage = new ForgotPasswordPage ();
			// The push is not awaited, so the handler returns before navigation finishes.
			App.RootPage.Navigation.PushAsync (forgotPasswordPage);
		}

		#endregion

		/// <summary>
		/// Returns false if either entry's IsValid flag is false, after showing a platform-specific
		/// message.
		/// </summary>
		private bool IsValid()
		{
			if (!emailEntry.IsValid || !passwordEntry.IsValid)
			{
				if (Device.OS == TargetPlatform.Android)
				{
                    ToastService.MakeText ("Please complete all fields", ToastLength.Short);
				}	

				if (Device.OS == TargetPlatform.iOS)
				{
					// The alert is not awaited, so false is returned while it is still on screen.
					DisplayAlert ("Login", "Please complete all fields", "Try Again");
				}

				return false;
			}

			return true;
		}
	}
}
