/*
 * Shows a map on which the user picks a home spot, then geocodes that spot and saves it as the
 * profile's Home location. The constructor centres the map on the existing Home location, the
 * current device fix, or fixed fallback coordinates. A tap recentres the map and disables the "Set
 * Home" button. The map's "UpdatePosition" message then runs a reverse geocode that fills the
 * bound address text and re-enables the button. Pressing the button geocodes again, saves the
 * location through the profile and notification services, updates the in-memory profile and opens
 * the results page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorteTix
{
    /// <summary>
    /// Carries the map coordinate that the GeocodeMap OnTap event hands to map_OnTap.
    /// </summary>
    public class TapEventArgs : EventArgs
    {
        public TapEventArgs() { }

        public Xamarin.Forms.Maps.Position Position { get; set; }
    }

    public class MapPage : BaseContentPage
    {
        #region Fields

        /// <summary>
        /// Field initializers run before the constructor body, so these services are already set
        /// when the constructor calls RefreshLocationManager.
        /// </summary>
        private readonly ILocationService LocationService = DependencyService.Get<ILocationService>();
        private readonly IProfileService ProfileService = new ProfileService();
        private readonly IBrowserService BrowserService = DependencyService.Get<IBrowserService>();
        private readonly IGAService GAService = DependencyService.Get<IGAService>();
        private readonly INotificationServices NotificationServices = DependencyService.Get<INotificationServices>();


        private readonly IToastService ToastService = DependencyService.Get<IToastService>();
        /// <summary>
        /// Serves as the page BindingContext: Address feeds the entry text through the binding made
        /// in InitUI, and City is read when saving and for analytics.
        /// </summary>
        private readonly UserPosition userPosition;
        private readonly GeocodeMap _map;

        private readonly Xamarin.Forms.Maps.Geocoder _geocoder;
        private FormButton _positionButton;

        private LabelEntry _positionEntry;
        private RelativeLayout _relativeLayout;
        private AbsoluteLayout _absoluteLayout;
        #endregion

        #region Constructors

        /// <summary>
        /// The order matters here: _map must exist before InitUI adds it to the layout.
        /// _positionButton is only created inside InitUI, so the tap and message handlers rely on
        /// InitUI having run.
        /// </summary>
        public MapPage()
        {
            LocationService.RefreshLocationManager();

            Appearing += async (sender, e) =>
            {
              
                // On Android the disabled-services prompt is skipped; elsewhere, choosing "Enable"
                // opens the system location settings.
                if (!LocationService.IsEnabled() && Device.OS != TargetPlatform.Android)
                {
                    var result = await DisplayAlert("Location Services Disabled",
                        "Please enable location services", "Enable", "Cancel");
                    if (result)
                        BrowserService.OpenLocationSettings();
                }
                // Subscribing on each appearance and unsubscribing on disappearance keeps one
                // active handler, so a repeated appearance does not run the geocode twice per
                // message.
                MessagingCenter.Subscribe<GeocodeMap>(_map, "UpdatePosition", async n =>
                {
                    // The button stays disabled and greyed while the address is looked up, so Set
                    // Home cannot act on a position whose address is still pending.
                    _positionButton.IsEnabled = false;
                    _positionButton.BackgroundColor = Theme.themeColor6;
                    try
                    {
                        await UpdatePositionLabelAsync();
                    }
                    catch (Exception)
                    {
                        // For example with no network, when the geocoder fails.
                        ToastService.MakeText("We could not find the address of this spot. Please try again.", ToastLength.Short);
                    }
                   
                    _positionButton.IsEnabled = true;
                    _positionButton.BackgroundColor = Theme.themeColor2;
                });
            };
            // Pairs with the Subscribe in Appearing; it uses the same subscriber and message name.
            Disappearing += (sender, e) => MessagingCenter.Unsubscribe<GeocodeMap>(_map, "UpdatePosition");

            // Default pin is user profile Home location position
            var homeLocation = LocationService.GetCurrentLocation(true);
            // The saved Home location takes priority; the device fix and the fixed coordinates are
            // used only when the profile has no Home entry.
            var defaultPoint = App.Profile.Locations.FirstOrDefault(n => n.Type == LocationType.Home);

            if (defaultPoint == null)
            {
                // A missing fix, or one within 0.0001 degrees of 0,0 on both axes, counts as no
                // location. For example, 0.00005, -0.00002 falls back to the fixed point.
                if (homeLocation == null || 
                   (Math.Abs(homeLocation.Latitude)<0.0001f && 
                    Math.Abs(homeLocation.Longitude)<0.0001f))
                {
                    defaultPoint = new Location { Latitude = 35.883300781250, Longitude = 14.5 };
                }
                else
                {
                    defaultPoint = new Location { Latitude = homeLocation.Latitude, Longitude = homeLocation.Longitude };
                }
            }

            // The 0.002 degree span on both axes opens the map at a close street-level zoom around
            // the default point.
            _map = new GeocodeMap(new MapSpan(new Position(defaultPoint.Latitude, defaultPoint.Longitude), 0.002f, 0.002f))
            {
                IsShowingUser = true,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _map.OnTap += map_OnTap;
            
            _geocoder = new Xamarin.Forms.Maps.Geocoder();
           
            userPosition = new UserPosition();
            BindingContext = userPosition;

            InitUI();
        }

        /// <summary>
        /// Moves the map to the tapped point and greys out the button. The address is refreshed,
        /// and the button re-enabled, only when the map later sends "UpdatePosition".
        /// </summary>
        private void map_OnTap(object sender, TapEventArgs e)
        {
            _positionButton.IsEnabled = false;
            _positionButton.BackgroundColor = Theme.themeColor6;
            _map.Position = e.Position;
            // Reusing the current visible span recentres on the tap without changing the zoom.
            _map.MoveToRegion(new MapSpan(_map.Position, _map.VisibleRegion.LatitudeDegrees, _map.VisibleRegion.LongitudeDegrees));
        }

        #endregion

        #region Methods
        void InitUI()
        {
            
            Title = "MAP";

            _relativeLayout = new RelativeLayout() {  VerticalOptions = LayoutOptions.FillAndExpand };
            stackLayout.Children.Add(_relativeLayout);

            _relativeLayout.Children.Add(_map,
              Constraint.Constant(0),
              Constraint.Constant(0),
              Constraint.RelativeToParent((parent) => { return parent.Width; }),
              Constraint.RelativeToParent((parent) => { return parent.Height; })
          );
            // This overlay covers the whole map, so it is input-transparent to let taps and pans
            // reach the map underneath.
            _absoluteLayout = new AbsoluteLayout() {  VerticalOptions = LayoutOptions.FillAndExpand,
                InputTransparent = true
            };
            _relativeLayout.Children.Add(_absoluteLayout,
                              Constraint.Constant(0),
                              Constraint.Constant(0),
                              Constraint.RelativeToParent((parent) => { return parent.Width; }),
                              Constraint.RelativeToParent((parent) => { return parent.Height; })
                          );

            var cross = new Image()
            {
                Source = ImageSource.FromFile("location.png"),
            };
            AbsoluteLayout.SetLayoutFlags(cross, AbsoluteLayoutFlags.PositionProportional);
            // Proportional position 0.5, 0.5 with auto size centres the marker image. Because taps
            // recentre the map, the marker shows the chosen point.
            AbsoluteLayout.SetLayoutBounds(cross, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            _absoluteLayout.Children.Add(cross);

            _positionEntry = new LabelEntry {IsEnabled=false, BackgroundColor = Color.White  };
            
            // The read-only entry shows userPosition.Address through the binding and updates
            // whenever the geocode sets it.
            _positionEntry.SetBinding(Entry.TextProperty, "Address", BindingMode.Default);
           
            var positionLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

            positionLayout.Children.Add(_positionEntry);

            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // Android gets 60 horizontal padding and the others get 20.
            positionLayout.Padding = new Thickness(Device.OnPlatform(20, 60, 20), 10);

            // This address strip is pinned 40 high to the top edge, above the map.
            _relativeLayout.Children.Add(positionLayout,
                  Constraint.Constant(0),
                  Constraint.Constant(0),
                  Constraint.RelativeToParent((m) => m.Width ),
                  Constraint.Constant(40)
              );

            // The button starts disabled; the only place it is enabled is the end of the
            // UpdatePosition handler.
            _positionButton = new FormButton { Text = "Set Home", Opacity = 0.75, WidthRequest = 200, IsEnabled = false,  BackgroundColor= Theme.themeColor6 };
            _positionButton.Clicked += positionButton_Clicked;

            var buttonLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            buttonLayout.Children.Add(_positionButton);
            buttonLayout.Padding = new Thickness(20, 10);
            
            // The locate-me button is added only on iOS, and only when location services were on
            // when the page was built.
            if ((Device.OS == TargetPlatform.iOS) && LocationService.IsEnabled())
            {
                var locateMeButton = new Xamarin.Forms.Button
                {
                    Text = FontAwesome.Icons.LocationArrow,
                    BackgroundColor = Theme.themeColor3,
                    TextColor = Theme.themeColor2,
                    FontFamily = "FontAwesome",
                    WidthRequest = 32,
                    HeightRequest = 32,
                    BorderColor = Theme.themeColor6,
                    BorderWidth = 2

                };

                locateMeButton.Clicked += (sender, e) =>
                {
                    _map.UserLocationClick();
                };
                // It sits 38 from the right edge, two thirds of the way down. With a 400 by 600
                // parent, it lands at x 362, y 400, and is 32 square.
                _relativeLayout.Children.Add(locateMeButton,
                 Constraint.RelativeToParent((parent) => { return parent.Width - 38; }),
                 Constraint.RelativeToParent((parent) => { return (parent.Height / 3) * 2; }),
                  Constraint.Constant(32),
                  Constraint.Constant(32)
             );
            }



            // The button strip fills the bottom 60 units of the page.
            _relativeLayout.Children.Add(buttonLayout,
                 Constraint.Constant(0),
                 Constraint.RelativeToParent((parent) => { return parent.Height - 60; }),
                 Constraint.RelativeToParent((m) => m.Width),
                 Constraint.Constant(60)
             );
        }

        /// <summary>
        /// Geocodes the map centre and, if a city comes out, saves it as Home. It then mirrors the
        /// change into App.Profile and pushes DriverResultsPage. Any exception shows a toast
        /// instead.
        /// </summary>
        async void positionButton_Clicked(object sender, EventArgs e)
        {
            Xamarin.Forms.Button source = sender as Xamarin.Forms.Button;
            if (source != null)
            {
               // The event is logged before the geocode, so City here is the value left by the
               // latest label update.
               GAService.TrackEvent(GAEventCategory.Map, "Set Home", string.Format("{0}:{1}", App.Profile.Id, userPosition.City));
              

                loadingLayout.IsVisible = true;

                try
                {
                    var positions = await _geocoder.GetAddressesForPositionAsync(_map.Position);

                    var p = positions.ToArray();

                    if ((positions != null) && (p.Length > 0))
                    {
                        // Geocoder lines are joined with commas so that the address can be split
                        // into parts on commas alone.
                        userPosition.Address = p[0].Replace("\n", ", ");

                        string[] arrAddress = userPosition.Address.Split(',');

                        // The city is taken counting back from the end of the address parts: the
                        // third-to-last on iOS and the second-to-last elsewhere.
                        int addressLocationOffset = Device.OS == TargetPlatform.iOS ? 3 : 2;

                        // With four parts, iOS takes index 1 and Android takes index 2. An address
                        // with fewer parts than the offset uses its first part.
                        string city = arrAddress.Length >= addressLocationOffset ? arrAddress[arrAddress.Length - addressLocationOffset] : arrAddress[0];

                        userPosition.City = city.Trim();
                    }

                    // Saving happens only when a city is known; otherwise a toast asks for another
                    // location.
                    if (!String.IsNullOrEmpty(userPosition.City))
                    {
                        #region Save Location with Profile
                        var newLocation = new Location()
                        {
                            Longitude = _map.Position.Longitude,
                            Latitude = _map.Position.Latitude,
                            StreetAddress = userPosition.Address,
                            City = userPosition.City,
                            Type = LocationType.Home
                        };

                  
                        await ProfileService.SetHomeLocation(App.Profile, newLocation);

                        await NotificationServices.SendNewRegistrationNotificationAsync(Settings.ProfileId); //update user device channel with new city


                        // The existing Home entry is updated in place, so App.Profile keeps a
                        // single Home entry; a profile without one gains a new entry.
                        if (App.Profile.Locations.FirstOrDefault(n => n.Type == LocationType.Home) != null)
                        {
                            var homeLocation = App.Profile.Locations.FirstOrDefault(n => n.Type == LocationType.Home);
                            homeLocation.Longitude = newLocation.Longitude;
                            homeLocation.Latitude = newLocation.Latitude;
                            homeLocation.StreetAddress = newLocation.StreetAddress;
                            homeLocation.City = newLocation.City;
                            homeLocation.Type = newLocation.Type;
                        }
                        else
                        {
                            App.Profile.Locations.Add(newLocation); //save newly added home location
                        }

                        var resultsPage = new DriverResultsPage();
                        await App.RootPage.PushAsync(resultsPage);
                        #endregion
                    }
                    else
                    {
                        ToastService.MakeText("Please select a valid location", ToastLength.Short);
                    }
                }
                catch (Exception)
                {
                    // For example with no network, when the geocoder, the save or the notification fails.
                    ToastService.MakeText("We could not set your home. Please try again.", ToastLength.Short);
                }

                // The loading overlay is hidden after both success and a caught failure.
                loadingLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Reverse-geocodes the current map position into userPosition for the address label.
        /// Exceptions go to the caller, which shows a toast.
        /// </summary>
        async private Task UpdatePositionLabelAsync()
        {
            var positions = await _geocoder.GetAddressesForPositionAsync(_map.Position);
            var p = positions.ToArray();

            if ((positions != null) && (p.Length > 0))
            {
                userPosition.Address = p[0].Replace("\n", ", ");

                // With several results, the city is the first comma- or newline-separated piece of
                // the second-to-last result; with three results, that is p[1]. A single result is
                // used whole.
                userPosition.City = p.Length > 1 ? p[p.Length - 2].Split(',', '\n')[0] : p[p.Length - 1];

            }
        }
        #endregion
    }
}
