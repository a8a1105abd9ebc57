/*
 * Places a product in a store's daily list for one day of the week, with a type and a position.
 */
using System;
namespace RestaurantApp.Model
{
	public class SectionProductDaily :GenericObject
	{
		public long SectionProductDailyID { get; set; }
		public short SectionProductDailyTypeID { get; set; }
		public long ProductID { get; set; }
		public long StoreID { get; set; }
		public short DayOfWeek { get; set; }
		public int Position { get; set; }
	}
}
