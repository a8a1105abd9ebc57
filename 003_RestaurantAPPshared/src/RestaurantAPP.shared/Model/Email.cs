/*
 * Holds one email address of an entity.
 */
namespace RestaurantApp.Model
{
    public class Email : GenericObject
    {
        public long EmailID { get; set; }
        public long EntityID { get; set; }
        public string EmailAddress { get; set; }
    }
}
