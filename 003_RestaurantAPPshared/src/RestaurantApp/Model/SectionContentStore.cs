/*
 * Links a content item to a store by ContentID and StoreID.
 */
using System;
namespace RestaurantApp.Model
{
	public class SectionContentStore : GenericObject
	{
		public Nullable<long> ID { get; set; }
		public long ContentID { get; set; }
		public long StoreID { get; set; }
	}
}
