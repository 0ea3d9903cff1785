// The ids aapt gives the resources under Resources/ (drawable/ic_launcher.png).
namespace TorteTix.Droid
{
	public partial class Resource
	{
		public partial class Drawable
		{
			public const int ic_launcher = 0x7f020000;
		}
	}
}
