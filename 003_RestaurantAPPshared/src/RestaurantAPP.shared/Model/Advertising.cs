/*
 * Describes one advert, scoped by optional shopping, company, brand and store ids, and loads the
 * full list of adverts from the server.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RestaurantApp.Model
{
    public class Advertising : GenericObject
    {
        public int Id { get; set; }
        public int EntityID { get; set; }
        public int LanguageId { get; set; }
        public int AdvertisingTypeId { get; set; }
        public string Path { get; set; }
        public long? ShoppingId { get; set; }
        public long? CompanyId { get; set; }
        public long? BrandId { get; set; }
        public long? StoreId { get; set; }

        /// <summary>
        /// Sends a GET to the advertising query endpoint through the manager's HTTP helper; any
        /// exception gives an empty list, so a failed call and a server with no adverts look the
        /// same to the caller.
        /// </summary>
        public static async Task<List<Advertising>> GetAll(Manager manager)
        {
            string str = "api/query/GetAdvertising";
            try
            {
                return await manager.http.GetRestResponseAsync<List<Advertising>>(str);
            }
            catch (Exception)
            {
                return new List<Advertising>();
            }
        }
    }
}
