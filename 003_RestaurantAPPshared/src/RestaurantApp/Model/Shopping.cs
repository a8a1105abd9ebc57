/*
 * Models shopping locations and fetches them over HTTP through the manager's client. It can fetch
 * all of them, optionally sending the caller's coordinates, or only those linked to the current
 * client. Both fetches return an empty list on any exception.
 */
using RestaurantApp.GoogleMapPlaceAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RestaurantApp.Model
{
    public class Shopping : GenericObject
    {
        public long Id { get; set; }
        public long EntityID { get; set; }
    }
    public class CityShoppingObject
    {
        public string City { get; set; }
        public List<ShoppingObject> Shoppings { get; set; }
    }
    public class ShoppingObject
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string Image { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        /// <summary>
        /// Built anew on each read. The coordinates are copied only when both latitude and
        /// longitude are present; otherwise a Location with its default values is returned.
        /// </summary>
        public Location Location
        {
            get
            {
                Location location = new Location();
                if (Longitude.HasValue && Latitude.HasValue)
                {
                    location.lat = (double)Latitude.Value;
                    location.lng = (double)Longitude.Value;
                }
                return location;
            }
        }
        public double? Distance { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public Manager manager { get; set; }

        public static async Task<List<ShoppingObject>> GetAllAsync(Manager manager, Location currentLocation)
        {
            string cmd = "";
            if (currentLocation != null)
            {
                cmd = "api/query/GetShoppings?curretnLat={0}&curretnLon={1}";
                // Default ToString follows the current culture, so a comma decimal separator is
                // replaced to send, for example, 38,72 as 38.72.
                cmd = string.Format(cmd, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'));
            }
            else
            {
                cmd = "api/query/GetShoppings";
            }

            try
            {
                return await manager.http.GetRestResponseAsync<List<ShoppingObject>>(cmd);
            }
            catch { }
            return new List<ShoppingObject>();
        }
        public static async Task<List<ShoppingObject>> GetAllByClient(Manager manager)
        {
            string cmd = "api/client/GetShoopingCards";
            try
            {
                Task<List<ShoppingObject>> _task = manager.http.GetRestResponseAsync<List<ShoppingObject>>(cmd);
                return await _task;
            }
            catch { }
            return new List<ShoppingObject>();
        }
    }
}
