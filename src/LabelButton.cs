/*
 * Button styled to look like plain text: transparent background, default text colour, label-sized
 * font, start-aligned.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace TorteTix
{
	public class LabelButton : Button
	{
		public LabelButton ()
		{
			this.BackgroundColor = Color.Transparent;
			this.HorizontalOptions = LayoutOptions.Start;
			this.TextColor = Color.Default;
			this.FontSize = Device.GetNamedSize (NamedSize.Default, typeof(Label));
		}

		/// <summary>
		/// Padding is a plain stored value, separate from any Button layout.
		/// </summary>
		public Thickness Padding { get; set; }
	}
}
