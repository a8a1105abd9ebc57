/*
 * Bundles what a client needs to show an application: its settings, translation, languages,
 * sections, images and home images, plus display flags and an expiration date.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class ApplicationObject
    {
        public Application application { get; set; }
        public ApplicationTranslation applicationTranslation { get; set; }
        /// <summary>
        /// Nothing here creates these lists, so they stay null unless filled.
        /// </summary>
        public List<ApplicationLanguage> applicationLanguages { get; set; }
        public List<ApplicationSection> applicationSections { get; set; }
        public List<ApplicationImage> applicationImages { get; set; }
        public List<SectionContentImage> homeImages { get; set; }
        public bool showBrands { get; set; }
        public DateTime expirationDate { get; set; }
        public bool ShowReservationIcon { get; set; }
        public bool ShowCartIcon { get; set; }

    }
}
