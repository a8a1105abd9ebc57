/*
 * Describes one section of an application's menu: its id, an optional parent section for nesting,
 * an icon, a header image, a name and a display position.
 */
namespace RestaurantApp.Model
{
    public class ApplicationSection : GenericObject
    {
        public long ApplicationID { get; set; }
        public int SectionID { get; set; }
        public int? SectionParentID { get; set; }
        public string Icon { get; set; }
        public int Position { get; set; }
        public string HeaderImage { get; set; }
        public string Name { get; set; }
    }
}
