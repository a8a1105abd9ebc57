/*
 * A phone number tied to an entity by EntityID; PhoneTypeID is a plain int.
 */
namespace RestaurantApp.Model
{
    public class Phone : GenericObject
    {

        public long PhoneID { get; set; }
        public long EntityID { get; set; }
        public string PhoneNumber { get; set; }
        public int PhoneTypeID { get; set; }
        
    }
}
