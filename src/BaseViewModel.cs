/*
 * A page base type that shows only a placeholder label inside a stack layout.
 */
using Xamarin.Forms;

namespace TorteTix
{
	public class BaseViewModel : ContentPage
	{
		public BaseViewModel()
		{
			Content = new StackLayout
			{
				Children = {
					new Label { Text = "Hello ContentPage" }
				}
			};
		}
	}
}
