/*
 * Entry whose IsValid is false when any attached IValidatorBehavior reports invalid; other
 * behaviors are skipped, and no validators means valid.
 */
using Xamarin.Forms;

namespace TorteTix
{
	public class FormEntry : Entry
	{
		public FormEntry ()
		{

		}

		public bool IsValid {
			get { 
				foreach (var b in base.Behaviors) {
					var vb = b as IValidatorBehavior;

					if (vb != null && !vb.IsValid) {
						return false;
					}
				}

				return true;
			}
		}
	}
}
