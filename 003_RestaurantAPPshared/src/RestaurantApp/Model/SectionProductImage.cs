/*
 * Records one image path and position for a product, with a nullable ID held apart from
 * ProductImageID.
 */
namespace RestaurantApp.Model
{
    public class SectionProductImage:GenericObject
    {
        public long? ID { get; set; }

        public long ProductImageID { get; set; }
        public long ProductID { get; set; }
        public string ProductImagePath { get; set; }
        public int Position { get; set; }

    }
}
