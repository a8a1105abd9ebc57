/*
 * Bundles a company's entity with its addresses, phones, emails and concept text.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class CompanyObject
    {
        public Entity entity { get; set; }

        public List<Address> addresses { get; set; }
        public List<Phone> phones { get; set; }
        public List<Email> emails { get; set; }
        public SectionContentTranslation concept { get; set; }
    }
}
