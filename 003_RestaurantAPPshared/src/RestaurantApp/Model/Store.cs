/*
 * Describes a store: its identity and brand links, feature flags for ordering, delivery and
 * reservations, rating totals, and loyalty, billing and external integration settings. Two nested
 * enums name the numeric LoyaltySystem and PluginControlType values. Loyalty converts the stored
 * number each time it is read.
 */
using System;
using Xamarin.Essentials;

namespace RestaurantApp.Model
{
    public class Store : GenericObject
    {
        public string CultureInfo { get; set; } = "pt-PT";
        public long StoreID { get; set; }
        public long EntityID { get; set; }
        public long BrandID { get; set; }
        public long? ShoppingId { get; set; }
        public bool Reservations { get; set; }
        public bool Payments { get; set; }
        public bool Orders { get; set; }
        public bool Delivery { get; set; }
        public bool OrderRestaurant { get; set; }
        public bool TakeAway { get; set; }
        public decimal? AverageRating { get; set; }
        public int TotalVotes { get; set; }
        public bool DigitalMenu { get; set; }
        public bool Shadows { get; set; }
        public bool PrivateShadows { get; set; }
        public bool OrdersStaging { get; set; }
        public bool RequestWithQRCode { get; set; }
        public bool HidePrices { get; set; }
        public bool HasDailyMenus { get; set; }
        public bool HasMenu { get; set; }
        public string BrandLogo { get; set; }
        public short? LoyaltySystem { get; set; }
        /// <summary>
        /// Kept as a nullable int rather than the enum type. It starts at Published, which is 0,
        /// and can still be set to null.
        /// </summary>
        public Int32? PluginControlType { get; set; } = (Int32)PluginControlTypeEnum.Published;
        /// <summary>
        /// A null LoyaltySystem maps to -1, which is Unknown. The cast does not check the value, so
        /// a number such as 7 gives an unnamed enum value instead of failing.
        /// </summary>
        public LoyaltySystemEnum Loyalty { get { return (LoyaltySystemEnum)(LoyaltySystem ?? -1); } }
        public string SymeLioEmployee { get; set; }
        public string ExternalUsername { get; set; }
        public string ExternalPassword { get; set; }
        public int? TakeAwayAllowMinutes { get; set; }
        public string LoyaltyCardImage { get; set; }
        public string LoyaltyCardName { get; set; }
        public bool? HideOrderNow { get; set; }
        public short? BillingSystem { get; set; }
        public long? DeliveryProductID { get; set; }
        public bool? DisableKiosk { get; set; }
        public bool? DontGroupProduct { get; set; }
        public short? RequestNumberSystem { get; set; }
        public bool PrintOrders { get; set; }
        public int SymeLioToNotify { get; set; }
        public bool? DailyStock { get; set; }
        public bool? Published { get; set; }
        public bool? SymeLioIntegration { get; set; }
        public string StoreExternalID { get; set; }
        public int? Position { get; set; }
        public int? MaxOccupancy { get; set; }
        public bool QueueManagement { get; set; }
        public bool WebSiteOrders { get; set; }
        public string LoyaltySystemAlternative { get; set; }
        public string SenseiUrl { get; set; }
        public string SenseiAPiKey { get; set; }
        public string LoyaltyID { get; set; }
        public string LoyaltyIDKiosk { get; set; }
        public string StoreExternalKey { get; set; }

        /// <summary>
        /// The values match the numbers stored in LoyaltySystem, with -1 reserved for the null case
        /// in Loyalty.
        /// </summary>
        public enum LoyaltySystemEnum
        {
            Unknown = -1,
            MyClient = 1,
            Linkya = 2,
            Must = 3,
            Zalreno = 4,
            Pie = 5,
            PieLocal = 6
        }
        /// <summary>
        /// Names the values held in PluginControlType.
        /// </summary>
        public enum PluginControlTypeEnum
        {
            Published = 0,
            Available = 1,
            PublishedAvailable = 2
        }
    }
}
