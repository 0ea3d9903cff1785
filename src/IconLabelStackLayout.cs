/*
 * Horizontal row with an icon label on the left and a text label on the right, both at the small
 * named font size. The write-only properties forward colour and alignment to both children and set
 * the icon or text individually, so the parent controls the pair as one widget.
 */
using Xamarin.Forms;

namespace TorteTix
{
	public class IconLabelStackLayout : StackLayout
	{
		readonly FontAwesomeIconLabel _icon;
		readonly Label _label;

		/// <summary>
		/// The icon text defaults to null and is passed straight to FontAwesomeIconLabel; it can be
		/// set later through Icon.
		/// </summary>
		public IconLabelStackLayout (string icon = null)
		{
			this.Orientation = StackOrientation.Horizontal;
			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.CenterAndExpand;

			_icon = new FontAwesomeIconLabel (icon) {
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
			};

			_label = new Label () {
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
			};

			Children.Add (_icon);
			Children.Add (_label);
		}

		/// <summary>
		/// These properties have setters only, so a value given here cannot be read back from the
		/// layout.
		/// </summary>
		public Color TextColor {
			set {
				_icon.TextColor = value;
				_label.TextColor = value;
			}
		}

		public TextAlignment XAlign {
			set {
				_icon.XAlign = value;
				_label.XAlign = value;
			}
		}

		public TextAlignment YAlign {
			set {
				_icon.YAlign = value;
				_label.YAlign = value;
			}
		}

		public string Icon {
			set { 
				_icon.Text = value;
			}
		}

		public string Label {
			set { 
				_label.Text = value; 
			}
		}
	}
}
