/*
 * Records one analytics event within a session: when it happened, what kind of action it was, the
 * page it occurred on and that page's group, plus free-text details.
 */
using System;

namespace RestaurantApp.Model
{
    public class ApplicationAnalyticsEvent
    {
        public Guid SessionID { get; set; }
        public DateTime Timestamp { get; set; }
        public ActionEnum Action { get; set; }
        public string AdditionalInformation { get; set; }
        public long PageId { get; set; }
        public string PageName { get; set; }
        public PageGroupEnum PageGroupId { get; set; }

        /// <summary>
        /// Codes are grouped by thousands: 1xxx navigation, 2xxx clicks, 3xxx cart changes, 4xxx
        /// loyalty and 5xxx orders, with 0 for unknown.
        /// </summary>
        public enum ActionEnum
        {
            Unknown = 0,
            Navigation = 1001,
            Click = 2001,
            CartAdd = 3001,
            CartIncrement = 3002,
            CartDecrement = 3003,
            CartRemove = 3004,
            CartEdit = 3005,
            CartPersonalize = 3006,
            LoyaltyCardSet = 4001,
            OrderSuccessful = 5001
        }

        public enum PageGroupEnum
        {
            Unknown = 0,
            Purchase = 1,
            Payment = 2
        }
    }
}
