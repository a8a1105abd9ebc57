/*
 * Builds one named product list per daily type that has at least one daily row, linking daily rows
 * to product objects by ProductID. A second type holds a product's daily window as "H:M:S" strings
 * and parses them into TimeSpan values, falling back to zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace RestaurantApp.Model
{

    public class SectionProductDailyTypeObject
    {

        public string Name { get; set; }
        public List<SectionProductObject> products { get; set; }


        public static List<SectionProductDailyTypeObject> GetSectionProductDailyTypeObject(IEnumerable<SectionProductDaily> productDaily, 
            IEnumerable<SectionProductDailyType> productDailyType, 
            IEnumerable<SectionProductObject> products)
        {
            var result = new List<SectionProductDailyTypeObject>();
            // The join keeps only types referenced by some daily row, so types without rows get no
            // entry; duplicates are removed as judged by SectionProductDailyTypeComparer.
            foreach (var pType in productDailyType.Join(productDaily, p => p.SectionProductDailyTypeID, t => t.SectionProductDailyTypeID, (p, t) => p).Distinct(new SectionProductDailyTypeComparer()))
            {
                // The full join is rebuilt for each type and then filtered to it. For example,
                // type A with daily rows for products 5 and 7, and a products list holding only 5,
                // gives A the list [5]. A product listed twice for a type appears twice.
                var results = from item in productDailyType.Join(productDaily, type => type.SectionProductDailyTypeID, daily => daily.SectionProductDailyTypeID, (type, daily) => new
                              {
                                  type,
                                  daily
                              })
                              join prod in products on item.daily.ProductID equals prod.product.ProductID
                              where item.type.SectionProductDailyTypeID == pType.SectionProductDailyTypeID
                              select prod;
                result.Add(new SectionProductDailyTypeObject()
                {
                    Name = pType.Name,
                    products = results.ToList<SectionProductObject>()
                });
            }

            return result;
        }
    }
    public class SectionProductDailyTypeProducts
    {
        public long ProductDailyTypeID { get; set; }
        public long ProductID { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public TimeSpan TimeDailyStart 
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(StartTime))
                    {
                        string[] timeSplit = StartTime.Split(':');
                        // Needs at least three colon-separated parts: "08:30:00" gives 8h30m,
                        // while "08:30" throws on the missing index and falls through to zero.
                        // Extra parts are ignored.
                        return new TimeSpan(int.Parse(timeSplit[0]), int.Parse(timeSplit[1]), int.Parse(timeSplit[2]));
                    }
                }
                catch (Exception)
                {
                    
                }
                // A null or empty string and any parse failure both yield TimeSpan.Zero, so a
                // missing time cannot be told apart from midnight.
                return new TimeSpan();
            } 
        
        }
        /// <summary>
        /// Parses EndTime by the same rules as TimeDailyStart, including the zero fallback.
        /// </summary>
        public TimeSpan TimeDailyEnd
        {
            get
            {
                try
                {
                    if (!string.IsNullOrEmpty(EndTime))
                    {
                        string[] timeSplit = EndTime.Split(':');
                        return new TimeSpan(int.Parse(timeSplit[0]), int.Parse(timeSplit[1]), int.Parse(timeSplit[2]));
                    }
                }
                catch (Exception)
                {
                }
                return new TimeSpan();
            }
        }

    }

}
