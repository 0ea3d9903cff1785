namespace TorteTix.OData
{
	/// <summary>
	/// Service record of how a person signs in: by Facebook id, or by username and password hash.
	/// </summary>
	public class Identity
	{
		public int Id { get; set; }
		public int PersonId { get; set; }
		public string FacebookId { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public Person Person { get; set; }
	}
}
