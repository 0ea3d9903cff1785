// Replacement of the app's mobile API: the service's records, kept in one JSON file that every
// change is written back to.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorteTix.Server;

public class Person
{
	public int Id { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
	public string Email { get; set; }
	public string FacebookId { get; set; }
	public string FacebookUrl { get; set; }
	public bool FacebookVerified { get; set; }
	public string Gender { get; set; }
	public string DateOfBirth { get; set; }
	public string MobileNumber { get; set; }
	public string Locale { get; set; }
	public string Timezone { get; set; }
	public string SchoolName { get; set; }
	public string PictureUrl { get; set; }
	public bool IsVerified { get; set; }
	public bool IsPaid { get; set; }
}

public class Identity
{
	public int Id { get; set; }
	public int PersonId { get; set; }
	public string FacebookId { get; set; }
	public string Username { get; set; }
	public string Password { get; set; }
}

public class Child
{
	public int Id { get; set; }
	public int ParentId { get; set; }
	public int Age { get; set; }
	public string Year { get; set; }
	public string Course { get; set; }
	public string FirstName { get; set; }
	public string LastName { get; set; }
}

public class Location
{
	public int Id { get; set; }
	public int PersonId { get; set; }
	public string Latitude { get; set; }
	public string Longitude { get; set; }
	public string StreetAddress { get; set; }
	public string CityName { get; set; }
	public int Type { get; set; }
}

public class ChatMessage
{
	public int Id { get; set; }
	public int SenderId { get; set; }
	public int RecipientId { get; set; }
	public string Message { get; set; }
	public string ChatGroupIdentitfier { get; set; }
	public Person Sender { get; set; }
}

public record Invite(int SenderId, int RecipientId, DateTime At);
public record PasswordReset(string Email, DateTime At);
public record NewUserNotification(int PersonId, string Town, List<int> Notified, DateTime At);

public class Data
{
	public const int HomeType = 1;

	public string ApiToken { get; set; }
	public JObject Configuration { get; set; }
	public List<Person> Persons { get; set; } = new();
	public List<Identity> Identities { get; set; } = new();
	public List<Child> Children { get; set; } = new();
	public List<Location> Locations { get; set; } = new();
	public List<ChatMessage> ChatMessages { get; set; } = new();
	public List<Invite> Invites { get; set; } = new();
	public List<PasswordReset> PasswordResets { get; set; } = new();
	public List<NewUserNotification> Notifications { get; set; } = new();

	[JsonIgnore] public string Path { get; private set; }

	/// <summary>Requests being answered now (the chat hub's connections left out).</summary>
	[JsonIgnore] public int Requests;

	public static Data Load(string path)
	{
		var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(path));
		data.Path = path;
		return data;
	}

	public void Save()
	{
		lock (this) File.WriteAllText(Path, JsonConvert.SerializeObject(this, Formatting.Indented));
	}

	public Location Home(int personId) => Locations.FirstOrDefault(l => l.PersonId == personId && l.Type == HomeType);

	public static int NextId<T>(List<T> list, Func<T, int> id) => list.Count == 0 ? 1 : list.Max(id) + 1;

	/// <summary>Great-circle distance in kilometres between two points.</summary>
	public static double Km(double lat1, double lon1, double lat2, double lon2)
	{
		double rad(double d) => d * Math.PI / 180;
		var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
		return 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
	}
}
