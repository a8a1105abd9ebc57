/*
 * Two shapes of the same base data. BaseDataResult wraps new stores, shadowed stores and suggested
 * products in StoreResult and ProductsResult objects, while BaseData holds them as plain lists.
 * Shoppings and Languages are plain lists in both.
 */
using System.Collections.Generic;
using RestaurantApp.Model;
namespace RestaurantApp
{
    public class BaseDataResult
    {
        public StoreResult NewStores { get; set; }
        public List<ShoppingObject> Shoppings { get; set; }
        public StoreResult StoresWithShadow { get; set; }
        public ProductsResult SuggestedProducts { get; set; }
        public List<Language> Languages { get; set; }
    }

    public class BaseData
    {
        public List<StoreObject> NewStores { get; set; }
        public List<ShoppingObject> Shoppings { get; set; }
        public List<StoreObject> StoresWithShadow { get; set; }
        public List<SectionProductObject> SuggestedProducts { get; set; }
        public List<Language> Languages { get; set; }
    }
}
