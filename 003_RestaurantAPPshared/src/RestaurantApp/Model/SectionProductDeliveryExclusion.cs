/*
 * Plain data pairing a product ID with a delivery type ID.
 */
namespace RestaurantApp.Model
{
    public class SectionProductDeliveryExclusion
    {
        public long ProductID { get; set; }
        public int DeliveryTypeID { get; set; }

    }
}
