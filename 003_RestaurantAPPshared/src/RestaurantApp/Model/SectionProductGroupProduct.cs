/*
 * Links a product to a group with a Position within that group.
 */
namespace RestaurantApp.Model
{
    public class SectionProductGroupProduct
    {
        public long ProductGroupID { get; set; }
        public long ProductID { get; set; }
        public int Position { get; set; }

    }
}
