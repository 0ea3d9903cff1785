/*
 * Content page with no content, pushed modally by the splash page's Facebook button.
 */
using Xamarin.Auth;
using Xamarin.Forms;

namespace TorteTix
{
	public class LoginPage : ContentPage
	{
		#region Constuctor
		public LoginPage()
		{
		}
		#endregion
	}
}
