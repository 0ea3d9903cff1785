using Xamarin.Forms;

namespace TorteTix
{
	/// <summary>
	/// The signed-in main screen: a menu of page names, the selected one shown as the Detail. It
	/// opens on the map.
	/// </summary>
	public class BaseMasterDetailPage : MasterDetailPage
	{
		const string ProfileItem = "YOUR PROFILE";
		const string MapItem = "MAP";
		const string ResultsItem = "RESULTS";
		const string SignOutItem = "SIGN OUT";

		readonly IGAService GAService = DependencyService.Get<IGAService>();

		public BaseMasterDetailPage()
		{
			ListView = new ListView { ItemsSource = new[] { ProfileItem, MapItem, ResultsItem, SignOutItem } };
			ListView.ItemSelected += (sender, e) => Show(e.SelectedItem as string);
			Master = new ContentPage { Title = "MENU", Content = ListView };
			ListView.SelectedItem = MapItem;
		}

		public ListView ListView { get; private set; }

		void Show(string item)
		{
			switch (item)
			{
				case ProfileItem:
					Detail = new ProfilePage(true);
					break;
				case MapItem:
					Detail = new MapPage();
					break;
				case ResultsItem:
					Detail = new DriverResultsPage();
					break;
				case SignOutItem:
					GAService.TrackEvent(GAEventCategory.SignOut, "SignOut", string.Format("{0}", App.Profile?.Id));
					App.LogOut();
					break;
			}
			IsPresented = false;
		}

		/// <summary>
		/// Opens what a push is about: the chat with its sender (unless that chat is open), the
		/// results for a new registration, or an alert with a generic message.
		/// </summary>
		public void HandlePush(PushParam param)
		{
			switch (param.Type)
			{
				case PushType.ChatMessage:
					if (App.CurrentDriverId != param.SenderId)
					{
						App.RootPage.Navigation.PushAsync(new ChatPage { BindingContext = new ChatViewModel(param.SenderId) });
					}
					break;
				case PushType.NewRegistration:
					Show(ResultsItem);
					break;
				case PushType.Generic:
					DisplayAlert("Bum a Lift", param.NotificationMessage, "OK");
					break;
			}
		}
	}
}
