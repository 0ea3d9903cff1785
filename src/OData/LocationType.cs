namespace TorteTix.OData
{
	/// <summary>
	/// Matches TorteTix.LocationType, Home = 1.
	/// </summary>
	public enum LocationType
	{
		Home = 1
	}
}
