/*
 * Vertical stack of an uppercased heading label above a two-unit-high bar in the same colour.
 */
using System;

using Xamarin.Forms;

namespace TorteTix
{
	public class HeadingLabelStackLayout : StackLayout
	{
		public HeadingLabelStackLayout (string text, Color color)
		{
			// Left padding follows OnPlatform's iOS, Android, WinPhone order: 5 on iOS, 20
			// elsewhere; a null text throws at ToUpper.
			var label = new HeadingLabel {
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof(Label)),
				TextColor = color,
				HorizontalOptions = LayoutOptions.Fill,
				XAlign = TextAlignment.Start,
				Text = text.ToUpper (),
				Padding = new Thickness(Device.OnPlatform(5, 20, 20), 0, 0, 0)
			};

			var line = new Label {
				HeightRequest = 2,
				BackgroundColor = color
			};

			Children.Add (label);
			Children.Add (line);
		}
	}
}
