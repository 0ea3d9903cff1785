/*
 * Lists the parent profiles returned for the signed-in user's id as cards, and holds back contact
 * until the user has a paid membership. The constructor shows a spinner and starts GetDrivers
 * without awaiting it. GetDrivers loads and sorts the list and calls InitUI to rebuild
 * stackLayout. For an unpaid user with results, it then offers the membership site and either
 * swaps in InitMembershipUI or pops the page and refreshes App.Profile. InitUI builds one
 * Frame-wrapped Grid per profile and wires its buttons to the click handlers, which log an
 * analytics event and then navigate, invite or remove overlays. driversStackLayout is shared
 * state: InitUI creates it, InitMembershipUI hides it and the OK handler searches it.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TorteTix
{
    public class DriverResultsPage : BaseContentPage
    {
        /// <summary>
        /// Filled only by GetDrivers, sorted with unpaid profiles first; InitUI reads it and needs
        /// it non-null, which the connection-failure path makes sure of.
        /// </summary>
        List<Profile> _drivers;
        /// <summary>
        /// Built here directly, while the other three services are resolved from DependencyService
        /// once, when the page is constructed.
        /// </summary>
        readonly IProfileService ProfileService = new ProfileService();
        readonly IBrowserService BrowserService = DependencyService.Get<IBrowserService>();
        readonly IToastService ToastService = DependencyService.Get<IToastService>();
        readonly IGAService GAService = DependencyService.Get<IGAService>();

        public DriverResultsPage()
        {
            // Started without being awaited, so the constructor returns while the request is in
            // flight; GetDrivers runs up to its first await and the rest continues later, when
            // InitUI clears stackLayout and so removes the spinner added below.
            GetDrivers().ConfigureAwait(false);
            stackLayout.HorizontalOptions = LayoutOptions.Center;
            stackLayout.VerticalOptions = LayoutOptions.Center;
            // Placeholder shown until InitUI or a failure path empties stackLayout.
            stackLayout.Children.Add(new ActivityIndicator { IsRunning = true, Color = Theme.themeColor1 });
        }

        /// <summary>
        /// Holds the driver cards; created by InitUI, hidden by InitMembershipUI and walked by
        /// driverOkButton_Clicked, so both of those depend on InitUI having run.
        /// </summary>
        StackLayout driversStackLayout;

        async Task GetDrivers()
        {
            try
            {
                // The signed-in user's id selects the drivers, so App.Profile must be set before
                // this page loads.
                _drivers = await ProfileService.GetDriversByUserIdAsync(App.Profile.Id);
                // OrderBy on a bool sorts false before true, so unpaid profiles come first: IsPaid
                // values true, false, true become false, true, true. OrderBy is stable, keeping
                // the service order within each group.
                _drivers = _drivers.OrderBy(n => n.IsPaid).ToList();
                // Built before the membership prompt, so driversStackLayout exists when
                // InitMembershipUI hides it. An exception thrown here, such as from First when a
                // Home location is missing, falls to the general catch below.
                InitUI();
                // Only an unpaid user who got at least one result is prompted; with zero results
                // or a paid profile the list stays as built.
                if (_drivers.Count > 0 && !App.Profile.IsPaid)
                {
                    // DisplayAlert with accept and cancel texts returns true for OK and false for
                    // CANCEL; this await is where the page waits on the user.
                    bool ok = await DisplayAlert("Wait", "You need to have a paid membership to be able to contact other parents", "OK", "CANCEL");
                    if (ok)
                    {
                        // The label records the profile id and the choice, e.g. 42:OK.
                        GAService.TrackEvent(GAEventCategory.Results, "Membership", $"{App.Profile.Id}:OK");
                        // Opens the membership site with the profile id as the pid query value,
                        // the same URL the membership button uses.
                        BrowserService.OpenUrl($"{Settings.GlobalConfigs.MembershipUrl}?pid={App.Profile.Id}");
                        // Shown as the detail of a master-detail page, the page stays and swaps
                        // its list for the membership panel; otherwise it is popped from
                        // App.RootPage.
                        if (Parent is MasterDetailPage)
                        {
                            //Incase this is the first time a user views this page as a non-paying user, do not allow them to veiw drivers and give them heads up they will be allowed to view after becoming a paying member
                            InitMembershipUI();
                        }
                        else
                        {
                            // The pop task is checked without being awaited, so only a task
                            // already faulted at this point skips the profile refresh below.
                            var t = App.RootPage.PopAsync();
                            if (t.IsFaulted)
                            {
                            }
                            else
                            {
                                //we need to force refresh profile because user may have now took out a membership
                                var l = await App.ProfileService.GetByUsernamePassAsync(Settings.Username, Settings.Password);
                                // A null result leaves App.Profile unchanged; otherwise
                                // AssignIfPaid, given the current profile, supplies the new
                                // App.Profile.
                                if (l != null)
                                {
                                    //update the app's profile instance
                                    App.Profile = l.AssignIfPaid(App.Profile);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The CANCEL choice follows the same flow as OK but does not open the
                        // membership site.
                        GAService.TrackEvent(GAEventCategory.Results, "Membership", $"{App.Profile.Id}:CANCEL");
                        if (Parent is MasterDetailPage)
                        {
                            //Incase this is the first time a user views this page as a non-paying user, do not allow them to veiw drivers and give them heads up they will be allowed to view after becoming a paying member
                            InitMembershipUI();
                        }
                        else
                        {
                            var t = App.RootPage.PopAsync();
                            if (t.IsFaulted)
                            {
                            }
                            else
                            {
                                //we need to force refresh profile because user may have now took out a membership
                                var l = await App.ProfileService.GetByUsernamePassAsync(Settings.Username, Settings.Password);
                                if (l != null)
                                {
                                    //update the app's profile instance
                                    App.Profile = l.AssignIfPaid(App.Profile);
                                }
                            }

                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // The cause carried in InnerException, when there is one, is written first for
                // diagnosis.
                if (ex.InnerException != null)
                {
                    Console.WriteLine($"innerException:{ex.InnerException.Message}");
                }
                // Only a connection failure, matched by message text, rebuilds the UI, with an
                // empty list when none came back. Any other HTTP error is logged, told in a toast,
                // and the spinner is cleared.
                if (ex.Message.Contains("Connection failed"))
                {
                    //no internet
                    _drivers = _drivers ?? new List<Profile>();
                    // When the request itself failed, _drivers is still null and becomes empty, so
                    // InitUI shows the no-users message; if the failure came later from the
                    // profile refresh, the list already loaded is rebuilt.
                    InitUI();
                }
                else
                {
                    Console.WriteLine($"parentException:{ex.Message}");
                    ToastService.MakeText("We could not load the other parents. Please try again.", ToastLength.Short);
                    // Removes the spinner so the page does not stay in a loading state; nothing
                    // retries.
                    stackLayout.Children.Clear();
                }
            }
            catch (Exception)
            {
                // Any other failure, such as the service being out of reach or an unreadable answer.
                ToastService.MakeText("We could not load the other parents. Please try again.", ToastLength.Short);
                stackLayout.Children.Clear();
            }
        }

        //must show only when we retrive drivers for the current user, not when viewing the page on map detail
        void InitMembershipUI()
        {
            // Hides rather than removes the cards, so the header from InitUI stays above the
            // membership panel and the OK handler can still walk driversStackLayout.
            driversStackLayout.IsVisible = false;
            var membershipStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 20,
                Padding = 20
            };
            stackLayout.Children.Add(membershipStackLayout);
            membershipStackLayout.Children.Add(new Label
            {
                Text = "You need to have a paid membership to be able to contact other parents",
                XAlign = TextAlignment.Center
            });
            var paypalButton = new FormButton
            {
                Text = "Go to Website",
                BackgroundColor = Theme.themeColor4,
                WidthRequest = 200,
            };
            membershipStackLayout.Children.Add(paypalButton);
            // Each call adds another panel and another subscription; GetDrivers calls this at most
            // once per run.
            paypalButton.Clicked += MembershipButton_Clicked;
        }

        /// <summary>
        /// Same analytics category and URL as the OK choice in GetDrivers, with the action label Go
        /// to Website.
        /// </summary>
        void MembershipButton_Clicked(object sender, EventArgs e)
        {
            GAService.TrackEvent(GAEventCategory.Results, "Membership", $"{App.Profile.Id}:Go to Website");
            BrowserService.OpenUrl($"{Settings.GlobalConfigs.MembershipUrl}?pid={App.Profile.Id}");
        }

        void InitUI()
        {
            // Removes children from last to first so each RemoveAt index stays valid; this drops
            // the spinner or any earlier content, including a membership panel.
            for (int i = stackLayout.Children.Count - 1; i >= 0; i--)
            {
                stackLayout.Children.RemoveAt(i);
            }

            if (_drivers.Count > 0)
            {
                // The title is left unchanged when the list is empty.
                Title = "GREAT NEWS";
            }
            // Replaces the spinner's centering so the content flows from the top.
            stackLayout.VerticalOptions = LayoutOptions.StartAndExpand;
            var headerStackLayout = new StackLayout
            {
                BackgroundColor = Theme.themeColor2,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(10)
            };
            // With results, the text takes the city of the user's Home location and the school
            // name, e.g. 3 profiles give "We found 3 other parents going from …". The Home lookup
            // runs only when the count is above zero, and First throws if App.Profile has no Home
            // location.
            headerStackLayout.Children.Add(new Label
            {
                XAlign = TextAlignment.Center,
                Text = _drivers.Count > 0 ? $"We found {_drivers.Count} other parents going from {App.Profile.Locations.First(n => n.Type == LocationType.Home).City} to {App.Profile.SchoolName}" : $"Unfortunately we are still collecting registrations and there are currently no active users in your area. Please try again later.",
                TextColor = Theme.themeColor3,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            });
            stackLayout.Children.Add(headerStackLayout);

            driversStackLayout = new StackLayout
            {
                Padding = 10,
                BackgroundColor = Theme.themeColor6
            };
            stackLayout.Children.Add(driversStackLayout);
            foreach (var d in _drivers)
            {
                // Each card is a 4-row, 2-column grid. Rows share the star space 0.75:0.5:0.5:1,
                // so out of 2.75 the button row gets about 36%. Columns are 1:2, so the picture
                // column takes a third of the width.
                var grid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(0.75, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    },
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength (2, GridUnitType.Star) },
                    },
                    BackgroundColor = Theme.themeColor3,
                    RowSpacing = 0,
                    Padding = new Thickness(10)
                };
                // Every child of driversStackLayout is a Frame whose Content is a Grid, which
                // driverOkButton_Clicked relies on when it casts them.
                driversStackLayout.Children.Add(new Frame
                {
                    Padding = 0,
                    Content = grid
                });
                // Add(view, left, right, top, bottom) places the name in column 1, row 0. Paid
                // viewers see the full name, others only the first name.
                grid.Children.Add(new LabelButton
                {
                    Text = App.Profile.IsPaid ? d.FullName : d.FirstName,
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                    TextColor = Theme.themeColor4,
                    Padding = 0,
                    CommandParameter = d.FacebookUrl,
                }, 1, 2, 0, 1);
                // First throws if a driver profile has no Home location, which stops InitUI part
                // way through the cards.
                grid.Children.Add(new IconLabelStackLayout
                {
                    Icon = FontAwesome.Icons.Home,
                    Label = d.Locations.First(n => n.Type == LocationType.Home).StreetAddress,
                    YAlign = TextAlignment.Center

                }, 1, 2, 1, 2);
                // Row 2 is left empty when the driver has no children listed.
                if (d.Children != null && d.Children.Count > 0)
                {
                    var layout = new IconLabelStackLayout
                    {
                        Icon = FontAwesome.Icons.Child,
                        Label = Profile.ChildrenAgeToString(d.Children),
                        YAlign = TextAlignment.Center
                    };
                    grid.Children.Add(layout, 1, 2, 2, 3);
                }
                // The picture spans column 0, rows 0 to 2, beside the text.
                grid.Children.Add(new CircleImage
                {
                    BorderColor = Color.White,
                    BorderThickness = 2,
                    HeightRequest = 100,
                    WidthRequest = 100,
                    Aspect = Aspect.AspectFill,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Source = d.PictureUrl
                }, 0, 1, 0, 3);
                var buttonsGrid = new Grid
                {
                    RowDefinitions = {
                        new RowDefinition { Height = new GridLength (1, GridUnitType.Auto) },
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },

                    },
                    RowSpacing = 0,
                    Padding = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand
                };
                // The button row spans both columns in row 3.
                grid.Children.Add(buttonsGrid, 0, 2, 3, 4);
                // Having children decides the buttons: with them, View Profile and an active Chat;
                // without them, Invite and a greyed Chat.
                if (d.Children != null && d.Children.Count > 0)
                {
                    // CommandParameter carries the driver id as an int, which
                    // driverViewProfileButton_Clicked unboxes.
                    var viewProfileButton = new FormButton
                    {
                        Text = "View Profile",
                        BackgroundColor = Theme.themeColor4,
                        CommandParameter = d.Id,
                        WidthRequest = 150,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    buttonsGrid.Children.Add(viewProfileButton, 0, 0);
                    viewProfileButton.Clicked += driverViewProfileButton_Clicked;

                    // Chat passes the whole Profile, unlike the id-only buttons.
                    var chatButton = new FormButton
                    {
                        Text = "Chat",
                        CommandParameter = d,
                        WidthRequest = 150,
                        HorizontalOptions = LayoutOptions.EndAndExpand
                    };
                    buttonsGrid.Children.Add(chatButton, 1, 0);
                    chatButton.Clicked += driverChatButton_Clicked;
                }
                else
                {
                    // Invite is enabled and coloured only when SendInvite is true; its parameter
                    // is the int id read by driverInviteButton_Clicked.
                    var inviteButton = new FormButton
                    {
                        Text = "Invite",
                        BackgroundColor = d.SendInvite ? Theme.themeColor4 : Theme.themeColor6,
                        CommandParameter = d.Id,
                        WidthRequest = 150,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        IsEnabled = d.SendInvite
                    };
                    buttonsGrid.Children.Add(inviteButton, 0, 0);
                    inviteButton.Clicked += driverInviteButton_Clicked;

                    // No Clicked handler is attached, so this button only marks chat as
                    // unavailable.
                    var chatButton = new FormButton
                    {
                        Text = "Chat",
                        CommandParameter = d,
                        WidthRequest = 150,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        //Chatting is only for active users, no need to tell them they will be able to chat after joining
                        BackgroundColor = Theme.themeColor6,
                        IsEnabled = false
                    };
                    buttonsGrid.Children.Add(chatButton, 1, 0);
                }

                // Unpaid profiles that can be invited get an overlay covering the whole card until
                // OK is tapped.
                if (!d.IsPaid && d.SendInvite)
                {
                    // Every overlay shares the ClassId driverOverlay, which the OK handler matches
                    // on.
                    var relativeStackLayout = new RelativeLayout
                    {
                        ClassId = "driverOverlay",
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        //We need to set the view's height explicitly otherwise it doesn't adapt to the platform
                        HeightRequest = grid.Height
                    };
                    grid.Children.Add(relativeStackLayout, 0, 2, 0, 4);
                    Image overlay = new Image
                    {
                        Opacity = .8,
                        Source = ImageSource.FromFile("driver_overlay.png"),
                        Aspect = Aspect.Fill
                    };
                    // The image starts 10 units outside the layout and is 20 wider and taller, so
                    // it overhangs each edge by 10; for a 300 by 200 parent it is 320 by 220 at
                    // (-10, -10).
                    relativeStackLayout.Children.Add(overlay, Constraint.Constant(-10), Constraint.Constant(-10),
                        Constraint.RelativeToParent((parent) => { return parent.Width + 20; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height + 20; }));
                    // The text is inset from the top-left corner: for a 300 by 200 parent it sits
                    // at (10, 10) with size 290 by 190.
                    relativeStackLayout.Children.Add(new Label
                    {
                        Text = "This user is not yet on Bum a Lift. Invite them to join to be able to carpool together.",
                        XAlign = TextAlignment.Center,
                        TextColor = Theme.themeColor3,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                    },
                        Constraint.Constant(10), Constraint.Constant(10),
                        Constraint.RelativeToParent((parent) => { return parent.Width - 10; }),
                        Constraint.RelativeToParent((parent) => { return parent.Height - 10; }));
                    // The button carries the overlay's ClassId rather than a reference to its own
                    // overlay.
                    var okButton = new LabelButton
                    {
                        Text = "OK",
                        TextColor = Theme.themeColor3,
                        BackgroundColor = Color.Black,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        BorderColor = Theme.themeColor3,
                        BorderWidth = 1,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.EndAndExpand,
                        WidthRequest = 60,
                        CommandParameter = relativeStackLayout.ClassId
                    };
                    // The button's holder fills the bottom-right quarter less 10: for a 300 by 200
                    // parent it sits at (150, 100) with size 140 by 90, and EndAndExpand pushes
                    // the button into that corner.
                    relativeStackLayout.Children.Add(new StackLayout
                    {
                        Padding = 0,
                        Children =
                        {
                            okButton
                        }
                    }, Constraint.RelativeToParent((parent) => {
                        return parent.Width / 2;
                    }),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Height / 2;
                        }),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Width / 2 - 10;
                        }),
                        Constraint.RelativeToParent((parent) => {
                            return parent.Height / 2 - 10;
                        }));
                    okButton.Clicked += driverOkButton_Clicked;
                }
            }
        }

        /// <summary>
        /// Because all overlays share one ClassId, a single OK tap removes the overlay from every
        /// card, not just the one tapped.
        /// </summary>
        void driverOkButton_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                GAService.TrackEvent(GAEventCategory.Results, "Hide Invite Overlay", "AppEvent");
                var classId = (string)button.CommandParameter;
                if (driversStackLayout != null)
                {
                    foreach (var stack in driversStackLayout.Children)
                    {
                        // Relies on each card being a Frame around a Grid, as InitUI builds them.
                        var grid = (stack as Frame).Content as Grid;
                        // Matches are copied to a list first so that removing them does not change
                        // the collection being enumerated.
                        var items = grid.Children.Where(n => n.ClassId == classId).ToList();
                        foreach (var item in items)
                        {
                            grid.Children.Remove(item);
                        }
                    }
                }
            }
        }

        void driverViewProfileButton_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                GAService.TrackEvent(GAEventCategory.Results, "View Profile", $"{App.Profile.Id}:{button.CommandParameter}");
                // The int id from the button's CommandParameter picks the profile to show; the
                // push is not awaited.
                var page = new ResultsViewProfilePage((int)button.CommandParameter);
                App.RootPage.Navigation.PushAsync(page);
            }
        }

        void driverChatButton_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The Profile object set in InitUI; only its Id reaches the chat view model.
                var profile = (Profile)button.CommandParameter;
                GAService.TrackEvent(GAEventCategory.Results, "Chat", $"{App.Profile.Id}:{profile.Id}");
                var page = new ChatPage
                {
                    BindingContext = new ChatViewModel(profile.Id)
                };
                App.RootPage.Navigation.PushAsync(page);
            }
        }

        async void driverInviteButton_Clicked(object sender, EventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The button is disabled and greyed before the request, so repeated taps cannot
                // send a second invite while one is running.
                loadingLayout.IsVisible = true;
                button.IsEnabled = false;
                button.BackgroundColor = Theme.themeColor6;
                GAService.TrackEvent(GAEventCategory.Results, "Invite", $"{App.Profile.Id}:{(int)button.CommandParameter}");
                var success = false;
                try
                {
                    // Any exception leaves success false and is treated the same as a refusal from
                    // the service.
                    success = await ProfileService.InviteUser(App.Profile.Id, (int)button.CommandParameter);
                }
                catch (Exception)
                {
                }
                // Hidden on every outcome, once the try has finished.
                loadingLayout.IsVisible = false;
                // A sent invite leaves the button disabled. On failure, an unreachable service
                // included, it is re-enabled and recoloured so the user can retry.
                if (success)
                {
                    ToastService.MakeText("Your invite has been sent", ToastLength.Short);
                }
                else
                {
                    ToastService.MakeText("The app encountered an error", ToastLength.Short);
                    button.IsEnabled = true;
                    button.BackgroundColor = Theme.themeColor4;
                }
            }
        }
    }
}
