/*
 * Describes an allergen of a company, with its name and image.
 */
namespace RestaurantApp.Model
{
    public class SectionProductAllergen
    {
        public long AllergenID { get; set; }
        public long CompanyID { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }



    }

}
