using System.Threading.Tasks;

namespace TorteTix
{
	/// <summary>
	/// Contract for fetching the global configuration object asynchronously.
	/// </summary>
	public interface IGlobalServices
	{
		Task<GlobalConfigurations> GetGlobalConfigurationsAsync ();
	}
}
