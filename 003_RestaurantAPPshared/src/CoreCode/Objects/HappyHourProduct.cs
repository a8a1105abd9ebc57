/*
 * Links one product to one happy hour by their IDs.
 */
namespace RestaurantApp.Model
{
    public class HappyHourProduct : GenericObject
    {
        public long? ID { get; set; }

        public long HappyHourID { get; set; }

        public long ProductID { get; set; }
    }
}
