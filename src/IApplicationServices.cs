/*
 * Contract for reading the running application's version string.
 */
namespace TorteTix
{
	public interface IApplicationServices
	{
		string GetApplicationVersion ();
	}
}
