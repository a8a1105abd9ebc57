/*
 * Pairs converted stores and products from SearchStoresAndProducts; both stay null when that
 * search fails.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class StoresAndProducts
    {
        public List<SectionProductObject> Products { get; set; }
        public List<StoreObject> Stores { get; set; }
    }
}
