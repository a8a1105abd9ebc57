/*
 * Acts as the app's single client for a REST backend: every request goes through one HTTPUtils
 * instance, and the results are cached per store ID in internal dictionaries that other types in
 * the assembly can also read and fill. User, device, card, payment and accumulator state is kept
 * in the device keychain through KeyChainUtils under fixed keys. Each login path saves the token
 * there and then assigns the user property, whose setter moves the bearer token into the HTTP
 * client. Two websocket clients receive data and kiosk-configuration updates: a data message
 * either reloads a cached store or records a product availability override that
 * GetFiterExclusionsProducts applies later. The payment methods each build a
 * NewTransactionPayModel and post it through Pay, and several then ask GetPaymentConfirmation once
 * before reporting success. Most methods catch every exception and return null, false, a default
 * value or an empty collection instead of throwing.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using RestaurantApp.Model;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Linq;
using RestaurantApp.GoogleMapPlaceAPI;
using System.Threading.Tasks;
using Newtonsoft.Json;
using StorageUtils;

namespace RestaurantApp
{
    public class Manager
    {
        internal Dictionary<string, JObject> cacheJson { get; set; } = new Dictionary<string, JObject>();

        /// <summary>
        /// Filled on the first GetLanguages call and returned from then on. A null result from
        /// Language.GetLanguages leaves it null, so the next call asks again.
        /// </summary>
        private List<Language> languages = null;
        /// <summary>
        /// All sections from the first successful GetApplicationSections call. Later calls filter
        /// this list in memory and never reload it.
        /// </summary>
        private List<ApplicationSection> applicationSections = null;
        /// <summary>
        /// The data-update websocket client. ConnectWebsockets creates it once and reuses the same
        /// instance for every reconnect.
        /// </summary>
        private RestAppWebSocketClient connection = null;
        #region PROPRIETIES
        /*****************************************************
         * PROPRIETIES
         *****************************************************/
        public Loyalty LoyaltyManager { get; private set; }
        /// <summary>
        /// The selected language. It stays null until SetLanguage, SetPT or the CurrentLanguage
        /// getter assigns it, so code that needs a value should read CurrentLanguage instead.
        /// </summary>
        public Language language { get; set; }
        /// <summary>
        /// Filled by GetInit. GetStoresWithShadow and GetNewStores call GetInit when this is null,
        /// and query StoreOB directly when it is still null afterwards.
        /// </summary>
        public BaseData baseData { get; set; }
        /// <summary>
        /// When this holds any template, GetFiterExclusionsProducts narrows product lists according
        /// to the templateFilterType its caller passes.
        /// </summary>
        public IEnumerable<SectionProductsTemplate> UsedProductTemplates { get; set; }
        /// <summary>
        /// Source list for GetStoreHighlightsProducts. The order of its items sets the order of the
        /// returned products.
        /// </summary>
        public IEnumerable<SectionProductHighlight> ProductsHighlights { get; set; }
        /// <summary>
        /// Maps a prize code to the quantity the user chose. AddToLoyaltyPrizesSelect and
        /// GetLoyaltyPrizesSelect create it when it is null.
        /// </summary>
        public Dictionary<long, int> LoyaltyPrizesSelect { get; set; }
        public string path { get; set; }
        public long tics { get; set; }
        public const short TermsAndConditionsVersionCurrent = 1;
        /// <summary>
        /// Assigned once in the constructor and used for every request. The user setter,
        /// EmployeeLogin and KioskLogin swap its bearer token through Reset.
        /// </summary>
        public HTTPUtils http { get; set; } = null;
        /// <summary>
        /// Overwritten by GetInit, GetStoresWithShadow and GetNewStores. SetLanguage passes it back
        /// to GetInit when it reloads base data in another language.
        /// </summary>
        public Location CurrentLocation { get; set; } = null;
        /// <summary>
        /// When true, GetFiterExclusionsProducts applies the availability step even for callers
        /// that pass filterAvailable as false.
        /// </summary>
        public bool ApplyProductFilterOnlyAvailabled { get; set; } = false;
        /// <summary>
        /// Above 1, the version is added to the products endpoint name in GetProductsOfflinePath.
        /// For example, 3 gives GetProductsV3, while 1 leaves the name unchanged.
        /// </summary>
        public int ApiVersion { get; set; }
        /// <summary>
        /// Readonly and set only in the constructor. When false, GetInit builds a BaseData that
        /// holds only the language list and sends no init request.
        /// </summary>
        private readonly bool LoadInit = true;
        #endregion
        #region DADOS
        /*****************************************************
          * DADOS
          *****************************************************/
        internal UserLoginEmployee userLoginEmployee { get; set; }
        /// <summary>
        /// The accumulator token. ReadQRCode sets it from table codes and GetAccumulatorToken
        /// restores it from the keychain. Every payment model sends it as AccumulatorToken, and
        /// GetMBWayToken and GetAccumulatorDetails put it in their queries.
        /// </summary>
        internal string QRCode { get; set; }
        private string apiKey { get; set; } = null;
        private string apiSecret { get; set; } = null;
        /// <summary>
        /// Default API root. The constructor replaces it only when a non-empty address is passed,
        /// and it must be resolved before HTTPUtils is built from it. ApiURL and TestVersion read
        /// it.
        /// </summary>
        internal string baseAddress { get; set; } = "https://dev-api.restaurant-api.example/";
        /// <summary>
        /// Base address for both websockets. "/UpdateData" and "/UpdateKioskConfiguration" are
        /// appended to it when the clients are created.
        /// </summary>
        private string urlSocket { get; set; } = "wss://sockets.restaurant-api.example:8877";
        /// <summary>
        /// Profile of the current user, if user is logged in. Otherwise null.
        /// </summary>
        private UserProfile userProfile { get; set; } = null;
        internal List<CharacteristicOption> storeCharacteristicsCache { get; set; } = null;
        /// <summary>
        /// Backing field of the lazy Application property. It stays null until SetApplication
        /// succeeds.
        /// </summary>
        private ApplicationObject _application { get; set; }
        /// <summary>
        /// Filled by GetStagingConfigNotifications, which falls back to an empty list on failure.
        /// GetStagingMessage looks texts up here.
        /// </summary>
        internal List<StagingConfigNotification> StagingConfigNotifications { get; set; }
        /// <summary>
        /// Favorite stores keyed by the user's user_id, so several accounts on one device do not
        /// mix. UserLogin and UserLogout clear it, and GetFavoriteStores creates it when it is
        /// null.
        /// </summary>
        internal Dictionary<long, List<StoreObject>> _favorites { get; set; } = null;
        /// <summary>
        /// Created in the constructor so that ClearCache(string) can remove entries by table name
        /// without a null check.
        /// </summary>
        internal Dictionary<string, System.Collections.IEnumerable> cache { get; set; }
        private object lockStores { get; set; } = new object();
        /// <summary>
        /// Store ID to that store's product list. GetProductForFamily and GetProductWithBarcode
        /// index it directly, and GetAllImageUrls scans every list.
        /// </summary>
        public Dictionary<long, List<SectionProductObject>> _PRODUCTS_ { get; set; } = new Dictionary<long, List<SectionProductObject>>();
        /// <summary>
        /// Store ID to its cached StoreObject. The websocket handler replaces an entry when a
        /// store-level update arrives, and GetStoreFromCache reads it.
        /// </summary>
        internal Dictionary<long, StoreObject> _STORES_ { get; set; } = new Dictionary<long, StoreObject>();
        internal Dictionary<long, Menus> _MENUS_ { get; set; } = new Dictionary<long, Menus>();
        /// <summary>
        /// Store ID to every family of that store. GetAllFamilies and GetProductAndFamiliesTree
        /// index it directly, so a store that was never loaded causes KeyNotFoundException. The
        /// tree builder also appends the synthetic daily-menu family to the store's list.
        /// </summary>
        internal Dictionary<long, List<SectionProductFamilyObject>> _PRODUCT_ALL_FAMILY_ { get; set; } = new Dictionary<long, List<SectionProductFamilyObject>>();
        internal Dictionary<long, List<SectionProductSuggestion>> _PRODUCT_SUGGESTION_ { get; set; } = new Dictionary<long, List<SectionProductSuggestion>>();
        internal Dictionary<long, List<SectionProductIngredient>> _PRODUCT_INGREDIENT_ { get; set; } = new Dictionary<long, List<SectionProductIngredient>>();
        /// <summary>
        /// Delivery-type exclusions per store. GetFiterExclusionsProducts indexes this directly, so
        /// a missing store key ends that method's filtering early.
        /// </summary>
        internal Dictionary<long, List<SectionProductDeliveryExclusion>> _PRODUCT_EXCLUSION_DELIVERY_ { get; set; } = new Dictionary<long, List<SectionProductDeliveryExclusion>>();
        /// <summary>
        /// Weekday exclusions per store, matched against the current DayOfWeek in
        /// GetFiterExclusionsProducts.
        /// </summary>
        internal Dictionary<long, List<SectionProductDayExclusion>> _PRODUCT_EXCLUSION_DAY_ { get; set; } = new Dictionary<long, List<SectionProductDayExclusion>>();
        /// <summary>
        /// Used as a one-slot cache: GetAdvertising stores the whole unfiltered list under key 0
        /// and never uses any other key.
        /// </summary>
        internal Dictionary<long, List<Advertising>> _ADVERTISING_ { get; set; } = new Dictionary<long, List<Advertising>>();
        /// <summary>
        /// Characteristic rows per store, filtered by product ID in GetCharacteristics.
        /// </summary>
        internal Dictionary<long, List<SectionProductCharacteristic>> _PRODUCT_CHARATERISTIC { get; set; } = new Dictionary<long, List<SectionProductCharacteristic>>();
        /// <summary>
        /// Upgrade rows per store, read by GetProductUpgradeList and GetProductUpgrade.
        /// </summary>
        internal Dictionary<long, List<SectionProductUpgrade>> _PRODUCT_UPGRADE { get; set; } = new Dictionary<long, List<SectionProductUpgrade>>();
        /// <summary>
        /// Filled by SetSearchableProducts and read by GetSearchableProducts. An entry may hold
        /// null.
        /// </summary>
        internal Dictionary<long, List<SectionProductObject>> _PRODUCT_SEARCHABLE { get; set; } = new Dictionary<long, List<SectionProductObject>>();
        internal Dictionary<long, ProductsTemplate> _PRODUCT_TEMPLATES { get; set; } = new Dictionary<long, ProductsTemplate>();
        /// <summary>
        /// Product groups per store. GetProductAndFamiliesTree indexes this directly and turns each
        /// group into a synthetic family.
        /// </summary>
        internal Dictionary<long, ProductGroup> _PRODUCT_GROUPS { get; set; } = new Dictionary<long, ProductGroup>();
        /// <summary>
        /// Availability overrides received over the websocket in kiosk mode, one entry per product
        /// ID per store. AddUpdateDataProduct maintains it and GetFiterExclusionsProducts applies
        /// it.
        /// </summary>
        internal Dictionary<long, List<UpdateData>> _UPDATEDATA_PRODUCTS { get; set; } = new Dictionary<long, List<UpdateData>>();
        internal Dictionary<long, List<CmsBooking>> _CMS_ { get; set; } = new Dictionary<long, List<CmsBooking>>();
        /// <summary>
        /// Backing field of the user property. Several methods test it directly so they avoid the
        /// getter, which may reload the session from the keychain.
        /// </summary>
        internal UserLogin _user { get; set; }
        /// <summary>
        /// Websocket payload. A null field means the message does not carry that value. When
        /// Product is set the message is product-level; when both Product and ProductFamily are
        /// null the store is reloaded; the kiosk socket reads Store and KioskConfiguration.
        /// </summary>
        public class UpdateData
        {
            public long Store { get; set; }
            public long? Product { get; set; } = null;
            public long? ProductFamily { get; set; } = null;
            public bool? StoreAvailable { get; set; } = null;
            public bool? StorePublished { get; set; } = null;
            public bool? Published { get; set; } = null;
            public decimal? StorePrice { get; set; } = null;
            public long? KioskConfiguration { get; set; } = null;
        }
        public event EventHandler<System.EventArgs> StoreChanged;

        internal void OnStoreChanged(System.EventArgs eventArgs)
        {
            // Handlers receive a null sender, so they must reach the Manager through their own
            // reference.
            this.StoreChanged?.Invoke(null, eventArgs);
        }



        #endregion
        #region INIT
        /*****************************************************
         * INIT
         *****************************************************/
        /// <summary>
        /// Inicialize the settings
        /// </summary>
        public Manager(string apiKey, string apiSecret, string baseAddress = null, int? loyaltyUnity = null, int? codEmpresa = null, string loyaltyAppToken = null, bool loadInit = true, bool isKiosk = false, string urlSocket = null, bool saveDataOffline = false, bool logHttpErros = false, string logPath = null, string offlineDataPath = null, int apiVersion = 1)
        {
            // Only a non-empty address replaces the default. This has to run before HTTPUtils is
            // created below, because HTTPUtils receives this.baseAddress.
            if (baseAddress != null && baseAddress.Length > 0)
                this.baseAddress = baseAddress;
            if (!string.IsNullOrEmpty(urlSocket))
                this.urlSocket = urlSocket;

            this.apiKey = apiKey;
            this.apiSecret = apiSecret;
            ApiVersion = apiVersion;
            // LoadInit is readonly, so the constructor is the only place it can be set.
            LoadInit = loadInit;
            // The HTTP client starts without a bearer token. The token is added when a saved
            // session is restored or a login sets the user.
            http = new HTTPUtils(this.baseAddress, apiKey, apiSecret, saveDataOffline, logHttpErros, logPath, offlineDataPath);
            // Must exist before any ClearCache(string) call, which removes entries from it without
            // a null check.
            cache = new Dictionary<string, System.Collections.IEnumerable>();



            // Loyalty support is enabled only when all three values are supplied. UpdateUser runs
            // after LoyaltyManager is assigned, because it copies the loyalty client's card code
            // into the restored user.
            if (loyaltyUnity != null && loyaltyAppToken != null && codEmpresa != null)
            {
                LoyaltyManager = new Loyalty(loyaltyUnity.Value, loyaltyAppToken, codEmpresa.Value, this);
                this.UpdateUser();
            }
        }
        /// <summary>
        /// Sets the Current Location
        /// </summary>
        /// <param name="location"></param>
        public void SetLocation(Location location)
        {
            CurrentLocation = location;
        }

        public void SetDeviceUID(string deviceUID)
        {
            // Sent as DeviceUID in every payment model. RegisterDevice overwrites it with the UUID
            // it registers.
            this.DeviceUID = deviceUID;
        }

        public void SetLanguage(int languageId)
        {
            // Selects by ID. The locale argument is left empty, so in practice the ID decides the
            // match.
            SetLanguage("", languageId);
        }

        public void SetLanguage(string locale)
        {
            // Passes -1 as the ID so that the locale decides the match.
            SetLanguage(locale, -1);
        }

        /// <summary>
        /// Sets the fixed ID 1 language without any request. SetLanguage and CurrentLanguage use
        /// the same value as their last fallback.
        /// </summary>
        public void SetPT()
        {
            language = new Language()
            {
                LanguageID = 1,
                LanguageName = "pt-PT",
                Locale = "pt-PT"
            };
        }

        /// <summary>
        /// Returns early when the current language already matches. Otherwise it reloads base data
        /// through GetInit in the requested language, picks the matching language (or the first
        /// one), saves the choice as the user's preference and clears the language-dependent caches
        /// when the language really changed.
        /// </summary>
        private void SetLanguage(string locale, int languageId)
        {
            List<Language> languages = null;
            List<Language> languages2 = null;
            bool changeLanguage = true;
            try
            {
                // Either key is enough to stop. For example, with language ID 2 already set,
                // SetLanguage(2) does nothing, and so does any call whose locale equals the
                // current Locale.
                if (language != null && (language.LanguageID == languageId || language.Locale == locale))
                    return;

                // Blocks until GetInit finishes. Both arguments are non-null here, so GetInit does
                // not read CurrentLanguage and cannot re-enter this method. If baseData is still
                // null afterwards, the next line throws and the catch below picks the fallback
                // language.
                this.GetInit(CurrentLocation, languageId, locale).Wait();
                languages = baseData.Languages;
                languages2 = languages.Where(x => x.Locale == locale || x.LanguageID == languageId).ToList();
                // With no match the first listed language is used, and changeLanguage keeps its
                // true value, so the caches are cleared. An empty list makes First throw, which
                // falls to the hard-coded language in the catch.
                if (languages2 == null || languages2.Count == 0)
                    language = languages.First();
                else
                {
                    // The flag is false when no language was set before, so the first selection
                    // does not clear the caches. It is true only when an earlier, different
                    // language is replaced.
                    changeLanguage = language != null && language.LanguageID != languages2[0].LanguageID;
                    language = languages2[0];
                }

                //atualizar preference do cliente
                var userProfile = GetUserProfile();

                // A profile with a different preference is updated on the server, and then the
                // token is renewed through UpdateUser(true).
                if (userProfile != null && userProfile.PreferedLanguageID != language.LanguageID)
                {
                    userProfile.PreferedLanguageID = language.LanguageID;
                    UpdateUserProfile(userProfile);
                    UpdateUser(true);
                }
                // Clears menus, products, suggestions, ingredients, stores and CMS data so they
                // reload in the new language. Families, exclusions, groups and the other per-store
                // dictionaries are kept.
                if (changeLanguage)
                    ClearCache();
            }
            catch (Exception e)
            {
                // Uses the first loaded language when the list arrived before the failure, and
                // otherwise the same fixed ID 1 language as SetPT.
                if (languages != null && languages.Count > 0)
                    language = languages.First();
                else
                    language = new Language()
                    {
                        LanguageID = 1,
                        LanguageName = "pt-PT",
                        Locale = "pt-PT"
                    };
            }
        }

        /// <summary>
        /// Resolves the language lazily. A logged-in user's preferred language is tried first, then
        /// ID 1. Reading user may itself reload the session from the keychain, and SetLanguage may
        /// block on a network call.
        /// </summary>
        public Language CurrentLanguage
        {
            get
            {
                try
                {
                    // The user check comes first so that a saved session decides the language
                    // before the ID 1 default.
                    if (language == null && user != null)
                    {
                        SetLanguage(user.preferedLanguageID);
                    }
                    if (language == null)
                    {
                        SetLanguage(1);
                    }

                }
                catch (Exception e)
                {
                    // Any failure while resolving leaves the hard-coded language, so the getter
                    // never returns null.
                    language = new Language()
                    {
                        LanguageID = 1,
                        LanguageName = "pt-PT",
                        Locale = "pt-PT"
                    };
                }
                return this.language;
            }
        }

        public List<Language> GetLanguages()
        {
            // The cache never expires. A language list that changes on the server is seen only by
            // a new Manager.
            if (this.languages != null)
                return languages;
            languages = Language.GetLanguages(this);
            return languages;
        }

        private void ClearCache()
        {
            // Only these six caches depend on the language in this class. The other per-store
            // dictionaries survive a language change.
            this._MENUS_.Clear();
            this._PRODUCTS_.Clear();
            this._PRODUCT_SUGGESTION_.Clear();
            this._PRODUCT_INGREDIENT_.Clear();
            this._STORES_.Clear();
            this._CMS_.Clear();
        }
        internal void ClearCache(string tableName)
        {
            // Removing a name that is not present does nothing, because Dictionary.Remove just
            // returns false.
            this.cache.Remove(tableName);
        }

        public async Task<List<StoreObject>> SearchDelivery(string postalCode, string region = "pt", string locality = null)
        {
            // A null or empty postal code returns an empty list without any request.
            if (postalCode == null || postalCode.Length == 0)
                return new List<StoreObject>();
            return await StoreOB.SearchDelivery(this, postalCode, region, locality);
        }

        public CompanyObject GetCompany()
        {
            // Returns a new, empty CompanyObject and makes no request.
            return new CompanyObject();
        }

        public Agent GetStoreAgent(long storeID)
        {
            Agent item = null;
            string endPath = "api/query/GetStoreAgent?storeID=" + storeID.ToString();
            try
            {
                // Any failure, including a failed request or bad JSON, leaves item null, and null
                // is returned.
                item = Utils.Deserialize<Agent>(http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return item;
        }
        public ApplicationObject Application
        {
            get
            {
                // A failed SetApplication leaves the field null, so every access tries again.
                if (_application == null)
                    SetApplication();
                return _application;
            }
        }

        /// <summary>
        /// Set object app with sections etc
        /// </summary>
        private void SetApplication()
        {
            try
            {
                // Makes sure a language is set before sections load. SetLanguage(1) may block on
                // GetInit.
                if (this.language == null)
                    this.SetLanguage(1);
                // The application object is assigned before its sections load.
                // GetApplicationSections returns null on failure, so the object can exist with
                // null sections.
                _application = new ApplicationObject();
                _application.applicationSections = GetApplicationSections(null);
            }
            catch (Exception e)
            {
            }
        }

        public Application GetApplication()
        {
            try
            {
                // Not cached; every call sends a new request.
                string json = this.http.getRestResponse("api/query/GetApplication");
                Application item = Utils.Deserialize<Application>(json);
                return item;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public List<ApplicationSection> GetApplicationSections(long? sectionParentID)
        {
            // After the first successful load, requests are served from memory. A null
            // sectionParentID means every section, and any other value filters on SectionParentID.
            if (applicationSections != null)
            {
                if (sectionParentID == null)
                    return applicationSections;
                return (from x in this.applicationSections where x.SectionParentID == sectionParentID select x).ToList();
            }
            // The query always sends languageId=1 in the path, whatever CurrentLanguage is.
            string endPath = "api/query/GetSections?languageId=1";
            try
            {
                string json = this.http.getRestResponse(endPath);
                applicationSections = Utils.Deserialize<List<ApplicationSection>>(json);
                if (sectionParentID == null)
                    return applicationSections;
                return (from x in this.applicationSections where x.SectionParentID == sectionParentID select x).ToList();
            }
            catch (Exception e)
            {
                // Returns null and leaves the cache empty, so the next call requests the sections
                // again.
                return null;
            }
        }

        public List<ConfigurationValue> GetApplicationConfigurations()
        {
            string endPath = "api/query/GetConfigurationValues";
            try
            {
                List<ConfigurationValue> items = Utils.Deserialize<List<ConfigurationValue>>(http.getRestResponse(endPath));
                return items;
            }
            catch (Exception e)
            {
                // Returns an empty list rather than null on failure, so callers can enumerate the
                // result without a check.
                return new List<ConfigurationValue>();
            }
        }

        public List<Brand> GetBrands()
        {
            string endPath = "api/query/GetBrands";
            try
            {
                List<Brand> items = Utils.Deserialize<List<Brand>>(http.getRestResponse(endPath));
                return items;
            }
            catch (Exception e)
            {
                // Returns an empty list rather than null on failure.
                return new List<Brand>();
            }
        }

        public StoreObject GetStore(long storeId, bool forceUpdate = false)
        {
            // With forceUpdate false, StoreObject.GetStore decides whether a cached store can be
            // reused.
            return StoreObject.GetStore(this, storeId, forceUpdate);
        }

        public StoreObject GetStore(string storeExternalID, bool forceUpdate = false)
        {
            return StoreObject.GetStore(this, storeExternalID, forceUpdate);
        }



        #endregion

        /// <summary>
        /// Gets the api url
        /// </summary>
        public string ApiURL { get { return this.baseAddress; } }

        public bool TestVersion
        {
            get
            {
                // Returns true when the base address contains either of the two development
                // markers, so it depends only on the address passed to the constructor.
                return this.baseAddress.Contains("dev-api") || this.baseAddress.Contains("localhost");
            }
        }

        /// <summary>
        /// Gets or sets the current user object (if app not loged userObject will be null)
        /// </summary>
        public UserLogin user
        {
            get
            {
                // Restores the saved session from the keychain on first read. When nothing is
                // saved, UpdateUser runs again on every read.
                if (_user == null)
                    UpdateUser();
                // A stored login with client_id 0 counts as logged out here, although _user keeps
                // it.
                if (_user == null || _user.client_id == 0)
                    return null;
                return _user;
            }
            set
            {
                // Every login path assigns the user through this setter, which keeps _user and the
                // HTTP bearer token in step. Assigning null removes the token.
                _user = value;
                if (_user == null)
                {
                    http.Reset(null);
                    return;
                }
                http.Reset(_user.access_token);
            }
        }
        #region WEBSOCKET

        /// <summary>
        /// Connects the WebSocket that listens for store and product updates
        /// </summary>
        public async void ConnectWebsockets()
        {
            // This is async void, so callers cannot await it and every exception is swallowed. If
            // the socket is already connected nothing happens; otherwise the client is created
            // once and then closed and connected again, which drops a half-open connection.
            try
            {
                if (connection != null && connection.IsConnected)
                    return;

                if (connection == null)
                {
                    // A malformed socket base address throws UriFormatException here, and the
                    // empty catch below absorbs it.
                    var url = new Uri(this.urlSocket + "/UpdateData");
                    this.connection = new RestAppWebSocketClient(url);
                    this.connection.OnMessage += Connection_OnMessage;
                }

                // Closing before connecting resets a client that is not connected but was not
                // cleanly closed.
                await this.connection.CloseAsync();
                await this.connection.ConnectAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles three message shapes. A product update for a cached store is recorded as an
        /// override in kiosk mode or applied to the store otherwise. A message with neither Product
        /// nor ProductFamily reloads a cached store. Family-only messages and messages for stores
        /// that are not cached are ignored.
        /// </summary>
        private void Connection_OnMessage(string obj)
        {
            UpdateData update = Utils.Deserialize<UpdateData>(obj);
            if (update == null)
                return;

            if (update.Product != null)
            {
                StoreObject storeObject;
                if (_STORES_.TryGetValue(update.Store, out storeObject) && storeObject?.store != null)
                {
                    // KioskLogin sets KioskID. While it is set, product messages are only
                    // recorded, and the server is acknowledged no more often than the kiosk delay
                    // allows.
                    if (this.KioskID.GetValueOrDefault() > 0)
                    {
                        // Only messages carrying StoreAvailable become overrides for the product
                        // filter.
                        if (update.StoreAvailable != null)
                            AddUpdateDataProduct(storeObject.store.StoreID, update);

                        // An acknowledgement goes out only when a message arrives after the
                        // deadline, and every message moves the deadline forward. For kiosk 123
                        // (delay 84 s): the first message sets the deadline to now+84; a message
                        // 10 s later sends nothing and pushes it to t+94; a message at t+200
                        // acknowledges and moves it to t+284.
                        if (this.KioskUpdateDate != null && DateTime.Now > this.KioskUpdateDate.Value)
                            this.AcknowledgeWebSocketMessage(DateTime.Now, null);

                        this.KioskUpdateDate = DateTime.Now.AddSeconds(GetKioskDelay(this.KioskID.GetValueOrDefault()));
                        return;
                    }

                    // Outside kiosk mode, the single product is refreshed inside the cached store.
                    SectionProductObject.UpdateProduct(this, storeObject, update.Product.Value);
                    return;
                }
            }
            else if (update.ProductFamily == null && _STORES_.TryGetValue(update.Store, out StoreObject oldStore))
            {
                // Reloads the store with forceUpdate. StoreChanged fires before the cache entry is
                // replaced, so a handler that reads _STORES_ synchronously still sees the old
                // store.
                var newStore = StoreObject.GetStore(this, update.Store, true);
                OnStoreChanged(System.EventArgs.Empty);
                _STORES_[update.Store] = newStore;

                // In kiosk mode a passed deadline triggers an acknowledgement and returns without
                // moving the deadline, so the next store message also acknowledges. Otherwise the
                // deadline is pushed forward.
                if (this.KioskID.GetValueOrDefault() > 0)
                {
                    if (this.KioskUpdateDate != null && DateTime.Now > this.KioskUpdateDate.Value)
                    {
                        this.AcknowledgeWebSocketMessage(DateTime.Now, null);
                        return;
                    }

                    this.KioskUpdateDate = DateTime.Now.AddSeconds(GetKioskDelay(this.KioskID.GetValueOrDefault()));
                }
                else
                {
                    // Outside kiosk mode, the products of the reloaded store are reloaded as well.
                    SectionProductObject.GetProducts(this, newStore, true, true);
                }
            }
        }

        public bool GetWebSocketConnectionStatus()
        {
            // Returns false both when the client was never created and when it is disconnected.
            return connection?.IsConnected ?? false;
        }

        public bool GetWebSocketKioskConfigurationStatus()
        {
            return KioskConfigurationUpdateSocket?.IsConnected ?? false;
        }

        /// <summary>
        /// Unsubscribes the handlers and starts closing both sockets without waiting for the close
        /// to finish. The client objects are kept, so the connect methods reuse them.
        /// </summary>
        public void WebSocketCloseAllConnections()
        {
            if (connection != null)
            {
                connection.OnMessage -= Connection_OnMessage;
                connection.CloseAsync();
            }
            if (KioskConfigurationUpdateSocket != null)
            {
                KioskConfigurationUpdateSocket.OnMessage -= KioskConfigurationUpdateSocketOnMessageEvent;
                KioskConfigurationUpdateSocket.CloseAsync();
            }
        }

        public async Task<List<StoreObject>> GetStoresWithShadow(Location currentLocation)
        {

            try
            {
                // The location is stored even when base data is already loaded. In that case the
                // cached StoresWithShadow list from the earlier location is returned unchanged.
                this.CurrentLocation = currentLocation;
                if (baseData == null)
                    await this.GetInit(currentLocation);

                if (baseData == null)
                {
                    // Reached when GetInit failed or returned nothing, or when LoadInit is false
                    // and GetInit set base data without store lists; the store list is then
                    // requested directly.
                    return await StoreOB.GetStoresWithShadow(this, currentLocation);
                }

                return baseData.StoresWithShadow;


            }
            catch (Exception e)
            {
                return new List<StoreObject>();
            }
        }

        public async Task<List<StoreObject>> GetAllStores(bool cacheResult = true)
        {
            try
            {
                // cacheResult is passed through to StoreOB. Any failure returns an empty list.
                var stores = await StoreOB.GetAllStores(this, cacheResult);
                return stores;
            }
            catch (Exception e)
            {
                return new List<StoreObject>();
            }
        }
        public async Task<List<StoreObject>> GetNewStores(Location currentLocation)
        {
            try
            {
                // Same flow as GetStoresWithShadow: init data first, then a direct request only
                // when base data is still missing.
                CurrentLocation = currentLocation;
                if (baseData == null)
                    await this.GetInit(currentLocation);

                if (baseData == null)
                {
                    var stores = await StoreOB.GetNewStores(this, currentLocation);
                    return stores;
                }
                return baseData.NewStores;
            }
            catch (Exception e)
            {
                return new List<StoreObject>();
            }
        }

        public List<StoreClient> SearchStoreClients(long storeId, string query = null)
        {
            // The query is interpolated as given. A null query leaves searchValue empty. The
            // method returns null on failure.
            var endPath = $"api/client/search?storeId={storeId}&searchValue={query}";
            List<StoreClient> clients = null;

            try
            {
                clients = Utils.Deserialize<List<StoreClient>>(http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }

            return clients;
        }

        public StoreClient CreateClientForStore(long storeId, string name, string email, string phoneNumber, string taxNumber, string address, string postalCode, string city)
        {
            // Builds the JSON body by hand: storeId as a number and the other fields as quoted
            // strings. A 409 Conflict becomes an ArgumentException; every other failure returns
            // null.
            var endPath = $"api/client/createForStore";

            var jsonBody = "";
            jsonBody += "{";

            jsonBody += "\"storeId\":" + storeId.ToString() + ",";
            jsonBody += "\"name\":\"" + name + "\",";
            jsonBody += "\"email\":\"" + email + "\",";
            jsonBody += "\"phoneNumber\":\"" + phoneNumber + "\",";
            jsonBody += "\"taxNumber\":\"" + taxNumber + "\",";
            jsonBody += "\"address\":\"" + address + "\",";
            jsonBody += "\"postalCode\":\"" + postalCode + "\",";
            jsonBody += "\"city\":\"" + city + "\"}";

            StoreClient result = null;

            try
            {
                var content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");

                result = Utils.Deserialize<StoreClient>(http.postRestResponse(endPath, content, false));
            }
            catch (HTTPException httpEx)
            {
                // Other HTTP status codes fall through to return null.
                if (httpEx.Code == HttpStatusCode.Conflict)
                {
                    throw new ArgumentException("Email is already registered to this store.");
                }
            }
            catch (Exception e)
            {
            }

            return result;
        }

        public int? GetStoreCurrentPeople(long storeID)
        {
            string endPath = "api/store/GetStoreCurrentPeople?storeID=" + storeID.ToString();
            int? currentPeople = null;
            try
            {
                // The response is read as a nullable int, so a null body or any failure gives
                // null.
                currentPeople = Utils.Deserialize<int?>(http.getRestResponse(endPath));
            }
            catch (Exception e)

            {

            }
            return currentPeople;
        }

        public double GetKioskDelay(long id)
        {
            // Subtracts the digit sum of the ID from 90 and takes the absolute value, so different
            // kiosks get different acknowledgement delays. For ID 123 the digit sum is 6, giving
            // 84 seconds; for a twelve-digit ID of all nines the sum is 108, giving 18.
            double maxDelay = 90;
            try
            {
                string originalN = id.ToString();
                int totalsum = 0;
                for (int i = 0; i < originalN.Length; i++)
                {
                    totalsum = totalsum + Int32.Parse(originalN[i].ToString());
                }
                return Math.Abs(maxDelay - totalsum);
            }
            catch
            {
                // A negative ID puts '-' into the digit string, which Int32.Parse rejects, so the
                // full 90 seconds is used.
                return maxDelay;
            }
        }

        /// <summary>
        /// Builds the menu tree. Root families get their sub-families and products; then a
        /// synthetic daily-menu family and one synthetic family per product group are added. The
        /// store must have entries in _PRODUCT_GROUPS, and in _PRODUCT_ALL_FAMILY_ when it has
        /// daily menus; otherwise KeyNotFoundException reaches the caller.
        /// </summary>
        private List<SectionProductFamilyObject> GetProductAndFamiliesTree(IEnumerable<SectionProductFamilyObject> familyTree, IEnumerable<SectionProductObject> products, StoreObject store, bool localStock)
        {
            var resultTree = new List<SectionProductFamilyObject>();

            // Only families without a parent become roots, and SetSubFamilies attaches the rest.
            // The family objects come from the cache and are changed in place, so StoreID and
            // AllProducts persist between calls.
            foreach (SectionProductFamilyObject oFam in familyTree.Where(x => x.productFamily.ProductFamilyParentID == null).ToList())
            {
                oFam.StoreID = store.store.StoreID;

                oFam.SetSubFamilies(familyTree, products, store, localStock);

                // A product belongs to a family if the family is its main one or appears in its
                // extra ProductFamilies list. Products are sorted by Position.
                oFam.AllProducts = products.Where(x => x.product.ProductFamilyID == oFam.productFamily.ProductFamilyID || (x.ProductFamilies != null && x.ProductFamilies.Any(productFamily => productFamily.ProductFamilyID == oFam.productFamily.ProductFamilyID))).OrderBy(p => p.product.Position).ToList();

                // Production stock is refreshed from the server only for families with
                // ProdutionTableValidation, and only when localStock is false.
                if (oFam.productFamily.ProdutionTableValidation != null && !localStock) {
                    oFam.UpdateStock(store.store.StoreID, oFam.productFamily.ProdutionTableValidation.Value);
                }

                // Families without products are dropped, unless they carry production validation.
                if (!oFam.SectionProductFamilyHasProducts() && oFam.productFamily.ProdutionTableValidation == null)
                    continue;

                resultTree.Add(oFam);
                
            }


            //check daily menus
            if (store.store.HasDailyMenus)
            {
                //pratos do dia
                if (products.Any(x => x.IsDailyMenu))
                {
                    bool dailyOnTree = true;
                    // The fixed ID 99999999 marks the synthetic daily-menu family, so an instance
                    // created on an earlier call is found and reused.
                    var dayMenuFamily = this._PRODUCT_ALL_FAMILY_[store.store.StoreID].FirstOrDefault(x => x.productFamily.ProductFamilyID == 99999999);

                    if (dayMenuFamily == null)
                    {
                        // A Position of -10000 puts this family ahead of every family with a
                        // larger Position once GetProductFamilies sorts by Position.
                        dayMenuFamily = new SectionProductFamilyObject()
                        {
                            productFamily = new SectionProductFamily()
                            {
                                ProductFamilyID = 99999999,
                                Position = -10000,
                                ProductsHasImages = true
                            },
                            productFamilyTranslation = new SectionProductFamilyTranslation("Pratos do dia"),
                            StoreID = store.store.StoreID,
                            IsDailyMenuFamily = false,
                            manager = this
                        };
                        // Only a newly created family is added to the cache and the tree at the
                        // end of this block.
                        dailyOnTree = false;
                    }
                    // Daily items are ordered by their start time, and that order sets the
                    // positions below.
                    dayMenuFamily.AllProducts = products.Where(x => x.IsDailyMenu).OrderBy(x => x.DailyMenuDailyStartTime).ToList();

                    int dailyPosition = 1;
                    foreach (var prod in dayMenuFamily.AllProducts)
                    {
                        // Changes the product objects that were passed in: each daily item is
                        // moved to the synthetic family and numbered 1, 2, 3… in start-time order,
                        // and callers holding these objects see the new values.
                        prod.product.ProductFamilyID = 99999999;
                        prod.product.Position = dailyPosition;
                        if (prod.product.ProductBase != null)
                        {
                            // A daily item with a base product takes the base product's store
                            // data. GetProduct returns null when the base is not in the store's
                            // list, and the next line then throws into the caller's catch.
                            var baseProd = GetProduct(store, prod.product.ProductBase.Value);
                            prod.productStore = baseProd.productStore;
                        }
                        dailyPosition++;
                    }

                    if (!dailyOnTree)
                    {
                        this._PRODUCT_ALL_FAMILY_[store.store.StoreID].Add(dayMenuFamily);
                        resultTree.Add(dayMenuFamily);
                    }
                }
            }

            // Indexed directly, so every store passed here needs an entry in _PRODUCT_GROUPS.
            var oProductGroup = this._PRODUCT_GROUPS[store.store.StoreID];

            // Groups become families only when the store has groups and no family with ID
            // 999999999 is in the cached list. Group families are added to resultTree only, so
            // they are rebuilt on every call.
            if (oProductGroup?.sectionProductGroups?.Any() == true && !this._PRODUCT_ALL_FAMILY_[store.store.StoreID].Any(x => x.productFamily.ProductFamilyID == 999999999))
            {
                // IDs count down from 999999999 and positions from -20000. The first group gets
                // 999999999 and -20000, the second 999999998 and -20001, so group families sort
                // ahead of the daily-menu family.
                var newPostion = -20000;
                var nextFamilyId = 999999999L;

                foreach (var item in oProductGroup.sectionProductGroups)
                {

                    var groupProducts = oProductGroup.sectionProductGroupProducts.Where(x => x.ProductGroupID == item.ProductGroupID).ToList();

                    // Groups without product links are skipped before an ID and position are
                    // taken.
                    if (groupProducts == null || !groupProducts.Any())
                        continue;

                    var newFamily = new SectionProductFamilyObject()
                    {
                        productFamily = new SectionProductFamily
                        {
                            ProductFamilyID = nextFamilyId,
                            Position = newPostion,
                            ProductsHasImages = true,
                        },
                        productFamilyTranslation = new SectionProductFamilyTranslation
                        {
                            Description = item.Name,
                            Name = item.Name,
                            LanguageID = this.CurrentLanguage.LanguageID,
                            ProductFamilyID = nextFamilyId
                        },
                        FamilyProductGroup = groupProducts,
                        AllProducts = products.Where(x => groupProducts.Any(y => y.ProductID == x.product.ProductID)).ToList(),
                        StoreID = store.store.StoreID,
                        IsDailyMenuFamily = false,
                        manager = this
                    };

                    // Uses the group image, else the first image of its first product, else null.
                    newFamily.productFamily.Image = item.Image ?? newFamily.AllProducts?.FirstOrDefault()?.images?.FirstOrDefault()?.ProductImagePath ?? null;

                    // A family whose products are all missing from the list is left out, but it
                    // still uses up an ID and a position. For groups A (no matching products) and
                    // B, B gets ID 999999998.
                    if (newFamily.AllProducts?.Any() ?? false) resultTree.Add(newFamily);

                    nextFamilyId--;
                    newPostion--;
                }
            }



            return resultTree;
        }


        /// <summary>
        /// Get all families with products
        /// </summary>
        /// <returns></returns>
        public List<SectionProductFamilyObject> GetAllFamilies(long storeID)
        {
            // Indexed directly, so a store whose products were never loaded throws
            // KeyNotFoundException.
            return _PRODUCT_ALL_FAMILY_[storeID];
        }

        public IEnumerable<SectionProductFamilyObject> GetProductFamiliesWithProduction(StoreObject store)
        {
            try
            {
                // Loads the products first, which fills the family cache read on the next line.
                this.GetProducts(store, true);

                var allFamilies = this._PRODUCT_ALL_FAMILY_[store.store.StoreID];

                if (allFamilies != null)
                {
                    // Returns a lazy query over the cached list, so later changes to that list
                    // show up when the result is enumerated. The method returns null on any
                    // failure.
                    return allFamilies.Where(x => x.productFamily.ProdutionTableValidation != null);
                }

            }
            catch
            {

            }
            return null;
        }

        public List<SectionProductFamilyObject> GetProductFamilies(StoreObject store, bool localStock = false, int? deliveryType = null, bool publishedFamiliesOnly = true, bool refresh = false, bool filterAvailable = false)
        {
            List<SectionProductFamilyObject> treeFamilies = null;
            try
            {

                // Pipeline: load the products, apply exclusions and the Products template filter,
                // keep only top-level products, build the tree and sort it by Position. Any
                // exception makes the method return null.
                var products = this.GetProducts(store, publishedFamiliesOnly, refresh);
                var allFamilies = this._PRODUCT_ALL_FAMILY_[store.store.StoreID];
                products = this.GetFiterExclusionsProducts(store.store.StoreID, products, deliveryType, filterAvailable, (int)ProductTemplateFilter.Products);
                // Child products (those with a ProductParentId) are left out of the family tree.
                products = products.FindAll(x => x.product.ProductParentId == null);
                treeFamilies = GetProductAndFamiliesTree(allFamilies, products, store, localStock);
                // The sort puts group families (from -20000 downward) and the daily-menu family
                // (-10000) ahead of families with larger positions.
                treeFamilies = treeFamilies.OrderBy(x => x.productFamily.Position).ToList();

            }
            catch (Exception e)
            {
                

            }

            return treeFamilies;
        }

        public List<SectionProductObject> GetFiterExclusionsProducts(long storeID, List<SectionProductObject> products, int? deliveryType = null, bool filterAvailable = false, int templateFilterType = 0)
        {
            try
            {

                // Filtering runs in a fixed order: delivery exclusions, weekday exclusions, date
                // window, availability, daily time windows, then templates. Each step assigns the
                // result back to products, so if a step throws, the catch returns the list as
                // filtered up to that point. Delivery exclusions apply only when a delivery type
                // is given.
                if (deliveryType != null && _PRODUCT_EXCLUSION_DELIVERY_[storeID] != null)
                {

                    var deliveryExclusions = _PRODUCT_EXCLUSION_DELIVERY_[storeID].Where(e => e.DeliveryTypeID == deliveryType.Value);

                    var prodsToRemove_Delivery = from exc in deliveryExclusions
                                                 join prod in products on exc.ProductID equals prod.product.ProductID
                                                 select prod;

                    // Except also removes duplicate entries from the remaining list, because it
                    // returns distinct elements.
                    products = products.Except(prodsToRemove_Delivery).ToList();

                }

                if (this._PRODUCT_EXCLUSION_DAY_[storeID] != null)
                {

                    // Matches the stored day number against DayOfWeek, which counts Sunday as 0
                    // through Saturday as 6.
                    var dayExclusions = _PRODUCT_EXCLUSION_DAY_[storeID].Where(e => e.DayOfWeek == (int)DateTime.Now.DayOfWeek);

                    var prodsToRemove_Day = from exc in dayExclusions
                                            join prod in products on exc.ProductID equals prod.product.ProductID
                                            select prod;

                    products = products.Except(prodsToRemove_Day).ToList();

                }

                if (products != null)
                {
                    if (products.Any(q => q.product.StartDate != null || q.product.EndDate != null))
                    {
                        var startDate = new DateTime(2000, 1, 1);
                        var endDate = new DateTime(2099, 1, 1);
                        var curDate = DateTime.Now.Date;
                        // A missing StartDate or EndDate is replaced by a distant default, so a
                        // product with only an EndDate stays visible until that day has passed.
                        // The comparison uses today's date without the time.
                        var prodsToRemove_Day = products.Where(q => q.product.StartDate != null || q.product.EndDate != null).Where(q => curDate < (q.product.StartDate ?? startDate) || curDate > (q.product.EndDate ?? endDate));

                        if (prodsToRemove_Day != null && prodsToRemove_Day.Any())
                            products = products.Except(prodsToRemove_Day).ToList();
                    }
                }


                //check prods availability for this period.
                if (filterAvailable || this.ApplyProductFilterOnlyAvailabled)
                {
                    // Availability overrides from the websocket are written into the products'
                    // Available field. This changes the objects themselves, so the override
                    // persists after this call.
                    if (this._UPDATEDATA_PRODUCTS.ContainsKey(storeID))
                    {
                        if (this._UPDATEDATA_PRODUCTS[storeID]?.Any(q => q.Product != null && q.StoreAvailable != null) == true)
                        {

                            var prodsToChangeAvailability_data = this._UPDATEDATA_PRODUCTS[storeID].Where(q => q.Product != null && q.StoreAvailable != null).ToList();

                            var q2 = from exc in prodsToChangeAvailability_data
                                     join prod in products on exc.Product equals prod.product.ProductID
                                     select new { exc, prod };

                            var prodsToChangeAvailability = q2.Where(a => a.exc.StoreAvailable != a.prod.product.Available).Select(a => a.exc).ToList();

                            if (prodsToChangeAvailability != null)
                            {
                                foreach (var item in prodsToChangeAvailability)
                                {
                                    // The join above guarantees a match, so FirstOrDefault is not
                                    // null here. It updates the first product with that ID.
                                    products.FirstOrDefault(q => q.product.ProductID == item.Product).product.Available = item.StoreAvailable;
                                }
                            }
                        }
                    }


                    if (products != null)
                    {
                        // An Available value of null counts as available; only an explicit false
                        // removes the product.
                        if (products.Any(q => q.product.Available.GetValueOrDefault(true) == false))
                        {
                            var prodsWithErrors_available = products.Where(q => q.product.Available.GetValueOrDefault(true) == false);

                            products = products.Except(prodsWithErrors_available).ToList();
                        }
                    }
                }


                if (products != null)
                {

                    // A product is dropped if any of its daily entries has the current time
                    // outside its window. For example, at 10:30 an entry running 12:00–15:00
                    // removes the product.
                    if (products.Any(q => q.ProductDailyTypeProducts.Any(w => !string.IsNullOrEmpty(w.StartTime))))
                    {
                        var prodsToChangeAvailability_daily = products.Where(q => q.ProductDailyTypeProducts.Any(w => !string.IsNullOrEmpty(w.StartTime)));

                        var tempDateTime = System.DateTime.Now;
                        var curTime = new TimeSpan(tempDateTime.Hour, tempDateTime.Minute, tempDateTime.Second);

                        prodsToChangeAvailability_daily = prodsToChangeAvailability_daily.Where(
                            q => q.ProductDailyTypeProducts.Any(w => curTime < w.TimeDailyStart || curTime > w.TimeDailyEnd));

                        if (prodsToChangeAvailability_daily != null && prodsToChangeAvailability_daily.Any())
                            products = products.Except(prodsToChangeAvailability_daily).ToList();
                    }
                }

                //apply products templates filters
                if (templateFilterType > 0)
                {
                    // Products keeps only template products, ProductsMenu removes the template's
                    // excluded products, and Suggestion keeps template products only when some
                    // template allows suggestions, otherwise it empties the list. Any other value
                    // leaves the list as it is.
                    if (this.UsedProductTemplates?.Any() == true)
                    {
                        var templateProducts = new List<long>();
                        switch (templateFilterType)
                        {
                            case (int)Manager.ProductTemplateFilter.Products:

                                templateProducts = SectionProductsTemplate.GetTemplateProducts(this, this.UsedProductTemplates).ToList();
                                products = products.Where(x => templateProducts.Any(y => x.product.ProductID == y)).ToList();

                                break;

                            case (int)Manager.ProductTemplateFilter.ProductsMenu:

                                templateProducts = SectionProductsTemplate.GetTemplateExcludedProducts(this, this.UsedProductTemplates).ToList();
                                products = products.Where(x => !templateProducts.Any(y => x.product.ProductID == y)).ToList();

                                break;

                            case (int)Manager.ProductTemplateFilter.Suggestion:

                                var template = this.UsedProductTemplates.FirstOrDefault(x => x.AllowSuggestive);

                                if (template != null)
                                {
                                    templateProducts = SectionProductsTemplate.GetTemplateProducts(this, this.UsedProductTemplates).ToList();

                                    products = products.Where(x => templateProducts.Any(y => x.product.ProductID == y)).ToList();
                                }
                                else products = new List<SectionProductObject>();

                                break;

                            default:

                                break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }
            // May be the input list itself when no step changed it, so callers should not assume
            // they own a copy.
            return products;
        }

        /// <summary>
        /// returns all stores of a shopping, if the app has a license that allows the shopping
        /// </summary>
        /// <param name="shoppongId"></param>
        /// <returns></returns>
        public List<StoreObject> GetStoresShopping(long shoppongId)
        {
            try
            {
                // Blocks on the task. A failure arrives as an AggregateException, which the catch
                // turns into null.
                var tasks = StoreOB.GetStoresShopping(this, shoppongId);
                return tasks.Result;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Gets the products of a store
        /// </summary>
        /// <param name="store"></param>
        /// <param name="publishedFamiliesOnly"></param>
        /// <param name="refresh"></param>
        /// <returns></returns>
        public List<SectionProductObject> GetProducts(StoreObject store, bool publishedFamiliesOnly = true, bool refresh = false)
        {
            return SectionProductObject.GetProducts(this, store, refresh, publishedFamiliesOnly);
        }

        public SectionProductObject GetProduct(StoreObject store, long productID)
        {
            try
            {
                // Returns null when the product is absent but an empty SectionProductObject when
                // loading throws, so callers must handle both.
                return GetProducts(store).Where(x => x.product.ProductID == productID).FirstOrDefault();
            }
            catch
            {
                return new SectionProductObject();
            }
        }



        public SectionProductObject GetProductByExternalID(StoreObject store, long ProductExternalID)
        {
            try
            {
                // A product without an external ID counts as 0, so asking for 0 returns the first
                // such product.
                return GetProducts(store).Where(x => (x.product.ProductExternalID ?? 0) == ProductExternalID).FirstOrDefault();
            }
            catch
            {
                return new SectionProductObject();
            }
        }

        public List<SectionProductObject> GetProductForFamily(long productFamilyID, long storeID, bool filterAvailable = false)
        {
            // Reads the cache directly, with no try: a store that was not loaded throws
            // KeyNotFoundException.
            var products = _PRODUCTS_[storeID];

            // Uses the current cart's delivery type, or none when there is no cart, and template
            // type 0, so no template filtering is applied.
            products = this.GetFiterExclusionsProducts(storeID, products, (int?)CurrentCart?.DeliveryType, filterAvailable, 0);

            return products.Where(x => x.product.ProductFamilyID == productFamilyID).ToList();
        }

        public IEnumerable<SectionProductCharacteristic> GetCharacteristics(SectionProductObject product)
        {
            // -1 marks a missing store or product. For example, a product without productStore
            // returns null before any lookup.
            var storeId = product?.productStore?.StoreID ?? -1;
            var productId = product?.product?.ProductID ?? -1;

            if (storeId == -1 || productId == -1)
                return null;
            if (!_PRODUCT_CHARATERISTIC.ContainsKey(storeId))
                return null;

            // The result is a lazy query over the cached list.
            return _PRODUCT_CHARATERISTIC[storeId].Where(query => query.ProductID == productId);
        }

        /// <summary>
        /// Returns the product that the product passed has posibilty to upgrade to
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public IEnumerable<SectionProductUpgrade> GetProductUpgradeList(SectionProductObject product)
        {
            // Uses the same -1 markers as GetCharacteristics. It returns null when the product is
            // incomplete or the store has no cached upgrade rows.
            var storeId = product?.productStore?.StoreID ?? -1;
            var productId = product?.product?.ProductID ?? -1;

            if (storeId == -1 || productId == -1)
                return null;
            if (!_PRODUCT_UPGRADE.ContainsKey(storeId))
                return null;

            var query = _PRODUCT_UPGRADE[storeId].Where((query1) => query1.ProductID == productId);

            // The filter is enumerated once for Count and again for the result.
            if (query != null && query.Count() > 0)
                return _PRODUCT_UPGRADE[storeId].Where((query1) => query1.ProductID == productId);

            // Without upgrade rows the product maps to itself. Product 42 gives a single entry
            // with ProductID 42 and ProductUpgradeID 42.
            return new List<SectionProductUpgrade>() { new SectionProductUpgrade() { ProductID = productId, ProductUpgradeID = productId } };
        }

        /// <summary>
        /// Returns the product that the product passed has posibilty to upgrade to
        /// </summary>
        /// <param name="product"></param>
        /// <returns></returns>
        public long? GetProductUpgrade(SectionProductObject product)
        {
            // Returns the first matching row's upgrade ID, or the product's own ID when there is
            // no row. It returns null only for an incomplete product or a store without cached
            // upgrade rows.
            var storeId = product?.productStore?.StoreID ?? -1;
            var productId = product?.product?.ProductID ?? -1;

            if (storeId == -1 || productId == -1)
                return null;
            if (!_PRODUCT_UPGRADE.ContainsKey(storeId))
                return null;

            return _PRODUCT_UPGRADE[storeId].Where((query) => query.ProductID == productId).FirstOrDefault()?.ProductUpgradeID ?? productId;
        }

        #region Seacrh Products

        public List<SectionProductObject> GetSearchableProducts(StoreObject store)
        {
            // Returns an empty list before SetSearchableProducts has run for the store. Afterwards
            // the stored value is returned, which can be null.
            if (!_PRODUCT_SEARCHABLE.ContainsKey(store.store.StoreID))
                return new List<SectionProductObject>();

            return _PRODUCT_SEARCHABLE[store.store.StoreID];
        }

        public void SetSearchableProducts(StoreObject store)
        {
            // Runs without a try. GetProductFamilies returns null on failure, and the Where calls
            // on families then throw to the caller.
            var products = GetProducts(store);

            var families = GetProductFamilies(store)?.Where(query => query.Products.Count > 0).ToList();

            var SubFam = families.Where(x => x.productFamily.ProductFamilyParentID != null).ToList();

            // Keeps the families without a parent, plus any family that is the parent of a
            // sub-family still in the list.
            families = families.Where(item => item.productFamily.ProductFamilyParentID == null || SubFam.Any(y => y.productFamily.ProductFamilyParentID == item.productFamily.ProductFamilyID)).ToList();

            // A product is searchable when its main family ID is one of the kept families.
            var q = products?.Where(item => families.Any(x => (x.productFamily.ProductFamilyID == item.product.ProductFamilyID)));

            var c = q;

            // Replaces an existing entry or adds one. It stores null when GetProducts returned
            // null.
            if (_PRODUCT_SEARCHABLE.TryGetValue(store.store.StoreID, out List<SectionProductObject> res))
                _PRODUCT_SEARCHABLE[store.store.StoreID] = c != null ? q.ToList() : null;
            else
                _PRODUCT_SEARCHABLE.Add(store.store.StoreID, c != null ? q.ToList() : null);
        }

        #endregion

        public string GetProductsOfflinePath(StoreObject store, bool publishedFamiliesOnly = true)
        {
            // For ApiVersion 2, store 5 and language 1 the path becomes
            // GetProductsV2?storeID=5&languageid=1&publishedFamiliesOnly=True, since bool.ToString
            // gives "True". HTTPUtils maps that path to a local file.
            string versionUrl = this.ApiVersion > 1 ? String.Format("V{0}", this.ApiVersion) : "";
            string endPath = $"api/query/GetProducts{versionUrl}?storeID={store.store.StoreID}&languageid={this.CurrentLanguage.LanguageID}&publishedFamiliesOnly={publishedFamiliesOnly}";
            return http.GetOfflineFilePath(endPath);
        }

        public void AddUpdateDataProduct(long storeid, UpdateData data)
        {
            // Keeps one entry per product ID per store, so a newer message replaces the older one.
            // Entries with a null Product compare equal to each other and replace each other too.
            if (_UPDATEDATA_PRODUCTS.ContainsKey(storeid))
            {

                var index = _UPDATEDATA_PRODUCTS[storeid].FindIndex(q => q.Product == data.Product);

                if (index != -1)
                {
                    _UPDATEDATA_PRODUCTS[storeid][index] = data;
                }
                else _UPDATEDATA_PRODUCTS[storeid].Add(data);
            }

            else
            {
                _UPDATEDATA_PRODUCTS.Add(storeid, new List<UpdateData>() { data });
            }
        }

        #endregion

        #region USER
        /*****************************************************
         * USER
         *****************************************************/
        /// <summary>
        /// Gets the bearer token saved in the devices
        /// </summary>
        /// <returns></returns>
        private string GetToken()
        {
            // The key holds a serialized UserLogin, not a bare token. EmployeeLogin writes a
            // UserLoginEmployee under the same key.
            return KeyChainUtils.GetKey("appToken");
        }

        /// <summary>
        /// Saves the input token in the device
        /// </summary>
        /// <param name="userParam"></param>
        /// <returns></returns>
        protected bool SaveToken(UserLogin userParam)
        {
            // Stores the whole login object so that UpdateUser can later read access_token, exp
            // and external_card_id from it.
            return KeyChainUtils.SetKey("appToken", Utils.Serialize(userParam));
        }

        /// <summary>
        /// Returns if the user has started the App for the first time
        /// </summary>
        /// <returns></returns>
        public bool FirstUse()
        {
            // True until SaveFirstUse writes any value. The serialized false is never read back.
            return string.IsNullOrEmpty(KeyChainUtils.GetKey("FirstUse"));
        }

        /// <summary>
        /// Saves configuarion to indicate that the user has started the App first time
        /// </summary>
        /// <returns></returns>
        public bool SaveFirstUse()
        {
            return KeyChainUtils.SetKey("FirstUse", Utils.Serialize(false));
        }

        /// <summary>
        /// Reads the UUID saved on the device
        /// </summary>
        /// <returns></returns>
        public string GetUUID()
        {
            return KeyChainUtils.GetKey("UUIDToken");
        }

        public string GetFCMToken()
        {
            return KeyChainUtils.GetKey("FCMToken");
        }

        public string GetDeviceModel()
        {
            return KeyChainUtils.GetKey("DeviceModel");
        }

        public string GetDeviceName()
        {
            return KeyChainUtils.GetKey("DeviceName");
        }

        internal string DeviceUID { get; set; }

        public PlatformEnum GetDevicePlatform()
        {
            // A missing value gives Undefined. A value that is not a number parses as 0, which is
            // also Undefined; other integers are cast even if they are not enum members.
            string platform = KeyChainUtils.GetKey("DevicePlatform");
            if (string.IsNullOrWhiteSpace(platform))
                return PlatformEnum.Undefined;

            int res = 0;
            int.TryParse(platform, out res);
            return (PlatformEnum)res;
        }

        public bool SaveDeviceInfo(int platform, string uuid, string fcmToken, string device, string model)
        {
            // The platform is always written. Each later key is written only when its value is
            // non-null and every earlier write succeeded, because && stops at the first failure.
            bool result = KeyChainUtils.SetKey("DevicePlatform", platform.ToString());

            if (uuid != null)
                result = result && KeyChainUtils.SetKey("UUIDToken", uuid);

            if (fcmToken != null)
                result = result && KeyChainUtils.SetKey("FCMToken", fcmToken);

            if (device != null)
                result = result && KeyChainUtils.SetKey("DeviceName", device);

            if (model != null)
                result = result && KeyChainUtils.SetKey("DeviceModel", model);

            return result;
        }

        protected bool SaveToken(UserLoginEmployee userParam)
        {
            // Overwrites the user token under the same key. UpdateUser later reads this value as a
            // UserLogin.
            return KeyChainUtils.SetKey("appToken", Utils.Serialize(userParam));
        }

        /// <summary>
        /// Deletes the user bearer token from device keychain.
        /// </summary>
        /// <returns></returns>
        private bool DeleteToken()
        {
            // Only the keychain entry is removed; the in-memory user and HTTP token are cleared by
            // UserLogout.
            return KeyChainUtils.DeleteKey("appToken");
        }


        private void UserRenewToken(string token, string externalCardID = null)
        {
            // Requests a new token, with the loyalty card ID appended when present. On success the
            // token is saved and the user set. On failure the method returns quietly and leaves
            // the previous user state unchanged.
            string endPath = "api/client/token";

            if (!string.IsNullOrWhiteSpace(externalCardID))
                endPath += "?externalCardID=" + externalCardID;

            try
            {
                string json = http.getRestResponse(endPath);
                UserLogin user = Utils.Deserialize<UserLogin>(json);
                if (user != null)
                {
                    SaveToken(user);
                    this.user = user;
                }
            }
            catch (Exception e)
            {
                return;
            }
        }

        public UserLogin.UserRegisterResult UserRegister(string username, string password, string name, UserProfile.SexEnum sex, string loyaltyCard, string email)
        {
            string token = null;
            var forms = new List<KeyValuePair<string, string>>();
            forms.Add(new KeyValuePair<string, string>("username", username));
            forms.Add(new KeyValuePair<string, string>("password", password));
            forms.Add(new KeyValuePair<string, string>("name", name));
            forms.Add(new KeyValuePair<string, string>("email", email));
            // Any value other than Male or Female is sent as "U".
            forms.Add(new KeyValuePair<string, string>("sex", sex == UserProfile.SexEnum.Male ? "M" : sex == UserProfile.SexEnum.Female ? "F" : "U"));

            if (!string.IsNullOrEmpty(loyaltyCard))
                forms.Add(new KeyValuePair<string, string>("LoyaltyCard", loyaltyCard));

            try
            {
                HttpContent content = new FormUrlEncodedContent(forms);
                UserLogin user = Utils.Deserialize<UserLogin>(http.postRestResponse("api/client/RegisterClient", content, false));
                token = user.access_token;
                SaveToken(user);
                this.user = user;
                // After registration the device is linked to the new client, without a second
                // login.
                RegisterDevice(false);
            }
            catch (HTTPException e)
            {
                // Reads ErrorCode from the error body and returns it as a result code. This parse
                // is not guarded, so an error body without that field throws out of the method,
                // unlike the other overload.
                var objRes = JObject.Parse(e.MessageException);
                return (UserLogin.UserRegisterResult)(int)objRes["ErrorCode"];
            }
            catch (Exception e)
            {
                return RestaurantApp.Model.UserLogin.UserRegisterResult.ERROR;
            }

            if (token == null)
                return RestaurantApp.Model.UserLogin.UserRegisterResult.ERROR;

            return RestaurantApp.Model.UserLogin.UserRegisterResult.OK;
        }

        public UserLogin.UserRegisterResult UserRegister(UserLoginRegister userRegister, bool autoCreateLoyaltyCard = false, string loyaltyCardLowerLimit = null, string loyaltyCardHightLimit = null)
        {
            string token = null;
            string errorMessage = null;

            // A null Name is sent as an empty string.
            if (userRegister.Name == null)
                userRegister.Name = "";

            try
            {
                // When a loyalty card is given without a token, the card is first registered with
                // the loyalty service. Its access token is then sent along, and the username is
                // replaced by the current tick count to give a unique value. With no
                // LoyaltyManager this throws and the method returns ERROR.
                if (!string.IsNullOrEmpty(userRegister.LoyaltyCard) && string.IsNullOrEmpty(userRegister.LoyaltyCardToken))
                {
                    LoyaltyManager.RegisterUser(userRegister, out errorMessage, autoCreateLoyaltyCard, loyaltyCardLowerLimit, loyaltyCardHightLimit);
                    userRegister.LoyaltyCardToken = LoyaltyManager.Client.AccessToken;
                    userRegister.Username = DateTime.Now.Ticks.ToString();
                }

                HttpContent content = new StringContent(Utils.Serialize(userRegister), System.Text.Encoding.UTF8, "application/json");

                UserLogin user = Utils.Deserialize<UserLogin>(http.postRestResponse("api/client/RegisterClient", content, false));
                token = user.access_token;
                SaveToken(user);
                this.user = user;
                RegisterDevice(false);
            }
            catch (HTTPException e)
            {
                // Same ErrorCode mapping as the other overload, but any parsing or cast failure
                // returns ERROR instead of throwing.
                JObject objRes = JObject.Parse(e.MessageException);

                try
                {
                    return (UserLogin.UserRegisterResult)(int)objRes["ErrorCode"];
                }
                catch
                {
                    return RestaurantApp.Model.UserLogin.UserRegisterResult.ERROR;
                }

            }
            catch (Exception e)
            {
                return RestaurantApp.Model.UserLogin.UserRegisterResult.ERROR;
            }
            if (token == null)
                return RestaurantApp.Model.UserLogin.UserRegisterResult.ERROR;

            return RestaurantApp.Model.UserLogin.UserRegisterResult.OK;
        }

        public bool _UsersExist(string username, out string validationCode)
        {
            validationCode = "";
            try
            {
                string json = http.getRestResponse(string.Format("api/client/Exist?username={0}", username));
                // Quotes are stripped from the JSON string. A reply of "0" returns true; any other
                // reply is passed out as validationCode with false, and so is any failure.
                if (json.Replace("\"", "") == "0")
                    return true;
                validationCode = json.Replace("\"", "");
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public void UpdateUser(bool forceUpdate = false)
        {
            // Restores the session from the keychain, takes the loyalty card code, and renews the
            // token when it has expired or a renewal is forced; otherwise the stored login is used
            // as is. Every failure returns silently.
            string token = GetToken();
            if (token == null)
                return;

            try
            {
                UserLogin user = Utils.Deserialize<UserLogin>(token);
                if (user.access_token == null)
                    return;

                // When the loyalty client has a card code that differs from the one in the saved
                // login, the loyalty code is used for the renewal request.
                if (!string.IsNullOrWhiteSpace(LoyaltyManager?.Client?.CodCartao) && LoyaltyManager.Client.CodCartao != user.external_card_id)
                {
                    user.external_card_id = LoyaltyManager.Client.CodCartao;
                }

                // exp counts seconds from the Unix epoch. A value of 0 gives the epoch itself,
                // which is always in the past, so renewal is requested.
                DateTime dateTimeOfToken = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                dateTimeOfToken = dateTimeOfToken.AddSeconds(user.exp);
                // The non-short-circuit | evaluates both sides; either an expired token or
                // forceUpdate leads to renewal.
                if (dateTimeOfToken < DateTime.Now | forceUpdate)
                {
                    //token expired or forced update...
                    UserRenewToken(user.access_token, user.external_card_id);
                }
                else
                {
                    // Assigning the user also installs its token in the HTTP client.
                    this.user = user;
                }
            }
            catch (Exception e)
            {
                return;
            }
        }

        /// <summary>
        /// Validate the user token with the api and update the user object or if error nullify the token if unathorized
        /// </summary>
        /// <returns></returns>
        public bool UserLogin(bool forceUpdate = false, bool getFavorites = true)
        {

            // Clears the favorites first, so the reload below fetches them for the current user.
            this._favorites?.Clear();
            UpdateUser(forceUpdate);
            if (getFavorites)
                GetFavoriteStores();

            // With loyalty configured, the user counts as logged in only when a loyalty client
            // also exists, even if a user is set.
            if (LoyaltyManager != null && LoyaltyManager.Client == null)
                return false;
            else return user != null;
        }

        public bool UserLogin(string username, string password)
        {
            string token = null;
            // Username and password are URL-encoded into the query.
            string endPath = "api/client/login?username=" + WebUtility.UrlEncode(username) + "&password=" + WebUtility.UrlEncode(password);
            try
            {
                string json = http.getRestResponse(endPath);
                UserLogin user = Utils.Deserialize<UserLogin>(json);
                token = user.access_token;
                SaveToken(user);
                this.user = user;
                // Loads and caches the profile. RegisterDevice(true) then runs UserLogin(false,
                // false) again before registering.
                GetUserProfile();
                RegisterDevice(true);
            }
            catch (Exception e)
            {
                return false;
            }
            return token != null;
        }

        public bool UserLoginFromLoyalty(string token, string externalCardID = null)
        {
            // Same flow as the password login, but the device is registered without another login.
            string endPath = "api/client/loginFromLoyalty?token=" + token;
            if (!string.IsNullOrWhiteSpace(externalCardID))
                endPath += "&externalCardID=" + externalCardID;

            string tokenRes = null;
            try
            {
                string json = http.getRestResponse(endPath);
                UserLogin user = Utils.Deserialize<UserLogin>(json);
                tokenRes = user.access_token;
                SaveToken(user);
                this.user = user;
                GetUserProfile();
                RegisterDevice(false);
            }
            catch (Exception e)
            {
                return false;
            }
            return tokenRes != null;
        }

        public bool UserResetPassword(string username)
        {
            string endPath = "api/client/resetpassword?email=" + WebUtility.UrlEncode(username);
            try
            {
                // Any reply that does not throw counts as success; the response body is ignored.
                http.getRestResponse(endPath);

            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public bool ValidateNewUserName(string newUsername, out string validationCode, int pinSize = 4)
        {
            validationCode = "";
            // Called before the try and needs LoyaltyManager, so a null manager throws to the
            // caller.
            if (!LoyaltyManager.CardAvailable(newUsername))
            {
                return false;
            }

            try
            {


                var usersExists = LoyaltyManager.UsersExist(newUsername, out validationCode, null, null, pinSize);

                // The new username is valid only when no user already has it.
                return !usersExists;

            }
            catch (Exception e)
            {

                return false;
            }
        }

        public bool ChangeUserName(string newUsername)
        {

            // Needs LoyaltyManager. A null card means the change failed.
            var card = LoyaltyManager.ChangeCardNumber(newUsername);

            if (card == null)
            {
                return false;
            }

            return true;

        }

        public bool UserLoginSocial(LoginMode mode, string socialId, string socialToken, string name, string email, string phone, string photo, string bundleIdentifier = null)
        {
            string errMsg = null;

            // Same as the overload below, with the raw response thrown away.
            return this.UserLoginSocial(mode, socialId, socialToken, name, email, phone, photo, out errMsg, bundleIdentifier);
        }

        public bool UserLoginSocial(LoginMode mode, string socialId, string socialToken, string name, string email, string phone, string photo, out string resp, string bundleIdentifier = null)
        {
            string token = null;
            string endPath = "api/client/ExternalLogin";
            resp = "";
            List<KeyValuePair<string, string>> forms = new System.Collections.Generic.List<KeyValuePair<string, string>>();
            // The LoginMode number is sent as mode. Phone, photo and bundle identifier are added
            // only when they are non-empty.
            forms.Add(new KeyValuePair<string, string>("mode", ((int)mode).ToString()));
            forms.Add(new KeyValuePair<string, string>("id", socialId));
            forms.Add(new KeyValuePair<string, string>("token", socialToken));
            forms.Add(new KeyValuePair<string, string>("email", email));
            forms.Add(new KeyValuePair<string, string>("name", name));
            if (phone != null && phone.Length > 0)
                forms.Add(new KeyValuePair<string, string>("phone", phone));
            if (photo != null && photo.Length > 0)
                forms.Add(new KeyValuePair<string, string>("photo", photo));
            if (!string.IsNullOrWhiteSpace(bundleIdentifier))
                forms.Add(new KeyValuePair<string, string>("bundleIdentifier", bundleIdentifier));
            try
            {
                HttpContent content = new FormUrlEncodedContent(forms);
                // resp keeps the raw body. When deserialization fails after the post, the caller
                // still receives the body through resp together with false.
                resp = http.postRestResponse(endPath, content, false);
                // The user is assigned before the token is saved, which sets the HTTP bearer token
                // first.
                user = Utils.Deserialize<UserLogin>(resp);
                token = user.access_token;
                SaveToken(user);
                RegisterDevice(false);
            }
            catch (Exception e)
            {
                return false;
            }
            return token != null;
        }

        /// <summary>
        /// Delete all user registry (including loyalty card data) from this device and from the API.
        /// </summary>
        /// <returns></returns>
        public bool UserLogout()
        {
            // Clears the profile, the user (and with it the HTTP token), the favorites and the
            // loyalty session. The return value reflects only the keychain deletion.
            userProfile = null;
            user = null;
            this._favorites?.Clear();
            LoyaltyManager?.Logout();
            return DeleteToken();
        }

        /// <summary>
        /// returns the Extra profile of a user that is logged in.
        /// </summary>
        /// <returns></returns>
        public UserProfile GetUserProfile()
        {
            string endPath = "api/client";
            string json = null;
            // Without a user, null is returned and no request is made. Once loaded, the profile is
            // reused until logout clears it.
            if (this._user == null)
                return null;

            if (userProfile != null)
                return userProfile;

            try
            {
                json = http.getRestResponse(endPath);
                // If deserialization throws, the empty profile created here stays cached and is
                // returned. A failed request leaves the field null instead, because the exception
                // happens before this line.
                userProfile = new UserProfile();
                userProfile = Utils.Deserialize<UserProfile>(json);
            }
            catch (Exception e)
            {
            }
            return userProfile;
        }

        public UserProfile UpdateUserProfile(UserProfile userProfile)
        {
            string endPath = "api/client/update";

            // Throws UserException rather than returning null when nobody is logged in.
            if (this.user == null)
            {
                throw new UserException("User not found");
            }
            try
            {
                HttpContent content = new StringContent(userProfile.GetJson(), System.Text.Encoding.UTF8, "application/json");
                // The assignment goes to the parameter, which hides the field of the same name, so
                // the cached profile is not replaced. The following UserLogin forces a token
                // renewal and reloads the favorites.
                userProfile = Utils.Deserialize<UserProfile>(http.putRestResponse(endPath, content, false));
                UserLogin(true, true);
            }
            catch (Exception e)
            {
                return null;
            }
            return userProfile;
        }

        public bool UserLogged
        {
            get
            {
                // Same rule as UserLogin(bool, bool): with loyalty configured, a missing loyalty
                // client means not logged in.
                if (LoyaltyManager != null && LoyaltyManager.Client == null)
                    return false;
                else return user != null;
            }
        }

        public bool UserChangePassword(string oldPassword, string newPassword)
        {
            return true;
        }

        internal List<InboxMessage> InboxMessages { get; set; } = null;

        public List<InboxMessage> GetInboxMessages(bool forceUpdate = false)
        {
            // Returns the cached list unless forceUpdate is set or nothing was loaded yet.
            if (InboxMessages != null && !forceUpdate)
                return InboxMessages;
            InboxMessages = InboxMessage.GetInboxMessages(this);
            return InboxMessages;
        }

        public bool AddStoreToFavorite(StoreObject store, bool forceUpdate = true)
        {
            // Throws UserException when nobody is logged in. A null reply from the add call gives
            // false; success reloads the favorites, forced by default.
            if (user == null)
            {
                throw new UserException("User not found");
            }
            try
            {
                if (http.postRestResponse("api/client/favoritestores/add?storeId=" + store.store.StoreID.ToString()) == null)
                    return false;
                GetFavoriteStores(forceUpdate);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public List<StoreObject> GetFavoriteStores(bool forceUpdate = false)
        {
            // The language is read before the user check, so this may trigger lazy language
            // resolution even when the method returns null.
            var endPath = "api/client/GetFavoriteStores?languageID=" + CurrentLanguage.LanguageID.ToString();

            List<StoreObject> stores = null;
            StoreResult storeResult = new StoreResult();

            if (this._user == null) return stores;

            if (_favorites == null)
                this._favorites = new Dictionary<long, List<StoreObject>>();

            // Only a non-empty cached list is reused, so a user with no favorites causes a request
            // on every call.
            if (!forceUpdate && _favorites.TryGetValue(_user.user_id, out stores) && stores != null && stores.Count > 0)
                return stores;

            try
            {
                // Blocks on the async request; a failure makes the method return null.
                storeResult = http.GetRestResponseAsync<StoreResult>(endPath).Result;

                List<StoreObject> newFavorites = StoreOB.Convert(this, storeResult, false);

                if (_favorites.TryGetValue(_user.user_id, out stores))
                    _favorites[_user.user_id] = newFavorites;
                else
                    _favorites.Add(_user.user_id, newFavorites);

                return newFavorites;

            }
            catch (Exception e)
            {
                return null;
            }
        }
        public bool DeleteFavoriteStore(StoreObject store, bool forceUpdate)
        {
            // Same pattern as AddStoreToFavorite, using a DELETE request.
            if (user == null)
            {
                throw new UserException("User not found");
            }
            try
            {
                var endpath = "api/client/favoritestores/delete?storeId=" + store.store.StoreID.ToString();
                if (this.http.deleteRestResponse(endpath) == null)
                    return false;
                GetFavoriteStores(forceUpdate);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public List<ClientStoreImage> UserGetSubmitedImages()
        {
            var endPath = "api/store/ClientSubmetedImages?clientId={0}";
            List<ClientStoreImage> clientImages = new List<ClientStoreImage>();
            // Without a logged-in client an empty list is returned without a request.
            if (this._user == null || this._user.client_id == 0)
            {
                return clientImages;
            }
            else
            {
                endPath = string.Format(endPath, this._user.client_id);
                try
                {
                    // The images are read from the response's "Data" array. A failure leaves the
                    // empty list.
                    clientImages = Utils.Deserialize<List<ClientStoreImage>>((JObject.Parse(this.http.getRestResponse(endPath))["Data"] as JArray).ToString());
                }
                catch (Exception e)
                {
                }
                return clientImages;
            }
        }
        public List<Address> UserGetAddresses()
        {
            var endPath = "api/client/getAddresses";
            List<Address> clientAddresses = new List<Address>();
            // Same guard as UserGetSubmitedImages. The empty list is returned on failure.
            if (this._user == null || this._user.client_id == 0)
            {

                return clientAddresses;
            }
            else
            {
                try
                {
                    clientAddresses = Utils.Deserialize<List<Address>>(http.getRestResponse(endPath));

                }
                catch (Exception e)
                {
                }
                return clientAddresses;
            }
        }
        public Address UserAddAddress(string city, string street, string zipCode, string zipCodeCity, string description = null, decimal? latitude = null, decimal? longitude = null)
        {
            var jsonBody = "";
            jsonBody += "{";

            jsonBody += "\"City\":\"" + city + "\",";
            // Description is sent only when it is non-null. The method returns null on any
            // failure.
            if (description != null)
                jsonBody += "\"Description\":\"" + description + "\",";
            jsonBody += "\"Street\":\"" + street + "\",";
            jsonBody += "\"ZipCode\":\"" + zipCode + "\",";
            jsonBody += "\"ZipCodeCity\":\"" + zipCodeCity + "\"}";
            try
            {
                HttpContent content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
                return Utils.Deserialize<Address>(this.http.postRestResponse("api/client/addAddress", content, false));
            }
            catch (Exception e)
            {
            }
            return null;
        }

        public List<Rating> GetUserRatings()
        {
            // Returns an empty list without a request when nobody is logged in.
            if (this.user == null) return new List<Rating>();

            return Rating.GetRatings(this, 3, user.client_id);
        }

        /// <summary>
        /// Complies with the General Data Protection Regulation (GDPR) of the EU. Deletes all info of the current user from the back-end database.
        /// </summary>
        /// <returns></returns>
        public bool ForgetClient()
        {
            try
            {
                // Loyalty data is deleted first. A failure there also makes the method return
                // false before the API call. The local token is not deleted here.
                if (LoyaltyManager != null)
                    LoyaltyManager.ForgetClient();
                if (http.postRestResponse("api/client/forgetClient", null, false) == null)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool UploadUserPhoto(byte[] photoBytes)
        {
            // Needs the cached profile, so GetUserProfile must have succeeded earlier.
            if (userProfile == null)
                return false;
            try
            {
                var photoPath = HTTPUtils.UploadPhoto(photoBytes, this.user.client_id);
                if (string.IsNullOrWhiteSpace(photoPath))
                    return false;
                var newProfile = this.userProfile;
                // Sets the new image on the cached profile object itself, so the cache shows it
                // even if the update below fails.
                newProfile.Image = photoPath;
                if ((UpdateUserProfile(newProfile)) == null)
                    return false;
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        #endregion

        #region RESERVATION

        public Reservation.ReservationResult NewReservation(StoreObject store, string name, DateTime date, short people, string notes, string phone)
        {
            return Reservation.NewReservation(this, store, name, date, people, notes, phone);
        }

        public List<Reservation> GetReservations(long? reservationId = null, DateTime? sinceDate = null)
        {
            return Reservation.GetReservations(this, reservationId, sinceDate);
        }

        public bool CancelReservation(long reservationId)
        {
            return Reservation.CancelReservation(this, reservationId);
        }

        public List<DateTime> GetReservationFreeSlots(long storeID, DateTime startDate, DateTime endDate, short peopleToAdd, short? reservationType = null)
        {
            // The dates are sent as yyyy-MM-dd, so any time of day is dropped. reservationType is
            // added only when given, and the method returns null on failure.
            string endPath = string.Format("api/reservation/GetFreeSlots?storeID={0}&startDate={1}&endDate={2}&peopleToAdd={3}", storeID, startDate.ToString("yyyy-MM-dd"), endDate.ToString("yyyy-MM-dd"), peopleToAdd);
            if (reservationType != null)
            {
                endPath = endPath + string.Format("&reservationType={0}", reservationType);
            }

            try
            {
                return Utils.Deserialize<List<DateTime>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return null;
        }

        #endregion

        #region CART

        /// <summary>
        /// registar dispositivo no servidor
        /// </summary>
        /// <param name="userLogin"></param>
        private void RegisterDevice(bool userLogin = false)
        {
            // Reads the platform, UUID, push token and device details saved earlier in the
            // keychain.
            this.RegisterDevice(this.GetDevicePlatform(), this.GetUUID(), this.GetFCMToken(), this.GetDeviceName(), this.GetDeviceModel(), userLogin);
        }

        public void RegisterDevice(PlatformEnum platform, string deviceUID, string FCMToken, string deviceName, string deviceModel, bool userLogin = true)
        {
            var forms = new List<KeyValuePair<string, string>>();

            // Optionally refreshes the session first, so the registration can include the client
            // ID.
            if (userLogin)
            {
                UserLogin(false, false);//userLogin se o registo for antigo fazer o user Login no sistema antigo
            }

            var OldUUID = this.GetUUID();


            // With a stored UUID and an unchanged push token, the registration is skipped when
            // nobody is logged in. With a logged-in user it is sent again so the device is linked
            // to the client.
            if (OldUUID != null && FCMToken != null && FCMToken == this.GetFCMToken())
            {
                bool registerExists = this.user != null;

                if (!registerExists) return;
            }



            if (platform == PlatformEnum.Android)
            {
                // Android gets a new GUID when the stored UUID is missing or shorter than 20
                // characters. For example, a stored "abc" is replaced by a 36-character GUID and
                // saved below.
                if (string.IsNullOrWhiteSpace(OldUUID) || OldUUID.Length < 20)
                    OldUUID = Guid.NewGuid().ToString();

            }
            // A stored UUID always takes precedence over the deviceUID argument. The argument is
            // used only when nothing is stored and no GUID was generated.
            if (!string.IsNullOrEmpty(OldUUID))
                deviceUID = OldUUID;


            // save UUID and FCM Token in the Device keychain
            this.SaveDeviceInfo((int)platform, deviceUID, FCMToken, deviceName, deviceModel);
            this.DeviceUID = deviceUID;

            forms.Add(new KeyValuePair<string, string>("platformId", ((int)platform).ToString()));
            forms.Add(new KeyValuePair<string, string>("deviceUID", deviceUID));
            forms.Add(new KeyValuePair<string, string>("FCMToken", FCMToken));
            // clientId is sent only for a logged-in user; without it the device is registered
            // anonymously.
            if (this.user != null)
                forms.Add(new KeyValuePair<string, string>("clientId", this.user.client_id.ToString()));

            if (deviceName != null)
                forms.Add(new KeyValuePair<string, string>("deviceName", deviceName));
            if (deviceModel != null)
                forms.Add(new KeyValuePair<string, string>("deviceModel", deviceModel));
            try
            {
                HttpContent content = new FormUrlEncodedContent(forms);
                this.http.postRestResponse("api/device/register", content, false);
            }
            catch (Exception e)
            {
                // Registration failures are silent, and the keychain values saved above are kept.
                return;
            }
        }

        private Cart currentCart { get; set; }

        public Cart CurrentCart
        {
            get
            {
                // currentCart stays null until CreateCart.
                if (currentCart != null)
                    return currentCart;
                return null;
            }
        }

        public void CreateCart(long storeId, bool isKiosk = false)
        {
            // One cart per Manager. A store ID of 0 counts as unset and takes the given ID. A cart
            // already bound to another store makes this throw, and IsKiosk is overwritten on every
            // call.
            if (this.CurrentCart == null)
            {
                this.currentCart = new Cart(storeId, this);
            }
            if (CurrentCart.StoreId != 0 && CurrentCart.StoreId != storeId)
                throw new Exception("invalid Store for this cart");
            if (CurrentCart.StoreId == 0)
                this.currentCart.StoreId = storeId;
            this.currentCart.IsKiosk = isKiosk;

        }

        public void DeleteCart(long storeId)
        {
            // Empties the existing cart instead of dropping it, so CurrentCart stays non-null.
            // With no cart this throws NullReferenceException.
            currentCart.Clean();
        }

        public Transaction GetTransaction(long transactionID, string paymentidentifier = null)
        {
            string endPath;
            // With a payment identifier, transactionID is sent as 0 and the identifier selects the
            // transaction.
            if (string.IsNullOrEmpty(paymentidentifier))
                endPath = "api/transaction/get?transactionID=" + transactionID.ToString();
            else
                endPath = string.Format("api/transaction/get?transactionID={0}&paymentidentifier={1}", 0, paymentidentifier);

            // The user check comes after the path is built. Nobody logged in gives UserException;
            // a failed request gives null.
            if (this.user == null)
            {
                throw new UserException("User not found");
            }
            try
            {
                return Utils.Deserialize<Transaction>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return null;
        }
        public List<Transaction> GetTransactionsHistory(long? transactionID = null, Guid? localID = null, long? storeID = null, short? statusID = null, int? count = null)
        {
            var history = new List<Transaction>();
            var endPath = "api/transaction/history";
            if (this.user == null)
            {
                throw new UserException("User not found");
            }

            // Each filter starts the query with ? while the path still ends with "history" and
            // with & afterwards. For example, transactionID 5 and count 10 give
            // history?transactionId=5&count=10. An ID of 0 or less is left out.
            if (transactionID.HasValue && transactionID.Value > 0)
                endPath = endPath + "?transactionId=" + transactionID.ToString();

            if (localID.HasValue)
            {
                if (endPath.EndsWith("history"))
                    endPath = endPath + "?localAppId=" + localID.ToString();
                else
                    endPath = endPath + "&localAppId=" + localID.ToString();

            }
            if (storeID.HasValue)
            {
                if (endPath.EndsWith("history"))
                    endPath = endPath + "?storeID=" + storeID.ToString();
                else
                    endPath = endPath + "&storeID=" + storeID.ToString();
            }
            if (statusID.HasValue)
            {
                if (endPath.EndsWith("history"))
                    endPath = endPath + "?statusID=" + statusID.ToString();
                else
                    endPath = endPath + "&statusID=" + statusID.ToString();
            }
            if (count.HasValue)
            {
                if (endPath.EndsWith("history"))
                    endPath = endPath + "?count=" + count.ToString();
                else
                    endPath = endPath + "&count=" + count.ToString();
            }
            try
            {
                history = Utils.Deserialize<List<Transaction>>(this.http.getRestResponse(endPath));
                // Sorted newest first. A failure returns null, not an empty list.
                history = history.OrderByDescending(x => x.Transaction_Date).ToList();
            }
            catch (Exception e)
            {
                return null;
            }

            return history;
        }

        public bool CopyTransactionToCart(Transaction order)
        {
            try
            {
                // Uses the order's store. A cart bound to another store throws, and the method
                // returns false.
                CreateCart(order.StoreID);
                List<SectionProductObject> res;
                string res1;
                var products = GetProducts(this.CurrentCart.Store);
                foreach (var p in order.Products)
                {
                    // A product missing from the store list is passed as null to Add. The cast
                    // through int truncates the quantity, so 2.7 becomes 2.
                    CurrentCart.Add(products.FirstOrDefault(query => query.product.ProductID == p.ProductId), (decimal)(int)p.Quantity, out res, out res1);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets an Advertising for the App. If no Advertising exits, returns null.
        /// </summary>
        /// <returns></returns>
        public Advertising GetAdvertisingForApp()
        {
            // Blocks on GetAdvertising. It returns the first advert with no brand, company or
            // shopping in the current language, or null.
            Advertising advertising = GetAdvertising().Result.Where(x => x.BrandId == null && x.CompanyId == null && x.ShoppingId == null && x.LanguageId == this.CurrentLanguage.LanguageID).FirstOrDefault();
            return advertising;
        }

        /// <summary>
        /// Gets an Advertising to display when a shopping is selected. If no Advertising exits, returns null.
        /// </summary>
        /// <param name="shoppingId">The ShoppingID.</param>
        /// <returns></returns>
        public async Task<Advertising> GetAdvertisingForShopping(long shoppingId)
        {
            List<Advertising> adv = null;
            Advertising advertising = null;
            adv = await GetAdvertising();
            // Filters into a new list, so the Remove below does not change the cached advertising.
            adv = adv.Where(x => x.ShoppingId == shoppingId).ToList();
            if (adv != null && adv.Count > 0)
            {
                advertising = adv[0];
                adv.Remove(advertising);
                return advertising;
            }

            return null;
        }

        /// <summary>
        /// Gets ALL (unfiltered) advertising from the API.
        /// </summary>
        /// <returns></returns>
        public async Task<List<Advertising>> GetAdvertising()
        {
            // The first loaded list is cached under key 0 for the life of the Manager, with no
            // refresh.
            if (this._ADVERTISING_.Count > 0)
                return this._ADVERTISING_[0];
            else
            {
                var advs = await Advertising.GetAll(this);
                this._ADVERTISING_.Add(0, advs);
                return this._ADVERTISING_[0];
            }
        }

        #endregion

        #region EMPLOYEES

        /// <summary>
        /// Activates a code given by a Logistic Company (like uber or glovo), in order to enble delivery with this company in this particular store.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool ActivateShoppingCode(string code)
        {
            try
            {
                // The code is put into the path as given. After a successful call the token is
                // renewed with forceUpdate.
                http.postRestResponse("api/client/logistic/activatecode/" + code);
                this.UpdateUser(true);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public bool EmployeeLogin(string username, string password)
        {
            // Credentials are URL-encoded in the query. On success the employee login replaces the
            // user token in the keychain and the HTTP token, but _user is left as it is.
            string endPath = "api/employee/Login?username=" + WebUtility.UrlEncode(username) + "&password=" + WebUtility.UrlEncode(password);
            try
            {
                string json = http.getRestResponse(endPath);
                userLoginEmployee = Utils.Deserialize<UserLoginEmployee>(json);
                if (userLoginEmployee != null)
                {
                    SaveToken(userLoginEmployee);
                    this.http.Reset(null);
                    this.http.Reset(userLoginEmployee.access_token);
                }
                else return false;
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public List<StoreObject> GetEmployeeStores()
        {

            var stores = StoreOB.GetEmployeeStores(this);
            return stores;
        }
        #endregion

        #region PAYMENT

        private OrderResponse Pay(NewTransactionPayModel payModel)
        {
            try
            {
                //2020.03.31 temporario para o QR Référence Multibanco
                if (payModel.PaymentCode == 4 || payModel.PaymentCode == 5)
                    return new OrderResponse() { Result = Cart.ValidationResult.PaymentFailed };

                HttpContent content = new StringContent(JsonConvert.SerializeObject(payModel), System.Text.Encoding.UTF8, "application/json");
                var result = http.postRestResponse("api/transaction/pay", content, false);
                // Exceptions from the request and from parsing the reply both become
                // StoreCommunicationFailure.
                return ParseOrderResponse(result);
            }
            catch (Exception e)
            {
                return new OrderResponse() { Result = Cart.ValidationResult.StoreCommunicationFailure };
            }
        }

        public static OrderResponse ParseOrderResponse(string response)
        {
            // Callback, ShortTransactionId, Token and SymeLioProcessID are optional.
            // TransactionId, TransactionPaymentId, ExternalAccumulator and LoyaltyToken must be
            // present, or the ToString call throws.
            JObject joResponse = JObject.Parse(response);
            string callBack = null;
            if (joResponse.TryGetValue("Callback", out var callbackToken))
            {
                callBack = callbackToken.ToString();
            }

            string shortTransactionID = null;
            if (joResponse.TryGetValue("ShortTransactionId", out var shortTransactionIDToken))
            {
                shortTransactionID = shortTransactionIDToken.ToString();
            }

            string token = null;
            if (joResponse.TryGetValue("Token", out var tokenToken))
            {
                token = tokenToken.ToString();
            }

            long? symeLioProcessID = null;
            if (joResponse.TryGetValue("SymeLioProcessID", out var tokenToken1))
            {
                if (long.TryParse(tokenToken1.ToString(), out var wn))
                    symeLioProcessID = wn;
            }

            // A value that does not parse, including a JSON null, becomes 0. For example, "17"
            // gives 17 and null gives 0.
            var transactionID = long.TryParse(joResponse["TransactionId"].ToString(), out var tid) ? tid : 0;
            var transactionPaymentID = long.TryParse(joResponse["TransactionPaymentId"].ToString(), out var tpid) ? tpid : 0;

            return new OrderResponse() { Callback = callBack, TransactionID = transactionID, ExternalAccumulator = joResponse["ExternalAccumulator"].ToString(), ShortTransactionID = shortTransactionID, TransactionPaymentID = transactionPaymentID, Token = token, LoyaltyToken = joResponse["LoyaltyToken"].ToString(), SymeLioProcessID = symeLioProcessID, Result = Cart.ValidationResult.OK };
        }

        /// <summary>
        /// For now, a transactionid was used because the new transactionpayment on API was not available for testing.
        /// </summary>
        /// <param name="transactionID"></param>
        /// <param name="paymentMethodStore"></param>
        /// <param name="cardExpiryDate"></param>
        /// <returns></returns>
        public Cart.PaymentResult GetPaymentConfirmation(long transactionID, PaymentMethodStore paymentMethodStore, DateTime? cardExpiryDate = null)
        {
            // One request with a 120-second timeout on a cloned client. Paid "True" means success;
            // REJECTED or CANCELED means rejected; anything else, or a failure, means wait.
            // Callers decide whether to ask again.
            var endpath = string.Format("api/transaction/payment/get?transactionId={0}", transactionID);
            var myHttp = this.http.Clone(timeOutInSecconds: 120);
            string tokenAPP = null;

            try
            {
                JObject joResponse = JObject.Parse(myHttp.getRestResponse(endpath));
                var paid = joResponse["Paid"].ToString();
                var latestResultCode = joResponse["LatestResultCode"].ToString();
                var key = joResponse["ShortTransactionId"].ToString();

                if (joResponse.TryGetValue("Token", out var tokenAPPToken))
                {
                    tokenAPP = tokenAPPToken.ToString();
                }

                // A JSON boolean true gives "True" through ToString, which is the value matched
                // here.
                if (paid == "True")
                {


                    // The returned card token is saved with no description. Such cards are the
                    // ones PayWithSIBS sends back, and GetCreditCards hides them.
                    if (!string.IsNullOrEmpty(tokenAPP))
                    {
                        //save card on list of credit cards bankEntity
                        try
                        {
                            CreditCard card = new CreditCard()
                            {
                                StoreId = paymentMethodStore.StoreId,
                                Description = null,
                                CustomerId = tokenAPP,
                                ExpireDate = cardExpiryDate ?? new DateTime(2099, 01, 01),
                                SourceId = "",
                                BankEntity = paymentMethodStore.ExternalAPIKey
                            };
                            SaveCard(card, paymentMethodStore.ExternalAPIKey);
                        }
                        catch (Exception e)
                        {

                        }
                    }

                    // A confirmed payment removes the saved accumulator token and process ID, so
                    // GetPendingAccumulatorOrder no longer reports it.
                    DeleteAccumulatorToken();
                    DeleteSymeLioProcessID();
                    return Cart.PaymentResult.success;
                }
                else if (latestResultCode == "REJECTED" || latestResultCode == "CANCELED")
                    return Cart.PaymentResult.rejected;
            }
            catch (Exception e)
            {
            }
            return Cart.PaymentResult.wait;
        }

        public OrderResponse PayWithStripe(PaymentMethodStore paymentMethodStore, CreditCard creditCard, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            if (creditCard == null)
                return new OrderResponse() { Result = Cart.ValidationResult.PaymentFailed };

            // Builds the "CustomerId&SourceId" token from the saved card and pays without saving
            // it again.
            return PayWithStripe(paymentMethodStore, creditCard.CustomerId + "&" + creditCard.SourceId, orderDateTime, false, null, null, null, taxNumber, clientName, clientAddress);
        }

        public OrderResponse PayWithStripe(PaymentMethodStore paymentMethodStore, string token, DateTime orderDateTime, bool saveCard, string cardDescription, int? year, int? month, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            if (saveCard)
                token = token + "&SaveCard";

            var result = Pay(new NewTransactionPayModel()
            {
                AccumulatorToken = QRCode,
                DeviceUID = DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = (int)Cart.DeliveryTypeEnum.Local,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = token
            });

            if (result.Result != Cart.ValidationResult.OK)
                return result;

            // A single confirmation check follows. Wait counts as failure, so the result becomes
            // PaymentFailed.
            if (GetPaymentConfirmation(result.TransactionID, paymentMethodStore) == Cart.PaymentResult.success)
            {
                try
                {
                    // The returned token is split into customer and source at '&'. The expiry is
                    // the first day of the month after the given one, so month 12 rolls over to
                    // January of the next year. A null year or month throws inside this try, and
                    // the card is not saved while the payment stays OK.
                    if (saveCard && result.Token != null)
                    {
                        //save card on list of credit cards bankEntity                      
                        CreditCard card = new CreditCard()
                        {
                            StoreId = paymentMethodStore.StoreId,
                            Description = cardDescription,
                            CustomerId = result.Token.Split('&')[0],
                            SourceId = result.Token.Split('&')[1],
                            ExpireDate = new DateTime(year.Value, month.Value, 1).AddMonths(1),
                            BankEntity = paymentMethodStore.ExternalAPI
                        };


                        SaveCard(card, paymentMethodStore.ExternalAPI);
                    }
                }
                catch (Exception e)
                {

                }
                result.Result = Cart.ValidationResult.OK;
            }

            else
            {
                result.Result = Cart.ValidationResult.PaymentFailed;
            }

            return result;
        }

        public OrderResponse PayWithSIBS(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            string token = null;
            //delete the expired cards of this bankEntity
            DeleteAllCards(paymentMethodStore.ExternalAPIKey, true);
            //try to get saved card for this bankEntity
            var savedCardsNoDescription = GetCards(paymentMethodStore.ExternalAPIKey).Where(query => query.BankEntity == paymentMethodStore.ExternalAPIKey && string.IsNullOrEmpty(query.Description)).ToList();

            if (savedCardsNoDescription != null && savedCardsNoDescription.Count > 0)
            {
                token = string.Join(",", savedCardsNoDescription.Select(query => query.CustomerId));
            }

            // No confirmation check here; the caller uses GetSIBSConfirmation.
            return Pay(new NewTransactionPayModel()
            {
                AccumulatorToken = QRCode,
                DeviceUID = DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = (int)Cart.DeliveryTypeEnum.Local,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = token
            });
        }

        public Cart.ValidationResult GetSIBSConfirmation(long transactionID, PaymentMethodStore paymentMethodStore, DateTime? cardExpiryDate = null)
        {
            // Both wait and rejected map to PaymentFailed.
            if (GetPaymentConfirmation(transactionID, paymentMethodStore, cardExpiryDate) == Cart.PaymentResult.success)
                return Cart.ValidationResult.OK;
            else
                return Cart.ValidationResult.PaymentFailed;
        }

        public OrderResponse PayWithSeqr(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            OrderResponse result = Pay(new NewTransactionPayModel()
            {
                AccumulatorToken = QRCode,
                DeviceUID = DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = (int)Cart.DeliveryTypeEnum.Local,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = null,
                SymelioAccumulator = null,
                UsePaymentGateway = null
            });

            //redirect to the  seqr application
            result.Callback = result.Callback?.Replace("HTTP", "seqr");
            return result;
        }

        public Cart.ValidationResult GetSeqrConfirmation(long transactionID, PaymentMethodStore paymentMethodStore)
        {
            if (GetPaymentConfirmation(transactionID, paymentMethodStore) == Cart.PaymentResult.success)
                return Cart.ValidationResult.OK;
            else
                return Cart.ValidationResult.PaymentFailed;
        }

        public string GetMBWayToken(long storeID, string phone, out decimal newTotal, out string description)
        {
            // The accumulator token comes from QRCode. The outputs keep their initial values when
            // the reply is null or the request fails.
            string endPath = string.Format("api/transaction/GetMBWayTokenWihtPromotion?storeId={0}&phone={1}&accumulatorToken={2}", storeID, phone, this.QRCode);
            newTotal = 0.1m;
            description = "";

            try
            {
                var json = http.getRestResponse(endPath);
                if (json != null)
                {
                    MBWayToken b = Utils.Deserialize<MBWayToken>(json);
                    newTotal = b.NewTotal;
                    description = b.Description;
                    return b.Token;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                {
                    return null;
                }
            }
        }

        public OrderResponse PayWithMBWay(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string phone, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            return PayWithMBWay(paymentMethodStore, orderDateTime, phone, null, null, null, taxNumber, clientName, clientAddress);
        }

        public OrderResponse PayWithMBWay(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string phone, DateTime? mbWayDateTime, string usertoken, string purchaseToken, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            string token = phone;
            // With a date and both tokens, the token is "user#purchase#ticks#utcTime#phone". The
            // server-to-server method type gets "phone#servertoserver#", and every other case just
            // the phone number.
            if (mbWayDateTime != null && !string.IsNullOrWhiteSpace(usertoken) && !string.IsNullOrWhiteSpace(purchaseToken))
            {
                string userToken = $"{usertoken}#{purchaseToken}#{mbWayDateTime.Value.Ticks}#{mbWayDateTime.Value.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:sszzz")}#{phone}";
                token = userToken;
            }
            else if (paymentMethodStore.MethodType == PaymentMethodStore.PayMethodType.MBWAY_DPG)
            {
                token = phone + "#servertoserver#";
            }

            OrderResponse result = Pay(new NewTransactionPayModel()
            {
                AccumulatorToken = QRCode,
                DeviceUID = DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = (int)Cart.DeliveryTypeEnum.Local,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = token
            });
            if (result.Result != Cart.ValidationResult.OK)
                return result;

            // A single confirmation check; wait becomes PaymentFailed.
            if (GetPaymentConfirmation(result.TransactionID, paymentMethodStore) == Cart.PaymentResult.success)
                result.Result = Cart.ValidationResult.OK;
            else
                result.Result = Cart.ValidationResult.PaymentFailed;

            return result;
        }

        public string GetPayPalURL(long storeID)
        {
            var endpath = String.Format("api/transaction/getpaypalurl?storeID={0}", storeID);
            string result = null;

            try
            {
                result = this.http.getRestResponse(endpath);
            }
            catch (Exception e)
            {
            }
            // Strips the quotes of the JSON string. The method returns null on failure.
            return result?.Replace("\"", "");
        }

        public OrderResponse PayWithAlticePay(PaymentMethodStore paymentMethodStore, CreditCard card, DateTime orderDateTime, string taxNumber = null, string clientName = null, string clientAddress = null, int? accumulatorNumber = null)
        {
            // The saved card's CustomerId is the token and the accumulator number is passed on. No
            // confirmation check here.
            return Pay(new NewTransactionPayModel()
            {
                AccumulatorToken = QRCode,
                DeviceUID = DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = (int)Cart.DeliveryTypeEnum.Local,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                Token = card.CustomerId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                SymelioAccumulator = accumulatorNumber
            });
        }

        public Cart.ValidationResult GetAlticePayConfirmation(long transactionID, PaymentMethodStore paymentMethodStore)
        {
            if (GetPaymentConfirmation(transactionID, paymentMethodStore) == Cart.PaymentResult.success)
                return Cart.ValidationResult.OK;
            else
                return Cart.ValidationResult.PaymentFailed;
        }

        public string PayAlticePayToken(CreditCard card, string token)
        {
            string callback = null;
            var endPath = String.Format("api/transaction/payment/payAlticePayToken?token={0}&tokenCard={1}", token, card.CustomerId);

            try
            {
                // Returns the Callback field of the reply, or null when it is missing or the
                // request fails.
                var objResponse = JObject.Parse(http.postRestResponse(endPath));

                try
                {
                    callback = objResponse["Callback"].ToString();
                }
                catch
                {
                }
                return callback;
            }
            catch
            {
                return null;
            }
        }

        public OrderResponse PayWith360City(PaymentMethodStore paymentMethodStore, DateTime orderDateTime, string phone, string taxNumber = null, string clientName = null, string clientAddress = null)
        {
            // The phone number is the token, followed by a single confirmation check.
            OrderResponse result = Pay(new NewTransactionPayModel()
            {
                AccumulatorToken = QRCode,
                DeviceUID = DeviceUID,
                StoreId = paymentMethodStore.StoreId,
                IsClientUser = true,
                DeliveryType = (int)Cart.DeliveryTypeEnum.Local,
                Date = orderDateTime,
                PaymentCode = paymentMethodStore.MethodTypeId,
                InvoiceTaxNumber = taxNumber,
                InvoiceName = clientName,
                InvoiceAddress = clientAddress,
                Token = phone
            });

            if (result.Result != Cart.ValidationResult.OK)
                return result;

            if (GetPaymentConfirmation(result.TransactionID, paymentMethodStore) == Cart.PaymentResult.success)
                result.Result = Cart.ValidationResult.OK;
            else
                result.Result = Cart.ValidationResult.PaymentFailed;

            return result;
        }

        public void SaveCard(CreditCard card, string bankEntity)
        {
            // Duplicates are checked only among unexpired cards of this bank entity, so an expired
            // card with the same CustomerId does not stop a second entry. The new card is appended
            // to the full stored list.
            if (GetCards(bankEntity).Any(c => c.CustomerId == card.CustomerId))
                return;
            var cards = GetCards() ?? new List<CreditCard>();
            cards.Add(card);
            KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize(cards));
        }

        public void SaveCard(List<CreditCard> cards)
        {
            // Replaces the whole stored list with the given one.
            KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize(cards));
        }

        internal List<CreditCard> GetCards(string bankEntity = null)
        {
            try
            {
                // With a bank entity, only its unexpired cards are returned; without one, every
                // stored card including expired ones. Any failure gives an empty list, and
                // SaveCard also guards against null with ??.
                var cards = Utils.Deserialize<List<CreditCard>>(KeyChainUtils.GetKey("CREDITCARD"));

                if (bankEntity != null)
                    cards = cards.Where(query => query.BankEntity == bankEntity && query.ExpireDate > DateTime.Now).ToList();
                return cards;
            }
            catch (Exception e)
            {
                return new List<CreditCard>();
            }
        }

        public List<CreditCard> GetCreditCards(string bankEntity = null)
        {
            try
            {
                // Only cards with a description are returned, which are the ones the user chose to
                // save.
                return GetCards().Where(query => !string.IsNullOrEmpty(query.Description)).ToList();
            }
            catch (Exception e)
            {
                return new List<CreditCard>();
            }
        }

        /// <summary>
        /// Delete stored payment cards.
        /// </summary>
        /// <param name="bankEntity">Bankentity.</param>
        /// <param name="expiredOnly">If true, only deletes expired cards.</param>
        public void DeleteAllCards(string bankEntity = null, bool expiredOnly = false)
        {
            try
            {
                // The four cases are: entity with expiredOnly keeps other entities plus this
                // entity's unexpired cards; entity alone drops all of its cards; expiredOnly alone
                // keeps all unexpired cards; neither leaves the list empty, so every card is
                // deleted.
                List<CreditCard> allCards = new List<CreditCard>();

                if (!string.IsNullOrWhiteSpace(bankEntity) || expiredOnly == true)
                    allCards = GetCards();


                if (!string.IsNullOrWhiteSpace(bankEntity))
                {
                    if (expiredOnly)
                        allCards = allCards.Where(query => query.BankEntity != bankEntity || (query.BankEntity == bankEntity && query.ExpireDate > DateTime.Now)).ToList();
                    else
                        allCards = allCards.Where(query => query.BankEntity != bankEntity).ToList();
                }
                else
                {

                    if (expiredOnly)
                        allCards = allCards.Where(query => query.ExpireDate > DateTime.Now).ToList();
                }

                // The filtered list replaces the stored list in one write.
                KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize(allCards));
            }
            catch (Exception e)
            { }
        }

        public void DeleteCard(CreditCard card, long storeId)
        {
            var q = GetCards();

            // Cards are matched by CustomerId only, and only the first match is removed.
            if (!q.Any(c => c.CustomerId == card.CustomerId))
                return;

            var c1 = q.FirstOrDefault(query => query.CustomerId == card.CustomerId);

            if (c1 == null)
                return;

            q.Remove(c1);

            KeyChainUtils.SetKey("CREDITCARD", Utils.Serialize(q));
        }

        public List<PayPalToken> GetPayPalTokens(long? storeID = null)
        {
            try
            {
                // Any failure gives an empty list. A storeID narrows the result to that store's
                // tokens.
                var tokens = Utils.Deserialize<List<PayPalToken>>(KeyChainUtils.GetKey("PAYPAL"));
                if (storeID != null)
                    tokens = tokens.Where(query => query.StoreID == storeID).ToList();
                return tokens;
            }
            catch (Exception e)
            {
                return new List<PayPalToken>();
            }
        }

        public void SavePayPalToken(PayPalToken payPalToken, long storeID)
        {
            // Duplicates are detected by token value within the same store. A new token is
            // appended to the full list.
            if (GetPayPalTokens(storeID).Any(query => query.Token == payPalToken.Token))
                return;
            var q = GetPayPalTokens() ?? new List<PayPalToken>();

            q.Add(payPalToken);

            KeyChainUtils.SetKey("PAYPAL", Utils.Serialize(q));
        }

        public PaymentMethodStore.PayMethodType GetDefaultPayMethodType()
        {
            try
            {
                // Returns NOT_SET when the key is missing or cannot be read.
                var type = Utils.Deserialize<PaymentMethodStore.PayMethodType>(KeyChainUtils.GetKey("DEFAULTPAYMETHODTYPE"));
                return type;
            }
            catch (Exception e)
            {
                return PaymentMethodStore.PayMethodType.NOT_SET;
            }

        }

        public void SetDefaultPayMethodType(PaymentMethodStore.PayMethodType payMethodType)
        {
            KeyChainUtils.SetKey("DEFAULTPAYMETHODTYPE", Utils.Serialize(payMethodType));
        }



        /// <summary>
        /// Saves the accumulator token on the device
        /// </summary>
        /// <param name="accumulatorToken"></param>
        public void SaveAccumulatorToken(string accumulatorToken = null)
        {
            // When no token is given, the current QRCode is saved.
            if (string.IsNullOrWhiteSpace(accumulatorToken))
                accumulatorToken = QRCode;
            KeyChainUtils.SetKey("ACCUMULATOR_TOKEN", accumulatorToken);

        }
        public void SaveSymeLioProcessID(long symeLioProcessID)
        {
            KeyChainUtils.SetKey("SYMELIO_PROCESS_ID", symeLioProcessID.ToString());
        }
        public string GetAccumulatorToken()
        {
            try
            {
                var token = KeyChainUtils.GetKey("ACCUMULATOR_TOKEN");
                // Reading also restores QRCode, so later payments reuse the saved accumulator.
                if (!string.IsNullOrWhiteSpace(token))
                    QRCode = token;
                return token;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public long? GetSymeLioProcessID()
        {
            try
            {
                // Returns null when the key is missing or not a number.
                if (long.TryParse(KeyChainUtils.GetKey("SYMELIO_PROCESS_ID"), out var res))
                    return res;
                return null;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public void DeleteAccumulatorToken()
        {
            KeyChainUtils.DeleteKey("ACCUMULATOR_TOKEN");
        }
        public void DeleteSymeLioProcessID()
        {
            KeyChainUtils.DeleteKey("SYMELIO_PROCESS_ID");
        }

        #endregion  

        #region QUEUE

        public IEnumerable<QueueZone> GetQueueZones(long storeID, int languageID = 1)
        {
            // Returns null on failure.
            var endPath = $"api/QueueManagement/GetZones?storeID={storeID}&languageID={languageID}";
            try
            {
                var queueZones = Utils.Deserialize<IEnumerable<QueueZone>>(http.getRestResponse(endPath));
                return queueZones;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public QueueTicket TakeQueueTicket(long zoneID, int? people = null, int languageID = 1)
        {
            var endPath = $"api/QueueManagement/TakeTicketNumber?zoneID={zoneID}&languageID={languageID}";
            // persons is added only when a count is given. An empty form is posted and the first
            // returned ticket is used.
            if (people.HasValue)
                endPath += $"&persons={people}";

            try
            {
                var tickets = Utils.Deserialize<IEnumerable<QueueTicket>>(http.postRestResponse(endPath, new FormUrlEncodedContent(new Dictionary<string, string>()), false));
                return tickets?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public IEnumerable<QueueTicket> GetQueueTickets(long? storeID = null, int languageID = 1)
        {
            // A null storeID leaves the parameter empty in the query.
            var endPath = $"api/QueueManagement/GetTickets?storeID={storeID}&languageID={languageID}";

            try
            {
                var queueTickets = Utils.Deserialize<IEnumerable<QueueTicket>>(http.getRestResponse(endPath));
                return queueTickets;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public QueueTicket GetQueueTicket(long ticketID, int languageID = 1)
        {
            var endPath = $"api/QueueManagement/GetTicket?ticketID={ticketID}&languageID={languageID}";

            try
            {
                var queueTicket = Utils.Deserialize<QueueTicket>(http.getRestResponse(endPath));
                return queueTicket;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion  

        #region CHAT

        public IEnumerable<ChatMessage> GetChatMessages(string tag, long externalid)
        {
            IEnumerable<ChatMessage> chats = null;

            // Returns null on failure.
            var endPath = string.Format("api/chat/GetChat?tags={0}&ExternalId={1}", tag, externalid);
            try
            {
                chats = Utils.Deserialize<IEnumerable<ChatMessage>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {

            }
            return chats;
        }

        public bool SendChatMessage(ChatMessage chatMessage)
        {
            try
            {
                // True whenever the post does not throw; the reply body is ignored.
                HttpContent content = new StringContent(JsonConvert.SerializeObject(chatMessage), System.Text.Encoding.UTF8, "application/json");
                var endpath = "api/chat/SendMessage";
                this.http.postRestResponse(endpath, content, false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region LOYALTY

        public class LoyaltyCard
        {
            public long ID { get; set; }
            public string LoyaltyCardImage { get; set; }
            public string CardNumber { get; set; }
        }

        #endregion

        #region loyalty cards

        public async Task<List<LoyaltyCard>> GetLoyaltyCardsAsync()
        {
            try
            {
                var endPath = $"api/loyalty/GetLoyaltyCards";
                // Returns null on failure.
                return Utils.Deserialize<List<LoyaltyCard>>(await this.http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, endPath, null));
            }
            catch
            {
                return null;
            }
        }

        public async Task<bool> DeleteLoyaltyCard(long id)
        {
            try
            {
                var endPath = $"api/loyalty/DeleteLoyaltyCard?ID=" + id.ToString();
                // Uses GET, and true means only that the request did not throw.
                await this.http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, endPath, null);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool UseLoyalty(long storeID)
        {
            try
            {
                // True when the store has a loyalty system. A missing store throws, and the method
                // returns false.
                short? loyaltySystem = GetStore(storeID).store.LoyaltySystem;
                return loyaltySystem != null;
            }
            catch
            {
                return false;
            }
        }

        internal CardInformation GetLoyaltyCardStatus(string codCard, long storeId, bool save, string json = "")
        {
            try
            {
                // The given JSON is posted as the body, and the method returns null on failure.
                var endPath = $"api/loyalty/GetLoyaltyCard?storeID={storeId}&cardNumber={codCard}&save={save}";
                HttpContent content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                string response = this.http.restResponse(HTTPUtils.HTTPMETHOD.POST, endPath, content);

                return Utils.Deserialize<CardInformation>(response);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public async Task<string> SetLoyaltyCard(string codCard, long storeId)
        {
            // Needs a cart from CreateCart; without one this throws to the caller. The empty
            // string returned carries no result.
            await this.currentCart.SetLoyaltyCard(codCard, false);
            return "";
        }

        public void AbortSavedLoyalty()
        {
            // The saved key is deleted only after a successful abort, so a failed abort is tried
            // again on the next call.
            var savedLoyaltyTransaction = KeyChainUtils.GetKey("LoyaltyToken");
            if (string.IsNullOrWhiteSpace(savedLoyaltyTransaction))
                return;
            try
            {
                var token = Utils.Deserialize<SavedLoyaltyToken>(savedLoyaltyTransaction);
                if (this.AbortSavedLoyalty(token))
                    KeyChainUtils.DeleteKey("LoyaltyToken");
            }
            catch
            {

            }
        }

        public bool AbortLoyalty(long storeID, string loyaltyToken, string localAppID, string loyaltyCard, int? loyaltySystem)
        {
            try
            {
                string suffix = "";
                // loyaltySystem is added to the query only when it is greater than 0.
                if (loyaltySystem.GetValueOrDefault() > 0)
                    suffix = $"&loyaltySystem={loyaltySystem.GetValueOrDefault()}";

                string endpath = $"api/loyalty/AbortTransaction?storeID={storeID}&token={loyaltyToken}&transactionLocalAppId={localAppID}&loyaltyCard={loyaltyCard}" + suffix;

                this.http.postRestResponse(endpath);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private bool AbortSavedLoyalty(SavedLoyaltyToken savedLoyalty)
        {
            try
            {
                // The saved token object is posted as JSON. True means the post did not throw.
                HttpContent content = new StringContent(Utils.Serialize(savedLoyalty), System.Text.Encoding.UTF8, "application/json");
                var endpath = "api/loyalty/AbortSavedLoyaltyTransaction";

                this.http.postRestResponse(endpath, content, false);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        #region KIOSK

        /// <summary>
        /// Raised with this Manager as the sender, unlike StoreChanged.
        /// </summary>
        public event EventHandler<KioskConfigurationUpdateEventArgs> KioskConfigurationUpdateBroadcasted;
        /// <summary>
        /// Created once by ConnectKioskConfigurationUpdateSocket and reused, like the data socket.
        /// </summary>
        private RestAppWebSocketClient KioskConfigurationUpdateSocket { get; set; } = null;
        private string KioskConfigurationUpdateSocketUrlPath
        {
            get
            {
                return this.urlSocket + "/UpdateKioskConfiguration";
            }
        }
        /// <summary>
        /// Acknowledgement deadline used by the data socket handler in kiosk mode. Null means no
        /// message has been handled yet.
        /// </summary>
        public DateTime? KioskUpdateDate { get; set; } = null;
        /// <summary>
        /// Set by KioskLogin and cleared by KioskLogout. While it is set, the message handlers run
        /// in kiosk mode and acknowledgements and status updates are sent.
        /// </summary>
        private long? KioskID { get; set; } = null;
        /// <summary>
        /// Logs in the Kiosk with a given access code.
        /// </summary>
        /// <param name="accessCode"></param>
        /// <returns></returns>
        public Kiosk KioskLogin(string accessCode)
        {
            try
            {
                var endpath = "api/kiosk/get?accessCode=" + accessCode;

                // Host runtime details are added to the query only when they are available.
                if (HostSystem.Current?.NETFrameworkRelease != null)
                    endpath += $"&netFrameworkRelease={HostSystem.Current.NETFrameworkRelease}";

                if (HostSystem.Current?.NETRuntimes!= null)
                    endpath += $"&netRuntimes={HostSystem.Current.NETRuntimes}";

                KioskResponse kioskResponse = Utils.Deserialize<KioskResponse>(this.http.getRestResponse(endpath));

                if (kioskResponse == null)
                    return null;

                Kiosk kiosk = kioskResponse.Kiosk;

                if (kiosk == null)
                    return null;

                // The extra response parts are copied onto the Kiosk so callers get one object.
                kiosk.Configuration = kioskResponse.KioskConfiguration;
                kiosk.AccessToken = kioskResponse.AccessToken;
                kiosk.TakeAwayFeeProductIds = kioskResponse.TakeAwayFeeProductIds;
                kiosk.RestaurantFeeProductIds = kioskResponse.RestaurantFeeProductIds;
                kiosk.BagFeeProductIds = kioskResponse.BagFeeProductIds;
                kiosk.ProductsTemplates = kioskResponse.Products_Templates;
                kiosk.MediaSchedules = kioskResponse.Media_Schedules;
                kiosk.KioskSuggestionFamily = kioskResponse.KioskSuggestionFamily;
                kiosk.ConfigShowUnavailableProducts = kioskResponse.ConfigShowUnavailableProducts;
                kiosk.ConfigLoyaltyZalrenoURL = kioskResponse.ConfigLoyaltyZalrenoURL;
                kiosk.ExternalAPIS = kioskResponse.ExternalAPIS;
                // Replaces the user's token with the kiosk token. A failed login returns null and
                // leaves the previous token in place.
                this.http.Reset(null);
                this.http.Reset(kiosk.AccessToken);

                this.KioskID = kiosk.KioskID;

                return kiosk;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Resets transaction Kiosk Id for client transaction history
        /// </summary>
        public void KioskLogout()
        {
            // Only KioskID is cleared; the HTTP client keeps the kiosk token.
            this.KioskID = null;
        }

        /// <summary>
        /// Conects a WebSocket for listening for kiosk configuration updates
        /// </summary>
        public async void ConnectKioskConfigurationUpdateSocket()
        {
            // Same connect pattern as ConnectWebsockets: return if connected, create once, then
            // close and connect.
            try
            {
                if (KioskConfigurationUpdateSocket != null && KioskConfigurationUpdateSocket.IsConnected)
                    return;

                if (KioskConfigurationUpdateSocket == null)
                {
                    var url = new Uri(this.KioskConfigurationUpdateSocketUrlPath);
                    this.KioskConfigurationUpdateSocket = new RestAppWebSocketClient(url);
                    this.KioskConfigurationUpdateSocket.OnMessage += KioskConfigurationUpdateSocketOnMessageEvent;
                }

                await this.KioskConfigurationUpdateSocket.CloseAsync();
                await this.KioskConfigurationUpdateSocket.ConnectAsync();
            }
            catch (Exception ex)
            {
            }
        }

        private void KioskConfigurationUpdateSocketOnMessageEvent(string obj)
        {
            UpdateData queueUpdate = null;
            try
            {
                // Unreadable messages are ignored. Each valid one raises the event and then
                // acknowledges with the configuration timestamp.
                queueUpdate = Utils.Deserialize<UpdateData>(obj);
            }
            catch (Exception ex)
            {
            }
            if (queueUpdate == null)
                return;
            var eventArgs = new KioskConfigurationUpdateEventArgs(queueUpdate.Store, queueUpdate.KioskConfiguration);
            this.KioskConfigurationUpdateBroadcasted?.Invoke(this, eventArgs);

            this.AcknowledgeWebSocketMessage(null, DateTime.Now);
        }

        public class KioskConfigurationUpdateEventArgs : EventArgs
        {
            public long StoreId { get; private set; }
            public long KioskConfigurationId { get; private set; }

            public KioskConfigurationUpdateEventArgs(long storeId, long? kioskConfigurationId)
            {
                StoreId = storeId;
                // A missing configuration ID becomes 0.
                KioskConfigurationId = kioskConfigurationId ?? 0;
            }
        }

        /// <summary>
        /// Acknowledges the WebSocket message sent by the server (to the API). The API will, in turn, keep broadacasting the last update,
        /// until it receives some sort of confirmation that the message was correctly processed by the device. This method servers that porpouse.
        /// </summary>
        public async void AcknowledgeWebSocketMessage(DateTime? dataUpdate, DateTime? kioskConfigurationUpdate)
        {
            // Needs a logged-in kiosk. Dates are sent as yyyy-MM-dd HH:mm:ss and a null one leaves
            // its parameter empty. This is async void, so errors are swallowed and callers cannot
            // await it.
            if (this.KioskID == null)
                return;
            try
            {
                var endpath = $"api/kiosk/acknowledgesocketmessage?" +
                              $"kioskID={this.KioskID}" +
                              $"&dataUpdate={dataUpdate?.ToString("yyyy-MM-dd HH:mm:ss")}" +
                              $"&kioskConfigurationUpdate={kioskConfigurationUpdate?.ToString("yyyy-MM-dd HH:mm:ss")}";

                await this.http.restResponseAsync(HTTPUtils.HTTPMETHOD.POST, endpath, null);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Updates the Kiosk status with the JSON string received from the hardware API.
        /// </summary>
        /// <param name="symelioStatusResponseJSON"></param>
        public async void UpdateKioskStatus(string symelioStatusResponseJSON)
        {
            // The non-short-circuit | evaluates both checks; either a missing kiosk or blank JSON
            // returns without a request.
            if (this.KioskID == null | String.IsNullOrWhiteSpace(symelioStatusResponseJSON))
                return;
            try
            {
                HttpContent content = new StringContent(symelioStatusResponseJSON, System.Text.Encoding.UTF8, "application/json");
                var endpath = $"api/kiosk/UpdateKioskStatus?kioskID={this.KioskID}";
                var response = await http.restResponseAsync(HTTPUtils.HTTPMETHOD.POST, endpath, content);
            }
            catch (Exception ex)
            {

            }
        }        

        /// <summary>
        /// returns the pending_balance from NFC serial number of bracelet to recharge with given store id and token
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="storeId"></param>
        /// <param name="sandbox"></param>
        /// <returns></returns>
        public decimal GetPendingBalanceFromNFCSerialNumber(string serialNumber, long? storeId, string sandbox)
        {
            var bracelet = new decimal();
            bracelet = default(decimal);

            var endPath = string.Format("api/query/Get360NFCBraceletBalance?braceletNumber={0}&storeID={1}&sandbox={2}", serialNumber, storeId, sandbox);

            try
            {
                string res = this.http.getRestResponse(endPath);
                if (!string.IsNullOrEmpty(res))
                {

                    var json = JsonConvert.DeserializeObject<PendingBalance>(res);
                    // A missing data object or balance gives 0, and so does any failure.
                    bracelet = (decimal?)json?.data?.balance ?? 0;
                }

            }
            catch (Exception ex)
            {
            }

            return bracelet;
        }

        /// <summary>
        /// Returns the transaction history from NFC serial number of bracelet to recharge with given store id and token
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="storeId"></param>
        /// <param name="sandbox"></param>
        /// <returns></returns>
        public List<Transactions360> Get360TransactionHistoryFromNFCSerialNumber(string serialNumber, long? storeId, string sandbox)
        {
            var endPath = string.Format("api/query/Get360NFTransactionHistory?braceletNumber={0}&storeID={1}&sandbox={2}", serialNumber, storeId, sandbox);
            var transactions = new List<Transactions360>();

            try
            {
                string res = this.http.getRestResponse(endPath);
                if (!string.IsNullOrEmpty(res))
                {
                    var json = JsonConvert.DeserializeObject<TransactionHistory>(res);

                    var data = json?.data;
                    // Flattens the transactions of every data entry into one list. If a failure
                    // happens partway, the items added so far are still returned.
                    if (data != null && data.Any())
                    {
                        foreach (var d in data)
                        {
                            for (int i = 0; i < d.transactions.Count(); i++)
                            {
                                transactions.Add(d.transactions[i]);
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }

            return transactions;
        }

        #endregion

        public bool CheckValidProducts(StoreObject storeObj, List<long> ProductToCheck)
        {
            var products = GetProducts(storeObj);

            // True when any loaded product's ID is in the list. A null list gives false.
            if (products != null && products.Any(q => ProductToCheck?.Any(x => x == q.product.ProductID) == true))
                return true;

            return false;
        }

        public List<AxisResponse> GetAxisOccupancy(long storeID)
        {
            List<AxisResponse> occupancy = null;

            var endPath = "api/axis/get?storeID=" + storeID.ToString();
            try
            {
                // Returns null on failure.
                occupancy = Utils.Deserialize<List<AxisResponse>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return occupancy;
        }

        public IEnumerable<SectionProductHighlight> GetProductHighlights(int languageID = 1, DateTime? dateTime = null, long? storeID = null)
        {
            IEnumerable<SectionProductHighlight> highlights = null;

            var endPath = string.Format("api/query/GetProductHighlights?languageID={0}", languageID);
            // dateTime is sent without an offset. storeID is added only when given.
            if (dateTime != null)
            {
                endPath = endPath + $"&dateTime={dateTime.Value.ToString("yyyy-MM-ddTHH:mm:ss")}";
            }
            if (storeID != null)
            {
                endPath = endPath + string.Format("&storeID={0}", storeID ?? 0);
            }
            try
            {
                highlights = Utils.Deserialize<IEnumerable<SectionProductHighlight>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return highlights;
        }

        public IEnumerable<CmsBooking> GetCms(int languageID = 1, long CmsGroupId = 0, bool getCmsStores = false)
        {
            IEnumerable<CmsBooking> cms = null;

            var endPath = string.Format("api/cms/get?languageID={0}&CmsGroup={1}", languageID, CmsGroupId);
            // getCMSStores is added only when true, as "True".
            if (getCmsStores)
            {
                endPath = endPath + string.Format("&getCMSStores={0}", getCmsStores);
            }
            try
            {
                cms = Utils.Deserialize<IEnumerable<CmsBooking>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return cms;
        }

        public IEnumerable<CmsBooking> GetCms(int languageID = 1, string CmsGroupName = null)
        {
            IEnumerable<CmsBooking> cms = null;

            var endPath = string.Format("api/cms/getbygroupname?languageID={0}", languageID);
            // The group name is added only when it is non-empty. The method returns null on
            // failure.
            if (!string.IsNullOrEmpty(CmsGroupName))
            {
                endPath = endPath + $"&CmsGroupName={CmsGroupName}";
            }
            try
            {
                cms = Utils.Deserialize<IEnumerable<CmsBooking>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return cms;
        }

        public IEnumerable<ClientAllergenModel> GetClientAllergens(int languageID = 1)
        {
            IEnumerable<ClientAllergenModel> allergens = null;

            var endPath = $"api/client/getallergens";
            try
            {
                // Returns null on failure.
                allergens = Utils.Deserialize<IEnumerable<ClientAllergenModel>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return allergens;
        }

        public bool UpdateClientAllergens(IEnumerable<long> allergenIDs)
        {
            try
            {
                HttpContent content = new StringContent(JsonConvert.SerializeObject(allergenIDs), System.Text.Encoding.UTF8, "application/json");
                var endpath = "api/client/updateallergens";
                // The reply is deserialized only as a check; true means neither the post nor the
                // deserialization threw.
                Utils.Deserialize<List<KeyValue>>(this.http.postRestResponse(endpath, content));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns all Business Directories
        /// </summary>
        /// <returns></returns>
        public List<BusinessDirectory> GetBusinessDirectories()
        {
            List<BusinessDirectory> lbd = null;

            var endPath = "api/query/businessdirectory";
            try
            {
                // Returns null on failure.
                lbd = Utils.Deserialize<List<BusinessDirectory>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return lbd;
        }

        /// <summary>
        /// Returns all BusinessDirectoryDepartments
        /// </summary>
        /// <returns></returns>
        public List<BusinessDirectoryDepartment> GetBusinessDirectoryDepartments(long businessDirectoryID)
        {
            List<BusinessDirectoryDepartment> ldd = null;

            var endPath = $"api/query/businessdirectorydepartment?BusinessDirectoryId={businessDirectoryID}";
            try
            {
                // Returns null on failure.
                ldd = Utils.Deserialize<List<BusinessDirectoryDepartment>>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return ldd;
        }

        /// <summary>
        /// Gets the table chosen for this cart
        /// </summary>
        /// <param name="accumulator"></param>
        /// <param name="storeID"></param>
        /// <returns></returns>
        public TableDetails GetTableDetails(string accumulator, long storeID)
        {
            TableDetails td = null;

            var endPath = $"api/transaction/gettabledetails?accumulator={accumulator}&storeID={storeID}";

            try
            {
                // Returns null on failure.
                td = Utils.Deserialize<TableDetails>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
            }
            return td;
        }

        /// <summary>
        /// returns details from a accumulator with the latest order placed in the restaurant (used to request the bill)
        /// </summary>
        /// <param name="storeID"></param>
        /// <param name="tableNumber"></param>
        /// <returns></returns>
        public AccumulatorDetails GetAccumulatorDetails(long storeID, int? tableNumber = null)
        {
            string endpath = $"api/transaction/GetAccumulatorDetails?storeID={storeID}";

            // QRCode takes precedence over the table number. With neither, null is returned and no
            // request is made.
            if (!string.IsNullOrWhiteSpace(QRCode))
                endpath += "&accumulatorToken=" + QRCode;
            else if (tableNumber != null)
                endpath += "&tableNumber=" + tableNumber;
            else
                return null;

            try
            {
                var response = Utils.Deserialize<AccumulatorDetails>(this.http.getRestResponse(endpath));
                return response;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public AccumulatorDetails GetPendingAccumulatorOrder()
        {
            var accumulator = this.GetAccumulatorToken();
            var symeLioProcessID = this.GetSymeLioProcessID();

            // Needs both a saved accumulator and a positive process ID; otherwise there is no
            // pending order.
            if (string.IsNullOrWhiteSpace(accumulator) || (symeLioProcessID ?? 0) <= 0)
                return null;

            string endpath = "api/transaction/GetAccumulatorDetails?accumulatorToken=" + accumulator;

            try
            {
                var response = Utils.Deserialize<AccumulatorDetails>(this.http.getRestResponse(endpath));
                // A different process ID on the server means the saved order is stale. For
                // example, saved 12 and server 15 clear both keys and return null.
                if (response.SymeLioProcessID != symeLioProcessID)
                {
                    this.DeleteAccumulatorToken();
                    this.DeleteSymeLioProcessID();
                    return null;
                }
                return response;
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// Sets the "account" as requested. Available even if the order is still "Placed" or already "Confirmed"
        /// </summary>
        /// <param name="accumulator"></param>
        /// <param name="storeID"></param>
        /// <returns></returns>
        public bool RequestBill(string accumulator, long storeID)
        {
            string endpath = $"api/transaction/requestbill?accumulator={accumulator}&storeID={storeID}";

            try
            {
                // True when the reply is non-null.
                return this.http.postRestResponse(endpath) == null ? false : true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Retorna uma mesa pelo Nome
        /// </summary>
        /// <param name="storeID"></param>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public AccumulatorDetails GetAccumulatorDetailsByTableName(long storeID, string TableName)
        {
            // Store 0 or a blank name returns null. A null name throws here, outside the try.
            if (storeID == 0 || string.IsNullOrEmpty(TableName.Trim()))
                return null;

            string endPath = string.Format("api/transaction/GetAccumulatorDetailsByTableName?storeID={0}&TableName={1}", storeID, TableName);

            try
            {
                return Utils.Deserialize<AccumulatorDetails>(this.http.getRestResponse(endPath));
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public List<ResourceReservation> GetResourceReservations(DateTime? sinceDate = null)
        {
            return ResourceReservation.GetClientReservations(this, sinceDate);
        }

        public ResourceReservation GetResourceReservation(long resourceReservationID)
        {
            return ResourceReservation.GetResourceReservation(this, resourceReservationID);
        }

        /// <summary>
        /// Sets the client for current global transaction
        /// </summary>
        /// <param name="transactionID"></param>
        /// <returns></returns>
        public bool SetClient(long transactionID)
        {
            var forms = new List<KeyValuePair<string, string>>();
            // Refreshes the session so the server links the transaction to the current client. An
            // empty form is posted.
            UserLogin(false);

            try
            {
                HttpContent content = new FormUrlEncodedContent(forms);
                this.http.postRestResponse("api/transaction/SetClient?transactionID=" + transactionID.ToString(), content, false);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        public QRCodeResult ReadQRCode(string code)
        {
            string storeExternalID = null;
            try
            {
                // The store ID starts after the first "/" at or after index 10. For
                // "abcdefghij/42#T7", the "/" is at 10, so the ID is read from 11 up to "#",
                // giving store 42 and table token "T7". With no such "/", the ID is read from the
                // start of the code.
                var indexStart = code.IndexOf("/", 10) + 1;
                var index = code.IndexOf("#");

                var indexKiosk = code.IndexOf("/", indexStart);

                // "#" marks a table code, a second "/" a kiosk transaction, and neither a plain
                // store code.
                if (index > 0)
                    storeExternalID = code.Substring(indexStart, index - indexStart);
                else if (indexKiosk > 0)
                    storeExternalID = code.Substring(indexStart, indexKiosk - indexStart);
                else
                    storeExternalID = code.Substring(indexStart);
                // A store ID that is not a number gives Store_Invalid. Exceptions, such as a
                // transaction ID that is not a number, return null.
                if (long.TryParse(storeExternalID, out long storeID))
                {
                    if (index > 0)
                    {
                        // The table token becomes the accumulator used by later orders and
                        // payments.
                        this.QRCode = code.Substring(index + 1);
                        return new QRCodeResult() { Result = QRCodeResult.ErrorResult.QRCodeTable_OK, Store = this.GetStore(storeID, false), Type = QRCodeResult.TypeResult.QRCodetable };
                    }
                    else if (indexKiosk > 0)
                    {
                        
                            // Kiosk codes need a logged-in user. For "abcdefghij/42/900",
                            // transaction 900 is linked to the client through SetClient.
                            if (!this.UserLogged)
                            {
                                return new QRCodeResult() { Result = QRCodeResult.ErrorResult.TransactionKiosque_needLogin, Store = null, Type = QRCodeResult.TypeResult.TransactionKiosque };
                            }
                            else
                            {
                                string clientHash = code.Substring(indexKiosk + 1);
                                this.SetClient(Int64.Parse(clientHash));
                                return new QRCodeResult() { Result = QRCodeResult.ErrorResult.TransactionKiosque_OK, Store = null, Type = QRCodeResult.TypeResult.TransactionKiosque, TransactionID = Int64.Parse(clientHash) };
                            }
                    }

                    else
                        return new QRCodeResult() { Result = QRCodeResult.ErrorResult.Store_OK, Store = this.GetStore(storeID, false), Type = QRCodeResult.TypeResult.Store };
                }
                return new QRCodeResult() { Result = QRCodeResult.ErrorResult.Store_Invalid, Store = null, Type = QRCodeResult.TypeResult.Store };
            }
            catch { return null; }

        }

        #region reservation details

        public NewReservationDetail GetReservationDetail(long resourceReservationDetailID)
        {
            return ResourceReservationDetail.GetReservationDetail(this, resourceReservationDetailID);
        }

        public bool CancelResourceReservationDetail(long resourceReservationDetailID)
        {
            return ResourceReservationDetail.CancelResourceReservationDetail(this, resourceReservationDetailID);
        }

        public bool ChangeResourceReservationDetail(long resourceReservationDetailID, long resourceMatrixId)
        {
            return ResourceReservationDetail.ChangeResourceReservationDetail(this, resourceReservationDetailID, resourceMatrixId);
        }
        #endregion

        #region ZALRENO
        public enum ZalrenoChannel { email = 1, cellphone = 2 }

        public async Task<ZalrenoChannels> ZalrenoObtainCommunicationChannels(string codCard)
        {
            try
            {
                var endPath = string.Format("api/loyalty/ZalrenoGetCommunicationChannels?cardNumber={0}", codCard);

                string json = await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, endPath, null);

                // The reply is unzipped by Utils.UnZip before deserialization. The method returns
                // null on failure.
                return Utils.Deserialize<ZalrenoChannels>(Utils.UnZip(json));
            }
            catch
            {
                return null;
            }
        }
        public async Task<bool> ZalrenoSendIdentityCode(string codCard, ZalrenoChannel chanell)
        {
            try
            {
                // The channel is sent as the word "cellphone" or "email".
                var endPath = string.Format("api/loyalty/ZalrenoSendIdentityCode?cardNumber={0}&chanell={1}", codCard, chanell == ZalrenoChannel.cellphone ? "cellphone" : "email");

                await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, endPath, null);

                return true;
            }
            catch
            {
                return false;
            }
        }
        public async Task<bool> ZalrenoValidateIdentityCode(string codCard, string code, long storeId)
        {
            try
            {
                var endPath = string.Format("api/loyalty/ValidateIdentityCode?cardNumber={0}&code={1}&storeId={2}", codCard, code, storeId);
                // True whenever the request does not throw; the card data in the reply is ignored.
                var res = await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, endPath, null); //retorna error caso nao sucede ou os dados do cartao do cliente

                return true;
            }
            catch
            {
                return false;
            }
        }
        public async Task<bool> ZalrenoObtainCardValueUseAuthorization(string codCard, string cellphone, long storeID, decimal total)
        {
            try
            {
                // The total is formatted with two decimals and any comma replaced by a dot, so
                // 12.5 is sent as 12.50 in every culture.
                var endPath =
                    string.Format("api/loyalty/ZalrenoObtainCardValueUseAuthorization?cardNumber={0}&cellphone={1}&storeId={2}&card_value_to_use={3}",
                    codCard, cellphone, storeID, total.ToString("0.00").Replace(",", "."));
                return await http.restResponseAsync(HTTPUtils.HTTPMETHOD.GET, endPath, null) != null;
            }
            catch
            {
                return false;
            }
        }
        public async Task<PinResponse> ZalrenoValiatePin(string pin, string param, long storeId)
        {
            try
            {
                var endPath =
                   string.Format("api/loyalty/ZalrenoValidatePin?card_pin_inserted={0}&storeId={1}",
                   pin, storeId);

                // param is wrapped in a small JSON object. Any failure gives a response that is
                // neither blocked nor successful.
                HttpContent content = new StringContent("" +
                        "{" +
                        "\"param\":\"" + param + "\"}", System.Text.Encoding.UTF8, "application/json");

                return Utils.Deserialize<PinResponse>(await http.restResponseAsync(HTTPUtils.HTTPMETHOD.POST, endPath, content));
            }
            catch
            {
                return new PinResponse() { Blocked = false, Response = false };
            }
        }
        #endregion

        public async Task GetInit(Location currentLocation, int? languageID = null, string locate = null)
        {
            this.CurrentLocation = currentLocation;

            // Missing arguments are taken from CurrentLanguage. That may call SetLanguage, which
            // calls back here with both arguments set, so there is no loop.
            if (languageID == null)
                languageID = this.CurrentLanguage.LanguageID;

            if (locate == null)
                locate = this.CurrentLanguage.Locale;

            var endPath = "";

            // With LoadInit false, only the languages are loaded and no init request is sent.
            if (!LoadInit)
            {
                baseData = new BaseData()
                {
                    Languages = Language.GetLanguages(this),
                };
                return;
            }

            if (currentLocation != null)
            {

                endPath = "api/query/GetInit?curretnLat={0}&curretnLon={1}&languageID={2}&languageLocate={3}";

                // Coordinates are sent with a dot even in cultures that write "38,7", which
                // becomes 38.7.
                endPath = String.Format(endPath, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), languageID, locate);
            }
            else
            {
                endPath = "api/query/GetInit?languageID={0}&languageLocate={1}";
                endPath = String.Format(endPath, languageID, locate);
            }

            try
            {
                // Blocks on the async request inside this async method. A null result or any
                // failure leaves the previous baseData unchanged.
                BaseDataResult result = http.GetRestResponseAsync<BaseDataResult>(endPath).Result;
                if (result == null)
                    return;
                baseData = new BaseData()
                {
                    Shoppings = result.Shoppings,
                    NewStores = StoreOB.Convert(this, result.NewStores.Stores, result.NewStores.Characteristic, null, null, null, true),
                    StoresWithShadow = StoreOB.Convert(this, result.StoresWithShadow.Stores, result.StoresWithShadow.Characteristic, null, null, null, true),
                    SuggestedProducts = SectionProductOb.Convert(this, result.SuggestedProducts),
                    Languages = result.Languages,
                };
            }
            catch
            {
            }
        }

        #region APPLICATION ANALYTICS

        public async Task SaveApplicationAnalyticsSession(RestaurantApp.Model.ApplicationAnalyticsSession analyticsSession)
        {
            try
            {
                // Yields first so the caller continues before the synchronous post. Errors are
                // swallowed.
                await Task.Yield();

                HttpContent content = new StringContent(JsonConvert.SerializeObject(analyticsSession), System.Text.Encoding.UTF8, "application/json");
                var endpath = "api/ApplicationAnalytics/AnalyticsSave";
                this.http.postRestResponse(endpath, content, false);
            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region LOG FILES

        public bool SendLogFiles()
        {
            try
            {
                // Each non-empty log file is uploaded and deleted only after a non-null reply. Any
                // exception stops the remaining files and returns false, while files already sent
                // stay deleted.
                var fileNames = StorageUtils.StorageUtils.GetFileNamesInFolder("HTTP_LOGS", http.LogPath);
                foreach (var fileName in fileNames)
                {
                    using (var stream = StorageUtils.StorageUtils.ReadFileInFolder(fileName, "HTTP_LOGS", http.LogPath))
                    {
                        if (stream.Length > 0)
                        {
                            using (var content = new MultipartFormDataContent())
                            {
                                content.Add(new StreamContent(stream), "logFile", fileName);
                                if (this.http.postRestResponse("api/client/UploadLog", content, false) != null)
                                {
                                    StorageUtils.StorageUtils.DeleteFileInFolder(fileName, "HTTP_LOGS", http.LogPath);
                                }
                            }
                        }
                    }
                }
                return true;
            }

            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        #region API EXTERNAL

        public List<APIExternal> GetAPIExternal(long storeID)
        {
            try
            {
                var endPath = $"api/query/GetAPIExternal?storeID={storeID}";
                // Returns null on failure.
                return Utils.Deserialize<List<APIExternal>>(this.http.getRestResponse(endPath));
            }
            catch (Exception ex)
            {
                return null;
            }

        }
        #endregion

        #region DELIVERYSLOTS

        public List<DeliverySlots> GetDeliverySlots(StoreObject store)
        {
            List<DeliverySlots> deliverySlotsAux = null;
            try
            {
                // Returns null on failure.
                deliverySlotsAux = DeliverySlots.GetDeliverySlots(this, store);
            }
            catch
            {
            }
            return deliverySlotsAux;
        }

        public List<DeliverySlotsAvailable> GetDeliverySlotsAvailable(StoreObject store)
        {
            List<DeliverySlotsAvailable> deliverySlotsAux = null;
            try
            {
                // Uses the current cart's total. Without a cart this throws and the method returns
                // null.
                deliverySlotsAux = DeliverySlotsAvailable.GetDeliverySlotsAvailable(this, store, this.CurrentCart.Total);
            }
            catch
            {
            }
            return deliverySlotsAux;

        }
        #endregion

        #region SectionProductStoreTags

        public List<SectionProductStoreTags> GetSectionProductStoreTags(StoreObject store)
        {
            List<SectionProductStoreTags> productStoreTags = null;
            try
            {
                // Returns null on failure.
                productStoreTags = SectionProductStoreTags.GetSectionProductStoreTags(this, store);
            }
            catch
            {
            }
            return productStoreTags;
        }
        #endregion


        #region SectionProductDailyStock

        public Cart.ValidationResult UpdateProductCartDailyStock()
        {
            try
            {
                var toReturn = Cart.ValidationResult.OK;

                // Checks the current cart against the store's daily stock. No stock data at all
                // removes every line; otherwise lines without stock are removed and lines above
                // stock are reduced.
                var dailyStock = SectionProductOb.GetDailyStock(this, this.CurrentCart.StoreId);

                SectionProductDailyStock storeDailyStock;

                if (dailyStock == null || dailyStock.Count == 0)
                {
                    //realmente nao há stock na loja a Razao social vai mostrar a mensagem
                    foreach (CartItem ci in this.CurrentCart.Lines)
                    {
                        this.CurrentCart.Remove(ci, true, false);
                    }
                    return Cart.ValidationResult.NoStockAvailable;
                }

                var productsToRemove = new List<CartItem>();
                foreach (CartItem ci in this.CurrentCart.Lines)
                {
                    storeDailyStock = dailyStock.Find(x => x.ProductID == ci.ProductId);
                    if (storeDailyStock == null || storeDailyStock.Stock <= 0)
                    {
                        productsToRemove.Add(ci);
                        toReturn = Cart.ValidationResult.QuantityChanged;
                    }
                    else if (ci.Quantity > storeDailyStock.Stock)
                    {
                        ci.Quantity = storeDailyStock.Stock;
                        toReturn = Cart.ValidationResult.QuantityChanged;
                    }
                }

                if (productsToRemove.Count > 0)
                {
                    foreach (CartItem ci in productsToRemove)
                        this.CurrentCart.Remove(ci, true, false);

                }
                // A cart emptied by the removals reports NoStockAvailable, not QuantityChanged.
                if (this.CurrentCart.CountLines == 0)
                    return Cart.ValidationResult.NoStockAvailable;

                return toReturn;
            }
            catch (Exception e)
            {
                // Any failure, including a missing cart, reports NoStockAvailable.
                return Cart.ValidationResult.NoStockAvailable;
            }
        }

        #endregion

        #region SECTION PRODUCT IMAGES
        /// <summary>
        /// Collects product image paths, family images and ingredient image paths from every cached
        /// store. Blank values are dropped and duplicates are kept. A product with null images
        /// throws.
        /// </summary>
        public IEnumerable<string> GetAllImageUrls()
      => _PRODUCTS_.SelectMany(query => query.Value).SelectMany(query => query.images).Select(query => query.ProductImagePath)
          .Concat(_PRODUCT_ALL_FAMILY_.SelectMany(query => query.Value).Select(query => query.productFamily).Select(query => query.Image))
          .Concat(_PRODUCT_INGREDIENT_.SelectMany(query => query.Value).SelectMany(query => (query.Ingredient?.images ?? Enumerable.Empty<SectionProductImage>())).Select(query => query.ProductImagePath))
          .Where(query => !string.IsNullOrWhiteSpace(query));
        #endregion

        public SectionProductObject GetProductWithBarcode(string barcode, long storeID, IEnumerable<SectionProductStoreTags> ProductTags)
        {
            // Same as the overload below, without a delivery type and without the availability
            // filter.
            return this.GetProductWithBarcode(barcode, storeID, ProductTags, null, false);
        }
        /// <summary>
        /// Gets a Section Product object from its barcode. Input paramether productTags is a list of product tags for the currnet store.
        /// </summary>
        /// <param name="barcode"></param>
        /// <param name="storeID"></param>
        /// <param name="ProductTags"></param>
        /// <param name="deliveryType"></param>
        /// <param name="filterAvailable"></param>
        /// <returns></returns>
        public SectionProductObject GetProductWithBarcode(string barcode, long storeID, IEnumerable<SectionProductStoreTags> ProductTags, int? deliveryType = null, bool filterAvailable = false)
        {

            // Works only on products already cached for the store; otherwise the result is null.
            if (_PRODUCTS_?.ContainsKey(storeID) != true) return null;

            var products = _PRODUCTS_[storeID];

            if (products == null || !products.Any())
            {
                return null;
            }

            

            // The same exclusions and Products template filter as the menu apply, so a product
            // hidden from the menu is not found by barcode either.
            products = this.GetFiterExclusionsProducts(storeID, products.ToList(), deliveryType, filterAvailable, (int)ProductTemplateFilter.Products);

            // Both sides are upper-cased for a case-insensitive match. A null barcode throws here.
            barcode = barcode.ToUpperInvariant();

            var data = products.FirstOrDefault(query => query?.product?.BarCode?.ToUpperInvariant() == barcode);

            if (data == null && ProductTags != null && ProductTags.Any())
            {
                // The tag fallback compares tags with the upper-cased barcode, so only tags stored
                // in upper case match.
                var productTag = ProductTags?.FirstOrDefault(query => query.Tag == barcode && query.StoreID == storeID);

                if (productTag != null)
                    data = products.FirstOrDefault(query => query?.product?.ProductID == productTag.ProductID);
            }

            if (data != null)
            {

                var startDate = new DateTime(2000, 1, 1);
                var endDate = new DateTime(2099, 1, 1);
                var curDate = DateTime.Now.Date;


                if (data.product.StartDate != null || data.product.EndDate != null)
                {
                    // The date window is checked again for the product that was found; outside it
                    // the result is null.
                    if (curDate < (data.product.StartDate ?? startDate) || curDate > (data.product.EndDate ?? endDate))
                        return null;
                }

            }

            return data;
        }


        #region new Color

        public void GetStagingConfigNotifications()
        {
            var endPath = "api/query/GetStagingConfigNotification";
            try
            {
                var json = this.http.getRestResponse(endPath);
                this.StagingConfigNotifications = Utils.Deserialize<List<StagingConfigNotification>>(json);

            }
            catch
            {
                // On failure the list is empty, not null, so GetStagingMessage returns null
                // without throwing.
                this.StagingConfigNotifications = new List<StagingConfigNotification>();
            }
        }
        public string GetStagingMessage(Store store, long StagingStatusId)
        {

            try
            {
                if (store == null || StagingConfigNotifications == null || !StagingConfigNotifications.Any())
                    return null;

                foreach (var g in StagingConfigNotifications)
                {
                    // Lookup order: a text for this store and status, then one for the store's
                    // brand and status, then any text for the status. Null when none matches.
                    var b1 = this.StagingConfigNotifications.FirstOrDefault(x => x.StoreID == store.StoreID && x.StagingStatusId == StagingStatusId);

                    if (b1 != null)
                        return b1.Text;

                    b1 = this.StagingConfigNotifications.FirstOrDefault(x => x.BrandID == store.BrandID && x.StagingStatusId == StagingStatusId);

                    if (b1 != null)
                        return b1.Text;

                    b1 = this.StagingConfigNotifications.FirstOrDefault(x => x.StagingStatusId == StagingStatusId);

                    if (b1 != null)
                        return b1.Text;
                }

                return null;

            }
            catch
            {
                return null;
            }
        }
        #endregion new Color

        #region STORE CACHE

        public int GetStoreCacheCount()
        {
            if (this._STORES_ != null)
            {
                // Returns 0 when the cache dictionary is null.
                return this._STORES_.Count;
            }

            return 0;
        }

        public StoreObject GetStoreFromCache(long StoreID)
        {
            if (this.GetStoreCacheCount() == 0)
            {
                return null;
            }

            // Store ID 0 returns the first entry in the dictionary's enumeration order.
            if (StoreID == 0)
            {
                return this._STORES_.First().Value;
            }

            if (this._STORES_.TryGetValue(StoreID, out StoreObject store))
            {
                return store;
            }

            return null;
        }

        #endregion

        #region SectionProductHighlight

        /// <summary>
        /// Call this method to get the sorted highlights products
        /// </summary>
        /// <param name="storeID"></param>
        public List<SectionProductObject> GetStoreHighlightsProducts(long storeID)
        {
            List<SectionProductObject> hlstoreSorted = null;

            // Keeps the highlights that list this store or its brand. The matching products are
            // ordered by the position of their ID in the highlight list, so highlights [7, 3]
            // return product 7 before product 3. The method returns null when there are no
            // highlights or no matches.
            if (this.ProductsHighlights?.Any() == true)
            {
                var store = GetStore(storeID);

                var filterHighlight =
                    this.ProductsHighlights.Where(x =>
                    x.Stores.Any(y => y.StoreID == storeID) ||
                    x.Brands.Any(y => y.BrandID == store.store.BrandID)).ToList();

                var order = filterHighlight.Select(x => x.ProductID).ToList();

                if (filterHighlight?.Any() == true)
                {
                    hlstoreSorted = this.GetProducts(store).Where(x => filterHighlight.Any(y => y.ProductID == x.product.ProductID)).OrderBy(d => order.IndexOf(d.product.ProductID)).ToList();
                }
            }

            return hlstoreSorted;
        }

        public void ResetLoyaltyPrizesSelect()
        {
            // Replaces the selections with an empty map.
            this.LoyaltyPrizesSelect = new Dictionary<long, int>();
        }

        public void AddToLoyaltyPrizesSelect(long codPrize, int Qtd)
        {
            try
            {
                if (this.LoyaltyPrizesSelect == null)
                {
                    this.LoyaltyPrizesSelect = new Dictionary<long, int>();
                }

                // A repeated code overwrites the quantity instead of adding to it. Add(5, 2)
                // followed by Add(5, 3) leaves 3.
                if (this.LoyaltyPrizesSelect.ContainsKey(codPrize))
                {
                    this.LoyaltyPrizesSelect[codPrize] = Qtd;
                }
                else
                {
                    this.LoyaltyPrizesSelect.Add(codPrize, Qtd);
                }
            }
            catch (Exception e)
            {

            }
        }

        public int GetLoyaltyPrizesSelect(long codPrize)
        {
            try
            {
                if (this.LoyaltyPrizesSelect == null)
                {
                    this.LoyaltyPrizesSelect = new Dictionary<long, int>();
                }

                // An unknown code returns 0.
                if (this.LoyaltyPrizesSelect.ContainsKey(codPrize))
                {
                    return this.LoyaltyPrizesSelect[codPrize];
                }

                return 0;
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        #endregion

        #region ENUMS

        /// <summary>
        /// UserLoginSocial sends the numeric value as mode.
        /// </summary>
        public enum LoginMode
        {
            Facebook = 1,
            Google = 2,
            Apple = 3
        }

        /// <summary>
        /// Stored in the keychain as an integer. Android gets a generated UUID in RegisterDevice
        /// when none suitable is stored.
        /// </summary>
        public enum PlatformEnum
        {
            Undefined = 0,
            Android = 1,
            iOS = 2
        }

        /// <summary>
        /// Passed as templateFilterType. 0, which is not a member, means no template filtering.
        /// </summary>
        public enum ProductTemplateFilter
        {
            Products = 1,
            ProductsMenu = 2,
            Suggestion = 3
        }

        #endregion
    }
}
