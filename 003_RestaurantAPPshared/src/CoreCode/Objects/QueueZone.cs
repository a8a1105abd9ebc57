/*
 * Settings and live state of one queue zone. LastNumber trims LastNumberLong to three digits, the
 * same way QueueTicket.NumberShort does. EstimatedWaitTime multiplies the queue size by the
 * average time per ticket.
 */
namespace RestaurantApp.Model
{
    public class QueueZone
    {
        public long ID { get; set; }
        public long StoreID { get; set; }
        public bool AskPeople { get; set; }
        public int NTicketsForWarning { get; set; }
        public bool AllowRemoteTickets { get; set; }
        public int Tolerance { get; set; }
        public long LanguageID { get; set; }
        public string Name { get; set; }
        public string CallText { get; set; }
        public string WarningText { get; set; }
        public string ToleranceMessage { get; set; }
        public long LastNumberLong { get; set; }
        /// <summary>
        /// For example, 2050 becomes "050" and then 50. Values of three digits or fewer are
        /// returned unchanged.
        /// </summary>
        public long LastNumber
        {
            get
            {
                string strNumber = LastNumberLong.ToString();
                if (strNumber.Length > 3)
                {
                    return int.Parse(strNumber.Substring(strNumber.Length - 3));
                }
                return LastNumberLong;
            }
        }

        public int QueueSize { get; set; }
        public float AvgTimePerTicket { get; set; }
        /// <summary>
        /// The cast truncates toward zero, so 7 tickets at 2.5 each gives 17, not 17.5. The unit is
        /// whatever AvgTimePerTicket uses.
        /// </summary>
        public int EstimatedWaitTime => (int)(QueueSize * AvgTimePerTicket);
    }
}
