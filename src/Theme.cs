/*
 * Colours shared by the controls, created once as static fields and picked by number, such as
 * themeColor2 for form buttons.
 */
using Xamarin.Forms;

namespace TorteTix
{
	/// <summary>
	/// The app's colours.
	/// </summary>
	public static class Theme
	{
		public static readonly Color themeColor1 = Color.FromHex("#2b8a8c");
		public static readonly Color themeColor2 = Color.FromHex("#f39c34");
		public static readonly Color themeColor3 = Color.White;
		public static readonly Color themeColor4 = Color.FromHex("#1f5f8b");
		public static readonly Color themeColor6 = Color.FromHex("#b8b8b8");
	}
}
