/*
 * Marks one language as offered by an application.
 */
namespace RestaurantApp.Model
{
    public class ApplicationLanguage : GenericObject
    {

        public long? ID { get; set; }
        public long ApplicationID { get; set; }
        public int LanguageID { get; set; }
    }
}
