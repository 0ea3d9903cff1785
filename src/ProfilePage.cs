/*
 * Shows and edits the signed-in user's profile, whose contact fields are bound two-way to the
 * shared App.Profile and whose child ages sit in a list of entries that grows or shrinks with a
 * stepper. The constructor takes App.Profile as the binding context and builds the form. Any
 * change to the stepper, gender, phone or email reveals the save button. Saving checks the fields,
 * rebuilds the child list from the age entries, stores the profile and then either opens the main
 * master-detail page (first setup) or returns to its map item (edit).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace TorteTix
{
	public class ProfilePage : BaseContentPage
	{
		/// <summary>
		/// Each page makes its own profile service, while the toast service comes from the
		/// platform's DependencyService registration.
		/// </summary>
		private readonly IProfileService ProfileService = new ProfileService();
		private readonly IToastService ToastService = DependencyService.Get<IToastService>();

		Profile profile;

		/// <summary>
		/// Chooses both whether the save button starts hidden and where a successful save goes.
		/// </summary>
		public bool IsEdit;

		FormEntry fullNameEntry;
		FormEntry emailEntry;
		FormEntry telephoneEntry;
		FormPicker genderPicker;

		Label noOfChildrenLabel;
		FormEntry schoolEntry;
		Stepper noOfChildrenStepper;
		/// <summary>
		/// Maps each child's zero-based position to its age entry, and the stepper handler keeps it
		/// in step with the rows in childrenStackLayout. For example, two children give keys 0 and
		/// 1.
		/// </summary>
		Dictionary<int, FormEntry> childEntries;
		StackLayout childrenStackLayout;

		FormButton saveButton;

		public ProfilePage(bool isEdit = false)
		{
			Title = "YOUR PROFILE";

			IsEdit = isEdit;

			// The page edits App.Profile itself, so the bindings below write straight into the
			// app-wide profile.
			profile = App.Profile;
			// This is set before BindingContext so that the children count label and the stepper
			// start from the real number of children.
			profile.NoOfChildren = profile.Children.Count;
			BindingContext = profile;

			InitUI();
		}

		/// <summary>
		/// Builds the whole form into the base page's stackLayout. The order matters: profile,
		/// bindings and childEntries must exist before any handler can run.
		/// </summary>
		private void InitUI()
		{
			for (int i = 0; i < stackLayout.Children.Count; i++)
			{
				stackLayout.Children.RemoveAt(i);
			}

			stackLayout.VerticalOptions = LayoutOptions.Start;
			stackLayout.Spacing = 0;

			StackLayout imageStackLayout = new StackLayout()
			{
				BackgroundColor = Theme.themeColor6,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(20)
			};
			stackLayout.Children.Add(imageStackLayout);
			imageStackLayout.Children.Add(new CircleImage()
			{
				BorderColor = Color.White,
				BorderThickness = 10,
				HeightRequest = 200,
				WidthRequest = 200,
				Aspect = Xamarin.Forms.Aspect.AspectFit,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Source = profile.PictureUrl
			});

			StackLayout formStackLayout = new StackLayout()
			{
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(10),
				Spacing = 10
			};
			stackLayout.Children.Add(formStackLayout);

			var personalLabelView = new HeadingLabelStackLayout("personal", Theme.themeColor4);
			formStackLayout.Children.Add(personalLabelView);

			fullNameEntry = new FormEntry
			{
				Placeholder = "Full name",
				Text = profile.FullName,
				IsEnabled = false
			};
			formStackLayout.Children.Add(fullNameEntry);

			emailEntry = new FormEntry
			{
				Placeholder = "Email address",
				Keyboard = Keyboard.Email,
				Text = profile.Email
			};
			// Email and Telephone are bound to the profile, so typing updates it at once; Text
			// only fills the entry until the binding applies.
			emailEntry.SetBinding(Entry.TextProperty, "Email");
			emailEntry.Behaviors.Add(new EmailValidatorBehavior(emailEntry));
			formStackLayout.Children.Add(emailEntry);

			telephoneEntry = new FormEntry { Placeholder = "Contact number", Keyboard = Keyboard.Numeric, Text = profile.Telephone };
			telephoneEntry.SetBinding(Entry.TextProperty, "Telephone");
			telephoneEntry.Behaviors.Add(new NumberValidatorBehavior(telephoneEntry));
			// Together with the max-length behaviour, this means a valid number has exactly eight
			// digits.
			telephoneEntry.Behaviors.Add(new MinLengthValidatorBehavior(telephoneEntry) { MinLength = 8 });
			telephoneEntry.Behaviors.Add(new MaxLengthBehavior { MaxLength = 8 });
			formStackLayout.Children.Add(telephoneEntry);

			genderPicker = new FormPicker();
			genderPicker.Items.Add("male");
			genderPicker.Items.Add("female");
			// Gender is stored as the Gender value's number ("0" male, "1" female), which the
			// binding selects; setting the index again from the item's name would write "-1" back.
			genderPicker.SetBinding(Picker.SelectedIndexProperty, "Gender");
			formStackLayout.Children.Add(genderPicker);

			var nameLabelView = new HeadingLabelStackLayout("children", Theme.themeColor4);
			formStackLayout.Children.Add(nameLabelView);

			schoolEntry = new FormEntry()
			{
				Text = profile.SchoolName,
				IsEnabled = false
			};
			formStackLayout.Children.Add(schoolEntry);

			noOfChildrenLabel = new Label { TextColor = Theme.themeColor2, YAlign = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)) };
			noOfChildrenLabel.SetBinding(Label.TextProperty, new Binding("NoOfChildren"));

			noOfChildrenStepper = new Stepper
			{
				Minimum = 0,
				Maximum = 3,
				Increment = 1,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Value = profile.NoOfChildren
			};
			// This handler is subscribed before Form_Changed, so a stepper change adds or removes
			// the age row before the save button is shown.
			noOfChildrenStepper.ValueChanged += NoOfChildrenStepper_ValueChanged;

			formStackLayout.Children.Add(new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Padding = new Thickness(10, 0),

				Children = {
					new Label { YAlign = TextAlignment.Center, Text = "No. of children: ", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry))},
					noOfChildrenLabel,
					noOfChildrenStepper
				}
			});
			childrenStackLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			childEntries = new Dictionary<int, FormEntry>();
			// Makes one age row per existing child, labelled from 1, so the third child (i = 2) is
			// shown as "Child #3".
			for (int i = 0; i < profile.Children.Count(); i++)
			{
				var entry = new FormEntry {
					Placeholder = "Age",
					Keyboard = Keyboard.Numeric,
					Text = profile.Children[i].Age.ToString()
				};
				entry.Behaviors.Add(new NumberValidatorBehavior(entry));
				entry.TextChanged += Form_Changed;
				childrenStackLayout.Children.Add(new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10, 0),

					Children = {
						new Label { YAlign = TextAlignment.Center, Text = "Child #" + (i+1) + "'s age: ", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry))},
						entry
					}
				});
				childEntries.Add(i, entry);
			}
			formStackLayout.Children.Add(childrenStackLayout);

			// These four subscriptions are the ones Form_Changed removes, so after the first
			// change only the age entries still call it.
			noOfChildrenStepper.ValueChanged += Form_Changed;
			genderPicker.SelectedIndexChanged += Form_Changed;
			telephoneEntry.TextChanged += Form_Changed;
			emailEntry.TextChanged += Form_Changed;

			Grid grid = new Grid()
			{
				RowDefinitions = {
					new RowDefinition{ Height = new GridLength (1, GridUnitType.Star)}
				},
				ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
				RowSpacing = 0,
				Padding = new Thickness(0, 10, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End
			};

			// On first setup the button is visible from the start. When editing, it stays hidden
			// until Form_Changed runs.
			saveButton = new FormButton()
			{
				Text = "Save Profile",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsVisible = !IsEdit
			};
			grid.Children.Add(saveButton, 0, 2, 0, 1);
			saveButton.Clicked += SaveButton_Clicked;

			formStackLayout.Children.Add(grid);
		}

		/// <summary>
		/// Checks the fixed fields first, then every age entry, then the child count, and stops at
		/// the first problem. Each problem shows a toast, and on iOS also a 60-high error frame
		/// across the top of relativeLayout.
		/// </summary>
		private bool IsValid()
		{
			if (!fullNameEntry.IsValid || !emailEntry.IsValid || !telephoneEntry.IsValid || !genderPicker.IsValid)
			{
				ToastService.MakeText("Please complete all fields", ToastLength.Short);
				if (Device.OS == TargetPlatform.iOS)
				{
					ErrorMessageFrame messageFrame = new ErrorMessageFrame("Error", "Please complete all fields", ErrorMessageFrame.MessageStatus.Error);
					relativeLayout.Children.Add(messageFrame, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(60));
				}
				return false;
			}

			foreach(var child in childEntries)
			{
				if (!child.Value.IsValid)
				{
					ToastService.MakeText("Please input your children's age", ToastLength.Short);
					if (Device.OS == TargetPlatform.iOS)
					{
						ErrorMessageFrame messageFrame = new ErrorMessageFrame("Error", "Please input your children's age", ErrorMessageFrame.MessageStatus.Error);
						relativeLayout.Children.Add(messageFrame, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(60));
					}
					return false;
				}
			}

			// Reads the count kept by the stepper handler, so a profile must list between one and
			// the stepper's maximum of three children.
			if (profile.NoOfChildren == 0)
			{
				ToastService.MakeText("You must have at least one child", ToastLength.Short);
				if (Device.OS == TargetPlatform.iOS)
				{
					ErrorMessageFrame messageFrame = new ErrorMessageFrame("Error", "You must have at least one child", ErrorMessageFrame.MessageStatus.Error);
					relativeLayout.Children.Add(messageFrame, Constraint.Constant(0), Constraint.Constant(0), Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.Constant(60));
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Shows the save button as "Save Changes" and unsubscribes itself from the main controls,
		/// so later edits to those controls do nothing more here.
		/// </summary>
		private void Form_Changed(object sender, EventArgs e)
		{
			noOfChildrenStepper.ValueChanged -= Form_Changed;
			genderPicker.SelectedIndexChanged -= Form_Changed;
			telephoneEntry.TextChanged -= Form_Changed;
			emailEntry.TextChanged -= Form_Changed;

			saveButton.IsVisible = true;
			saveButton.Text = "Save Changes";
		}

		/// <summary>
		/// Does nothing if validation fails. Otherwise it shows the loading overlay, replaces
		/// profile.Children with one Child per age entry and saves the profile off the UI thread.
		/// </summary>
		private async void SaveButton_Clicked(object sender, EventArgs e)
		{
			if (IsValid())
			{
				loadingLayout.IsVisible = true;
				profile.Children.Clear();
				foreach (var child in childEntries)
				{
					// Runs only after IsValid, whose number validator has passed each age entry.
					profile.Children.Add(new Child() { Age = Convert.ToInt32(child.Value.Text) });
				}

				// The page moves on only once the profile is saved; on a failure it stays, so the
				// user can try again.
				try
				{
					await Task.Run(async () =>
					{
						return await ProfileService.SaveAsync(profile);
					});
				}
				catch (Exception)
				{
					ToastService.MakeText("We could not save your profile. Please try again.", ToastLength.Short);
					loadingLayout.IsVisible = false;
					return;
				}

				// Runs only after the save succeeded, so the shared profile is the version that
				// was stored.
				App.Profile = profile;

				if (!IsEdit)
				{
					// First setup: opens a fresh master-detail page with no back button, and no
					// navigation bar on iOS, so the user can't go back to the setup page.
					App.MasterDetailPage = new BaseMasterDetailPage();

					NavigationPage.SetHasBackButton(App.MasterDetailPage, false);
					Device.OnPlatform(
						iOS: () =>
						{
							NavigationPage.SetHasNavigationBar(App.MasterDetailPage, false);
						}
					);
					App.RootPage.PushAsync(App.MasterDetailPage);
				}
				else
				{
					// When editing, the page does not pop itself; it selects the "MAP" item of the
					// existing menu.
					App.MasterDetailPage.ListView.SelectedItem = "MAP";
				}

				loadingLayout.IsVisible = false;
			}
		}

		/// <summary>
		/// The stepper's increment is 1, so each event adds or removes a single row at the end.
		/// Going from 2 to 3 adds a row "Child #3" under key 2. Going back from 3 to 2 removes row
		/// index 2 and key 2.
		/// </summary>
		private void NoOfChildrenStepper_ValueChanged(object sender, ValueChangedEventArgs e)
		{
			// This count is what IsValid checks and what the bound count label shows.
			profile.NoOfChildren = (int)(e.NewValue);

			if (profile.NoOfChildren > childEntries.Count)
			{
				var entry = new FormEntry
				{
					Placeholder = "Age",
					Keyboard = Keyboard.Numeric
				};
				entry.Behaviors.Add(new NumberValidatorBehavior(entry));
				childrenStackLayout.Children.Add(new StackLayout()
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Padding = new Thickness(10, 0),

					Children = {
						new Label { YAlign = TextAlignment.Center, Text = "Child #" + (profile.NoOfChildren) + "'s age: ", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry))},
						entry
					}
				});
				childEntries.Add(profile.NoOfChildren-1, entry);
			} else if (profile.NoOfChildren < childEntries.Count)
			{
				childrenStackLayout.Children.RemoveAt(profile.NoOfChildren);
				childEntries.Remove(profile.NoOfChildren);
			}
		}
	}
}
