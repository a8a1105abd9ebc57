/*
 * Two flags from a PIN check: whether it passed and whether the card is blocked.
 */
namespace RestaurantApp
{
    public class PinResponse
    {
        public bool Response { get; set; }
        public bool Blocked { get; set; }
    }
}
