/*
 * Two per-kiosk records. kioskTranslationKiosk holds texts for one kiosk and language, with an int
 * LanguageID where KioskTranslation uses a long. KioskPaymentMethodType switches one payment
 * method type on or off for a kiosk.
 */
namespace RestaurantApp.Model
{
    public class kioskTranslationKiosk
    {
        public long KioskID { get; set; }

        public int LanguageID { get; set; }

        public string PayHereMessage { get; set; }

        public string PayCounterMessage { get; set; }

        public string DALVIFENQuestion { get; set; }

        public string DALVIFENCounterMessage { get; set; }

        public string PaymentPageTitle { get; set; }

    }
    public class KioskPaymentMethodType
    {
        public long KioskID { get; set; }

        public int PaymentMethodTypeID { get; set; }

        public bool Enabled { get; set; }

    }
}
