/*
 * Lays a hidden loading overlay over a content stack: both sit in one RelativeLayout that fills
 * the page, and derived pages reach them through the protected fields.
 */
using Xamarin.Forms;

namespace TorteTix
{
	/// <summary>
	/// Page with a content stack and a hidden loading overlay laid over it.
	/// </summary>
	public class BaseContentPage : ContentPage
	{
		protected StackLayout stackLayout;
		protected RelativeLayout relativeLayout;
		protected LoadingOverlayAbsoluteLayout loadingLayout;

		public BaseContentPage()
		{
			stackLayout = new StackLayout();
			loadingLayout = new LoadingOverlayAbsoluteLayout { IsVisible = false };
			relativeLayout = new RelativeLayout();
			relativeLayout.Children.Add(stackLayout, Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));
			// Added second, so it is drawn above the stack; the same constraints make it cover
			// exactly the stack's area.
			relativeLayout.Children.Add(loadingLayout, Constraint.Constant(0), Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));
			Content = relativeLayout;
		}
	}
}
