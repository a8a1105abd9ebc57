/*
 * Reply to placing an order. It carries the Cart validation result, a callback string, the created
 * transaction and payment ids, a short transaction id, tokens, and a nullable process id.
 */
namespace RestaurantApp
{
    public class OrderResponse
    {
        public Cart.ValidationResult Result { get; set; }
        public string Callback { get; set; }
        public long TransactionID { get; set; }
        public string ExternalAccumulator { get; set; }
        public string ShortTransactionID { get; set; }
        public long TransactionPaymentID { get; set; }
        public string Token { get; set; }
        public string LoyaltyToken { get; set; }
        public long? SymeLioProcessID { get; set; }
    }
}
