/*
 * Holds one image of an application, with its path and display position.
 */
namespace RestaurantApp.Model
{
    public class ApplicationImage : GenericObject
    {
        public int ApplicationImageID { get; set; }
        public long ApplicationID { get; set; }
        public string ApplicationImagePath { get; set; }
        public int Position { get; set; }

    }
}
