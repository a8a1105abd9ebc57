/*
 * Carries the settings of one app: its template and agent, its API credentials and logo, its
 * default language, keys and ids for external sign-in, messaging and realtime database services,
 * map switches, publish and deletion flags, and minimum versions per platform.
 */
namespace RestaurantApp.Model
{
    public class Application : GenericObject
    {
        public long ApplicationID { get; set; }
        public int TemplateID { get; set; }
        public long AgentID { get; set; }
        public bool Published { get; set; }
        public bool MultipleCompanies { get; set; }
        public string APIKey { get; set; }
        public string APISecret { get; set; }
        public string Logo { get; set; }
        public int DefaultLanguage { get; set; }
        public string FirebaseAPIKeyApp { get; set; }
        public string FirebaseAPIKey { get; set; }
        public string FacebookAppId { get; set; }
        public string GoogleAppId { get; set; }
        public string GCMSenderId { get; set; }
        public string AppleKeyID { get; set; }
        public string AppleTeamID { get; set; }
        public string AppleP8Key { get; set; }
        public bool MapStores { get; set; }
        public bool MapProducts { get; set; }
        public int? TypeOfApplication { get; set; }
        public bool? PrintInvoiceDeliveryType { get; set; }
        public bool MarkedForDeletion { get; set; }
        public string FireBaseRealTimeDatabase { get; set; }
        public string FireBaseKeyPathRealTimeDatabase { get; set; }
        /// <summary>
        /// Minimum version numbers for each platform, as plain ints; either may be null.
        /// </summary>
        public int? DroidMinVersion { get; set; }
        public int? IOSMinVersion { get; set; }
    }
}
