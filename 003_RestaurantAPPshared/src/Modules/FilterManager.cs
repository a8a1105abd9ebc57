/*
 * Keeps the restaurant search filters as shared static state and applies them to search results.
 * Each filter property ignores an assignment of its current value. A real change stamps
 * LastChanged with DateTime.Now, and that setter raises AppliedFiltersChanged. GetRestaurantsList
 * fetches stores through SearchStores on a background task limited to 15 seconds and wraps them as
 * RestaurantObject items. It can then drop entries that have no coordinates and pass the rest
 * through ApplyFilters.
 */
using System;
using System.Collections.Generic;
using App = RestaurantApp;
using System.Linq;
using System.Threading.Tasks;

namespace IxroVex
{
    public static class FilterManager
    {
        /// <summary>
        /// Raised only from the LastChanged setter, with a null sender and EventArgs.Empty, so
        /// handlers must read the filter properties to learn what changed.
        /// </summary>
        public static event EventHandler AppliedFiltersChanged;

        /// <summary>
        /// True when any filter differs from its default: a price range or rating other than
        /// NotSpecified (value 0), or any boolean flag set. The maximum distance is not part of
        /// this test, so changing only the distance leaves it false.
        /// </summary>
        public static bool HasFiltersApplied
        {
            get
            {
                return MaximumPriceRange != 0
                    || RequiresOnlineReservations
                    || RequiresDailyMenus
                    || RequiresTakeaway
                    || RequiresDeliveries
                    || OpenNow
                    || RequiresMenu
                    || RequiresShadowsReservations
                    || RequiresShopping
                    || RequiresMostPopular
                    || RequiresBeach
                    || MinimumRating != Rating.NotSpecified
                    || RequiresWifi;
            }
        }
        /// <summary>
        /// While true, the LastChanged setter refuses updates, so filter properties still store new
        /// values but no event fires and the stamp stays as it was.
        /// </summary>
        public static bool DisableFilters { get; set; }

        private static DateTime _lastChanged;
        public static DateTime LastChanged
        {
            get
            {
                return _lastChanged;
            }
            set
            {
                // A stamp that is not strictly later than the stored one is dropped. Two changes
                // that read the same DateTime.Now therefore raise one event.
                if (value <= _lastChanged || DisableFilters)
                    return;

                _lastChanged = value;

                AppliedFiltersChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        private static PriceRange _maximumPriceRange;
        /// <summary>
        /// Every filter property below follows this pattern. The new value is stored before
        /// DateTime.Now goes through LastChanged, so AppliedFiltersChanged handlers already see it.
        /// </summary>
        public static PriceRange MaximumPriceRange
        {
            get
            {
                return _maximumPriceRange;
            }
            set
            {
                if (value == _maximumPriceRange)
                    return;

                _maximumPriceRange = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        /// <summary>
        /// Maximum search distance, held in meters. The default 2000 comes back as 2 from
        /// GetMaximumDistance(Kilometers).
        /// </summary>
        private static decimal _distance = 2000.0m;
        private static bool _requiresOnlineReservations;
        private static bool _requiresShadowsReservations;
        private static bool _requiresDailyMenus;
        private static bool _requiresTakeaway;
        private static bool _requiresDeliveries;
        private static bool _openNow;
        private static bool _requiresMenu;
        private static bool _requiresMostPopular;
        private static bool _requiresBeach;
        private static bool _requiresShopping;
        private static Rating _minimumRating;
        private static bool _requiresWifi;

        /// <summary>
        /// Stores the distance in meters, so 1.5 with Kilometers becomes 1500. It never touches
        /// LastChanged, so a distance change raises no AppliedFiltersChanged event.
        /// </summary>
        public static void SetMaximumDistance(decimal distance, DistanceUnit distanceUnit = DistanceUnit.Meters)
        {
            // A negative input is replaced by 2000 before the unit switch below.
            if (distance < 0.0m)
            {
                distance = 2000.0m;
            }

            switch (distanceUnit)
            {
                case DistanceUnit.Meters:
                    {
                        _distance = distance;
                        break;
                    }
                case DistanceUnit.Kilometers:
                    {
                        _distance = distance * 1000;
                        break;
                    }
            }
        }
        /// <summary>
        /// Converts on the way out: a stored 1500 returns 1500 for Meters and 1.5 for Kilometers.
        /// Any other unit value yields 0.
        /// </summary>
        public static decimal GetMaximumDistance(DistanceUnit distanceUnit = DistanceUnit.Meters)
        {
            switch (distanceUnit)
            {
                case DistanceUnit.Meters:
                    {
                        return _distance;
                    }
                case DistanceUnit.Kilometers:
                    {
                        return _distance / 1000;
                    }
                default:
                    {
                        return 0.0m;
                    }
            }
        }

        public static bool RequiresOnlineReservations
        {
            get
            {
                return _requiresOnlineReservations;
            }
            set
            {
                if (value == _requiresOnlineReservations)
                    return;

                _requiresOnlineReservations = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresShadowsReservations
        {
            get
            {
                return _requiresShadowsReservations;
            }
            set
            {
                if (value == _requiresShadowsReservations)
                    return;

                _requiresShadowsReservations = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresDailyMenus
        {
            get
            {
                return _requiresDailyMenus;
            }
            set
            {
                if (value == _requiresDailyMenus)
                    return;

                _requiresDailyMenus = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresTakeaway
        {
            get
            {
                return _requiresTakeaway;
            }
            set
            {
                if (value == _requiresTakeaway)
                    return;

                _requiresTakeaway = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresDeliveries
        {
            get
            {
                return _requiresDeliveries;
            }
            set
            {
                if (value == _requiresDeliveries)
                    return;

                _requiresDeliveries = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool OpenNow
        {
            get
            {
                return _openNow;
            }
            set
            {
                if (value == _openNow)
                    return;

                _openNow = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresMenu
        {
            get
            {
                return _requiresMenu;
            }
            set
            {
                if (value == _requiresMenu)
                    return;

                _requiresMenu = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresMostPopular
        {
            get
            {
                return _requiresMostPopular;
            }
            set
            {
                if (value == _requiresMostPopular)
                    return;

                _requiresMostPopular = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresBeach
        {
            get
            {
                return _requiresBeach;
            }
            set
            {
                if (value == _requiresBeach)
                    return;

                _requiresBeach = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresShopping
        {
            get
            {
                return _requiresShopping;
            }
            set
            {
                if (value == _requiresShopping)
                    return;

                _requiresShopping = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static Rating MinimumRating
        {
            get
            {
                return _minimumRating;
            }
            set
            {
                if (value == _minimumRating)
                    return;

                _minimumRating = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        public static bool RequiresWifi
        {
            get
            {
                return _requiresWifi;
            }
            set
            {
                if (value == _requiresWifi)
                    return;

                _requiresWifi = value;
                FilterManager.LastChanged = DateTime.Now;
            }
        }
        
        /// <summary>
        /// Extension on IxroVexManager that returns search results as RestaurantObject items. Only
        /// a null manager throws. A timeout or any failure in the search yields an empty list.
        /// </summary>
        public static async Task<List<RestaurantObject>> GetRestaurantsList(this IxroVexManager symeLioManager,
                                                                string restaurantNameFilter = "",
                                                                string locationNameFilter = "",
                                                                App.GoogleMapPlaceAPI.Location locationFilter = null,
                                                                bool requiresGeoposition = false,
                                                                bool applyFilters = true)
        {
            if (symeLioManager == null)
                throw new ArgumentNullException("symeLioManager");

            // Returns control to the caller before the search starts, so the caller always
            // receives a pending task.
            await Task.Yield();

            List<RestaurantObject> fetchedRestaurantList = null;
            List<RestaurantObject> restaurantList = new List<RestaurantObject>();

            bool timedOut = false;
            try
            {
                // Runs on the thread pool. The distance is read in kilometers when the task
                // starts, and the current RequiresTakeaway flag is also sent to SearchStores.
                var searchTask = Task.Run(async () =>
                {
                    var distance = (double)GetMaximumDistance(DistanceUnit.Kilometers);
                    //Get it from the cloud
                    fetchedRestaurantList = (await symeLioManager.SearchStores(restaurantNameFilter,
                                                                                locationFilter,
                                                                                locationNameFilter,
                                                                                distance,
                                                                                false,
                                                                                100,
                                                                                RequiresTakeaway)).GetSimplifiedObjects();
                });
                // Races the search against a 15000 ms delay. On timeout the search is not
                // cancelled, and anything it writes later is never copied into restaurantList.
                timedOut = await Task.WhenAny(searchTask, Task.Delay(15000)) != searchTask;
                if (!timedOut)
                    await searchTask;
            }
            catch
            {
                // Any exception is treated like a timeout, which keeps the empty list created
                // above.
                timedOut = true;
            }

            // Only a completed search replaces the empty list. The geoposition step after it drops
            // every entry whose latitude or longitude is exactly 0.
            if (!timedOut)
                restaurantList = fetchedRestaurantList;

            //Filter restaurants for missing location
            if (requiresGeoposition)
                restaurantList = restaurantList.Where(query => query.Latitude != 0 && query.Longitude != 0).ToList();

            // ApplyFilters is lazy, and ToList evaluates it here with the filter values current at
            // this moment.
            if (applyFilters)
                restaurantList = restaurantList.ApplyFilters().ToList();

            return restaurantList;
        }
        /// <summary>
        /// Keeps restaurants that meet every active filter. The result is a deferred Where: the
        /// minimum rating is captured now, but the boolean flags are read when the sequence is
        /// enumerated.
        /// </summary>
        public static IEnumerable<RestaurantObject> ApplyFilters(this IEnumerable<RestaurantObject> restaurantList)
        {
            if (!FilterManager.HasFiltersApplied)
                return restaurantList;

            // Turns the enum ordinal into a star count. NotSpecified (0) stays 0, so any rating of
            // 0 or more passes. ThreeStars (2) becomes 3 and FourStars (3) becomes 4, so a
            // restaurant rated 3 passes ThreeStars but not FourStars.
            int minRating = (int)FilterManager.MinimumRating;
            if (minRating > 0)
                minRating++;

            // Each clause reads (property && flag || !flag). An unset flag passes every
            // restaurant, and a set flag keeps only restaurants whose property is true.
            restaurantList = restaurantList.Where(query =>
                (query.AllowsReservations && RequiresOnlineReservations || !RequiresOnlineReservations) &&
                (query.AllowsShadowsReservations && RequiresShadowsReservations || !RequiresShadowsReservations) &&
                (query.HasDailyMenus && RequiresDailyMenus || !RequiresDailyMenus) &&
                (query.HasTakeAway && RequiresTakeaway || !RequiresTakeaway) &&
                (query.HasDeliveries && RequiresDeliveries || !RequiresDeliveries) &&
                (query.IsOpen && OpenNow || !OpenNow) &&
                (query.HasMenu && RequiresMenu || !RequiresMenu) &&
                (query.AllowsShadowsReservations && RequiresBeach || !RequiresBeach) &&
                (query.Store.store.ShoppingId.HasValue && RequiresShopping || !RequiresShopping) &&
                ((query.HasWiFi && RequiresWifi) || !RequiresWifi) &&
                (query.Rating >= minRating));

            return restaurantList;
        }

        private static List<RestaurantObject> GetSimplifiedObjects(this List<RestaurantApp.Model.StoreObject> stores)
        {
            return stores.Select(store => store.GetSimplifiedObject()).ToList();
        }

        private static RestaurantObject GetSimplifiedObject(this RestaurantApp.Model.StoreObject store)
        {
            return new RestaurantObject(store);
        }

        /// <summary>
        /// NotSpecified must stay first, because HasFiltersApplied compares the price range with 0.
        /// </summary>
        public enum PriceRange
        {
            NotSpecified,
            Cheap,
            Affordable,
            Expensive,
            Premium
        }
        /// <summary>
        /// Ordinals sit one below the star counts, and ApplyFilters adds one to recover them.
        /// Reordering or inserting members changes which restaurants pass.
        /// </summary>
        public enum Rating
        {
            NotSpecified,
            TwoStars,
            ThreeStars,
            FourStars,
            FiveStars
        }

        public enum DistanceUnit
        {
            Meters,
            Kilometers
        }
    }
}
