/*
 * Per-language name and description of a zone, keyed by ResourceZoneID and LanguageID.
 */
namespace RestaurantApp.Model
{
	public class ResourceZoneTranslate : GenericObject
	{
		public long? ID { get; set; }
		public long ResourceZoneID { get; set; }
		public long LanguageID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
	}
}
