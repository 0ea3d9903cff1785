/*
 * Ways a user can authenticate: Facebook, username, or not yet chosen.
 */
namespace TorteTix
{
	public enum AuthFactor
	{
		Facebook,
		Username,
		NotSet
	}
}
