/*
 * Holds the release notes for one version in one language.
 */
namespace RestaurantApp.Model
{
    public class ApplicationVersionTranslation
    {
        public long VersionID { get; set; }
        public int LanguageID { get; set; }
        public string ReleaseNotes { get; set; }

    }
}
