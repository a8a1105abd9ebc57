/*
 * Describes one brand of a company, linked by CompanyID, with its logo, name, background color and
 * two loyalty-system settings.
 */
namespace RestaurantApp.Model
{
    public class Brand : GenericObject
    {
        public long BrandID { get; set; }
        public long CompanyID { get; set; }
        public string Logo { get; set; }
        public string Name { get; set; }
        public short? LoyaltySystem { get; set; }
        public string BackgroundColor { get; set; }
        public string LoyaltySystemAlternative { get; set; }
    }
}
