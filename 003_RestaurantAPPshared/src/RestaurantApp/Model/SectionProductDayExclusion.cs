/*
 * Plain data pairing a product ID with an integer day-of-week value.
 */
using System;

namespace RestaurantApp.Model
{
    public class SectionProductDayExclusion
    {
        public long ProductID { get; set; }
        public int DayOfWeek { get; set; }

    }
}
