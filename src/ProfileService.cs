/*
 * Loads, saves and authenticates user profiles against a remote service, and is registered as a
 * Xamarin.Forms dependency for IProfileService. Lookups query Identity entries over OData with the
 * person's children and locations expanded, then map the linked person onto a Profile with
 * AutoMapper; saves map the other way. Driver lists, invitations, password hashing and password
 * resets go through plain GET requests to custom endpoints under Settings.ServiceUrl. Each method
 * builds its own ODataClient or request, so calls share no state, and every caught exception is
 * reported to Insights before being rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AutoMapper;
using TorteTix.OData;
using Newtonsoft.Json;
using Simple.OData.Client;
using Xamarin;

[assembly: Xamarin.Forms.Dependency(typeof(TorteTix.ProfileService))]

namespace TorteTix
{
	public class ProfileService : IProfileService
	{
		public ProfileService()
		{
		}

		public async Task<Profile> GetAsync(int id)
		{
			try
			{
				var client = new ODataClient(Service.ODataSettings);

				var identity = await client.For<Identity>()
					.Filter(x => x.PersonId == id)
					.Expand(x => x.Person.Children)
					.Expand(x => x.Person.Locations)
					.FindEntryAsync();
				// A missing identity yields null rather than an exception, and only the linked
				// Person is mapped, not the Identity itself.
				return identity == null ? null : Mapper.Map<Profile>(identity.Person);
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}

		public async Task<Profile> GetByFacebookIdAsync(string facebookId)
		{
			try
			{
				var client = new ODataClient(Service.ODataSettings);
				// This is the same lookup as GetAsync, keyed by FacebookId instead of PersonId;
				// FindEntryAsync returns a single entry even if more would match.
				var identity = await client.For<Identity>()
						.Filter(x => x.FacebookId == facebookId)
						.Expand(x => x.Person.Children)
						.Expand(x => x.Person.Locations)
						.FindEntryAsync();
				return identity == null ? null : Mapper.Map<Profile>(identity.Person);
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}

		public async Task<bool> SaveAsync(Profile profile)
		{
			try
			{
				var client = new ODataClient(Service.ODataSettings);

				var person = Mapper.Map<TorteTix.OData.Person>(profile);

				// An Id above zero marks a profile already stored on the server; zero or below
				// takes the create path.
				if (profile.Id > 0)
				{
					// Update: the stored children are replaced by the profile's
					foreach (var child in (await GetAsync(profile.Id)).Children)
					{
						// Children are keyed by the pair ParentId and Id, so both parts are needed
						// to address each stored entry.
						await
							client.For<Child>()
								.Key(new object[] { child.ParentId, child.Id })
								.DeleteEntryAsync();
					}
					// The old children are deleted first, then the person is updated, then the
					// profile's children are inserted. Children present in both versions therefore
					// end up as new entries with new ids.
					await client.For<TorteTix.OData.Person>()
						.Set(person)
						.UpdateEntryAsync();

					foreach (var child in profile.Children)
					{
						// Only Age is copied from each profile child, and ParentId always comes
						// from profile.Id.
						await 
							client.For<Child>()
								.Set(new { ParentId = profile.Id, Age = child.Age })
								.InsertEntryAsync();
					}
				}
				else
				{
					// Create
					await client.For<TorteTix.OData.Person>()
						.Set(person)
						.InsertEntryAsync();
				}

				return true;
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}

		public async Task<bool> SetHomeLocation(Profile profile, Location location)
		{
			try
			{
				var mapped_location = Mapper.Map<TorteTix.OData.Location>(location);

				var client = new ODataClient(Service.ODataSettings);
				// Only the first stored location counts as home. If the profile has any locations,
				// that entry is overwritten in place; otherwise a new one is inserted.
				if (profile.Locations.Count > 0)
				{
					await
						client.For<TorteTix.OData.Location>()
							.Key(profile.Locations.First().Id)
							.Set(new
							{
								PersonId = profile.Id,
								Latitude = mapped_location.Latitude,
								Longitude = mapped_location.Longitude,
								StreetAddress = mapped_location.StreetAddress,
								CityName = mapped_location.CityName,
								Type = mapped_location.Type
							})
							.UpdateEntryAsync();
				}
				else
				{
					// The new home's id is kept, so the next Set Home updates this entry.
					location.Id = (await
						client.For<TorteTix.OData.Location>()
							.Set(new
							{
								PersonId = profile.Id,
								Latitude = mapped_location.Latitude,
								Longitude = mapped_location.Longitude,
								StreetAddress = mapped_location.StreetAddress,
								CityName = mapped_location.CityName,
								Type = mapped_location.Type
							})
							.InsertEntryAsync()).Id;
				}

				return true;
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}

		public async Task<List<Profile>> GetDriversByUserIdAsync(int userId)
		{
			try
			{
				// The user id is the last path segment, so userId 42 requests
				// .../Custom/GetClosestParents/42. The body is read as a JSON array of persons.
				var tripRequest = WebRequest.Create(string.Format(Settings.ServiceUrl + "/Custom/GetClosestParents/{0}", userId));
				tripRequest.ContentType = "application/json";
				tripRequest.Headers.Add("api_token", "YOUR_API_TOKEN");
				tripRequest.Method = "GET";

				using (var response = await tripRequest.GetResponseAsync() as HttpWebResponse)
				{
					// A non-OK status is reported and returned as null instead of raising an
					// exception.
					if (response.StatusCode != HttpStatusCode.OK)
					{
						Insights.Report(new Exception(string.Format("GetDriversByUserIdAsync failed: {0}", userId)));
						return null;
					}

					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						string text = reader.ReadToEnd();
						var tripPersons = JsonConvert.DeserializeObject<List<TorteTix.OData.Person>>(text);
						return Mapper.Map<List<Profile>>(tripPersons);
					}
				}
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}

		public async Task<bool> InviteUser(int senderId, int recipientId)
		{
			try
			{
				// Both ids are path segments with the sender first, so 3 inviting 8 requests
				// .../Custom/InviteParent/3/8.
				var request = WebRequest.Create(string.Format(Settings.ServiceUrl + "/Custom/InviteParent/{0}/{1}", senderId, recipientId));
				request.ContentType = "application/json";
				request.Headers.Add("api_token", "YOUR_API_TOKEN");
				request.Method = "GET";

				using (var response = await request.GetResponseAsync() as HttpWebResponse)
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						Insights.Report(new Exception(string.Format("InviteUser failed: {0}/{1}", senderId, recipientId)));
						return false;
					}

					return true;
				}
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}

		public async Task<Profile> GetByUsernamePassAsync(string username, string password)
		{
			try
			{
				// Change password to a hash. It is escaped, so characters such as '?', '#' or '/'
				// stay part of the path segment.
				string hashedPassword = string.Empty;
				var request = WebRequest.Create(string.Format(Settings.ServiceUrl + "/Authentication/HashString/{0}", Uri.EscapeDataString(password)));
				request.ContentType = "application/json";
				request.Headers.Add("api_token", "YOUR_API_TOKEN");
				request.Method = "GET";

				using (var response = await request.GetResponseAsync() as HttpWebResponse)
				{
					if (response.StatusCode != HttpStatusCode.OK)
					{
						Insights.Report(new Exception("GetHashedString failed"));
						return null;
					}

					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						// Only the first line of the body is read. It holds a JSON value whose
						// string form becomes the hash that is compared against Identity.Password.
						var text = reader.ReadLine();
						var hashedpass = JsonConvert.DeserializeObject(text);
						hashedPassword = hashedpass.ToString();
					}
				}

				var client = new ODataClient(Service.ODataSettings);

				// The typed query is only used to build the command text. The extra args=showAll
				// parameter has to be appended before the query runs as an untyped lookup.
				string queryCommand = await client.For<Identity>()
						.Filter(x => x.Username == username && x.Password == hashedPassword)
						.Expand(x => x.Person.Children)
						.Expand(x => x.Person.Locations)
						.GetCommandTextAsync();
				queryCommand += "&args=showAll";
				var untypedIdentity = await client.FindEntryAsync(queryCommand);
				if (untypedIdentity == null)
				{
					return null;
				}
					
				// The untyped result is round-tripped through JSON into Identity so it can be
				// mapped like the typed lookups.
				var jsonTokenPersons = JsonConvert.SerializeObject(untypedIdentity);
				var identity = JsonConvert.DeserializeObject<Identity>(jsonTokenPersons);

				return Mapper.Map<Profile>(identity.Person);
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}

		public async Task ForgotPasswordAsync(string username)
		{
			try
			{
				var request = WebRequest.Create(string.Format(Settings.ServiceUrl + "/Authentication/ResetPassword/{0}/", username));
				request.ContentType = "application/json";
				request.Headers.Add("api_token", "YOUR_API_TOKEN");
				request.Method = "GET";

				using (var response = await request.GetResponseAsync() as HttpWebResponse)
				{
					// A non-OK status is only reported here. Nothing is returned or thrown for it,
					// so the caller sees the call as successful.
					if (response.StatusCode != HttpStatusCode.OK)
					{
						Insights.Report(new Exception(string.Format("ForgotPasswordAsync failed: {0}", username)));
					}
				}
			}
			catch (Exception ex)
			{
				Insights.Report(ex);
				throw ex;
			}
		}
	}
}
