/*
 * Holds a product's daily slot for an upcoming day and turns its time strings into TimeSpan and
 * DateTime values, falling back instead of throwing.
 */
using System;
namespace RestaurantApp.Model
{

	public class SectionProductDailyForNextDays
	{
		public long ProductID { get; set; }
		public int DailyDayOfWeek { get; set; }
		public DateTime? DailyDate { get; set; }
		public String DailyStartTime { get;set; }
		public String DailyEndTime { get; set; }
		/// <summary>
		/// Needs three ':'-separated numbers, so "12:00:00" gives 12 hours; an empty or malformed
		/// string gives TimeSpan zero.
		/// </summary>
		public TimeSpan TimeDailyStart { get {
				try
				{
					if (!String.IsNullOrEmpty(this.DailyStartTime))
					{
                        var time = this.DailyStartTime.Split(':');
                        return new TimeSpan(int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
					}
				}
				catch (Exception e)
				{

				}
				return new TimeSpan();
			}
		}

		public TimeSpan TimeDailyEnd
		{
			get
			{
				try
				{
                    if (!String.IsNullOrEmpty(this.DailyEndTime))
                    {
                        var time = this.DailyEndTime.Split(':');
                        return new TimeSpan(int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
                    }
				}
				catch (Exception e)
				{

				}
				return new TimeSpan();
			}
		}

		/// <summary>
		/// Puts the start time on DailyDate's day, so "19:45:00" gives 19:45:00 on that date; with
		/// no date, no start time or a parse error it returns the current time instead.
		/// </summary>
		public DateTime DateTimeStart
		{
			get
			{
				try
				{
                    if (!String.IsNullOrEmpty(this.DailyStartTime))
                    {
						if (this.DailyDate.HasValue)
						{
							var time = this.DailyStartTime.Split(':');
							var date = this.DailyDate.Value;

							return new DateTime(date.Year, date.Month, date.Day, int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]));
						}
                    }
				}
				catch (Exception e)
				{

				}
				return DateTime.Now;
			}
		}
	}
}
