/*
 * Holds a product as shown in a section, with price, rating, stock and daily availability, plus a
 * small type for one allergen entry of a product. Daily start and end times arrive as strings and
 * are turned into TimeSpans by two parsing methods that fall back to zero instead of throwing.
 */
using System;

namespace RestaurantApp.Model
{
	public class SectionProduct : GenericObject
	{
		public long ProductID { get; set; }

		public Nullable<long> ProductFamilyID { get; set; }

		public long CompanyID { get; set; }

		public Nullable<int> ProductTypeID { get; set; }

		public string ProductExternalName { get; set; }

		public int Position { get; set; }

		public Nullable<decimal> Price { get; set; }

		public Nullable<decimal> AverageRating { get; set; }

		public int TotalVotes { get; set; }

		public bool IsDailyProduct { get; set; }

		public string DailyStartTime { get; set; }

		public string DailyEndTime { get; set; }

		/// <summary>
		/// Values meant for SuggestionMode, which is stored as a nullable short rather than as this
		/// enum.
		/// </summary>
		public enum SuggestionModeEnum {
			OutsideMenu = 1,
			InsideMenu = 2,
			Both = 3
		};

		public Nullable<long> ProductExternalID { get; set; }
		public Nullable<int> ProductionTime { get; set; }
		public Nullable<int> ProductionTimeType { get; set; }
		public Nullable<long> ProductBase { get; set; }
		public Nullable<decimal> MaxQuantityPerRequest { get; set; }
		public string NutritionalLink { get; set; }
		public Nullable<decimal> Stock { get; set; }
		public Nullable<long> ProductParentId { get; set; }
		public string SKU { get; set; }
		public string BarCode { get; set; }
		public string ProductType { get; set; }
		public Nullable<bool> Available { get; set; }
		public Nullable<DateTime> StartDate { get; set; }
		public Nullable<DateTime> EndDate { get; set; }
		public Nullable<short> SuggestionMode { get; set; }

			
		/// <summary>
		/// Splits DailyStartTime on ':' into hours, minutes and seconds, so "07:30:00" gives 7h 30m
		/// 0s; a null, shorter or non-numeric value lands in the catch and yields TimeSpan zero, so
		/// zero cannot be told apart from a failed parse.
		/// </summary>
		public TimeSpan GetDailyStartTime()
		{
			try
			{
				var values = this.DailyStartTime.Split (':');

				return new TimeSpan (int.Parse (values [0]), int.Parse (values [1]), int.Parse (values [2]));
			} catch (Exception e) { }

			return new TimeSpan ();
		}

		/// <summary>
		/// Same parsing and zero fallback as GetDailyStartTime, applied to DailyEndTime.
		/// </summary>
		public TimeSpan GetDailyEndTime()
		{
			try
			{
				var values = this.DailyEndTime.Split (':');

				return new TimeSpan (int.Parse (values [0]), int.Parse (values [1]), int.Parse (values [2]));
			} catch (Exception e) { }

			return new TimeSpan ();
		}

	}

	public class SectionProductAllergenProduct
	{
		public long ProductID { get; set; }
		public string Image { get; set; }
		public string Name { get; set; }
	}

}
