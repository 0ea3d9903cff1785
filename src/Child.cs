/*
 * A parent's child as plain data: its ids, age, year, course and name.
 */
namespace TorteTix
{
	public class Child
	{
		public int Id { get; set; }
		public int ParentId { get; set; }
		public int ChildId { get; set; }
		public int Age { get; set; }
		public string Year { get; set; }
		public string Course { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
	}
}
