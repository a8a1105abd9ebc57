/*
 * Pairs an allergen with whether it is selected.
 */
using System;

namespace RestaurantApp.Model
{
    public class ClientAllergenModel
    {
        public SectionProductAllergen Allergen {get;set;}
        
        public Boolean Selected { get; set; }
    }
}
