/*
 * Per-language name and description of a resource type, keyed by ResourceTypeID and LanguageID.
 */
namespace RestaurantApp.Model
{
	public class ResourceTypeTranslate : GenericObject
	{
		public long? ID { get; set; }
		public long ResourceTypeID { get; set; }
		public long LanguageID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
