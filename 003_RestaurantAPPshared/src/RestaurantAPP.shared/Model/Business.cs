/*
 * Names a line of business by its id.
 */
namespace RestaurantApp.Model
{
    public class Business
    {
        public int BusinessID { get; set; }
        public string BusinessName { get; set; }

    }
}
