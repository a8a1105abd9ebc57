/*
 * Basic named record with a type id, image and link; companies, addresses and emails point to it
 * through EntityID.
 */
namespace RestaurantApp.Model
{
    public class Entity : GenericObject
    {
        public long EntityID { get; set; }
        public int EntityTypeID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
    }
}
