/*
 * Describes a named daily time window of a company and compares such windows by ID alone.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
	public class SectionProductDailyType : GenericObject
	{
		public long SectionProductDailyTypeID { get; set; }
		public long CompanyID { get; set; }
		public string Name { get; set; }
		public string StartTime { get; set; }
		public string EndTime { get; set; }
		/// <summary>
		/// TimeSpan.Parse throws on a null or malformed StartTime, unlike the catch-based parsers
		/// in the other daily models.
		/// </summary>
		public TimeSpan StartTimeDate { get { return TimeSpan.Parse(this.StartTime); } }
		public TimeSpan EndTimeDate { get { return TimeSpan.Parse(this.EndTime); } }

	}

	/// <summary>
	/// Two types with the same SectionProductDailyTypeID count as equal, for LINQ calls such as
	/// Distinct; a null argument throws.
	/// </summary>
	class SectionProductDailyTypeComparer : IEqualityComparer<SectionProductDailyType>
	{
		public bool Equals(SectionProductDailyType x, SectionProductDailyType y)
		{
			return x.SectionProductDailyTypeID == y.SectionProductDailyTypeID;
		}

		public int GetHashCode(SectionProductDailyType obj)
		{
			return obj.SectionProductDailyTypeID.GetHashCode();
		}
	}
}
