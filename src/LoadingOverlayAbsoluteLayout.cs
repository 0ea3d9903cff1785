/*
 * Translucent overlay showing a running activity indicator and an optional message, centred on a
 * themed background. The indicator and message sit in a stack inside a Frame whose autosized
 * bounds are positioned proportionally at the centre.
 */
using System;

using Xamarin.Forms;

namespace TorteTix
{
	public class LoadingOverlayAbsoluteLayout : AbsoluteLayout
	{
		public LoadingOverlayAbsoluteLayout (string text = "")
		{
			// Text is assigned before the message label is built, and the label copies it once, so
			// later changes to Text do not update the visible message.
			this.Text = text;
			// Opacity applies to the whole overlay, so the indicator and message are also drawn at
			// 75 percent.
			this.Opacity = 0.75;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.BackgroundColor = Theme.themeColor3;

			var content = new StackLayout ();

			var frame = new Frame {
				HasShadow = false,
				Padding = new Thickness(25),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Content = content,
				BackgroundColor = Device.OS == TargetPlatform.iOS ? Color.Black : Color.Transparent
			};

			AbsoluteLayout.SetLayoutFlags (frame, AbsoluteLayoutFlags.PositionProportional);
			// With PositionProportional, x and y of 0.5 centre the frame while its width and
			// height size to content.
			AbsoluteLayout.SetLayoutBounds (frame, new Rectangle (0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			Children.Add (frame);

			var indicator = new ActivityIndicator {
				Color = Theme.themeColor1,
				IsRunning = true
			};

			content.Children.Add (indicator);

			// IsNullOrEmpty covers both the default empty string and null, so in either case only
			// the indicator shows.
			if (!String.IsNullOrEmpty (text)) {
				var label = new Label {
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					XAlign = TextAlignment.Center,
					TextColor = Theme.themeColor6,
					Text = Text
				};

				content.Children.Add (label);
			}
		}

		public string Text { get; set; }
	}
}
