/*
 * Base content page whose OnAppearing only calls the ContentPage implementation.
 */
namespace TorteTix
{
	using Xamarin.Forms;

	public class BasePage : ContentPage
	{
		#region Protected Methods
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}
		#endregion
	}
}
