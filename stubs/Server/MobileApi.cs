// Replacement of the app's mobile API (ASP.NET Core on 127.0.0.1), written from the app's calls:
// configuration, authentication, the OData sets that ProfileService and ChatServices read and
// write, the custom queries, the new-user notification and the chat hub. Every call must carry the
// api_token header.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TorteTix.Server;

public static class MobileApi
{
	const double NearbyKm = 5;

	/// <summary>Starts the service on the data file; the URL it listens on is in Address.</summary>
	public static async Task<WebApplication> StartAsync(string dataPath, string url = "http://127.0.0.1:0")
	{
		var data = Data.Load(dataPath);
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
		builder.WebHost.UseUrls(url);
		builder.Logging.ClearProviders();
		builder.Services.AddSingleton(data);
		builder.Services.AddSignalR();
		var app = builder.Build();

		app.Use(async (context, next) =>
		{
			if (context.Request.Headers["api_token"] != data.ApiToken)
			{
				context.Response.StatusCode = StatusCodes.Status401Unauthorized;
				return;
			}
			bool counted = !context.Request.Path.StartsWithSegments("/ChatHub");
			if (counted) Interlocked.Increment(ref data.Requests);
			try { await next(); }
			finally { if (counted) Interlocked.Decrement(ref data.Requests); }
		});

		app.MapGet("/Configurations/", () => Json(data.Configuration));

		// The password is read from the raw path: routing leaves an escaped '/' (%2F) undecoded.
		app.MapGet("/Authentication/HashString/{password}", (HttpContext context) =>
			Json(Hash(Uri.UnescapeDataString(context.Features.Get<IHttpRequestFeature>().RawTarget.Split('/').Last()))));

		app.MapGet("/Authentication/ResetPassword/{email}/", (string email) =>
		{
			var known = data.Persons.Any(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase))
				|| data.Identities.Any(i => string.Equals(i.Username, email, StringComparison.OrdinalIgnoreCase));
			if (known)
			{
				lock (data) data.PasswordResets.Add(new PasswordReset(email, DateTime.UtcNow));
				data.Save();
			}
			return Json(known);
		});

		app.MapGet("/Custom/GetClosestParents/{id:int}", (int id) => Json(ClosestParents(data, id)));

		app.MapGet("/Custom/InviteParent/{senderId:int}/{recipientId:int}", (int senderId, int recipientId) =>
		{
			if (data.Persons.All(p => p.Id != recipientId)) return Results.NotFound();
			lock (data) data.Invites.Add(new Invite(senderId, recipientId, DateTime.UtcNow));
			data.Save();
			return Json(true);
		});

		app.MapGet("/Custom/GetChatGroupIdentifier/{profile1Id:int}/{profile2Id:int}", (int profile1Id, int profile2Id) =>
			Json(RoomOf(profile1Id, profile2Id)));

		app.MapGet("/Notifications/NewUser/{id:int}", (int id) =>
		{
			var person = data.Persons.FirstOrDefault(p => p.Id == id);
			var home = data.Home(id);
			if (person == null || home == null) return Results.NotFound();
			var told = data.Persons.Where(p => p.Id != id && p.SchoolName == person.SchoolName && data.Home(p.Id)?.CityName == home.CityName)
				.Select(p => p.Id).ToList();
			lock (data) data.Notifications.Add(new NewUserNotification(id, home.CityName, told, DateTime.UtcNow));
			data.Save();
			return Json(told);
		});

		app.MapMethods("/{resource}", new[] { "GET", "POST", "PATCH", "PUT", "DELETE" }, (HttpContext context, string resource) => OData(context, data, resource));

		app.MapHub<ChatHub>("/ChatHub");

		await app.StartAsync();
		return app;
	}

	public static string Address(this WebApplication app) =>
		app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

	/// <summary>The room of two parents: the same whichever order they are given in.</summary>
	public static string RoomOf(int a, int b) => $"{Math.Min(a, b)}_{Math.Max(a, b)}";

	public static string Hash(string text) =>
		Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text)));

	static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

	/// <summary>The other parents of the user's school whose home is near the user's home, nearest first.</summary>
	static JArray ClosestParents(Data data, int id)
	{
		var user = data.Persons.FirstOrDefault(p => p.Id == id);
		var home = data.Home(id);
		var result = new JArray();
		if (user == null || home == null) return result;
		double lat = Parse(home.Latitude), lon = Parse(home.Longitude);
		var near = from p in data.Persons
				   where p.Id != id && p.SchoolName == user.SchoolName
				   let h = data.Home(p.Id)
				   where h != null
				   let km = Data.Km(lat, lon, Parse(h.Latitude), Parse(h.Longitude))
				   where km <= NearbyKm
				   orderby km
				   select p;
		foreach (var p in near)
		{
			var json = PersonJson(data, p, true, true);
			json["SendInvite"] = !p.IsVerified && !data.Invites.Any(i => i.SenderId == id && i.RecipientId == p.Id);
			result.Add(json);
		}
		return result;
	}

	static double Parse(string s) => double.Parse(s, CultureInfo.InvariantCulture);

	static JObject PersonJson(Data data, Person p, bool children, bool locations)
	{
		var json = JObject.FromObject(p);
		if (children) json["Children"] = JArray.FromObject(data.Children.Where(c => c.ParentId == p.Id));
		if (locations) json["Locations"] = JArray.FromObject(data.Locations.Where(l => l.PersonId == p.Id));
		return json;
	}

	/// <summary>The OData sets: GET with $filter (eq, and) and $expand, GET/PATCH/DELETE by key, POST.</summary>
	static async Task<IResult> OData(HttpContext context, Data data, string resource)
	{
		var m = Regex.Match(resource, @"^(\w+)(?:\(([^)]*)\))?$");
		if (!m.Success) return Results.NotFound();
		var set = m.Groups[1].Value;
		var key = m.Groups[2].Success ? m.Groups[2].Value.Split(',').Select(k => int.Parse(k.Trim('\''))).ToArray() : null;
		var expand = ((string)context.Request.Query["$expand"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
		var method = context.Request.Method;
		JObject body = null;
		if (method != "GET" && method != "DELETE")
			body = JObject.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());

		lock (data)
		{
			switch (set)
			{
				case "Identities":
					if (method != "GET") return Results.StatusCode(405);
					bool showAll = context.Request.Query["args"] == "showAll";
					var identities = data.Identities
						.Where(i => showAll || data.Persons.Any(p => p.Id == i.PersonId && p.IsVerified))
						.Select(i =>
						{
							var json = JObject.FromObject(i);
							var person = data.Persons.FirstOrDefault(p => p.Id == i.PersonId);
							if (person != null && expand.Any(e => e.StartsWith("Person")))
								json["Person"] = PersonJson(data, person, expand.Contains("Person/Children"), expand.Contains("Person/Locations"));
							return json;
						});
					return Query(context, identities);
				case "Persons":
					return Entity(context, method, key, body, data, data.Persons, (p, k) => p.Id == k[0],
						p => PersonJson(data, p, expand.Contains("Children"), expand.Contains("Locations")));
				case "Children":
					return Entity(context, method, key, body, data, data.Children, (c, k) => k.Length == 2 ? c.ParentId == k[0] && c.Id == k[1] : c.Id == k[0], c => JObject.FromObject(c));
				case "Locations":
					return Entity(context, method, key, body, data, data.Locations, (l, k) => l.Id == k[0], l => JObject.FromObject(l));
				case "ChatMessages":
					if (method != "GET") return Results.StatusCode(405);
					return Query(context, data.ChatMessages.Select(c =>
					{
						var json = JObject.FromObject(c);
						json["Sender"] = expand.Contains("Sender") ? JObject.FromObject(data.Persons.First(p => p.Id == c.SenderId)) : null;
						return json;
					}));
				default:
					return Results.NotFound();
			}
		}
	}

	static IResult Query(HttpContext context, IEnumerable<JObject> entries)
	{
		var filter = (string)context.Request.Query["$filter"];
		var clauses = filter == null ? new List<(string Path, string Value)>()
			: Regex.Matches(filter, @"([\w/]+) eq ('(?:[^']|'')*'|[^ ]+)").Select(c => (Path: c.Groups[1].Value, Value: Literal(c.Groups[2].Value))).ToList();
		var found = entries.Where(e => clauses.All(c => string.Equals(Value(e.SelectToken(c.Path.Replace('/', '.'))), c.Value, StringComparison.Ordinal)));
		return Json(new JObject { ["value"] = new JArray(found) });
	}

	static string Literal(string text) => text.StartsWith("'") ? text.Substring(1, text.Length - 2).Replace("''", "'") : text;

	static string Value(JToken token) => token == null || token.Type == JTokenType.Null ? "null"
		: token.Type == JTokenType.Boolean ? ((bool)token ? "true" : "false") : token.ToString();

	static IResult Entity<T>(HttpContext context, string method, int[] key, JObject body, Data data, List<T> list, Func<T, int[], bool> matches, Func<T, JObject> toJson) where T : class
	{
		if (method == "POST")
		{
			var id = Data.NextId(list, e => (int)typeof(T).GetProperty("Id").GetValue(e));
			body["Id"] = id;
			Strip(body);
			var entity = body.ToObject<T>();
			list.Add(entity);
			data.Save();
			return Results.Content(toJson(entity).ToString(), "application/json", statusCode: 201);
		}
		if (key == null)
			return method == "GET" ? Query(context, list.Select(toJson)) : Results.StatusCode(405);
		var found = list.FirstOrDefault(e => matches(e, key));
		if (found == null) return Results.NotFound();
		switch (method)
		{
			case "GET":
				return Json(toJson(found));
			case "DELETE":
				list.Remove(found);
				data.Save();
				return Results.NoContent();
			default:
				body.Remove("Id");
				Strip(body);
				JsonConvert.PopulateObject(body.ToString(), found);
				data.Save();
				return Results.NoContent();
		}
	}

	/// <summary>Drops what the app may not write: expanded records, and the membership and verification, which the website sets.</summary>
	static void Strip(JObject body)
	{
		foreach (var p in body.Properties().ToList())
			if (p.Value.Type == JTokenType.Array || p.Value.Type == JTokenType.Object || p.Name == "IsPaid" || p.Name == "IsVerified" || p.Name == "SendInvite")
				p.Remove();
	}
}

/// <summary>The chat hub: a room is a group; a sent message is stored with its sender and goes to everyone in its room.</summary>
public class ChatHub : Hub
{
	readonly Data data;
	public ChatHub(Data data) { this.data = data; }

	public Task JoinRoom(string room) => Groups.AddToGroupAsync(Context.ConnectionId, room);

	public Task LeaveRoom(string room) => Groups.RemoveFromGroupAsync(Context.ConnectionId, room);

	/// <summary>Joins every room the parent has messages in.</summary>
	public async Task JoinGroups(int profileId)
	{
		List<string> rooms;
		lock (data) rooms = data.ChatMessages.Where(m => m.SenderId == profileId || m.RecipientId == profileId).Select(m => m.ChatGroupIdentitfier).Distinct().ToList();
		foreach (var room in rooms) await Groups.AddToGroupAsync(Context.ConnectionId, room);
	}

	public async Task Send(ChatMessage message)
	{
		lock (data)
		{
			message.Id = Data.NextId(data.ChatMessages, m => m.Id);
			message.ChatGroupIdentitfier = MobileApi.RoomOf(message.SenderId, message.RecipientId);
			data.ChatMessages.Add(message);
			data.Save();
		}
		var sent = new ChatMessage
		{
			Id = message.Id, SenderId = message.SenderId, RecipientId = message.RecipientId, Message = message.Message,
			ChatGroupIdentitfier = message.ChatGroupIdentitfier, Sender = data.Persons.FirstOrDefault(p => p.Id == message.SenderId)
		};
		await Clients.Group(message.ChatGroupIdentitfier).SendAsync("AddMessage", sent);
	}
}
