// Replacement for Simple.OData.Client (not served): the calls the app makes, as real OData v4
// requests over HTTP. Filters (== and &&), expands (nested paths), keys and entry bodies are
// turned into the request; entries come back from the service's JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Simple.OData.Client
{
	public static class V4Adapter
	{
		/// <summary>Keeps the OData v4 adapter linked in; this replacement speaks v4 only.</summary>
		public static void Reference() { }
	}

	public class ODataClientSettings
	{
		public Uri BaseUri { get; set; }
		public Action<HttpRequestMessage> BeforeRequest { get; set; }
	}

	public class WebRequestException : Exception
	{
		public WebRequestException(HttpStatusCode code, string body) : base($"{(int)code} {code}: {body}") { Code = code; }
		public HttpStatusCode Code { get; }
	}

	public class ODataClient
	{
		static readonly HttpClient http = new HttpClient();
		readonly ODataClientSettings settings;

		public ODataClient(ODataClientSettings settings) { this.settings = settings; }

		public BoundClient<T> For<T>() where T : class => new BoundClient<T>(this);

		/// <summary>The first entry that a command text (as GetCommandTextAsync gives it) finds, untyped.</summary>
		public async Task<IDictionary<string, object>> FindEntryAsync(string commandText)
		{
			var entry = (await SendAsync(HttpMethod.Get, commandText, null))?["value"]?.FirstOrDefault() as JObject;
			return entry?.ToObject<Dictionary<string, object>>();
		}

		internal async Task<JObject> SendAsync(HttpMethod method, string relative, object body)
		{
			var request = new HttpRequestMessage(method, new Uri(settings.BaseUri.ToString().TrimEnd('/') + "/" + relative));
			if (body != null)
				request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			settings.BeforeRequest?.Invoke(request);
			using (var response = await http.SendAsync(request))
			{
				var text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode) throw new WebRequestException(response.StatusCode, text);
				return string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text);
			}
		}
	}

	public class BoundClient<T> where T : class
	{
		readonly ODataClient client;
		readonly List<string> filters = new List<string>();
		readonly List<string> expands = new List<string>();
		object[] key;
		object value;

		internal BoundClient(ODataClient client) { this.client = client; }

		public BoundClient<T> Filter(Expression<Func<T, bool>> filter) { filters.Add(Translate(filter.Body)); return this; }
		public BoundClient<T> Expand(Expression<Func<T, object>> expand) { expands.Add(Path(expand.Body)); return this; }
		public BoundClient<T> Key(params object[] key) { this.key = key; return this; }
		public BoundClient<T> Set(object value) { this.value = value; return this; }

		public Task<string> GetCommandTextAsync() => Task.FromResult(CommandText());

		public async Task<T> FindEntryAsync() => (await FindEntriesAsync()).FirstOrDefault();

		public async Task<IEnumerable<T>> FindEntriesAsync()
		{
			var result = await client.SendAsync(HttpMethod.Get, CommandText(), null);
			if (key != null) return new[] { result.ToObject<T>() };
			return ((JArray)result["value"]).ToObject<List<T>>();
		}

		public async Task<T> InsertEntryAsync() => (await client.SendAsync(HttpMethod.Post, SetName, value))?.ToObject<T>();

		public async Task<T> UpdateEntryAsync()
		{
			await client.SendAsync(HttpMethod.Patch, SetName + KeyText(key ?? new[] { value.GetType().GetProperty("Id").GetValue(value) }), value);
			return value as T;
		}

		public Task DeleteEntryAsync() => client.SendAsync(HttpMethod.Delete, SetName + KeyText(key), null);

		static string SetName
		{
			get
			{
				var name = typeof(T).Name;
				// Entity-set names come from a fixed rule here rather than from the service's
				// metadata, as Simple.OData.Client does. Child gives Children. A name ending in y
				// swaps it for ies, so Identity gives Identities. Any other name gets an s, so
				// Person gives Persons.
				return name == "Child" ? "Children" : name.EndsWith("y") ? name.Substring(0, name.Length - 1) + "ies" : name + "s";
			}
		}

		string CommandText()
		{
			var query = new List<string>();
			if (filters.Count > 0) query.Add("$filter=" + Uri.EscapeDataString(string.Join(" and ", filters)));
			if (expands.Count > 0) query.Add("$expand=" + string.Join(",", expands));
			return SetName + (key != null ? KeyText(key) : "") + (query.Count > 0 ? "?" + string.Join("&", query) : "");
		}

		static string KeyText(object[] key) => "(" + string.Join(",", key.Select(Literal)) + ")";

		static string Literal(object v) =>
			v == null ? "null" : v is string s ? "'" + s.Replace("'", "''") + "'" : v is bool b ? (b ? "true" : "false")
			: v is Enum ? Convert.ToInt32(v).ToString() : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);

		static string Translate(Expression e)
		{
			if (e is BinaryExpression b)
			{
				if (b.NodeType == ExpressionType.AndAlso) return $"{Translate(b.Left)} and {Translate(b.Right)}";
				if (b.NodeType == ExpressionType.Equal)
				{
					var left = Unwrap(b.Left);
					var right = Unwrap(b.Right);
					return IsParameterPath(left) ? $"{Path(left)} eq {Literal(Evaluate(right))}" : $"{Path(right)} eq {Literal(Evaluate(left))}";
				}
			}
			// Only == and && are turned into $filter text here. Any other operator, method call or
			// bare boolean member throws. Simple.OData.Client also translates comparisons such as
			// != and <, as well as || and string functions.
			throw new NotSupportedException("Filter not supported: " + e);
		}

		static Expression Unwrap(Expression e) => e is UnaryExpression u && u.NodeType == ExpressionType.Convert ? u.Operand : e;

		static bool IsParameterPath(Expression e)
		{
			while (e is MemberExpression m) e = m.Expression;
			return e is ParameterExpression;
		}

		static object Evaluate(Expression e) => Expression.Lambda(e).Compile().DynamicInvoke();

		static string Path(Expression e)
		{
			e = Unwrap(e);
			var parts = new List<string>();
			while (e is MemberExpression m) { parts.Insert(0, m.Member.Name); e = m.Expression; }
			return string.Join("/", parts);
		}
	}
}
