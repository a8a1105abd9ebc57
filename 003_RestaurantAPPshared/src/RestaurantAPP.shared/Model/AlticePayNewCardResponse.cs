/*
 * Result of AddCard: code 0 with OK on success, otherwise an error code and a message.
 */
namespace RestaurantApp.Model
{
    public class AlticePayNewCardResponse
    {
        public int code { get; set; }
        public string message { get; set; }
    }
}
