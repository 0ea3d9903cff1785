/*
 * Contract for a single Configure step that sets up AutoMapper mappings.
 */
namespace TorteTix
{
	public interface IAutoMapperConfiguration
	{
		void Configure ();
	}
}
