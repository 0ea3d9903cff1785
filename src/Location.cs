/*
 * A stored place: its coordinates, street address, city and a LocationType.
 */
namespace TorteTix
{
	public class Location
	{
		public int Id { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string StreetAddress { get; set; }
		public string City { get; set; }
		public LocationType Type { get; set; }
	}
}
