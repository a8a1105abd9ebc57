/*
 * Describes an app section, placed in a tree through SectionParentID; SectionEnum gives fixed IDs,
 * with Loyalty and Rating at 111 and 112 rather than following on from 12.
 */
namespace RestaurantApp.Model
{
	public class Section : GenericObject
	{
		public enum SectionEnum {
			Login = 1,
			Home = 2,
			Brand = 3,
			Stores = 4,
			StoreProducts = 5,
			StoreDayMenu = 6,
			StoreGalery = 7,
			StoreInformations = 8,
			Notifications = 9,
			Company = 10,
			CompanyConcept = 11,
			CompanyContact = 12,
			Loyalty = 111,
			Rating = 112
		};
		public int SectionID { get; set; }
		public int? SectionParentID { get; set; }
		public int SectionTypeID { get; set; }
		public string DefaultName { get; set; }
		public string DefaultIcon { get; set; }
		public int DefaultPosition { get; set; }
	}
}
