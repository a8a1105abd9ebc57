/*
 * Links an image path to a resource type with a display position; ResourceType.Images filters
 * these by type.
 */
namespace RestaurantApp.Model
{
	public class ResourceTypeImage : GenericObject
	{
		public long? ID { get; set; }

		public long ResourceTypeImageID { get; set; }

		public long ResourceTypeID { get; set; }

		public string ImagePath { get; set; }

		public int Position { get; set; }
	}
}
