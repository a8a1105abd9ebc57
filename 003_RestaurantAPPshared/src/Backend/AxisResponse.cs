/*
 * One data point that pairs an integer hour with an integer occupancy.
 */
namespace RestaurantApp
{
    public class AxisResponse
    {
        public int Hour { get; set; }
        public int Occupancy { get; set; }
    }
}
