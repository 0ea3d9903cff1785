/*
 * Shows another user's profile, loaded by id, and lets the viewer open a chat with that user. The
 * constructor loads the profile synchronously and only then sets the title and calls InitUI, which
 * reads the loaded object throughout. The layout has a picture header, then personal details, then
 * child details, and finally a Chat button. The button pushes a chat page for the same profile id
 * onto the app's root navigation.
 */
using Xamarin.Auth;
using Xamarin.Forms;
using System;
using Acr.UserDialogs;
using System.Threading.Tasks;

namespace TorteTix
{
	public class ResultsViewProfilePage : BaseContentPage
	{
		Profile resultProfile;
		readonly IProfileService ProfileService;
		public ResultsViewProfilePage (int resultProfileId)
		{
			this.ProfileService = new ProfileService ();

			// Task.Run runs the await on a thread-pool thread and .Result blocks the constructor
			// until it finishes; a failure surfaces here as an AggregateException.
			resultProfile = Task.Run (async() => {
				return await ProfileService.GetAsync (resultProfileId);
			}).Result;
			Title = resultProfile.FullName;
			InitUI ();
		}
		void InitUI()
		{
			for (int i = 0; i < stackLayout.Children.Count; i++) {
				stackLayout.Children.RemoveAt (i);
			}
			stackLayout.VerticalOptions = LayoutOptions.Start;
			stackLayout.Spacing = 0.0;

			var contentLayout = new StackLayout { BackgroundColor = Theme.themeColor6, VerticalOptions = LayoutOptions.Center, Padding = new Thickness (20)};
			stackLayout.Children.Add (contentLayout);

			contentLayout.Children.Add(new CircleImage () {
				BorderColor = Color.White,
				BorderThickness = 10,
				HeightRequest = 200,
				WidthRequest = 200,
				Aspect = Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Source = resultProfile.PictureUrl
			});

			var contentInnerLayout = new StackLayout { VerticalOptions = LayoutOptions.Center, Padding = new Thickness (10), Spacing = 10 };
			stackLayout.Children.Add (contentInnerLayout);

			//Personal
			contentInnerLayout.Children.Add (new HeadingLabelStackLayout ("personal", Theme.themeColor4));
			Label nameLbl = new Label { Text = resultProfile.FullName };
			contentInnerLayout.Children.Add (nameLbl);
			Label emailLbl = new Label { Text = resultProfile.Email };
			contentInnerLayout.Children.Add (emailLbl);
			Label phoneNoLbl = new Label { Text = resultProfile.Telephone };
			contentInnerLayout.Children.Add (phoneNoLbl);
			// Gender is held as a numeric string: for example "1" is parsed to 1, cast to the
			// Gender enum and shown by its member name, and a non-numeric value makes int.Parse
			// throw.
			Label genderLbl = new Label { Text = ((Gender)int.Parse(resultProfile.Gender)).ToString() };
			contentInnerLayout.Children.Add (genderLbl);

			//Child
			contentInnerLayout.Children.Add (new HeadingLabelStackLayout ("children", Theme.themeColor4));
			Label schoolNameLbl = new Label { Text = resultProfile.SchoolName };
			contentInnerLayout.Children.Add (schoolNameLbl);
			Label noOfChildrenLbl = new Label { Text = string.Format("Number of Children: {0}", resultProfile.Children.Count.ToString()) };
			contentInnerLayout.Children.Add (noOfChildrenLbl);
			for (int i = 0; i < resultProfile.Children.Count; i++) {
				// Children are numbered from 1 for display, so index 0 shows as Child #1.
				Label childNameLbl = new Label { Text = string.Format("Child #{0}'s age: {1}", i+1 , resultProfile.Children[i].Age) };
				contentInnerLayout.Children.Add (childNameLbl);
			}

			var buttonLayout = new StackLayout {Orientation = StackOrientation.Vertical, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness (10, 20, 20, 10)};

			var chatButton = new FormButton {Text = "Chat", HorizontalOptions = LayoutOptions.FillAndExpand};
			chatButton.Clicked += ChatButton_Clicked;

			buttonLayout.Children.Add (chatButton);
			stackLayout.Children.Add (buttonLayout);
		}
		void ChatButton_Clicked(object sender, EventArgs e)
		{
			var chatPage = new ChatPage () {
				BindingContext = new ChatViewModel(resultProfile.Id)
			};

			// PushAsync is not awaited, so the handler returns before navigation completes.
			App.RootPage.Navigation.PushAsync(chatPage);
		}
	}
}
