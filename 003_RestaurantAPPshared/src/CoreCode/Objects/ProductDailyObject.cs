/*
 * Holds a list of SectionProductDailyTypeObject in a private property, which code outside the
 * class cannot read or set.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class ProductDailyObject
    {
        private List<SectionProductDailyTypeObject> ProductDailyType { get; set; }
    }

}
