/*
 * Describes a bookable time slot and its per-language name and description. Times are stored as
 * strings and parsed to TimeSpan on every read. ResourceMatrix uses Overlay to match cart items to
 * a requested period and uses Selected to choose the period Reserve adds to the cart.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class ResourcePeriod : GenericObject
    {
        public long ResourcePeriodID { get; set; }
        public long CompanyID { get; set; }
        public string StartingTime { get; set; }
        public string EndingTime { get; set; }
        /// <summary>
        /// Each read parses the string again; a null or badly formatted value throws, and so does
        /// any Overlay call that reads it.
        /// </summary>
        public TimeSpan StartingTimeT => TimeSpan.Parse(this.StartingTime);
        public TimeSpan EndingTimeT => TimeSpan.Parse(this.EndingTime);
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal? Price { get; set; }
        public bool Selected { get; set; }

        /// <summary>
        /// Half-open overlap: periods that only touch do not overlap, e.g. 12:00–15:00 against
        /// 15:00–18:00 is false. This differs from the DateTime Overlay in ResourceMatrix, which
        /// counts shared endpoints.
        /// </summary>
        public bool Overlay(ResourcePeriod p)
        {
            var TS = StartingTimeT;
            var BS = p.StartingTimeT;
            var TE = EndingTimeT;
            var BE = p.EndingTimeT ;
            if (TS >= BS && TS < BE)
                return true;

            if (TE <= BE && TE > BS)
                return true;
            if (TS <= BS && TE >= BE)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the ResourcesPeriod list of the store object from GetStore without copying it.
        /// </summary>
        public static List<ResourcePeriod> Get(Manager manager, long storeID)
        {

            var store = manager.GetStore(storeID);
            return store.ResourcesPeriod;

        }

    }
    public class ResourcePeriodTranslate : GenericObject
    {
        public long? ID { get; set; }
        public long ResourcePeriodID { get; set; }
        public long LanguageID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

    }
}
