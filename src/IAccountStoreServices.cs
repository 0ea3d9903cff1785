/*
 * Contract for storing, reading, signing in and clearing Xamarin.Auth accounts per service id.
 */
using Xamarin.Auth;

namespace TorteTix
{
	public interface IAccountStoreServices
	{
		void Add (string serviceId, string username);

		Account Get (string serviceId, string username);

		void SignIn (string serviceId);

		void Clear (string serviceId);
	}
}
