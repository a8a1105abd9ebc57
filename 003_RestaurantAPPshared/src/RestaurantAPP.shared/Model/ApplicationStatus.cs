/*
 * Names an application status and describes it.
 */
namespace RestaurantApp.Model
{
    public class ApplicationStatus
    {
        public int ApplicationStatusID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

    }
}
