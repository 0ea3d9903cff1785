/*
 * Holds a service-side location record. Coordinates travel as strings that the mapper parses with
 * invariant culture into doubles, and CityName maps to City.
 */
using System;

namespace TorteTix.OData
{  
    public class Location
    {
		public Location ()
		{
		}

		public int Id {
			get;
			set;
		}

		public int PersonId {
			get;
			set;
		}

		public string Latitude {
			get;
			set;
		}

		public string Longitude {
			get;
			set;
		}

		public string StreetAddress {
			get;
			set;
		}

		public string CityName {
			get;
			set;
		}

		public LocationType Type {
			get;
			set;
		}
    }
}
