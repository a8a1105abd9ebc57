/*
 * Links a content item to a section by ContentID and SectionID.
 */
using System;
namespace RestaurantApp.Model
{
	public class SectionContentSection : GenericObject
	{
		public Nullable<long> ID { get; set; }
		public long ContentID { get; set; }
		public int SectionID { get; set; }
	}
}
