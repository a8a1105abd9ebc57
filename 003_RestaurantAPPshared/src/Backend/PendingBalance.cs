/*
 * Envelope of a balance reply: a code, status and message around data that holds a double balance
 * and integer flag and date fields.
 */
namespace RestaurantApp
{
    public class PendingBalance
    {
        public int code { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public PendingBalanceData data { get; set; }
    }

    public class PendingBalanceData
    {
        public double balance { get; set; }
        public int extra_flags { get; set; }
        public int extra_date { get; set; }
        public int ticket_date { get; set; }
    }
}
