/*
 * Holds a product family's name and description for one language; the one-argument constructor
 * sets only Name, leaving the other fields at their defaults.
 */
using System;

namespace RestaurantApp.Model
{
    public class SectionProductFamilyTranslation:GenericObject
    {
        public long? ID { get; set; }
        public long ProductFamilyID { get; set; }
        public int LanguageID { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public SectionProductFamilyTranslation() { }
        public SectionProductFamilyTranslation(String name) {
            Name = name;
        }
    }
}
