/*
 * Links a company to its entity record and carries its business id, tax number and optional
 * external ids.
 */
namespace RestaurantApp.Model
{
    public class Company : GenericObject
    {
        public long CompanyID { get; set; }
        public long EntityID { get; set; }
        public decimal? CompanyExternalID { get; set; }
        public int? CompanyExternalUnitID { get; set; }
        public int BusinessID { get; set; }
        public string TaxID { get; set; }
    }
}
