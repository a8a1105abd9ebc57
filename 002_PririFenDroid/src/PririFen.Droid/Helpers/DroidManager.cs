/*
 * Keeps process-wide state: the Android Context, a log path, the Configurations set through
 * SetConfiguration, and one lazily created IxroVexManager built from them. The configuration and
 * LogPath must be set before Instance or GetInstance is first read, since creation dereferences
 * Configuration and copies these values once; later changes do not rebuild the manager. The
 * application configuration list is fetched through Instance on first use and cached, and the
 * cutlery and bag-fee lookups read product IDs from it.
 */
using Android.Content;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using IxroVex;

namespace PririFen.Droid.Code
{
    public static class DroidManager
    {
        /************ Manager Instance ************/
        private static Object Locker { get; set; } = new Object();

        public static Context Context { get; set; }

        public static string LogPath { get; set; }

        public static Configurations Configuration { get; private set; }

        private static IxroVexManager _Instance { get; set; }
        public static IxroVexManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    Initialize();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Cached after the first fetch. A null result is not cached and is fetched again on the
        /// next read.
        /// </summary>
        private static List<RestaurantApp.Model.ConfigurationValue> _ConfigurationValues { get; set; }
        private static List<RestaurantApp.Model.ConfigurationValue> ConfigurationValues
        {
            get
            {
                if (_ConfigurationValues == null)
                    _ConfigurationValues = Instance.GetApplicationConfigurations();
                return _ConfigurationValues;
            }
        }

        private static void Initialize()
        {
            // Double-checked locking: the unlocked test skips the lock once the manager exists,
            // and the test inside the lock stops a thread that waited on the lock from creating a
            // second manager.
            if (_Instance != null) { return; }

            lock (Locker)
            {
                if (_Instance == null)
                {
                    _Instance = new IxroVexManager(
                        Configuration.APIKey,
                        Configuration.APISecret,
                        Configuration.APIUrl,
                        Configuration.LoyaltyUnit,
                        Configuration.LoyaltyCompany,
                        Configuration.LoyaltyAppToken,
                        logHttpErrors: Configuration.LogHttpErrors,
                        logPath: LogPath
                        );
                }
            }
        }

        /// <summary>
        /// Replaces the stored configuration but leaves any existing manager and the cached
        /// configuration values untouched.
        /// </summary>
        public static void SetConfiguration(Configurations configuration)
        {
            Configuration = configuration;
        }

        [Obsolete("Referencia direta para a instância da API é depreciado. Em futuras versões essa referência será removida. Para a integração utilizar: DroidManager.Instance")]
        public static IxroVexManager GetInstance()
        {
            if (_Instance == null)
            {
                lock (Locker)
                {
                    if (_Instance == null)
                    {
                        _Instance = new IxroVexManager(
                            Configuration.APIKey,
                            Configuration.APISecret,
                            Configuration.APIUrl,
                            Configuration.LoyaltyUnit,
                            Configuration.LoyaltyCompany,
                            Configuration.LoyaltyAppToken,
                            logHttpErrors: Configuration.LogHttpErrors,
                            logPath: LogPath
                            );
                    }
                }
            }

            return _Instance;
        }

        public static RestaurantApp.Model.SectionProductObject GetCutleryProduct(RestaurantApp.Model.StoreObject store)
        {
            // Example: a stored value "57" gives product 57. A missing entry keeps -1, and an
            // unparsable one makes TryParse set 0; either falls back to
            // Configuration.CutleryProductID, or to -1 when that or Configuration is null.
            var strCutleryID = ConfigurationValues.FirstOrDefault(query => query.ConfigurationID == 30)?.Value;

            Int64 cutleryID = -1;
            if(!String.IsNullOrWhiteSpace(strCutleryID))
                Int64.TryParse(strCutleryID, out cutleryID);
            if(cutleryID <= 0)
                cutleryID = Configuration?.CutleryProductID ?? -1;

            return Instance.GetProduct(store, cutleryID);
        }

        public static RestaurantApp.Model.SectionProductObject GetBagFeeProduct(RestaurantApp.Model.StoreObject store)
        {
            // The bag fee has no static fallback: a missing, blank, unparsable, zero or negative
            // value returns null without calling GetProduct.
            var strBagFeeID = ConfigurationValues.FirstOrDefault(query => query.ConfigurationID == 26)?.Value;

            Int64 bagFeeID = -1;
            if (!String.IsNullOrWhiteSpace(strBagFeeID))
                Int64.TryParse(strBagFeeID, out bagFeeID);

            if (bagFeeID > 0)
                return Instance.GetProduct(store, bagFeeID);
            else
                return null;
        }
    }
}
