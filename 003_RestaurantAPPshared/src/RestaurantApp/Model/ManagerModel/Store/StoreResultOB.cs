/*
 * Response shapes for the store queries: StoreResult carries store rows plus side lists that
 * StoreOB.Convert matches to stores by id, and StoresAndProductsResult nests one with products for
 * the combined search.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class StoreResult
    {
        public List<StoreOB> Stores { get; set; }
        public List<CharacteristicOption> Characteristic { get; set; }

        public List<StoreDeliveryProvider> DeliveryCosts { get; set; }

        public List<StoreBusinessHour> BusinessHour { get; set; }

        public List<CharacteristicsFreeText> CharacteristicStoreFreeText { get; set; }
    }

    public class StoresAndProductsResult
    {
        public StoreResult Stores { get; set; }
        public ProductsResult Products { get; set; }

    }
}
