/*
 * Holds an application's listing text in one language: name, description, keywords, and marketing,
 * privacy and support links, keyed by application id and language id.
 */
namespace RestaurantApp.Model
{
    public class ApplicationTranslation : GenericObject
    {
        public long? ID { get; set; }
        public long ApplicationID { get; set; }
        public int LanguageID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Keywords { get; set; }
        public string MarketingUrl { get; set; }
        public string PrivacyUrl { get; set; }
        public string SupporUrl { get; set; }
    }
}
