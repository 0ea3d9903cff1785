/*
 * Entry subtype with no added members beyond the base Entry.
 */
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace TorteTix
{
	public class LabelEntry : Entry
	{
		public LabelEntry ()
			: base ()
		{
		}
	}
}
