/*
 * Describes one stored setting: an int key saying which setting it is, a string value, and
 * optional application, company, brand and store ids that tie the value to one level. The nested
 * Configuration enum lists the known keys.
 */
namespace RestaurantApp.Model
{
    public class ConfigurationValue : GenericObject
    {
        /// <summary>
        /// Each member carries an explicit number from 1 to 30, so reordering or inserting members
        /// leaves existing values unchanged, while changing a number changes which ConfigurationID
        /// it equals after a cast.
        /// </summary>
        public enum Configuration
        {
            AxisServer = 1,
            AxisUserName = 2,
            AxisPassword = 3,
            SymeLioRequestServerkey = 4,
            DeliveryFeeProductId = 5,
            TakeAwayFeeProductId = 6,
            RestaurantFeeProductId = 7,
            UNIFOPreSaleSource = 8,
            RequestPrintPhone = 9,
            DefaultStore = 10,
            CTTServer = 11,
            CTTClientId = 12,
            CTTClientSecret = 13,
            CTTToken = 14,
            WebSiteCommunications = 15,
            KioskUrlExtraButton1 = 16,
            KioskUrlExtraButton2 = 17,
            EmailSupportForOrdersSite = 18,
            ScripAnalytics = 19,
            PrintInvoiceAddress = 20,
            SynchronizeBOAddress = 21,
            SynchronizeBOUser = 22,
            SynchronizeBOPassword = 23,
            WebOrdersDontPickShedule = 24,
            CancelPaymentOnSymeLioFailure = 25,
            BagFeeProductId = 26,
            BagProducts = 27,
            SecondaryDefaultStore = 28,
            TableReadyToPayProductId = 29,            
            CutleryProductID = 30
        }

        public long ConfigurationValueID { get; set; }
        /// <summary>
        /// Plain int rather than the enum, so it can hold any number, including one with no
        /// Configuration member.
        /// </summary>
        public int ConfigurationID { get; set; }
        public long? ApplicationID { get; set; }
        public long? CompanyID { get; set; }
        public long? BrandID { get; set; }
        public long? StoreID { get; set; }
        public string Value { get; set; }
    }
}
