/*
 * Links an application to a company by their two ids.
 */
namespace RestaurantApp.Model
{
    public class ApplicationCompany
    {
        public long ApplicationID { get; set; }
        public long CompanyID { get; set; }
    }
}
