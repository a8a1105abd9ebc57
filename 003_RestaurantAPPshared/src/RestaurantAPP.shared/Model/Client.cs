/*
 * Links a client to its entity and to an external card id.
 */
namespace RestaurantApp.Model
{
    public class Client
    {
        public long ClientID { get; set; }
        public long EntityID { get; set; }
        public string CardExternalID { get; set; }
    }
}
