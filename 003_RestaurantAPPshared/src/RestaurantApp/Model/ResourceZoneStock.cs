/*
 * Stock count of one resource type in one zone; Stock may be null.
 */
namespace RestaurantApp.Model
{
	public class ResourceZoneStock
	{
		public long ResourceZoneID { get; set; }

		public long ResourceTypeID { get; set; }
		
		public int? Stock { get; set; }
	}
}
