/*
 * Label subtype carrying a settable Padding, which HeadingLabelStackLayout sets per platform.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace TorteTix
{
	public class HeadingLabel : Label
	{
		public HeadingLabel ()
			: base()
		{
		}

		public Thickness Padding { get; set; }
	}
}
