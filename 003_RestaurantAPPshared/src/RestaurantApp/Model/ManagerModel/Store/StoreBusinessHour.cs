/*
 * Describes one opening period of a store on a weekday and answers schedule questions from a list
 * of such periods. Each period is a start time parsed from TimeOpen plus WorkingTime minutes, so a
 * period can run past midnight into the next weekday. getString sorts periods by DayOfWeek and
 * merges consecutive days with equal start and length into ranges. isOpen finds the period
 * covering a moment, and GetNextOpenBusinessHour checks that first before looking ahead up to a
 * week. DayOfWeek follows System.DayOfWeek numbering, which isOpen compares against.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    public class StoreBusinessHour: GenericObject
    {
        public long Id { get; set; }
        public long StoreID { get; set; }
        public int DayOfWeek { get; set; }
        public string TimeOpen { get; set; }
        public string TimeClose { get; set; }


        /// <summary>
        /// Derived from GetTimeOpen plus WorkingTime minutes, not from TimeClose; "09:00:00" with
        /// 600 gives 19:00, while "22:00:00" with 180 gives 1.01:00, a TimeSpan longer than a day.
        /// </summary>
        public TimeSpan GetTimeClose()
        {
            TimeSpan end = GetTimeOpen();
            end = end.Add(TimeSpan.FromMinutes(WorkingTime));
            return end;
        }

        /// <summary>
        /// Length of the period in minutes, added to the parsed start time by every method here.
        /// </summary>
        public short WorkingTime { get; set; }



        /// <summary>
        /// Expects TimeOpen as three colon-separated numbers such as "08:30:00"; null, a two-part
        /// "08:30" or non-numeric text all fall into the catch and yield TimeSpan.Zero,
        /// indistinguishable from a real midnight start.
        /// </summary>
        public TimeSpan GetTimeOpen()
        {
            try
            {
                var ts = TimeOpen.Split(':');
                return new TimeSpan(Int32.Parse(ts[0]), Int32.Parse(ts[1]), Int32.Parse(ts[2]));
            }
            catch (Exception)
            { }
            return new TimeSpan();
        }

        /// <summary>
        /// The hh format shows only the hours component, so "22:00:00" with 180 minutes prints
        /// "22:00-01:00".
        /// </summary>
        public string GetString()
        {
            TimeSpan start = GetTimeOpen();
            TimeSpan end = start.Add(new TimeSpan(0, WorkingTime, 0));
            return start.ToString(@"hh\:mm") + "-" + end.ToString(@"hh\:mm");
        }

        /// <summary>
        /// Emits one line per run of consecutive days with identical TimeOpen and WorkingTime. Null
        /// or empty input gives an empty list, while any exception gives null. Example: Mon–Fri at
        /// "09:00:00"/480 and Sat at "10:00:00"/240 give a Mon-to-Fri line with 09:00 - 17:00 and a
        /// Sat line with 10:00 - 14:00, with day names in the current culture.
        /// </summary>
        public static List<string> getString(List<StoreBusinessHour> list,string language)
        {
            // _previous is the first entry of the current run and uniq its index; a run ends when
            // an entry's start or length differs from _previous.
            StoreBusinessHour _previous = null;
           
            TimeSpan t;
            
            string any = "{0} a {1} : {2} - {3}";
            string onlyone = "{0} : {1} - {2}";
            string onlydayString;
          

            List<string> all = new List<string>();

            int uniq = 0;
            if (list == null || list.Count == 0)
            {
                return all;
            }

            

            try
            {
                // Sorting makes equal days adjacent; the parameter is rebound, so the caller's
                // list keeps its order.
                list = list.OrderBy(x => (int)x.DayOfWeek).ToList();
                

                for (int i = 0; i < list.Count; i++)
                {
                    

                    if (_previous == null)
                        _previous = list[i];

                  

                    else if (_previous.TimeOpen != list[i].TimeOpen || _previous.WorkingTime != list[i].WorkingTime)
                    {
                        t = new TimeSpan(0, _previous.WorkingTime, 0);

                        // uniq == i - 1 means the run that just closed held a single day;
                        // otherwise it spans list[uniq] to list[i - 1].
                        if (uniq == (i - 1))
                            all.Add(String.Format(onlyone, getDayof(_previous.DayOfWeek, language), _previous.GetTimeOpen().ToString(@"hh\:mm"), _previous.GetTimeOpen().Add(t).ToString(@"hh\:mm")));
                        else all.Add(String.Format(any, getDayof(list[uniq].DayOfWeek, language), getDayof(list[(i - 1)].DayOfWeek, language), list[(i - 1)].GetTimeOpen().ToString(@"hh\:mm"), list[(i - 1)].GetTimeOpen().Add(t).ToString(@"hh\:mm")));


                        _previous = list[i];
                        uniq = i;
                    }

                }

                // The loop writes a run only when the next one begins, so the last run is written
                // here.
                t = new TimeSpan(0, _previous.WorkingTime, 0);

                if ((uniq == 0 && list.Count == 1) || uniq == list.Count - 1)
                {
                    onlydayString = getDayof(_previous.DayOfWeek, language);
                    all.Add(String.Format(onlyone, onlydayString, _previous.GetTimeOpen().ToString(@"hh\:mm"), _previous.GetTimeOpen().Add(t).ToString(@"hh\:mm")));
                }
                else all.Add(String.Format(any, getDayof(list[uniq].DayOfWeek, language), getDayof(list[list.Count - 1].DayOfWeek, language), _previous.GetTimeOpen().ToString(@"hh\:mm"), _previous.GetTimeOpen().Add(t).ToString(@"hh\:mm")));
            }
            catch (Exception)
            {

                return null;
            }
            
            return all;
        }


        /// <summary>
        /// A null list counts as closed; otherwise the local DateTime.Now is checked.
        /// </summary>
        public static bool isOpen(List<StoreBusinessHour> businessHours)
        {
            if (businessHours == null)
                return false;
			
			return isOpen(businessHours, DateTime.Now) != null;
        }

        /// <summary>
        /// Returns the first entry in list order that covers date; a null list throws. The first
        /// test covers the same day with both ends inclusive. The second covers spill past
        /// midnight: Monday "22:00:00" with 180 minutes ends at 25:00, so Tuesday 00:30 matches
        /// because 00:30 + 24h is 24:30 and Tuesday is (1 + 1) % 7. Exactly midnight is left to the
        /// first test by timenow &gt; 0.
        /// </summary>
        public static StoreBusinessHour isOpen(List<StoreBusinessHour> businessHours, DateTime date)
        {
            TimeSpan timenow = date.TimeOfDay;
            int dayOfWeek = (int)date.DayOfWeek;

            foreach (StoreBusinessHour t in businessHours)
            {

                if ((timenow >= t.GetTimeOpen() && timenow <= t.GetTimeOpen().Add(new TimeSpan(0, t.WorkingTime, 0)) && dayOfWeek == t.DayOfWeek))
                    return t;
                else if (timenow > new TimeSpan(0, 0, 0) && timenow.Add(new TimeSpan(24, 0, 0)) <= t.GetTimeOpen().Add(new TimeSpan(0, t.WorkingTime, 0)) && dayOfWeek == (t.DayOfWeek + 1) % 7)
                {
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the period open now, else the next to start. Example: Wednesday 20:00 with Wed
        /// "12:00:00" and Fri "09:00:00" entries: Wednesday's has already started and Thursday has
        /// none, so Friday's is returned.
        /// </summary>
        public static StoreBusinessHour GetNextOpenBusinessHour(List<StoreBusinessHour> businessHours)
        {
            DateTime now = DateTime.Now;
            int dayOfWeek = (int)now.DayOfWeek;
			var hourNow = now.TimeOfDay;

			if (businessHours == null)
				return null;
            var openNow = isOpen(businessHours, now);

            if (openNow != null)
                return openNow;

           

            // Ordering by day and then start time lets the today loop pick the soonest later start
            // and FirstOrDefault pick each day's earliest period.
            List<StoreBusinessHour> _SbH = businessHours.OrderBy(query => query.DayOfWeek).ThenBy(query => query.GetTimeOpen()).ToList();

            foreach (var item in _SbH.Where(query => query.DayOfWeek == dayOfWeek).ToList())
            {
                var end = item.GetTimeOpen();
                if (hourNow < end)
                {
                    return item;
                }
            }
            // Scanning starts tomorrow; i = 6 lands back on today, so when only today's
            // already-started periods exist, today's earliest one is returned. Entries with
            // DayOfWeek outside 0–6 are never chosen.
            int dayOfWeek_Open = (dayOfWeek == 6) ? 0 : dayOfWeek + 1;

            for (int i = 0; i < 7; i++)
            {
                var day = (dayOfWeek_Open + i) % 7;

                var resultsFiltered = _SbH.Where(query => query.DayOfWeek == day);

                openNow = resultsFiltered.FirstOrDefault();
                if (openNow != null)
                {
                    return openNow;
                }
            }
            return null;
        }
        /// <summary>
        /// Builds a May 2016 date whose day of month is day + 1; 1 May 2016 was a Sunday, so 0
        /// gives Sunday and 6 Saturday. "ddd" abbreviates it in the current culture, independent of
        /// the language argument. Values above 7 return null, and negative ones make the DateTime
        /// constructor throw.
        /// </summary>
        private static string getDayof(int day,string language)
        {
            if (day > 7)
                return null;

            DateTime d = new DateTime(2016, 5, day + 1);
          
              return d.ToString("ddd");
        }
    }
}
