/*
 * Picker whose IsValid returns the first attached IValidatorBehavior's result, later validators
 * unchecked; true when none.
 */
using Xamarin.Forms;

namespace TorteTix
{
	public class FormPicker : Picker
	{
		public FormPicker ()
		{
		}

		public bool IsValid {
			get { 
				foreach (var b in base.Behaviors) {
					var vb = b as IValidatorBehavior;

					if (vb != null) {
						return vb.IsValid;
					}
				}
				return true;
			}
		}
	}
}
