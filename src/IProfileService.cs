using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TorteTix
{
	/// <summary>
	/// Profile service contract: look up by id, Facebook id or username and password; save; set
	/// home location; list a user's drivers; invite; request a password reset.
	/// </summary>
	public interface IProfileService
	{
		Task<Profile> GetAsync (int id);

		Task<Profile> GetByFacebookIdAsync (string facebookId);

		Task<Boolean> SaveAsync (Profile profile);

		Task<Boolean> SetHomeLocation (Profile profile, Location location);

		Task<List<Profile>> GetDriversByUserIdAsync (int userId);

		Task<Boolean> InviteUser (int senderId, int recipientId);

		Task<Profile> GetByUsernamePassAsync (string username, string password);

		Task ForgotPasswordAsync (string username);
	}
}
