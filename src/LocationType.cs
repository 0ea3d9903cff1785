/*
 * Kinds of saved location; Home carries the explicit value 1.
 */
namespace TorteTix
{
	public enum LocationType
	{
		Home = 1
	}
}
