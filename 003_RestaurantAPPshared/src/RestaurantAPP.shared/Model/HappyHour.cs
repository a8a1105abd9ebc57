/*
 * Ties a happy hour id to a store.
 */
namespace RestaurantApp.Model
{
    public class HappyHour : GenericObject
    {
        public long Id { get; set; }
        public long StoreID { get; set; }
    }
}
