/*
 * Declares an event-arguments class that carries no data.
 */
using Xamarin.Forms; 
using Xamarin.Forms.Maps;

namespace TorteTix
{
	public class UserLocationClickEventArgs
	{
	}
}
