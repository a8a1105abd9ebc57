/*
 * Holds an entity's postal address with optional coordinates, and exposes those coordinates as a
 * Location for the map place code.
 */
using System;
using RestaurantApp.GoogleMapPlaceAPI;

namespace RestaurantApp.Model
{
    public class Address : GenericObject
    {
        public long AddressID { get; set; }
        public long EntityID { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string ZipCodeCity { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public string Description { get; set; }
        public int CountryID { get; set; }
        public string CountryIso { get; set; }
        /// <summary>
        /// A new Location is built on every read, so changing its lat or lng does not change
        /// Latitude or Longitude.
        /// </summary>
        public Location location
        {
            get
            {
                Location m = new Location();
                // Both coordinates are needed; if either is null, the Location keeps whatever lat
                // and lng a new instance starts with.
                if (this.Longitude != null && this.Latitude != null)
                {
                    m.lat = Convert.ToDouble(this.Latitude.Value);
                    m.lng = Convert.ToDouble(this.Longitude.Value);
                }
                return m;
            }
        }
    }
}
