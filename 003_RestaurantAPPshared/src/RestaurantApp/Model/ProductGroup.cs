/*
 * Holds a store's product groups and their product links, and looks up a store's entry in the
 * manager's per-store cache, returning null when nothing is cached.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class ProductGroup
    {
        public List<SectionProductGroup> sectionProductGroups { get; set; }
        public List<SectionProductGroupProduct> sectionProductGroupProducts { get; set; }

        public static ProductGroup Get(Manager manager, long storeID)
        {
            Model.ProductGroup productGroup = null;

            if (!manager._PRODUCT_GROUPS.TryGetValue(storeID, out productGroup))
                return productGroup;

            return productGroup;
        }
    }
}
