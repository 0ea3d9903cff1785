/*
 * Collects an email address, checks it with the entry's validator behavior, and asks the profile
 * service to send password reset instructions. The click handler validates first, shows the
 * inherited loading layout while the service call is awaited, hides it, and then confirms with an
 * alert. Invalid input is reported by a toast on Android or by an alert on iOS, and no request is
 * made.
 */
using System;

using Xamarin.Forms;

namespace TorteTix
{
	public class ForgotPasswordPage : BaseContentPage
	{
		readonly IToastService ToastService = DependencyService.Get<IToastService>();
		readonly IProfileService ProfileService = new ProfileService();

		FormEntry emailEntry;
		FormButton resetPasswordButton;

		public ForgotPasswordPage ()
		{
			Title = "RESET PASSWORD";
			InitUI ();
		}
			
		void InitUI()
		{
			var contentInnerLayout = new StackLayout { VerticalOptions = LayoutOptions.Center, Padding = new Thickness (10), Spacing = 10 };

			emailEntry = new FormEntry{ Placeholder = "Email address", Keyboard = Keyboard.Email };
			// The binding takes its value from an Email property on the page's BindingContext, but
			// the click handler reads Text directly.
			emailEntry.SetBinding (Xamarin.Forms.Entry.TextProperty, "Email");
			var emailValidator = new EmailValidatorBehavior (emailEntry);
			emailEntry.Behaviors.Add (emailValidator);
			contentInnerLayout.Children.Add (emailEntry);

			resetPasswordButton = new FormButton {Text = "Reset Password", HorizontalOptions = LayoutOptions.FillAndExpand};

			contentInnerLayout.Children.Add (resetPasswordButton);

			resetPasswordButton.Clicked += resetPasswordButton_Clicked;

			stackLayout.Children.Add (contentInnerLayout);
		}
		async void resetPasswordButton_Clicked(object sender, EventArgs e)
		{
			if (IsValid ()) {
				loadingLayout.IsVisible = true;
				String email = emailEntry.Text; 
				// If this call throws, the loading layout stays visible and no confirmation is
				// shown.
				await ProfileService.ForgotPasswordAsync (email);
				loadingLayout.IsVisible = false;
				await DisplayAlert ("Reset Password", "An email has been sent to this address with the reset password instructions. Please check your inbox.", "OK");
			}
		}
		bool IsValid ()
		{
			if (!emailEntry.IsValid) {
				if (Device.OS == TargetPlatform.Android) {
					ToastService.MakeText ("Please input your email address", ToastLength.Short);
				}
					
				if (Device.OS == TargetPlatform.iOS) {
					// The alert is not awaited, so IsValid returns false at once.
					DisplayAlert ("Login", "Please input your email address", "Try Again");
				}
			
				return false; 
			}

			return true;
		}
	}
}
