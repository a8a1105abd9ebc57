/*
 * Holds a flat product row as returned by the query API, and turns such rows into
 * SectionProductObject instances that split the fields into a product part, a store-specific part
 * and a translation part. The search and suggestion methods build a query string, call
 * manager.http and convert a ProductsResult, matching each row to its store and images by ID.
 * GetProductsAsync loads a store's whole catalogue and stores it in the manager's per-store
 * dictionaries keyed by StoreID. Those dictionaries also receive the store's menus, suggestions,
 * ingredients, exclusions, families, templates and groups. When the store has DailyStock true,
 * stock is refreshed through UpdateProductDailyStock. UpdateProducts patches one product inside
 * that cache, so it only has an effect once the store's entry exists.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace RestaurantApp.Model
{
    public class SectionProductOb
    {

        /// <summary>
        /// ProductID through SuggestionMode (except CultureInfo) are copied into the SectionProduct
        /// part by both Convert overloads.
        /// </summary>
        public long ProductID { get; set; }
        public long? ProductFamilyID { get; set; }
        public long CompanyID { get; set; }
        public int? ProductTypeID { get; set; }
        public string ProductExternalName { get; set; }
        public int Position { get; set; }
        public decimal? Price { get; set; }
        public decimal? AverageRating { get; set; }
        public int TotalVotes { get; set; }
        public bool IsDailyProduct { get; set; }
        public string DailyStartTime { get; set; }
        public string DailyEndTime { get; set; }
        public long? ProductExternalID { get; set; }
        /// <summary>
        /// Goes to productStore.CultureInfo, not to the product part.
        /// </summary>
        public string CultureInfo { get; set; }
        /// <summary>
        /// ProductionTime and ProductionTimeType are copied only by the list overload of Convert;
        /// the ProductsResult overload leaves them unset.
        /// </summary>
        public int? ProductionTime { get; set; }
        public int? ProductionTimeType { get; set; }
        public long? ProductBase { get; set; }
        public decimal? MaxQuantityPerRequest { get; set; }
        public string NutritionalLink { get; set; }
        public decimal? Stock { get; set; }
        public long? ProductParentId { get; set; }
        public string SKU { get; set; }
        public string BarCode { get; set; }
        public string ProductType { get; set; }
        public bool? Available { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public short? SuggestionMode { get; set; }
       

        /// <summary>
        /// StoreID through DiscountStore form the SectionProductStore part; StoreID is also the key
        /// used to find the matching store in the ProductsResult overload.
        /// </summary>
        public long StoreID { get; set; }
        
        /// <summary>
        /// Becomes productStore.Price, kept separate from Price, which goes to product.Price;
        /// likewise DiscountStore becomes productStore.Discount.
        /// </summary>
        public decimal? PriceStore { get; set; }
        public decimal? PriceHappyHour { get; set; }
        public bool Highlighted { get; set; }
        public bool HighlightOrder { get; set; }
        public decimal? DiscountStore { get; set; }
      
        /// <summary>
        /// Translation fields: a null LanguageID becomes 1, and an empty or null Name falls back to
        /// ProductExternalName.
        /// </summary>
        public int? LanguageID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string SuggestionText { get; set; }
        public string ExtraDescription { get; set; }

        // a mais
        public DateTime? ProductionNextTime { get; set; }

        /// <summary>
        /// Builds one SectionProductObject per row in prods.Products. Each object gets the first
        /// converted store whose StoreID matches the row and all images with the same ProductID. If
        /// no store matches, Store is null. Images is read without a null check, so a null
        /// prods.Images makes Where throw ArgumentNullException. ProductionNextTime is not copied
        /// in this overload.
        /// </summary>
        internal static List<SectionProductObject> Convert(Manager manager, ProductsResult prods)
        {
            // Stores are converted once, before the projection, so every row searches the same
            // ready list instead of converting the stores again.
            var soresConverted = StoreOB.Convert(manager, prods.Stores);
            return prods.Products.Select(x=>
                new SectionProductObject
                {
                    _manager = manager,
                    product = new SectionProduct
                    {
                        AverageRating = x.AverageRating,
                        CompanyID = x.CompanyID,
                        Position = x.Position,
                        Price = x.Price,
                        ProductExternalName = x.ProductExternalName,
                        ProductFamilyID = x.ProductFamilyID,
                        ProductTypeID = x.ProductTypeID,
                        TotalVotes = x.TotalVotes,
                        ProductID = x.ProductID,
                        IsDailyProduct = x.IsDailyProduct,
                        DailyStartTime = x.DailyStartTime,
                        DailyEndTime = x.DailyEndTime,
                        ProductExternalID = x.ProductExternalID,
                        ProductBase = x.ProductBase,
                        MaxQuantityPerRequest = x.MaxQuantityPerRequest,
                        NutritionalLink = x.NutritionalLink,
                        ProductParentId = x.ProductParentId,
                        Stock = x.Stock,
                        SKU = x.SKU,
                        BarCode = x.BarCode,
                        ProductType = x.ProductType,
                        Available = x.Available,
                        StartDate = x.StartDate,
                        EndDate = x.EndDate,
                        SuggestionMode = x.SuggestionMode
                    },
                    productStore = new SectionProductStore
                    {
                        Highlighted = x.Highlighted,
                        HighlightOrder = x.HighlightOrder,
                        Price = x.PriceStore,
                        PriceHappyHour = x.PriceHappyHour,
                        ProductID = x.ProductID,
                        StoreID = x.StoreID,
                        CultureInfo=x.CultureInfo,
                        Discount=x.DiscountStore

                    },
                    productTranslation = new SectionProductTranslation
                    {
                        Description = x.Description,
                        LanguageID = x.LanguageID.HasValue ? x.LanguageID.Value:1,
                        ProductID = x.ProductID,
                        Name = (!string.IsNullOrEmpty(x.Name)) ? x.Name : x.ProductExternalName,
                        SuggestionText = x.SuggestionText,
                        ExtraDescription = x.ExtraDescription
                    },
                    Store= soresConverted.FirstOrDefault(s => s.store.StoreID == x.StoreID),
                    images = prods.Images.Where(i=>i.ProductID== x.ProductID).ToList()
                } 
            ).ToList();
        }

		/// <summary>
		/// Every row is given the same store. Each optional related list is filtered down to the
		/// rows with the product's ProductID. A list passed as null stays null on the result
		/// because of ?., while an empty list gives an empty list. Example: nutritionalValues
		/// holding rows for products 7 and 9 leaves product 7 with only its own rows.
		/// </summary>
		private static List<SectionProductObject> Convert(Manager manager, List<SectionProductOb> list, StoreObject store, List<SectionProductImage> imagesList,

            List<SectionProductNutritionalValue> nutritionalValues = null,
            List<SectionProductAllergenProduct> productsAllergen = null,
            List<SectionProductDailyForNextDays> productDailyForNextDays = null ,
            List<SectionProductSupplier> productSuppliers = null ,
            List<SectionProductDailyTypeProducts> productDailyTypeProducts = null ,
            List<SectionProductPackaging> productPackagings = null  ,
            IEnumerable<SectionProductProductFamily> productFamilies= null ,
            List<SectionProductDailyForNextDays> productDailyStore = null ) {
            return list.Select(x =>
				new SectionProductObject {
					_manager = manager,
					product = new SectionProduct {
						AverageRating = x.AverageRating,
						CompanyID = x.CompanyID,
						Position = x.Position,
						Price = x.Price,
						ProductExternalName = x.ProductExternalName,
						ProductFamilyID = x.ProductFamilyID,
						ProductTypeID = x.ProductTypeID,
						TotalVotes = x.TotalVotes,
						ProductID = x.ProductID,
                        IsDailyProduct = x.IsDailyProduct,
                        DailyStartTime = x.DailyStartTime,
                        DailyEndTime = x.DailyEndTime,
                        ProductExternalID = x.ProductExternalID,
                        ProductionTime = x.ProductionTime ,
                        ProductionTimeType = x.ProductionTimeType ,
                        ProductBase=x.ProductBase,
                        MaxQuantityPerRequest= x.MaxQuantityPerRequest,
                        NutritionalLink=x.NutritionalLink,
                        ProductParentId=x.ProductParentId,
                        Stock=x.Stock,
                        SKU=x.SKU,
                        BarCode=x.BarCode,
                        ProductType=x.ProductType,
                        Available=x.Available,
                        StartDate=x.StartDate,
                        EndDate=x.EndDate,
                        SuggestionMode=x.SuggestionMode
                    },
					productStore = new SectionProductStore {
						Highlighted = x.Highlighted,
						HighlightOrder = x.HighlightOrder,
						Price = x.PriceStore,
						PriceHappyHour = x.PriceHappyHour,
						ProductID = x.ProductID,
						StoreID = x.StoreID,
                        CultureInfo=x.CultureInfo,
                        ProductionNextTime = x.ProductionNextTime,
                        Discount=x.DiscountStore
                    },
                    productTranslation = new SectionProductTranslation
                    {
                        Description = x.Description,
                        LanguageID = x.LanguageID.HasValue ? x.LanguageID.Value : 1,
                        ProductID = x.ProductID,
                        Name = (!string.IsNullOrEmpty(x.Name)) ? x.Name : x.ProductExternalName,
                        SuggestionText = x.SuggestionText,
                        ExtraDescription = x.ExtraDescription
                    },
                    Store = store,
                    images = imagesList?.Where(i => i.ProductID == x.ProductID).ToList(),
                    NutritionalValues= nutritionalValues?.Where(query => query.ProductID == x.ProductID).ToList(),
                    ProductAllergen = productsAllergen?.Where(query => query.ProductID == x.ProductID).ToList(),
                    ProductDailyForNextDays = productDailyForNextDays?.Where(query => query.ProductID == x.ProductID).ToList(),
                    ProductSuppliers= productSuppliers?.Where(query => query.ProductID == x.ProductID).ToList(),
                    ProductDailyTypeProducts = productDailyTypeProducts?.Where(query => query.ProductID == x.ProductID).ToList(),
                    ProductPackagings = productPackagings?.Where(query => query.ProductID == x.ProductID).ToList(),
                    ProductFamilies = productFamilies?.Where(query => query.ProductID == x.ProductID).ToList(),
                    ProductDailyStore = productDailyStore?.Where(query => query.ProductID == x.ProductID).ToList(),
                }
			).ToList();
		}

        /// <summary>
        /// Picks one of two URL shapes depending on whether a location is given, then converts the
        /// ProductsResult. Any exception returns an empty list, so callers cannot tell a failed
        /// request from a search with no matches.
        /// </summary>
        public static async Task<List<SectionProductObject>> SearchProducts(Manager manager, String content, GoogleMapPlaceAPI.Location currentLocation, string filterLocation, int radius =50, int top=200)
        {
            string parameters = "";
            if (currentLocation != null)
            {
                parameters = @"api/query/SearchProducts?curretnLat={0}&curretnLon={1}&filterName={2}&filterLocation={3}&radius={4}&top={5}&languageID={6}";
                // ToString uses the current culture, so a culture with a comma decimal separator
                // would give "-9,14"; the Replace turns it into "-9.14". The latitude and
                // longitude are the first two query values.
                parameters = string.Format(parameters, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), content, filterLocation,radius,top
                    ,manager.CurrentLanguage.LanguageID);
            }
            else
            {
                parameters = @"api/query/SearchProducts?filterName={0}&filterLocation={1}&radius={2}&top={3}&languageID={4}";
                parameters = string.Format(parameters, content, filterLocation, radius, top
                    ,manager.CurrentLanguage.LanguageID);
            }

            try
            {

                var response = await manager.http.GetRestResponseAsync<ProductsResult>(parameters);
                return Convert(manager, response);
            }
            catch (Exception)
            {
                // Swallows HTTP, deserialisation and conversion failures alike.
                return new List<SectionProductObject>();
            }
         
        }
		/// <summary>
		/// Builds the same URLs as SearchProducts against the SearchProductDaily endpoint, but
		/// without a try/catch, so exceptions reach the caller.
		/// </summary>
		public static async Task<List<SectionProductObject>> SearchProductDaily(Manager manager, String content, GoogleMapPlaceAPI.Location currentLocation, string filterLocation, int radius = 50, int top = 200)
		{
			string parameters = "";
			if (currentLocation != null)
			{
				parameters = @"api/query/SearchProductDaily?curretnLat={0}&curretnLon={1}&filterName={2}&filterLocation={3}&radius={4}&top={5}&languageID={6}";
				parameters = string.Format(parameters, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.'), content, filterLocation, radius, top
					, manager.CurrentLanguage.LanguageID);
			}
			else
			{
				parameters = @"api/query/SearchProductDaily?filterName={0}&filterLocation={1}&radius={2}&top={3}&languageID={4}";
				parameters = string.Format(parameters, content, filterLocation, radius, top
					, manager.CurrentLanguage.LanguageID);
			}

			var response = await manager.http.GetRestResponseAsync<ProductsResult>(parameters);
			return Convert(manager, response);

		}
		/// <summary>
		/// Without a location, only the language is sent.
		/// </summary>
		public static async Task<List<SectionProductObject>> GetSuggestedProducts(Manager manager, GoogleMapPlaceAPI.Location currentLocation)
        {
			string parameters = "";
			if (currentLocation != null)
			{
				parameters = @"api/query/GetSuggestedProducts?curretnLat={0}&curretnLon={1}&languageID={2}";
				parameters = string.Format(parameters, currentLocation.lat.ToString().Replace(',', '.'), currentLocation.lng.ToString().Replace(',', '.')
					, manager.CurrentLanguage.LanguageID);
			}
			else
			{
				parameters = @"api/query/GetSuggestedProducts?languageID={0}";
				parameters = string.Format(parameters, manager.CurrentLanguage.LanguageID);
			}

			var response = await manager.http.GetRestResponseAsync<ProductsResult>(parameters);
			return Convert(manager, response);
		}

		/// <summary>
		/// Runs synchronously. It asks the server for a single product and then updates the store's
		/// cached list. The first cached entry with that ProductID is replaced with the new value,
		/// or removed if the server returned nothing. If no cached entry matches, the new value is
		/// appended. Every exception is swallowed, including a store that has no cache entry, so
		/// the cache is then left untouched.
		/// </summary>
		public static void UpdateProducts(Manager manager,StoreObject store, long productID)
		{
			var found = false;
			try {
				var parameters = string.Format(@"api/query/GetProducts?storeID={0}&languageid={1}&productID={2}", store.store.StoreID, manager.CurrentLanguage.LanguageID,productID);

				// .Result blocks the calling thread until the request completes. A failure
				// surfaces as an AggregateException, which the catch below absorbs.
				var response =  manager.http.GetRestResponseAsync<ProductResult>(parameters).Result;
				var newValues = Convert(manager,response.Products, store, response.Images, response.ProductNutritionalValues, response.ProductAllergen,
                    response.ProductDailyForNextDays, response.ProductSupplier, response.ProductDailyTypeProducts, response.SectionProductPackagings,
                    response.SectionProductProductFamily, response.ProductDailyStoreAll);
				// This is the cached list itself, so the edits below change the cache directly.
				var lista = manager._PRODUCTS_[store.store.StoreID];
				for (int i = 0; i < lista.Count; i++) {
					if (lista[i].product.ProductID == productID) {
						found = true;
						if (newValues.Any()) {
							lista[i] = newValues.First();
						} else {
							lista.RemoveAt(i);
						}
						// Stops after the first match, so RemoveAt never shifts an entry under a
						// loop index that is still running.
						break;
					}
				}
				// If the product is neither cached nor returned, First throws
				// InvalidOperationException. The catch absorbs it and the list stays as it was.
				if (!found) {
					lista.Add(newValues.First());
				}
				manager._PRODUCTS_[store.store.StoreID] = lista;
			} catch (Exception) {
			}
		}
	
		/// <summary>
		/// Returns the cached list unless it is missing or forceUpdate is true. A cache hit still
		/// refreshes daily stock in place but leaves every other per-store dictionary untouched.
		/// apiVersion turns ApiVersion 2 into "GetProductsV2"; a value of 1 or below keeps
		/// "GetProducts". The {3} placeholder puts that suffix right after the path.
		/// </summary>
		public static async Task<List<SectionProductObject>> GetProductsAsync(Manager manager, StoreObject store, bool forceUpdate,bool publishedFamiliesOnly = true) {

            var apiVersion = (manager.ApiVersion>1) ? string.Format("V{0}",manager.ApiVersion) : "";
			var parameters = string.Format(@"api/query/GetProducts{3}?storeID={0}&languageid={1}&publishedFamiliesOnly={2}", store.store.StoreID, manager.CurrentLanguage.LanguageID,publishedFamiliesOnly,apiVersion);
			if (manager._PRODUCTS_.TryGetValue(store.store.StoreID, out List<SectionProductObject> value) && !forceUpdate) {

				//se é uma daily loja, vamos ver se há alterações
				if (store.store.DailyStock.HasValue) {
					if (store.store.DailyStock.Value) {
						// Makes a synchronous HTTP call and edits the cached objects in place.
						UpdateProductDailyStock(manager, store, value);
					}
				}
				return value;
			};

			var response = await manager.http.GetRestResponseAsync<ProductResult>(parameters);
			var myData = Convert(manager, response.Products, store, response.Images, response.ProductNutritionalValues, response.ProductAllergen,
                response.ProductDailyForNextDays, response.ProductSupplier, response.ProductDailyTypeProducts, response.SectionProductPackagings,
                response.SectionProductProductFamily, response.ProductDailyStoreAll);
			// Add-or-replace on StoreID; the same pattern is repeated for each per-store
			// dictionary below.
			if (manager._PRODUCTS_.ContainsKey(store.store.StoreID)) { 
				manager._PRODUCTS_[store.store.StoreID] = myData;
			} else {
				manager._PRODUCTS_.Add(store.store.StoreID, myData);
			}

			//se é uma daily loja, vamos ver se há alterações
			if (store.store.DailyStock.HasValue) {
				if (store.store.DailyStock.Value) {
					UpdateProductDailyStock(manager, store, myData);
				}
			}
			// Groups the three menu tables from the response into one Menus entry per store.
			var MENUS = new Menus() { SectionProductMenu = response.ProductMenu, SectionProductMenuLevel = response.ProductMenuLevel, SectionProductMenuProduct = response.ProductMenuProduct };

			if (manager._MENUS_.ContainsKey(store.store.StoreID)) {
				manager._MENUS_[store.store.StoreID] = MENUS;
			} else {
				manager._MENUS_.Add(store.store.StoreID, MENUS);
			}

			if (manager._PRODUCT_SUGGESTION_.ContainsKey(store.store.StoreID)) {
				manager._PRODUCT_SUGGESTION_[store.store.StoreID] = response.ProductSuggestion;
			} else {
				manager._PRODUCT_SUGGESTION_.Add(store.store.StoreID, response.ProductSuggestion);
			}

			if (manager._PRODUCT_INGREDIENT_.ContainsKey(store.store.StoreID)) {
				manager._PRODUCT_INGREDIENT_[store.store.StoreID] = response.ProductIngredient;
			} else {
				manager._PRODUCT_INGREDIENT_.Add(store.store.StoreID, response.ProductIngredient);
			}

			if (manager._PRODUCT_EXCLUSION_DELIVERY_.ContainsKey(store.store.StoreID)) {
				manager._PRODUCT_EXCLUSION_DELIVERY_[store.store.StoreID] = response.ProductDeliveryExclusion;
			} else {
				manager._PRODUCT_EXCLUSION_DELIVERY_.Add(store.store.StoreID, response.ProductDeliveryExclusion);
			}
			if (manager._PRODUCT_EXCLUSION_DAY_.ContainsKey(store.store.StoreID)) {

				manager._PRODUCT_EXCLUSION_DAY_[store.store.StoreID] = response.ProductDayExclusion;
			} else {

				manager._PRODUCT_EXCLUSION_DAY_.Add(store.store.StoreID, response.ProductDayExclusion);
			}
			if (manager._PRODUCT_CHARATERISTIC.ContainsKey(store.store.StoreID)) {

				manager._PRODUCT_CHARATERISTIC[store.store.StoreID] = response.ProductCharacteristic;
			} else {

				manager._PRODUCT_CHARATERISTIC.Add(store.store.StoreID, response.ProductCharacteristic);
			}
			if (manager._PRODUCT_UPGRADE.ContainsKey(store.store.StoreID)) {

				manager._PRODUCT_UPGRADE[store.store.StoreID] = response.ProductUpgrade;
			} else {

				manager._PRODUCT_UPGRADE.Add(store.store.StoreID, response.ProductUpgrade);
			}
			// Family conversion sits in its own try, so a failure keeps the old entry (or none)
			// and does not abort the rest. Templates and groups are handled the same way. Failures
			// in the dictionary updates above are not caught here and propagate.
			try {
				var lista = SectionProductFamilyOb.Convert(manager, response.ProductALLFamily);
				if (manager._PRODUCT_ALL_FAMILY_.ContainsKey(store.store.StoreID)) {

					manager._PRODUCT_ALL_FAMILY_[store.store.StoreID] = lista;
				} else {

					manager._PRODUCT_ALL_FAMILY_.Add(store.store.StoreID, lista);
				}
			} catch (Exception) {

			}
			try {
				var lista = new ProductsTemplate() {
					sectionProductsTemplates = response.SectionProductsTemplates,
					sectionProductsTemplateProducts = response.SectionProductsTemplateProducts,
					sectionProductsTemplateProductExclusions = response.SectionProductsTemplateProductExclusions
				};
				if (manager._PRODUCT_TEMPLATES.ContainsKey(store.store.StoreID)) {

					manager._PRODUCT_TEMPLATES[store.store.StoreID] = lista;
				} else {

					manager._PRODUCT_TEMPLATES.Add(store.store.StoreID, lista);
				}
			} catch (Exception) {

			}
			try {
				var lista = new ProductGroup {
					sectionProductGroups = response.SectionProductGroups,
					sectionProductGroupProducts = response.SectionProductGroupProducts
				};
				if (manager._PRODUCT_GROUPS.ContainsKey(store.store.StoreID)) {

					manager._PRODUCT_GROUPS[store.store.StoreID] = lista;
				} else {

					manager._PRODUCT_GROUPS.Add(store.store.StoreID, lista);
				}
			} catch (Exception) {

			}
			// Returns the cached entry, which is the same list as myData.
			return manager._PRODUCTS_[store.store.StoreID];
			
		}

		/// <summary>
		/// Fetches the store's daily stock through the synchronous getRestResponse and deserialises
		/// it. Any exception returns null.
		/// </summary>
		public static List<SectionProductDailyStock> GetDailyStock(Manager manager,long storeId)
		{
			try {
				var parameters = "";
				parameters = @"api/query/GetProductsDailyStock?storeID={0}";
				parameters = string.Format(parameters, storeId);

				return Utils.Deserialize<List<SectionProductDailyStock>>(manager.http.getRestResponse(parameters));
			}catch {
				return null;
			}
		}

		/// <summary>
		/// Copies daily stock onto matching products. A match also sets StockID to the ProductID,
		/// and stock of zero or less moves Position to 9999. Products with any supplier rows get
		/// Stock 9999 whether or not they matched. Example: product 5 with daily stock 0 and one
		/// supplier ends with Position 9999 and Stock 9999.
		/// </summary>
		public static void UpdateProductDailyStock(Manager manager, StoreObject store, List<SectionProductObject> products) {
			var noProductZeroedStock = 9999;
			try {
                var daily = GetDailyStock(manager,store.store.StoreID);
				// A null result (failed request) and an empty list both return here, so no product
				// changes, supplier products included.
				if (daily == null || daily.Count == 0) return;
				foreach (var x in products) {
					var match = daily.Find(qnt => qnt.ProductID == x.product.ProductID);
					if (match != null) {
						x.productStore.Stock = match.Stock;
						x.productStore.StockID = x.product.ProductID;

						// Stock 0 or -2 moves the product to Position 9999; stock 3 keeps its
						// existing position.
						if (match.Stock <= 0) {
							x.product.Position = noProductZeroedStock;
						}
					}
					// se o produto é um menu 
					if (x.ProductSuppliers != null && x.ProductSuppliers.Count() > 0) {
						// Runs after the daily match, so it overrides any stock copied above.
						x.productStore.Stock = noProductZeroedStock;
					}

				}
		    } catch {

			}
		}
    }
}
