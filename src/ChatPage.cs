/*
 * Builds a chat screen from a message list bound to Messages, and an entry and Send button bound
 * to the current message, the send command and IsValid. The page expects a ChatViewModel as its
 * binding context. OnAppearing records the driver id globally, runs the group-identifier command
 * and subscribes to changes so the list scrolls to the newest message. OnDisappearing removes
 * those handlers, runs the disconnect command and resets the global driver id to -1. Typing
 * recomputes IsValid, which enables or disables Send.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace TorteTix
{
	public class ChatPage : BaseContentPage
	{
		ChatViewModel chatViewModel;
		Entry messageEntry;
		Button sendMessageButton;
		ChatListView messageList;
		ActivityIndicator activityIndicator;

		public ChatPage()
		{
			Title = "CHAT";

			messageEntry = new Entry
			{
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Keyboard = Keyboard.Chat
			};
			// Entry.Text binds two-way by default, so typed text flows into the view model's
			// current message and clears when the view model resets it.
			messageEntry.SetBinding(Entry.TextProperty, "ChatMessage.Message");
            // Every keystroke recomputes IsValid, which feeds the Send button's IsEnabled binding
            // below.
            messageEntry.TextChanged += MessageEntry_TextChanged;

			sendMessageButton = new FormButton
			{
				Text = "Send",
				HorizontalOptions = LayoutOptions.End,
			};
			sendMessageButton.SetBinding(Button.CommandProperty, "SendMessageCommand");
			sendMessageButton.SetBinding(Button.IsEnabledProperty, "IsValid");

			messageList = new ChatListView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			messageList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("Messages"));

            var input = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 0, 5, 10),
                Children = {
					messageEntry,
					sendMessageButton
				}
			};

			// Spacer that exists in the layout only on iOS; elsewhere its height changes have no
			// visible effect.
			var placeholder = new BoxView() { HeightRequest = 0 };

			messageEntry.Focused += (object sender, FocusEventArgs e) =>
			{
				// While the entry has focus, 250 units are reserved below the input row, and the
				// list jumps to the latest message so it stays in view.
				placeholder.HeightRequest = 250;
                scrollToLastMessage();
            };

			messageEntry.Unfocused += (object sender, FocusEventArgs e) =>
			{
				placeholder.HeightRequest = 0;
			};

			var content = new StackLayout
			{
				Children = {
					messageList,
					input
				},
				Orientation = StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			if (Device.OS == TargetPlatform.iOS)
			{
				content.Children.Add(placeholder);
			}

			// The content stack fills the inherited relative layout from its origin at full width
			// and height.
			relativeLayout.Children.Add(
				content,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));

			activityIndicator = new ActivityIndicator();
			activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
			activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));

			// A 5×5 indicator placed from the parent's center: for a 320×480 parent it sits at
			// (155, 235), with its bottom-right corner on the center.
			relativeLayout.Children.Add(
				activityIndicator,
				Constraint.RelativeToParent((parent) => { return parent.Width / 2 - 5; }),
				Constraint.RelativeToParent((parent) => { return parent.Height / 2 - 5; }),
				Constraint.Constant(5),
				Constraint.Constant(5)
			);

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The binding context must be a ChatViewModel; otherwise the as cast yields null and
			// the next line throws.
			chatViewModel = (BindingContext as ChatViewModel);

			App.CurrentDriverId = chatViewModel.DriverId;

			// Runs before the handlers are attached, so changes it makes synchronously do not
			// trigger a scroll.
			chatViewModel.SetChatGroupIdentifierCommand.Execute(null);

			// Handlers are attached on every appearance and removed on disappearing, so there is
			// one of each while the page is shown.
			chatViewModel.SetChatGroupIdentifierCommand.CanExecuteChanged += ChatViewModel_Changed;

			chatViewModel.Messages.CollectionChanged += ChatViewModel_Changed;
		}

		/// <summary>
		/// Shared by both subscriptions; the sender and arguments are ignored and the list always
		/// scrolls to its last item.
		/// </summary>
		void ChatViewModel_Changed(object sender, EventArgs e)
		{
			scrollToLastMessage();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			chatViewModel.SetChatGroupIdentifierCommand.CanExecuteChanged -= ChatViewModel_Changed;
			chatViewModel.Messages.CollectionChanged -= ChatViewModel_Changed;
			// Disconnect runs after the handlers are removed, so messages cleared or changed by it
			// no longer scroll the list.
			chatViewModel.DisconnectCommand.Execute(null);
			App.CurrentDriverId = -1;
		}

		void MessageEntry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Null or empty text gives false, which disables Send; a single space still counts as
			// valid.
			chatViewModel.IsValid = !String.IsNullOrEmpty(messageEntry.Text);
		}

        private void scrollToLastMessage()
        {
			// Guard needed because Last() throws InvalidOperationException on an empty collection.
			if (chatViewModel.Messages.Count < 1)
			{
				return;
			}
			var newMessage = chatViewModel.Messages.Last();
            // The animated scroll is posted to the UI thread, since collection changes may arrive
            // from another thread.
            Device.BeginInvokeOnMainThread(() => messageList.ScrollTo(newMessage, ScrollToPosition.End, true));
        }

        /// <summary>
        /// Builds a horizontal cell showing "Name: " then the message text, with both bindings
        /// resolved against the cell's binding context.
        /// </summary>
        private Cell CreateMessageCell()
		{
			var name = new Label();
			name.SetBinding(Label.TextProperty, new Binding("ChatMessage.Name", stringFormat: "{0}: "));
			// Name colour is blue on iOS and yellow on Android and Windows Phone.
			name.TextColor = Device.OnPlatform(Color.Blue, Color.Yellow, Color.Yellow);
			name.Font = Font.SystemFontOfSize(14);

			var message = new Label();
			message.SetBinding(Label.TextProperty, new Binding("ChatMessage.Message"));
			message.Font = Font.SystemFontOfSize(14);

			StackLayout content;

			content = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = {
					name,
					message
				}
			};

			var cell = new MessageViewCell
			{
				View = content
			};

			return cell;
		}
	}
}
