using Xamarin.Forms;
using System;

namespace TorteTix
{
	public class SplashPage : ContentPage
	{
		#region Attributes
		#region UI
		RelativeLayout relativeLayout;
		AbsoluteLayout absoluteLayout;
		Grid grid;
		#endregion
		#endregion

		#region Constructor
		public SplashPage()
		{
			InitUI();
		}
		#endregion

		#region Services
		IApplicationServices ApplicationServices = DependencyService.Get<IApplicationServices>();
		#endregion

		#region Custom Methods
		public void InitUI()
		{
			// Becomes Content first; later children are sized from it through parent constraints.
			relativeLayout = new RelativeLayout { BackgroundColor = Color.FromHex("#8dcfd0") };
			Content = relativeLayout;
			absoluteLayout = new AbsoluteLayout
			{ 
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// Pinned at 0,0 with the parent's width and height, so the proportional positions
			// below refer to the whole page.
			relativeLayout.Children.Add(
				absoluteLayout,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => { return parent.Width; }),
				Constraint.RelativeToParent((parent) => { return parent.Height; }));
			var background = new Image
			{ 
				Source = ImageSource.FromFile("background.png")
			};
			AbsoluteLayout.SetLayoutFlags(background, AbsoluteLayoutFlags.PositionProportional);
			// PositionProportional with x 0.5 and y 1 centres the image horizontally and sets it
			// on the bottom edge at its natural size.
			AbsoluteLayout.SetLayoutBounds(background, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			absoluteLayout.Children.Add(background);
			var clouds = new Image
			{ 
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageSource.FromFile("clouds.png")
			};
			AbsoluteLayout.SetLayoutFlags(clouds, AbsoluteLayoutFlags.PositionProportional);
			// y 0 places the clouds centred along the top edge.
			AbsoluteLayout.SetLayoutBounds(clouds, new Rectangle(0.5, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			absoluteLayout.Children.Add(clouds);
			// Added after the absolute layout, so the grid is drawn over the artwork.
			grid = new Grid
			{ VerticalOptions = LayoutOptions.FillAndExpand };
			// Seven rows with stars 1,2,2,1,1,1,1 (9 in total): on 900 units of height after
			// padding they come out as 100,200,200,100,100,100,100.
			grid.RowDefinitions.Add(
				new RowDefinition
				{ Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(
				new RowDefinition
				{ Height = new GridLength(2, GridUnitType.Star) });
			grid.RowDefinitions.Add(
				new RowDefinition
				{ Height = new GridLength(2, GridUnitType.Star) });
			grid.RowDefinitions.Add(
				new RowDefinition
				{ Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(
				new RowDefinition
				{ Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(
				new RowDefinition
				{ Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(
				new RowDefinition
				{ Height = new GridLength(1, GridUnitType.Star) });
			// Six columns with stars 1,2,2,2,2,1 (10 in total): on 400 units of width they are
			// 40,80,80,80,80,40.
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{ Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{ Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{ Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{ Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{ Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(
				new ColumnDefinition
				{ Width = new GridLength(1, GridUnitType.Star) });
			relativeLayout.Children.Add(
				grid,
				Constraint.RelativeToParent(parent =>
					{
						return 0;
					}),
				Constraint.RelativeToParent(parent =>
					{
						return 0;
					}),
				Constraint.RelativeToParent(parent =>
					{
						return parent.Width;
					}),
				Constraint.RelativeToParent(parent =>
					{
						return parent.Height;
					})
			);
			// iOS gets 20 units of top padding; the last action sets zero top padding.
			Device.OnPlatform(() =>
				{
					grid.Padding = new Thickness(10, 20, 10, 0);
				},
				null,
				null,
				() =>
				{
					grid.Padding = new Thickness(10, 0, 10, 0);
				});
			var logo = new Image
			{ 
				Source = ImageSource.FromFile("logo.png")
			};
			// Arguments are left, right, top and bottom, with right and bottom exclusive, so the
			// logo spans columns 1 to 4 and rows 1 and 2.
			grid.Children.Add(logo, 1, 5, 1, 3);
			var loginButton = new FacebookButton
			{ 
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// Spans all six columns in row 3.
			grid.Children.Add(loginButton, 0, 6, 3, 4);
			loginButton.Clicked += loginButton_Clicked;
			var loginLabel = new LabelButton
			{ 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "or login using your email"
			};
			// Spans all six columns in row 4, directly under the Facebook button.
			grid.Children.Add(loginLabel, 0, 6, 4, 5);
			loginLabel.Clicked += loginLabel_Clicked;
			// The two partner images sit side by side in columns 2 and 3 of row 5.
			grid.Children.Add(
				new Image
				{ 
					Source = ImageSource.FromFile("fenvaTo.png"),
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 50
				}, 2, 3, 5, 6);
			grid.Children.Add(
				new Image
				{ 
					Source = ImageSource.FromFile("bellaTix.png"),
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 50
				}, 3, 4, 5, 6);
			// Bottom row across all columns; the year is read from the device clock when the page
			// is built.
			grid.Children.Add(
				new Label
				{ 
					Text = string.Format("Copyright {0} - Bluebird Labs", DateTime.Now.Year),
					FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
					TextColor = Theme.themeColor3,
					XAlign = TextAlignment.Center,
					YAlign = TextAlignment.End
				}, 0, 6, 6, 7);
		}
		/// <summary>
		/// Does nothing unless the sender is a Button; the page opens modally, and
		/// App.SuccessfulLoginAction pops a modal page before moving on.
		/// </summary>
		void loginButton_Clicked(object sender, EventArgs e)
		{
			var button = sender as Button;
			if (button != null)
			{
				var nextPage = new LoginPage();
				NavigationPage.SetHasNavigationBar(nextPage, false);
				App.RootPage.Navigation.PushModalAsync(nextPage);
			}
		}
		/// <summary>
		/// Pushed non-modally, so back navigation returns to this page.
		/// </summary>
		void loginLabel_Clicked(object sender, EventArgs e)
		{
			var nextPage = new LoginEmailPage();
			App.RootPage.Navigation.PushAsync(nextPage);
		}
		#endregion
	}
}
