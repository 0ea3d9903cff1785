/*
 * Small Xamarin.Forms controls with fixed looks: themed and Facebook buttons, border settings for
 * a round image, FontAwesome icon labels, a status banner and the chat list. ChatListView builds a
 * MessageViewCell for each item. Each cell binds Name and Message from its item, and when that
 * item is a ChatMessageViewModel marked IsMine, it moves to the right and takes a theme
 * background.
 */
using Xamarin.Forms;

namespace TorteTix
{
	public class FormButton : Button
	{
		public FormButton()
		{
			BackgroundColor = Theme.themeColor2;
			TextColor = Theme.themeColor3;
		}
	}

	public class FacebookButton : Button
	{
		public FacebookButton()
		{
			Text = "Login with Facebook";
			BackgroundColor = Color.FromHex("#3b5998");
			TextColor = Color.White;
		}
	}

	public class CircleImage : Image
	{
		public Color BorderColor { get; set; }
		public int BorderThickness { get; set; }
	}

	public static class FontAwesome
	{
		public static class Icons
		{
			public const string Home = "\uf015";
			public const string Child = "\uf1ae";
			public const string LocationArrow = "\uf124";
		}
	}

	public class FontAwesomeIconLabel : Label
	{
		/// <summary>
		/// The icon is a FontAwesome.Icons code drawn in the FontAwesome font family; with no icon,
		/// the label starts empty.
		/// </summary>
		public FontAwesomeIconLabel(string icon = null)
		{
			FontFamily = "FontAwesome";
			Text = icon;
		}
	}

	/// <summary>
	/// Banner with a title and a message, coloured by its status.
	/// </summary>
	public class ErrorMessageFrame : Frame
	{
		public enum MessageStatus
		{
			Error,
			Success
		}

		public ErrorMessageFrame(string title, string message, MessageStatus status)
		{
			// Any status other than Error, which here can only be Success, takes the theme's first
			// colour.
			BackgroundColor = status == MessageStatus.Error ? Color.FromHex("#c0392b") : Theme.themeColor1;
			Content = new StackLayout
			{
				Children = {
					new Label { Text = title, TextColor = Theme.themeColor3, FontAttributes = FontAttributes.Bold },
					new Label { Text = message, TextColor = Theme.themeColor3 }
				}
			};
		}
	}

	/// <summary>
	/// List of chat messages, one MessageViewCell each.
	/// </summary>
	public class ChatListView : ListView
	{
		public ChatListView()
		{
			HasUnevenRows = true;
			// Uneven rows let each cell take the height its message needs.
			ItemTemplate = new DataTemplate(typeof(MessageViewCell));
		}
	}

	/// <summary>
	/// A chat message's sender and text; the user's own messages stand on the right.
	/// </summary>
	public class MessageViewCell : ViewCell
	{
		readonly StackLayout content;

		public MessageViewCell()
		{
			var name = new Label { TextColor = Theme.themeColor4, FontAttributes = FontAttributes.Bold };
			// The format puts a colon and a space after the name, so a Name of "A" shows as "A: ".
			name.SetBinding(Label.TextProperty, new Binding("Name", stringFormat: "{0}: "));
			var message = new Label();
			message.SetBinding(Label.TextProperty, new Binding("Message"));
			View = content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 5), Children = { name, message } };
		}

		/// <summary>
		/// The side and background are set again each time the bound item changes. A null context,
		/// or one that is not a ChatMessageViewModel, counts as not the user's.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			var mine = (BindingContext as ChatMessageViewModel)?.IsMine == true;
			content.HorizontalOptions = mine ? LayoutOptions.End : LayoutOptions.Start;
			content.BackgroundColor = mine ? Theme.themeColor6 : Color.Transparent;
		}
	}
}
