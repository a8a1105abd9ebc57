/*
 * Associates a postal code string with a store through StoreID.
 */
namespace RestaurantApp.Model
{
    public class StoreDeliveryPostalCode:GenericObject
    {
        public long Id { get; set; }
        public long StoreID { get; set; }
        public string Code { get; set; }
    }
}
