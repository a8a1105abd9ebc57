/*
 * Holds a section's name in one language, keyed by application, section and language ids.
 */
namespace RestaurantApp.Model
{
    public class ApplicationSectionTranslation : GenericObject
    {
        public long ApplicationID { get; set; }
        public int SectionID { get; set; }
        public int LanguageID { get; set; }
        public string Name { get; set; }
    }
}
