// Stand-in for Xamarin.Auth as Facebook sign-in: no Facebook call is made. The authenticator's UI,
// when the device starts it, asks on the launcher's screen for the Facebook id to sign in as
// (`fb ID` signs in, `fb` alone cancels); the account store keeps accounts in memory; a Graph
// request for "me" is answered with the signed-in account's id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
	public class Account
	{
		public Account() : this(null) { }
		public Account(string username) : this(username, new Dictionary<string, string>()) { }
		public Account(string username, IDictionary<string, string> properties) { Username = username; Properties = new Dictionary<string, string>(properties); }
		public string Username { get; set; }
		public Dictionary<string, string> Properties { get; }
	}

	public class AuthenticatorCompletedEventArgs : EventArgs
	{
		public AuthenticatorCompletedEventArgs(Account account) { Account = account; }
		public Account Account { get; }
		public bool IsAuthenticated => Account != null;
	}

	public class OAuth2Authenticator
	{
		/// <summary>The sign-in that waits for the user's answer on the device.</summary>
		public static OAuth2Authenticator Pending { get; private set; }

		/// <summary>The accounts signed in, by the access token they were given.</summary>
		internal static readonly Dictionary<string, Account> Issued = new Dictionary<string, Account>();

		public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl)
		{
			ClientId = clientId;
			AuthorizeUrl = authorizeUrl;
		}

		public string ClientId { get; }
		public Uri AuthorizeUrl { get; }
		public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

		/// <summary>The sign-in screen; starting it asks the device user for the Facebook id.</summary>
		public Android.Content.Intent GetUI(Android.Content.Context context)
		{
			Pending = this;
			Android.App.DeviceScreen.Print("[facebook] sign in: `fb ID` signs in as that Facebook user, `fb` alone cancels");
			return new Android.Content.Intent("xamarin.auth.LOGIN");
		}

		/// <summary>The user's answer: a Facebook id signs in as that user, null cancels.</summary>
		public void Answer(string facebookId)
		{
			Pending = null;
			var account = string.IsNullOrEmpty(facebookId) ? null
				: new Account(facebookId, new Dictionary<string, string> { ["access_token"] = Guid.NewGuid().ToString("N") });
			if (account != null) lock (Issued) Issued[account.Properties["access_token"]] = account;
			Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
		}
	}

	public class Response
	{
		readonly string text;
		internal Response(string text) { this.text = text; }
		public string GetResponseText() => text;
	}

	public class OAuth2Request
	{
		readonly Uri url;
		readonly Account account;

		public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
		{
			this.url = url;
			string token = null;
			parameters?.TryGetValue("access_token", out token);
			lock (OAuth2Authenticator.Issued)
				this.account = account ?? (token != null && OAuth2Authenticator.Issued.TryGetValue(token, out var issued) ? issued : null);
		}

		/// <summary>Graph's "me" answered for the account the token was given to.</summary>
		public Task<Response> GetResponseAsync()
		{
			if (account == null || !url.AbsolutePath.TrimEnd('/').EndsWith("/me"))
				throw new InvalidOperationException("Only the signed-in user's own Graph record is served here: " + url);
			return Task.FromResult(new Response(JsonConvert.SerializeObject(new { id = account.Username })));
		}
	}

	public class AccountStore
	{
		static readonly Dictionary<string, List<Account>> accounts = new Dictionary<string, List<Account>>();
		public static AccountStore Create(Android.Content.Context context) => new AccountStore();

		public void Save(Account account, string serviceId)
		{
			lock (accounts)
			{
				if (!accounts.ContainsKey(serviceId)) accounts[serviceId] = new List<Account>();
				accounts[serviceId].RemoveAll(a => a.Username == account.Username);
				accounts[serviceId].Add(account);
			}
		}

		public IEnumerable<Account> FindAccountsForService(string serviceId)
		{
			lock (accounts) return accounts.TryGetValue(serviceId, out var list) ? list.ToList() : new List<Account>();
		}

		public void Delete(Account account, string serviceId)
		{
			lock (accounts) if (accounts.TryGetValue(serviceId, out var list)) list.Remove(account);
		}
	}
}
