using System;

namespace RestaurantApp.Model
{
    public class HappyHourConfig : GenericObject
    {
        public long? ID { get; set; }
        public long HappyHourID { get; set; }
        public int DayOfWeek { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// DayOfWeek follows .NET numbering, with Sunday as 0. Both times are exclusive, so a
        /// window crossing midnight, such as 22:00 to 02:00, is never active.
        /// </summary>
        public bool Active()
        {
            if (DayOfWeek != (int)DateTime.Now.DayOfWeek) return false; //day of the week is not the current day
            if (StartTime >= DateTime.Now.TimeOfDay) return false; //hour is not ready to start
            if (EndTime <= DateTime.Now.TimeOfDay) return false; //hour is passed
            return true; //it's time for happy hour
        }
    }
}
