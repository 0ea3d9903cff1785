/*
 * Plain data in the shape the service sends for a parent: personal and Facebook fields,
 * verification, payment and invite flags, and lists of children and locations.
 */
using System.Collections.Generic;

namespace TorteTix.OData
{
	/// <summary>
	/// Service record for a parent; Profile's Telephone is MobileNumber here.
	/// </summary>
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
		public bool SendInvite { get; set; }
		public List<Child> Children { get; set; }
		public List<Location> Locations { get; set; }
	}
}
