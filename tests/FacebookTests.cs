/*
 * Checks Facebook sign-in three ways: with no id the sign-in page returns, a seeded id opens that
 * person's profile and stores the account, and an unknown id lands on the registration prompt with
 * the token, stored account and profile id cleared.
 */
using Xunit;

namespace TorteTix.Tests
{
	public class FacebookTests
	{
		[Fact]
		public void FacebookSignIn_KnownIdOpensItsProfile_UnknownIdIsAskedToRegister_CancelReturns()
		{
			using (var h = new Harness())
			{
				h.Start();
				h.Tap("Login with Facebook");
				Assert.Contains("or login using your email", h.Do("fb"));

				h.Tap("Login with Facebook");
				var screen = h.Do("fb 100000000000006");
				Assert.Contains("== YOUR PROFILE ==", screen);
				Assert.Contains("\"Sarah Grech\"", screen);
				Assert.Equal(6, Settings.ProfileId);
				Assert.Equal("100000000000006", new TorteTix.Droid.AccountStoreServices().Get("Facebook", "100000000000006").Username);
				Assert.Contains("== MAP ==", h.Start());

				h.Do("select 1 SIGN OUT");
				h.Tap("Login with Facebook");
				screen = h.Do("fb 123");
				Assert.Contains("You have not registered yet", screen);
				Assert.Equal(string.Empty, App.Token);
				Assert.Null(new TorteTix.Droid.AccountStoreServices().Get("Facebook", "100000000000006"));
				Assert.Equal(-1, Settings.ProfileId);
			}
		}
	}
}
