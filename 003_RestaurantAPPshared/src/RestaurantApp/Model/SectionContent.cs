/*
 * One piece of section content for an application, with an optional parent, ordering flags and
 * optional scheduling and expiration times.
 */
using System;
namespace RestaurantApp.Model
{
	public class SectionContent : GenericObject
	{
		public long ContentID { get; set; }
		public long ApplicationID { get; set; }
		public Nullable<long> ContentParentID { get; set; }
		public int Position { get; set; }
		public bool DescentOrder { get; set; }
		public Nullable<DateTime> ExpirationDate { get; set; }
		public Nullable<DateTime> SchedulingDate { get; set; }
		public bool HasContent { get; set; }
	}
}
