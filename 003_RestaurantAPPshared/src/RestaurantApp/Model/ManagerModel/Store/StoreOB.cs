/*
 * Carries flat store rows from the query endpoints and turns them into StoreObject instances. Each
 * fetch method builds a query URL with the manager's current language, awaits
 * manager.http.GetRestResponseAsync, and hands the result to Convert. Convert splits each row into
 * Store, Entity, Address and EntityTranslation objects, attaches the side-list entries that share
 * its StoreID, and by default merges the objects into manager._STORES_. The async fetchers turn
 * any exception into an empty result, while GetEmployeeStores is synchronous and lets errors
 * propagate.
 */
using RestaurantApp.GoogleMapPlaceAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Flat store row; Convert copies its fields into the separate Store, Entity, Address and
    /// EntityTranslation objects of a StoreObject.
    /// </summary>
    public class StoreOB
    {
        public long StoreID { get; set; }
        public long EntityID { get; set; }
        public long BrandID { get; set; }
        public long? ShoppingId { get; set; }
        public bool Reservations { get; set; }
        public bool Payments { get; set; }
        public bool Orders { get; set; }
        public bool Delivery { get; set; }
        public bool OrderRestaurant { get; set; }
        public bool TakeAway { get; set; }
        public decimal? AverageRating { get; set; }
        public int TotalVotes { get; set; }
        public bool DigitalMenu { get; set; }
        public bool Shadows { get; set; }
        public bool PrivateShadows { get; set; }
        public bool RequestWithQRCode { get; set; }
        public bool OrdersStaging { get; set; }
        public bool HidePrices { get; set; }
        public bool HasDailyMenus { get; set; }
        public bool HasMenu { get; set; }
        public string BrandLogo { get; set; }
        public short? LoyaltySystem { get; set; }
        public string LoyaltyCardImage { get; set; }
        public string LoyaltyCardName { get; set; }

        public string SymeLioEmployee { get; set; }
        public string ExternalUsername { get; set; }
        public string ExternalPassword { get; set; }
        public int? TakeAwayAllowMinutes { get; set; }
        public string CultureInfo { get; set; }
        public bool? HideOrderNow { get; set; }
		public short? BillingSystem { get; set; }
		public long? DeliveryProductID { get; set; }
        /// <summary>
        /// A single string carried into EntityTranslation, separate from the StoreBusinessHour rows
        /// delivered in StoreResult.
        /// </summary>
        public string BusinessHour { get; set; }
        public bool? Published { get; set; }

        public int? Position { get; set; }

        public int? MaxOccupancy { get; set; }
        public bool QueueManagement { get; set; }
        public bool WebSiteOrders { get; set; }
		public string StoreExternalID { get; set; }
        public int EntityTypeID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        
        /// <summary>
        /// Fields from here down feed the Address object; EntityID is copied into Store, Entity,
        /// Address and EntityTranslation alike.
        /// </summary>
        public long AddressID { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string ZipCodeCity { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public int CountryID { get; set; }
        public string CountryIso { get; set; }

        /// <summary>
        /// Unpacks a StoreResult into the list overload; a null stores argument throws, and the
        /// fetch methods below call this inside try blocks.
        /// </summary>
        internal static List<StoreObject> Convert(Manager manager, StoreResult stores, bool cacheResult = true)
        {
            return Convert(manager, stores.Stores, stores.Characteristic, stores.DeliveryCosts, stores.BusinessHour, stores.CharacteristicStoreFreeText, cacheResult);
        }

        /// <summary>
        /// Builds one StoreObject per row, each marked full = false, and gives it the side-list
        /// entries whose store id equals its StoreID. A null side list leaves that property null
        /// rather than empty, and a null list makes Select throw ArgumentNullException. With
        /// cacheResult the objects are also merged into manager._STORES_.
        /// </summary>
        internal static List<StoreObject> Convert(Manager manager, List<StoreOB> list, List<CharacteristicOption> characteristicOption = null, List<StoreDeliveryProvider> deliveryCosts = null, List<StoreBusinessHour> businessHour = null, List<CharacteristicsFreeText> characteristicsFreeTexts = null,bool cacheResult=true)
        {
            // Receives the cached entry from TryGetValue below.
            StoreObject result = null;
            List<StoreObject> all = list.Select(x => (new StoreObject()
            {
                manager = manager,
                full = false,
                store = new Store()
                {
                    StoreID = x.StoreID,
                    AverageRating = x.AverageRating,
                    BrandID = x.BrandID,
                    Delivery = x.Delivery,
                    OrderRestaurant = x.OrderRestaurant,
                    DigitalMenu = x.DigitalMenu,
                    EntityID = x.EntityID,
                    Orders = x.Orders,
                    Payments = x.Payments,
                    PrivateShadows = x.PrivateShadows,
                    RequestWithQRCode = x.RequestWithQRCode,
                    Reservations = x.Reservations,
                    Shadows = x.Shadows,
                    ShoppingId = x.ShoppingId,
                    TakeAway = x.TakeAway,
                    TotalVotes = x.TotalVotes,
                    OrdersStaging = x.OrdersStaging,
                    HidePrices = x.HidePrices,
                    HasDailyMenus = x.HasDailyMenus,
                    HasMenu = x.HasMenu,
                    BrandLogo =x.BrandLogo,
                    LoyaltySystem = x.LoyaltySystem,
                    SymeLioEmployee= x.SymeLioEmployee,
                    ExternalUsername = x.ExternalUsername,
                    ExternalPassword = x.ExternalPassword,
                    TakeAwayAllowMinutes = x.TakeAwayAllowMinutes,
                    LoyaltyCardImage=x.LoyaltyCardImage,
                    LoyaltyCardName = x.LoyaltyCardName,
                    CultureInfo =x.CultureInfo,
                    HideOrderNow = x.HideOrderNow,
                    BillingSystem = x.BillingSystem,
                    DeliveryProductID = x.DeliveryProductID,
                    Published = x.Published,
                    Position = x.Position,
                    MaxOccupancy =x.MaxOccupancy,
                    QueueManagement = x.QueueManagement,
                    WebSiteOrders = x.WebSiteOrders,
                    StoreExternalID = x.StoreExternalID
                },
                entity = new Entity()
                {
                    EntityID = x.EntityID,
                    EntityTypeID = x.EntityTypeID,
                    Image = x.Image,
                    Name = x.Name,
                    Url = x.Url
                },
                address = new Address()
                {
                    AddressID = x.AddressID,
                    City = x.City,
                    CountryID = x.CountryID,
                    CountryIso=x.CountryIso,
                    EntityID = x.EntityID,
                    Latitude = x.Latitude,
                    Longitude = x.Longitude,
                    Street = x.Street,
                    ZipCode = x.ZipCode,
                    ZipCodeCity = x.ZipCodeCity
                },
                translation = new EntityTranslation()
                {
                    Description = x.Description,
                    EntityId = x.EntityID,
                    BusinessHour = x.BusinessHour
                },
                StoreCharacteristics = characteristicOption != null 
                ? characteristicOption.Where(c => c.StoreId == x.StoreID).ToList() 
                : null,
                DeliveryCosts = deliveryCosts != null
                ? deliveryCosts.Where(c => c.StoreID == x.StoreID).ToList()
                : null,
                StoreBusinessHour = businessHour != null
                ? businessHour.Where(c => c.StoreID == x.StoreID).ToList()
                : null,
                StoreCharacteristicsFreeText = characteristicsFreeTexts != null
                ? characteristicsFreeTexts.Where(c=>c.StoreId == x.StoreID).ToList()
                : null

            })).ToList();

            // Lets callers such as GetAllStores get fresh objects without touching the shared
            // cache.
            if (!cacheResult)
            {
                return all;
            }
            
            //Adiciona os dados carregados à caché
            foreach (StoreObject value in all)
            {
                // Exceptions are swallowed per store, so one failure stops neither the remaining
                // entries nor the return of the full list.
                try
                {
                    // An existing entry marked full is kept, so a summary from a search never
                    // replaces a fuller object; non-full entries are replaced and absent ones
                    // added. A StoreID repeated in the list ends up cached as its last occurrence,
                    // and the returned list holds the new objects either way.
                    if(manager._STORES_.TryGetValue(value.store.StoreID, out result))
                    {
                        if(!result.full)
                            manager._STORES_[value.store.StoreID] = value;
                    }
                    else
                    { 
                        manager._STORES_.Add(value.store.StoreID, value);
                    }

                }catch (Exception) { }
            }
            return all;
        }

        /// <summary>
        /// Searches stores by name and location, adding coordinates when known. Any failure,
        /// including a request error, a deserialization error or a null CurrentLanguage, returns an
        /// empty list, so callers cannot tell errors from no matches.
        /// </summary>
        public static async Task<List<StoreObject>> Get(Manager manager, string content, GoogleMapPlaceAPI.Location currentLocation, string filterLocation, int radius = 50, int top = 200, bool isTakeAway = false)
        {
            
            string url = "";

            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/SearchStores?curretnLat={0}&curretnLon={1}&filterName={2}&filterLocation={3}&radius={4}&top={5}&languageID={6}&isTakeAway={7}";
                    // ToString uses the current culture, so a comma decimal separator is swapped
                    // for a dot: "38,7" becomes "38.7". The text filters are URL-encoded, and
                    // isTakeAway formats as True or False.
                    url = String.Format(url, currentLocation.lat.ToString().Replace(',', '.'),
                    currentLocation.lng.ToString().Replace(',', '.'), 
                    WebUtility.UrlEncode(content), 
                    WebUtility.UrlEncode(filterLocation), 
                    radius, 
                    top, 
                    manager.CurrentLanguage.LanguageID, isTakeAway);
                }
                else
                {
                    url = "api/query/SearchStores?filterName={0}&filterLocation={1}&radius={2}&top={3}&languageID={4}&isTakeAway={5}";
                    url = String.Format(url, WebUtility.UrlEncode(content), WebUtility.UrlEncode(filterLocation), radius, top, manager.CurrentLanguage.LanguageID, isTakeAway);
                }

                // Convert runs with caching on, so these results also update manager._STORES_.
                StoreResult stores = await manager.http.GetRestResponseAsync<StoreResult>(url);

                return Convert(manager,stores);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Same query shape as Get without isTakeAway, returning stores and products together; on
        /// failure it returns a new StoresAndProducts whose lists are unset.
        /// </summary>
        public static async Task<StoresAndProducts> SearchStoresAndProducts(Manager manager, string content, GoogleMapPlaceAPI.Location currentLocation, string filterLocation, int radius = 50, int top = 200)
        {

            string url = "";

            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/SearchProductsAndStores?curretnLat={0}&curretnLon={1}&filterName={2}&filterLocation={3}&radius={4}&top={5}&languageID={6}";
                    url = String.Format(url, currentLocation.lat.ToString().Replace(',', '.'),
                    currentLocation.lng.ToString().Replace(',', '.'),
                    WebUtility.UrlEncode(content),
                    WebUtility.UrlEncode(filterLocation),
                    radius,
                    top,
                    manager.CurrentLanguage.LanguageID);
                }
                else
                {
                    url = "api/query/SearchProductsAndStores?filterName={0}&filterLocation={1}&radius={2}&top={3}&languageID={4}";
                    url = String.Format(url, WebUtility.UrlEncode(content), WebUtility.UrlEncode(filterLocation), radius, top, manager.CurrentLanguage.LanguageID);
                }

                StoresAndProducts storesAndProds = new StoresAndProducts();

                StoresAndProductsResult _storesAndProductsResult = await manager.http.GetRestResponseAsync<StoresAndProductsResult>(url);

                // Only store rows and characteristics are passed, so DeliveryCosts,
                // StoreBusinessHour and StoreCharacteristicsFreeText stay null on these objects; a
                // null Stores member throws into the catch.
                storesAndProds.Stores = Convert(manager, _storesAndProductsResult.Stores.Stores, _storesAndProductsResult.Stores.Characteristic);
                // Product rows are converted by SectionProductOb.Convert.
                storesAndProds.Products = SectionProductOb.Convert(manager, _storesAndProductsResult.Products);

                return storesAndProds;
            }
            catch
            {
                return new StoresAndProducts();
            }
        }

        /// <summary>
        /// Coordinates are optional; without them only languageID is sent. Any failure returns an
        /// empty list.
        /// </summary>
        public static async Task<List<StoreObject>> GetStoresWithShadow(Manager manager, GoogleMapPlaceAPI.Location currentLocation)
        {

            string url = "";

            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/GetStoresWithShadow?curretnLat={0}&curretnLon={1}&languageID={2}";
                    url = String.Format(url, currentLocation.lat.ToString().Replace(',', '.'),
                    currentLocation.lng.ToString().Replace(',', '.') , manager.CurrentLanguage.LanguageID);
                }
                else
                {
                    url = "api/query/GetStoresWithShadow?languageID={0}";
                    url = String.Format(url, manager.CurrentLanguage.LanguageID);
                }

                StoreResult stores = await manager.http.GetRestResponseAsync<StoreResult>(url);

                return Convert(manager, stores);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Follows the same pattern as GetStoresWithShadow against the GetNewStores query.
        /// </summary>
        public static async Task<List<StoreObject>> GetNewStores(Manager manager, GoogleMapPlaceAPI.Location currentLocation)
        {

            string url = "";

            try
            {
                if (currentLocation != null)
                {
                    url = "api/query/GetNewStores?curretnLat={0}&curretnLon={1}&languageID={2}";
                    url = String.Format(url, currentLocation.lat.ToString().Replace(',', '.'),
                    currentLocation.lng.ToString().Replace(',', '.'), manager.CurrentLanguage.LanguageID);
                }
                else
                {
                    url = "api/query/GetNewStores?languageID={0}";
                    url = String.Format(url, manager.CurrentLanguage.LanguageID);
                }

                StoreResult stores = await manager.http.GetRestResponseAsync<StoreResult>(url);

                return Convert(manager, stores);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Fetches every store for the current language; cacheResult is passed through so a caller
        /// can keep these objects out of the shared cache.
        /// </summary>
        public static async Task<List<StoreObject>> GetAllStores(Manager manager, bool cacheResult = true)
        {
            string url = "";

            try
            {
                url = "api/query/GetAllStores?languageID={0}";
                url = String.Format(url, manager.CurrentLanguage.LanguageID);

                StoreResult stores = await manager.http.GetRestResponseAsync<StoreResult>(url);

                return Convert(manager, stores, cacheResult);
            }
            catch (Exception)
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// Lists the stores for one shoppingId; any failure returns an empty list.
        /// </summary>
        public static async Task<List<StoreObject>> GetStoresShopping(Manager manager, long shoppingId)
        {

            string url = "";

            try
            {
                url = "api/query/GetStoresShopping?shoppingId={0}&languageID={1}";
                url = String.Format(url, shoppingId, manager.CurrentLanguage.LanguageID);

                StoreResult stores = await manager.http.GetRestResponseAsync<StoreResult>(url);

                return Convert(manager, stores);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }

        /// <summary>
        /// postalCode and locality are URL-encoded while region is appended as given; locality is
        /// sent only when not blank. Any failure returns an empty list.
        /// </summary>
        public static async Task<List<StoreObject>> SearchDelivery(Manager manager,string postalCode,string region = "pt", string locality =null)
        {
            try
            {
                string url = "api/query/SearchDelivery?postalCode=" + WebUtility.UrlEncode(postalCode);
                url += "&languageID=" + manager.CurrentLanguage.LanguageID.ToString();
                url += "&region=" + region;
                if (!string.IsNullOrWhiteSpace(locality))
                {
                    url += "&locality=" + WebUtility.UrlEncode(locality);
                }

                StoreResult stores = await manager.http.GetRestResponseAsync<StoreResult>(url);

                return Convert(manager, stores);
            }
            catch
            {
                return new List<StoreObject>();
            }
        }
        /// <summary>
        /// Synchronous and without a try block, so request or parse errors reach the caller;
        /// returns null when no employee is logged in. Only store rows are fetched, so the
        /// side-list properties stay null.
        /// </summary>
        public static List<StoreObject> GetEmployeeStores(Manager manager)
        {
            if (manager.userLoginEmployee == null)
                return null;
            string url = "api/employee/GetStores";

            
            // Deserializes straight into StoreOB rows rather than a StoreResult.
            var list = Utils.Deserialize<List<StoreOB>>(manager.http.getRestResponse(url));

            return Convert(manager, list);
        }
    }
}
