using System;
using Xamarin.Forms;

namespace TorteTix
{
	public class ErrorPage : ContentPage
	{
		RelativeLayout relativeLayout;
		AbsoluteLayout absoluteLayout;
		Grid grid;
		IApplicationServices ApplicationServices = DependencyService.Get<IApplicationServices>();
        /// <summary>
        /// Set once by the constructor and read only while InitUI builds the grid.
        /// </summary>
        bool isUpdate { get; set; }

        public ErrorPage(bool isUpdate = false)
		{
			// Must be assigned before InitUI, which reads it to decide which label and button are
			// shown.
			this.isUpdate = isUpdate;
            InitUI();
        }

		public void InitUI()
		{
			relativeLayout = new RelativeLayout
			{
				BackgroundColor = Theme.themeColor1
			};

			Content = relativeLayout;
			absoluteLayout = new AbsoluteLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			// The absolute layout covers the whole page, so the images can be anchored to its
			// edges.
			relativeLayout.Children.Add(absoluteLayout,
					Constraint.Constant(0),
					Constraint.Constant(0),
					Constraint.RelativeToParent((parent) =>
					{
						return parent.Width;
					}),
					Constraint.RelativeToParent((parent) =>
					{
						return parent.Height;
					}));

			var backgroundImage = new Image
			{
				Source = ImageSource.FromFile("background.png")
			};

			AbsoluteLayout.SetLayoutFlags(backgroundImage, AbsoluteLayoutFlags.PositionProportional);
			// Proportional position (0.5, 1) centers the background horizontally and pins it to
			// the bottom at its natural size.
			AbsoluteLayout.SetLayoutBounds(backgroundImage, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			absoluteLayout.Children.Add(backgroundImage);

			var cloudsImage = new Image
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Source = ImageSource.FromFile("clouds.png")
			};

			AbsoluteLayout.SetLayoutFlags(cloudsImage, AbsoluteLayoutFlags.PositionProportional);
			// Position (0.5, 0) centers the clouds horizontally along the top edge.
			AbsoluteLayout.SetLayoutBounds(cloudsImage, new Rectangle(0.5, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
			absoluteLayout.Children.Add(cloudsImage);

			grid = new Grid()
			{
                VerticalOptions = LayoutOptions.FillAndExpand,
			};
			// Row stars are 1,2,2,1,1,1,1, nine in total; at a grid height of 900 they come to
			// 100, 200, 200, 100, 100, 100 and 100.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// Column stars are 1,2,2,2,2,1, ten in total; at a width of 320 less 20 padding, one
			// star is 30, giving 30,60,60,60,60,30.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			// The grid is added after the absolute layout, so it draws over the background images
			// and covers the full page.
			relativeLayout.Children.Add(grid,
					Constraint.RelativeToParent((parent) =>
					{
						return 0;
					}),
					Constraint.RelativeToParent((parent) =>
					{
						return 0;
					}),
					Constraint.RelativeToParent((parent) =>
					{
						return parent.Width;
					}),
					Constraint.RelativeToParent((parent) =>
					{
						return parent.Height;
					}));

			// iOS adds 20 of top padding; all other platforms use no top padding, and every
			// platform keeps 10 on each side.
			Device.OnPlatform(iOS: () => { grid.Padding = new Thickness(10, 20, 10, 0); }, Default: () => { grid.Padding = new Thickness(10, 0, 10, 0); });

			grid.Children.Add(new Image() { Source = ImageSource.FromFile("logo.png") },
				startColumn: 1,
				endColumn: 5,
				startRow: 1,
				endRow: 3);
            
            // In update mode the error text is never added, while the update label and button are
            // always added and shown only when isUpdate is true.
            if (!isUpdate)
            {
                grid.Children.Add(new Label { Text = "We're sorry but we have encountered a problem. Please make sure you have a stable internet connection and try again.", HorizontalOptions = LayoutOptions.CenterAndExpand, XAlign = TextAlignment.Center },
                    startColumn: 1,
                    endColumn: 5,
                    startRow: 3,
                    endRow: 5);
            }

            // The update text sits in row 3 only, leaving row 4 for the download button.
            grid.Children.Add(new Label { Text = "We have been working on some cool features for you. Please download our latest updates.", HorizontalOptions = LayoutOptions.CenterAndExpand, XAlign = TextAlignment.Center, IsVisible = isUpdate },
                    startColumn: 1,
                    endColumn: 5,
                    startRow: 3,
                    endRow: 4);
            

            var downloadButton = new FormButton
            {
                Text = "Download Now",
                WidthRequest = 200,
                IsVisible = isUpdate
            };

            downloadButton.Clicked += DownloadButton_Clicked;

            grid.Children.Add(downloadButton,
                startColumn: 1,
			    endColumn: 5,
			    startRow: 4,
			    endRow: 5);


			// The two brand images occupy adjacent middle columns of row 5 at a requested width of
			// 50.
			grid.Children.Add(new Image { Source = ImageSource.FromFile("fenvaTo.png"), VerticalOptions = LayoutOptions.Center, WidthRequest = 50 },
				startColumn: 2,
				endColumn: 3,
				startRow: 5,
                endRow: 6);

			grid.Children.Add(new Image { Source = ImageSource.FromFile("bellaTix.png"), VerticalOptions = LayoutOptions.Center, WidthRequest = 50 },
				startColumn: 3,
				endColumn: 4,
				startRow: 5,
                endRow: 6);

			// The year is read from the device clock when the page is built.
			grid.Children.Add(new Label { Text = String.Format("Copyright {0} - BellaTix", DateTime.Now.Year), FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)), TextColor = Theme.themeColor3, XAlign = TextAlignment.Center, YAlign = TextAlignment.End },
				startColumn: 0,
				endColumn: 6,
				startRow: 6,
                endRow: 7);

		}

        private void DownloadButton_Clicked(object sender, EventArgs e)
        {
            // The store address is chosen by platform, and Windows Phone receives an empty string.
            string storeUrl = Device.OnPlatform(iOS: Settings.GlobalConfigs.AppstoreUrl, Android: Settings.GlobalConfigs.PlaystoreUrl, WinPhone: String.Empty);

            // The length check skips opening anything when the chosen address has no characters; a
            // non-empty but malformed address makes the Uri constructor throw UriFormatException.
            if (storeUrl.Length > 0)
            {
                Device.OpenUri(new Uri(storeUrl));
            }
        }
    }
}
