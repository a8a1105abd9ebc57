/*
 * Two contact channels held as strings: an email address and a cellphone number.
 */
namespace RestaurantApp
{
    public class ZalrenoChannels
    {
        public string email { get; set; }
        public string cellphone { get; set; }
    }
}
