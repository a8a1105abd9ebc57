/*
 * Data for a promoted product: a start and end date, an image and product names. It carries child
 * collections of weekly schedules, translations, stores and brands, each tied back by HighlightID.
 * Everything is a public field rather than a property.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class SectionProductHighlight
    {
        public long HighlightID;
        public long CompanyID;
        public long ProductID;
        public DateTime StartDate;
        public DateTime EndDate;
        public String ImageUrl;
        public int? Position;
        public String ProductName;
        public String ProductExternalName;
        public String ProductImage;

        /// <summary>
        /// Schedules and Translations are lists, while Stores and Brands are only enumerables.
        /// </summary>
        public IList<SectionProductHighlightSchedule> Schedules;
        public IList<SectionProductHighlightTranslation> Translations;
        public IEnumerable<SectionProductHighlightStore> Stores;
        public IEnumerable<SectionProductHighlightBrand> Brands;
    }

    public class SectionProductHighlightBrand
    {
        public long HighlightID;
        public long BrandID;
    }
    public class SectionProductHighlightSchedule
    {
        public long HighlightID;
        /// <summary>
        /// Uses System.DayOfWeek, unlike the plain int day used by SectionProductDayExclusion.
        /// </summary>
        public DayOfWeek WeekDay;
        public TimeSpan? StartHour;
        public TimeSpan? EndHour;
    }

    public class SectionProductHighlightStore
    {
        public long HighlightID;
        public long StoreID;
    }

    public class SectionProductHighlightTranslation
    {
        public long HighlightID;
        public int LanguageID;
        public string Name;
        public string Description;
    }
}
