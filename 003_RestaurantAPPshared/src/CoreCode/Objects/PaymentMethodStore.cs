/*
 * Describes a payment method enabled for one store. The method type is stored as an int,
 * MethodTypeId, and read as a PayMethodType. External credentials come in live and sandbox pairs.
 * The Sandbox flag decides which member of each pair the ExternalAPI, ExternalUsernameAPI and
 * ExternalPasswordAPI getters return.
 */
namespace RestaurantApp.Model
{
    public class PaymentMethodStore : GenericObject
    {
        /// <summary>
        /// Some members are aliases: MBWay equals MBWAY (1), CreditCardSIBS equals CREDIT_CARD_SIBS
        /// (7) and MBWaySIBS equals MBWAY_DPG (20). A switch listing both names of a pair will not
        /// compile, because they are duplicate case labels.
        /// </summary>
        public enum PayMethodType
        {
            NOT_SET = 0,
            MBWAY = 1,
            SEQR = 2,
            CREDIT_CARD = 3,
            STORE_CASH = 4,
            STORE_CARD = 5,
            kIOSKMB = 6,
            CREDIT_CARD_SIBS = 7,
            KIOSKCASH = 8,
            UNIFO = 10,
            MONEYBOX = 11,
            NFC = 12,
            UBER_EATS = 13,
            GLOVO = 14,
            ALTICEPAY = 15,
            MBToNFC = 16,
            PAYPAL = 17,
            TAKEAWAY = 18,
            CITY_360 = 19,
            MBWAY_DPG = 20,
            WAYLET = 29,
            KIOSK_MPS = 30,
            // Names of the app (002)
            MBWay = MBWAY,
            CreditCardSIBS = CREDIT_CARD_SIBS,
            MBWaySIBS = MBWAY_DPG,
            /// <summary>
            /// These two are new values, not aliases of earlier members.
            /// </summary>
            MultibancoSIBS = 21,
            MBWaveSIBS = 22
        }
        
        public long? ID { get; set; }
        public long StoreId { get; set; }
        public int MethodTypeId { get; set; }

        /// <summary>
        /// The cast does not validate, so a MethodTypeId of 9 yields an unnamed enum value instead
        /// of an error.
        /// </summary>
        public PayMethodType MethodType { get => (PayMethodType)MethodTypeId; }
        
        public string MethodName
        {
            get
            {
                // Only value 1 (MBWAY, and so its alias MBWay) and SEQR get a name. Every other
                // type, such as CREDIT_CARD, returns null.
                if (MethodType == PayMethodType.MBWAY)
                {
                    return "MB WAY";
                }

                if (MethodType == PayMethodType.SEQR)
                { 
                    return "SEQR";
                }

                return null;
            }
        }
        
        public decimal? MinimumValueForPurchases { get; set; }
        public string ExternalAPIKey { get; set; }
        public string ExternalAPIKeySandbox { get; set; }
        public string ExternalUsername { get; set; }
        public string ExternalUsernameSandbox { get; set; }
        public string ExternalPassword { get; set; }
        public string ExternalPasswordSandbox { get; set; }
        public bool Sandbox { get; set; }
        
        public string ExternalAPI
        {
            // With Sandbox true the sandbox key is returned even when it is null; there is no
            // fallback to the live key.
            get { return Sandbox ? ExternalAPIKeySandbox : ExternalAPIKey; }
        }

        public string ExternalUsernameAPI
        {
            get { return Sandbox ? ExternalUsernameSandbox : ExternalUsername; }
        }

        public string ExternalPasswordAPI
        {
            get { return Sandbox ? ExternalPasswordSandbox : ExternalPassword; }
        }

        public string ExternalId { get; set; }
        /// <summary>
        /// This default stays in place unless a setter or deserializer supplies another value.
        /// </summary>
        public string ExternalAlternativeId { get; set; } = "1"; //For Sibs MB
        

        public int ChoosedMethod { get; set; }
        
    }
}
