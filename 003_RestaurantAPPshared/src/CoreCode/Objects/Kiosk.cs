/*
 * Describes one kiosk device as plain settings. It links the kiosk to its company and store and
 * holds table number ranges for each order type, unlock and access credentials, RFID reader
 * details, fee product ID lists, media schedules, per-kiosk translations, payment method toggles
 * and external API entries. It has no behaviour beyond one constant.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class Kiosk
    {
        /// <summary>
        /// UnlockPIN is a plain string, so its digits and length must be checked against this value
        /// by whoever reads the PIN.
        /// </summary>
        public const int KioskUnlockPINLength = 4;

        public long KioskID { get; set; }
        public string KioskName { get; set; }
        public KioskConfiguration Configuration { get; set; }
        public long CompanyID { get; set; }
        public string CompanyName { get; set; }
        public long StoreID { get; set; }
        public string StoreName { get; set; }
        public int POSStation { get; set; }
        /// <summary>
        /// The eat-in range is required, while the takeaway and prepaid ranges are nullable and may
        /// be absent.
        /// </summary>
        public int TableMin { get; set; }
        public int TableMax { get; set; }
        public int? TableMinTakeaway { get; set; }
        public int? TableMaxTakeaway { get; set; }
        public int? TableMinPrePaid { get; set; }
        public int? TableMaxPrePaid { get; set; }
        public long? PrePaidProductId { get; set; }
        public bool? DeviceCheck { get; set; }
        public string UnlockPIN { get; set; }
        public string AccessCode { get; set; }
        public string AccessToken { get; set; }
        public string RFIDReaderAddress { get; set; }
        public int? RFIDReaderPort { get; set; }
        public bool? Enabled { get; set; }
        public int? KioskPaymentAttemptsFail { get; set; }
        public string BillingSystemPath { get; set; }
        public bool? DALVIFEN { get; set; }
        public string SenseiUrl { get; set; }
        public string SenseiAPiKey { get; set; }
        public bool UnsupervisedTerminal { get; set; }
        public int? ApiVersion { get; set; }

        /// <summary>
        /// These lists carry the same data as the fee and template fields of KioskResponse, but
        /// nothing here copies between the two.
        /// </summary>
        public IEnumerable<long> TakeAwayFeeProductIds { get; set; }
        public IEnumerable<long> RestaurantFeeProductIds { get; set; }
        public IEnumerable<long> BagFeeProductIds { get; set; }
        public IEnumerable<long> ProductsTemplates { get; set; }

        public IEnumerable<KioskMediaSchedules> MediaSchedules { get; set; }
        public IEnumerable<long> KioskSuggestionFamily { get; set; }

        /// <summary>
        /// Uses kioskTranslationKiosk entries, which are keyed by kiosk, unlike the
        /// KioskTranslation entries of KioskConfiguration.
        /// </summary>
        public IEnumerable<kioskTranslationKiosk> kioskTranslations { get; set; }
        public IEnumerable<KioskPaymentMethodType> kioskPaymentMethodType { get; set; }

        public bool ConfigShowUnavailableProducts { get; set; }
        public string ConfigLoyaltyZalrenoURL { get; set; }
       
        public IEnumerable<APIExternal> ExternalAPIS { get; set; }
    }
}
