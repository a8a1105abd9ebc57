/*
 * KioskResponse maps a kiosk payload. Its public snake_case fields hold the data, and each
 * PascalCase property reads and writes the same field. The object can therefore be filled or read
 * under either naming. APIExternal describes one configured external API: its company scope,
 * optional brand, store, configuration or kiosk IDs, its type as an int, its endpoint and
 * credentials, and optional default product references.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class KioskResponse
    {
        public string access_token;
        /// <summary>
        /// The Kiosk class has its own fee, template, media and external API lists, so the same
        /// data can sit here and on the kiosk. Neither side updates the other.
        /// </summary>
        public RestaurantApp.Model.Kiosk kiosk;
        /// <summary>
        /// The field name differs from its property, which is called KioskConfiguration.
        /// </summary>
        public KioskConfiguration config;
        public IEnumerable<long> takeaway_fee_product_ids;
        public IEnumerable<long> restaurant_fee_product_ids;
        public IEnumerable<long> bag_fee_product_ids;
        public IEnumerable<long> products_templates;
        public IEnumerable<KioskMediaSchedules> media_Schedules;
        public IEnumerable<long> kioskSuggestionFamily;
        public bool configShowUnavailableProducts;
        public string configLoyaltyZalrenoURL;
        public IEnumerable<APIExternal> externalAPIS;

        public string AccessToken { get => access_token; set => access_token = value; }
        public RestaurantApp.Model.Kiosk Kiosk { get => kiosk; set => kiosk = value; }
        public KioskConfiguration KioskConfiguration { get => config; set => config = value; }
        public IEnumerable<long> TakeAwayFeeProductIds { get => takeaway_fee_product_ids; set => takeaway_fee_product_ids = value; }
        public IEnumerable<long> RestaurantFeeProductIds { get => restaurant_fee_product_ids; set => restaurant_fee_product_ids = value; }
        public IEnumerable<long> BagFeeProductIds { get => bag_fee_product_ids; set => bag_fee_product_ids = value; }
        /// <summary>
        /// The property keeps the underscore, unlike ProductsTemplates on Kiosk, so code copying
        /// between the two must map the names by hand.
        /// </summary>
        public IEnumerable<long> Products_Templates { get => products_templates; set => products_templates = value; }
        public IEnumerable<KioskMediaSchedules> Media_Schedules { get => media_Schedules; set => media_Schedules = value; }
        public IEnumerable<long> KioskSuggestionFamily { get => kioskSuggestionFamily; set => kioskSuggestionFamily = value; }
        public bool ConfigShowUnavailableProducts { get => configShowUnavailableProducts; set => configShowUnavailableProducts = value; }
        public string ConfigLoyaltyZalrenoURL { get => configLoyaltyZalrenoURL; set => configLoyaltyZalrenoURL = value; }
        public IEnumerable<APIExternal> ExternalAPIS { get => externalAPIS; set => externalAPIS = value; }
    }

    public class APIExternal
    {

        /// <summary>
        /// ApiType is stored as an int, so compare by casting: (APIExternalType)2 is Pluspoint.
        /// </summary>
        public enum APIExternalType
        {
            MelmebexRetail = 1,
            Pluspoint = 2,
        };

        public long Id { get; set; }
        public long CompanyId { get; set; }
        public long? BrandId { get; set; }
        public long? StoreId { get; set; }
        public long? KioskConfigurationId { get; set; }
        public long? KioskId { get; set; }
        public int ApiType { get; set; }
        public string ApiDescription { get; set; }
        public string ApiUrl { get; set; }
        public string ApiKey { get; set; }
        public string ApiSecret { get; set; }
        public string Client_Id { get; set; }
        public string Client_Secret { get; set; }
        public string Grant_Type { get; set; }
        public long? DefaultProductId { get; set; }
        public long? DefaultFOProductCode { get; set; }

    }
}
