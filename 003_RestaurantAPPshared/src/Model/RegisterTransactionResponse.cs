/*
 * Carries a status code and message from registering a transaction.
 */
namespace RestaurantApp
{
    public class RegisterTransactionResponse
    {
        public int StatusCode { get; set; }

        public string StatusMessage { get; set; } 
    }
}
