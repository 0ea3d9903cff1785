/*
 * Tests signing in with email and password against the service. A verified account opens its
 * profile, identifies the user, registers for push, and the next start resumes it. Reserved
 * characters in a password work, and an unverified account gets the invitation-only page. Unknown
 * accounts and bad input stay on sign-in with toasts, and a password reset needs a valid address.
 * A missing profile is asked to register, and the form validators judge an entry directly.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace TorteTix.Tests
{
	public class SignInTests
	{
		[Fact]
		public void VerifiedAccount_OpensItsProfile_AndTheNextStartResumesIt()
		{
			using (var h = new Harness())
			{
				h.Start();
				var screen = h.SignIn("daniel.brook@mail.example", "password1");
				Assert.Contains("== YOUR PROFILE ==", screen);
				Assert.Contains("\"Daniel Brook\"", screen);
				Assert.Equal(1, Settings.ProfileId);
				Assert.Equal("daniel.brook@mail.example", Xamarin.Insights.IdentifiedAs);
				Assert.Contains(h.Printed, l => l.StartsWith("[hub ridesharehub] registered"));

				Assert.Contains("== MAP ==", h.Start());
			}
		}

		[Fact]
		public void PasswordWithReservedCharacters_SignsIn()
		{
			using (var h = new Harness())
			{
				// The stored password becomes the service's hash of one holding ?, / and #,
				// characters that change a URL's meaning if sent unescaped.
				h.Data.Identities[0].Password = TorteTix.Server.MobileApi.Hash("pass?word/1#");
				h.Start();
				Assert.Contains("== YOUR PROFILE ==", h.SignIn("daniel.brook@mail.example", "pass?word/1#"));
			}
		}

		[Fact]
		public void UnverifiedAccount_GetsTheUnauthorisedPage_WhoseSignOutLeavesNobodySignedIn()
		{
			using (var h = new Harness())
			{
				h.Start();
				var screen = h.SignIn("anna.zammit@mail.example", "password5");
				Assert.Contains("available by invitation only", screen);
				Assert.Contains("or login using your email", h.Tap("Sign Out"));
				Assert.Equal(-1, Settings.ProfileId);
			}
		}

		[Fact]
		public void UnknownAccountOrInvalidInput_StaysOnSignInWithAToast()
		{
			using (var h = new Harness())
			{
				h.Start();
				Assert.Contains("== SIGN IN ==", h.SignIn("nobody@mail.example", "password1"));
				Assert.Contains("[toast] We could not find your account. Please try again.", h.Printed);

				// Each attempt breaks one rule: first an email without a dotted domain, then a
				// seven-character password; both give the same toast.
				h.Do("type 1 daniel.brook@mail", "type 2 password1", "tap 3");
				h.Do("type 1 daniel.brook@mail.example", "type 2 passwor", "tap 3");
				Assert.Equal(2, h.Printed.Count(l => l == "[toast] Please complete all fields"));
				Assert.Equal(-1, Settings.ProfileId);
			}
		}

		[Fact]
		public void ForgotPassword_RecordsTheResetForAValidAddressOnly()
		{
			using (var h = new Harness())
			{
				h.Start();
				h.Do("tap 2");
				h.Tap("Forgot Password?");
				h.Do("type 1 peter.vale@", "tap 2");
				Assert.Contains("[toast] Please input your email address", h.Printed);
				Assert.Empty(h.Data.PasswordResets);

				var screen = h.Do("type 1 peter.vale@mail.example", "tap 2");
				Assert.Contains("ALERT Reset Password: An email has been sent", screen);
				Assert.Equal("peter.vale@mail.example", h.Data.PasswordResets.Single().Email);
			}
		}

		[Fact]
		public void VisitorWithoutAccount_RegistersOnTheWebsite()
		{
			using (var h = new Harness())
			{
				h.Start();
				// Clearing the profile and calling the login callback directly reaches the case
				// where a sign-in brought back no profile.
				App.Profile = null;
				App.SuccessfulLoginAction();
				var screen = h.Settle();
				Assert.Contains("You have not registered yet", screen);
				h.Tap("Register");
				Assert.Contains("[browser] opened https://rideshare.example/membership", h.Printed);
			}
		}

		[Fact]
		public void Validators_JudgeTheirEntry()
		{
			// The validators are built on a bare entry outside any page, so IsValid is read
			// straight after each Text change.
			var entry = new FormEntry();
			var email = new EmailValidatorBehavior(entry);
			var minLength = new MinLengthValidatorBehavior(entry) { MinLength = 8 };
			var number = new NumberValidatorBehavior(entry);
			// The max-length behaviour cuts text to 8 characters: 123456789 becomes 12345678,
			// which then meets the minimum length of 8.
			entry.Behaviors.Add(new MaxLengthBehavior { MaxLength = 8 });

			entry.Text = "a@b.co";
			Assert.True(email.IsValid);
			Assert.False(minLength.IsValid);
			Assert.False(number.IsValid);
			foreach (var bad in new[] { "a@b", "ab.co", "a b@c.de", null })
			{
				entry.Text = bad;
				Assert.False(email.IsValid);
			}
			entry.Text = "1234567";
			Assert.True(number.IsValid);
			Assert.False(minLength.IsValid);
			entry.Text = "123456789";
			Assert.Equal("12345678", entry.Text);
			Assert.True(minLength.IsValid);
			entry.Text = "-1";
			// The minus sign makes "-1" invalid, although the seven-digit string passed.
			Assert.False(number.IsValid);
		}
	}
}
