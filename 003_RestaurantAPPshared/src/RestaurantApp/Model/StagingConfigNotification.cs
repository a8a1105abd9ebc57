/*
 * Holds one notification text for a staging status in a given language, with nullable application,
 * brand and store IDs.
 */
namespace RestaurantApp.Model
{
    public class StagingConfigNotification : GenericObject
    {
        public long Id { get; set; }
        public long? ApplicationID { get; set; }
        public long? BrandID { get; set; }
        public long? StoreID { get; set; }
        public int StagingStatusId { get; set; }
        public int LanguageID { get; set; }
        public string Text { get; set; }
    }
}
