/*
 * Row of StoreResult.DeliveryCosts; StoreOB.Convert attaches it to the store with matching
 * StoreID; Cost may be null.
 */
namespace RestaurantApp.Model
{
    public class StoreDeliveryProvider
    {
        public long StoreID { get; set; }
        public int DeliveryProviderID { get; set; }
        public string DeliveryProviderExternalID { get; set; }
        public decimal? Cost { get; set; }
        public string ZipCode { get; set; }
    }
}
