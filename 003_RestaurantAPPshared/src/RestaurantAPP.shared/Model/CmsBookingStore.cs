/*
 * Links a content item to one store it applies to.
 */
namespace RestaurantApp.Model
{
    public class CmsBookingStore
    {
        public long StoreID { get; set; }
        public long CmsID { get; set; }
    }
}
