/*
 * Image attached to a content item, with its display position and a published flag.
 */
using System;
namespace RestaurantApp.Model
{
	public class SectionContentImage: GenericObject
	{
		public Nullable<long> ID { get; set; }
		public long ImageID { get; set; }
		public long ContentID { get; set; }
		public string ImagePath { get; set; }
		public int Position { get; set; }
		public bool Published { get; set; }
	}
}
