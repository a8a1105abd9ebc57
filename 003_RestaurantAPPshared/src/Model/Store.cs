/*
 * Store data shapes: StoreL holds a store's fields plus an optional StoreObject, and
 * StoresResponse wraps a list of them. GetDistance measures from a given location to the store
 * through GPSUtils.distance, returning a fixed large number when that cannot be done.
 */
using System.Collections.Generic;
using RestaurantApp.Model;
using RestaurantApp.GoogleMapPlaceAPI;

namespace RestaurantApp
{
    public class StoreL
    {
        public string cod_loja { get; set; }
        public int cod_grupo { get; set; }
        public string nome { get; set; }
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public string email { get; set; }
        public string morada { get; set; }
        public string local { get; set; }
        public string horario { get; set; }
        public int id_brand { get; set; }
        public long? booking_loja_id { get; set; }

        public StoreObject Store { get; set; }

        /// <summary>
        /// Returns 9999999 when the location is null, when either coordinate is missing or when the
        /// distance call throws; otherwise it passes the location's lat and lng, the store's
        /// coordinates and the 'K' argument to GPSUtils.distance.
        /// </summary>
        public double GetDistance(Location currentLocation)
        {
            try
            {
                if(currentLocation == null || latitude.HasValue == false || longitude.HasValue == false)
                {
                    return 9999999;
                }
                return GPSUtils.distance(
                    currentLocation.lat,
                    currentLocation.lng,
                    latitude.Value,
                    longitude.Value, 'K');
            }
            catch
            {
                return 9999999;
            }
        }
    }

    public class StoresResponse
    {
        public List<StoreL> Items { get; set; }
    }
}
