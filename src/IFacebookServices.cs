using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace TorteTix
{
	/// <summary>
	/// Facebook contract using a settable Token: picture lookup with optional width and height
	/// defaulting to 0, profile, share, and friends.
	/// </summary>
	public interface IFacebookServices
	{
		string Token {
			get;
			set;
		}

		Task<String> GetPicture (String userId, int width = 0, int height = 0);

		Task<IDictionary<string, object>> GetProfile ();

		Task<Boolean> Share (String message);

		Task<IList<object>> GetFriends ();
	}
}
