/*
 * Links a content item to a brand by their IDs.
 */
namespace RestaurantApp.Model
{
	public class SectionContentBrand : GenericObject
	{
		public long ContentID { get; set; }
		public long BrandID { get; set; }
	}
}
