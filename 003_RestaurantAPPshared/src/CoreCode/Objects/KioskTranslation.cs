/*
 * Texts for one language of one kiosk configuration, keyed by KioskConfigurationID and LanguageID.
 * KioskConfiguration.CurrentTranslation selects an entry by LanguageID, and its forwarding
 * properties return these strings, which are null when unset.
 */
namespace RestaurantApp.Model
{
    public class KioskTranslation
    {
        public long KioskConfigurationID { get; set; }
        public long LanguageID { get; set; }

        public string ValueMessage { get; set; }
        public string VoucherMessage { get; set; }
        public string PrizeMessage { get; set; }
        public string LoyaltyCustomText { get; set; }
        public string LoyaltyCustomLabel { get; set; }
        public string PayHereMessage { get; set; }
        public string PayCounterMessage { get; set; }
        public string PaymentSuccessfulCustomText { get; set; }
        public string ExtraButtonOneText { get; set; }
        public string ExtraButtonTwoText { get; set; }
        public string PaymentPageTitle { get; set; }
    }
}
