/*
 * Navigation page with the menu icon and theme bar colours; App uses the parameterless form as the
 * base of its whole navigation stack.
 */
namespace TorteTix
{
	using Xamarin.Forms;

	public class RootPage : NavigationPage
	{
		public RootPage(Page root) : base(root) 
		{
			this.Icon = "burger-menu.png";
			this.BarTextColor = Theme.themeColor3;
			this.BarBackgroundColor = Theme.themeColor1;
		}

		/// <summary>
		/// Starts with no root page; App pushes pages onto it later.
		/// </summary>
		public RootPage()
		{
			this.Icon = "burger-menu.png";
			this.BarTextColor = Theme.themeColor3;
			this.BarBackgroundColor = Theme.themeColor1;
		}
	}
}
