/*
 * Wraps one product of one store and exposes its price, stock, daily-menu window, menu levels,
 * ingredients, upgrades, suggestions and ratings. Most members read the per-store caches held on
 * the assigned Manager (products, ingredients, product families, templates), keyed by store ID, or
 * hand the work to helper classes such as Rating, SectionProductMenu and SectionProductSuggestion.
 * The static fetch members load or refresh those caches. SetAvailable changes a cached item and
 * raises its ProductChanged event. The template classes pick templates whose kiosk and date range
 * match and attach their included and excluded product rows.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Holds the product row, its store-specific row and its translation, plus the related lists,
    /// together with the Manager whose caches most members read, so _manager must be set before
    /// those members are used.
    /// </summary>
    public class SectionProductObject
    {
        #region Events
        /// <summary>
        /// Raised through OnStockChanged with a null sender, so handlers get only the
        /// StockChangedArgs.
        /// </summary>
        public event EventHandler<StockChangedArgs> StockChanged;
        public event EventHandler ProductChanged;
        #endregion

        #region Const
        /// <summary>
        /// Cache filled on the first call to GetRatingsOverall and returned unchanged on later
        /// calls.
        /// </summary>
        internal RatingOverall ratingOverall;
        #endregion

        #region Properties
        public SectionProduct product { get; set; }
        public Model.StoreObject Store { get; set; }
        public SectionProductStore productStore { get; set; }
        public SectionProductTranslation productTranslation { get; set; }
        /// <summary>
        /// Finds this product's family in the store's family cache and returns that family's image
        /// transform.
        /// </summary>
        public string ImageTransform
        {
            get
            {
                try
                {
                    // A missing store key or a family with no match makes this throw, and the
                    // catch turns that into null.
                    return _manager._PRODUCT_ALL_FAMILY_[this.Store.store.StoreID].FirstOrDefault(x => x.productFamily.ProductFamilyID == product.ProductFamilyID).productFamily.ImageTransform;
                }
                catch (Exception ex)
                {
                    return null;
                }
            }
        }
        public List<SectionProductImage> images { get; set; }
        public List<SectionProductNutritionalValue> NutritionalValues { get; set; }
        public List<SectionProductAllergenProduct> ProductAllergen { get; set; }
        public List<SectionProductDailyForNextDays> ProductDailyForNextDays { get; set; }
        public List<SectionProductSupplier> ProductSuppliers { get; set; }
        public List<SectionProductDailyTypeProducts> ProductDailyTypeProducts { get; set; }
        public List<SectionProductPackaging> ProductPackagings { get; set; }
        public List<SectionProductProductFamily> ProductFamilies { get; set; }
        public List<SectionProductDailyForNextDays> ProductDailyStore { get; set; }
        public string productStoreName => this.Store?.entity.Name;
        #endregion

        #region Buisness Properties
        internal decimal? MenuCost { get; set; }
        /// <summary>
        /// Precedence is a set MenuCost, then the happy-hour price, then a store price that is
        /// neither null nor zero, then the base product price. For example, with no MenuCost, no
        /// happy hour and a store Price of 0, the product's own Price is returned.
        /// </summary>
        public decimal? Price
        {
            get
            {
                // With no store the price is zero rather than null.
                if (this.Store == null)
                    return 0.0m;

                bool hhActive = false;
                // Happy hour counts only when the store's active list has an entry for this
                // product ID.
                if (this.Store.HappyHoursActive != null)
                    hhActive = this.Store.HappyHoursActive.Any(x => x.ProductID == product.ProductID);

                if (MenuCost != null)
                    return MenuCost;
                else if (hhActive)
                    return productStore.PriceHappyHour;
                else if (productStore.Price != null && productStore.Price != 0.0m)
                    return productStore.Price;
                else
                    return product.Price;
            }
        }
        public string CultureInfo
        {
            get
            {
                return this.productStore.CultureInfo;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies references only for the members listed here, so the copy shares the product,
        /// store and list objects; ProductFamilies, the daily lists, events and the rating cache
        /// are left unset.
        /// </summary>
        public SectionProductObject Clone()
        {
            return new SectionProductObject()
            {
                product = this.product,
                Store = this.Store,
                images = this.images,
                productTranslation = this.productTranslation,
                _manager = this._manager,
                productStore = this.productStore,
                ProductAllergen = this.ProductAllergen,
                NutritionalValues = this.NutritionalValues,
                ProductPackagings = this.ProductPackagings
            };
        }
        public Manager _manager { get; set; }
        /// <summary>
        /// Sends a single star rating with the given text and title through Rating.Rate, tagged
        /// with the constant 2 and this product's ID.
        /// </summary>
        public bool RateProductSimple(int stars, string text, string title)
        {
            return Rating.Rate(_manager, text, 2L, this.product.ProductID, title, stars);
        }
        /// <summary>
        /// Same target as RateProductSimple but passes a list of Rate entries with no star value.
        /// </summary>
        public bool RateProduct(List<Rate> rates, string text, string title = "")
        {
            return Rating.Rate(_manager, rates, text, 2L, this.product.ProductID, title, null);
        }
        public bool UnrateProduct() => Rating.Unrate(this._manager, 2, this.product.ProductID);
        public bool IsBestDish
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// True when a menu record exists for this product in the current store; false without a
        /// product or store.
        /// </summary>
        public bool IsMenu
        {
            get
            {
                if (this.product == null || this.Store == null) return false;

                return SectionProductMenu.get(_manager, this.product.ProductID, this.Store.store.StoreID) != null ? true : false;
            }
        }
        /// <summary>
        /// Returns null when the product has no menu in that store; otherwise lists the menu's
        /// products for the given level, which is passed by reference to the helper.
        /// </summary>
        public List<SectionProductObject> GetProductsMenuLevel(int level, long storeID)
        {
            SectionProductMenu menu = SectionProductMenu.get(_manager, this.product.ProductID, storeID);
            if (menu == null) return null;

            return SectionProductMenu.GetProductsByMenu(_manager, storeID, null, menu.ProductMenuID, ref level, out _, out _, out _);
        }

        public List<MenuLevel> GetMenu(long storeID, bool calculateCombos = false) => SectionProductMenu.GetMenu(_manager, storeID, product.ProductID, calculateCombos);

        /// <summary>
        /// Reports true (invalid) when there is no menu, the menu has no products, or any level in
        /// MenuLevels has no product that the menu lists at that same level. An empty MenuLevels
        /// list gives false once the menu has products.
        /// </summary>
        public bool HaveInvalidProductsInLevel(long storeID, List<MenuLevel> MenuLevels)
        {
            SectionProductMenu menu = SectionProductMenu.get(_manager, this.product.ProductID, storeID);
            if (menu == null) return true;

            List<SectionProductMenuProduct> menuProducts = SectionProductMenuProduct.getByProductMenuID(_manager, menu.ProductMenuID, storeID);
            if (menuProducts == null || menuProducts.Count == 0) return true;

            foreach (MenuLevel lvl in MenuLevels)
            {
                bool valid = lvl.Products.Any(x => menuProducts.Any(q => q.ProductID == x.product.ProductID && q.Level == lvl.Level));
                if (!valid) return true;
            }

            return false;
        }

        /// <summary>
        /// Entries with a DailyDate take over: if any entry has one, only entries dated today
        /// count; otherwise entries are matched on today's weekday number, where Sunday is 0. The
        /// current time must lie strictly between start and end, so with a 12:00 to 15:00 window,
        /// exactly 12:00 gives false.
        /// </summary>
        public bool IsDailyMenu
        {
            get
            {
                if(ProductDailyStore?.Any() == true)
                {
                    if (ProductDailyStore.Any(x => x.DailyDate != null))
                        return ProductDailyStore.Any(x => x.DailyDate == DateTime.Now.Date && DateTime.Now.TimeOfDay > x.TimeDailyStart && DateTime.Now.TimeOfDay < x.TimeDailyEnd);
                    else
                        return ProductDailyStore.Any(x => x.DailyDayOfWeek == (int)DateTime.Now.DayOfWeek && DateTime.Now.TimeOfDay > x.TimeDailyStart && DateTime.Now.TimeOfDay < x.TimeDailyEnd);
                }

                return false;
            }
        }
        /// <summary>
        /// Uses the same selection as IsDailyMenu and returns the start-time text of the first
        /// matching entry, or an empty string when none matches.
        /// </summary>
        public string DailyMenuDailyStartTime
        {
            get
            {
                if (ProductDailyStore?.Any() == true)
                {
                    if (ProductDailyStore.Any(x => x.DailyDate != null))
                        return ProductDailyStore.FirstOrDefault(x => x.DailyDate == DateTime.Now.Date && DateTime.Now.TimeOfDay > x.TimeDailyStart && DateTime.Now.TimeOfDay < x.TimeDailyEnd)?.DailyStartTime ?? "";
                    else
                        return ProductDailyStore.FirstOrDefault(x => x.DailyDayOfWeek == (int)DateTime.Now.DayOfWeek && DateTime.Now.TimeOfDay > x.TimeDailyStart && DateTime.Now.TimeOfDay < x.TimeDailyEnd)?.DailyStartTime ?? "";
                }

                return "";
            }
        }

        /// <summary>
        /// True only for a daily product with an end-time string set, once the current time of day
        /// is past the parsed end time.
        /// </summary>
        public bool DailyMenuEnded
        {
            get
            {
                if (string.IsNullOrEmpty(product.DailyEndTime)) return false;

                if (product.IsDailyProduct)
                    return DateTime.Now.TimeOfDay > product.GetDailyEndTime();

                return false;
            }
        }

        /// <summary>
        /// The first call fetches ratings with the constant 1 and this product's ID; later calls
        /// return the stored result without fetching again.
        /// </summary>
        public RatingOverall GetRatingsOverall()
        {
            if(this.ratingOverall == null)
                this.ratingOverall = Rating.GetRatingsOverall(_manager, 1, product.ProductID);
            return this.ratingOverall;
        }

        /// <summary>
        /// A null Stock means the quantity is not tracked, so the product counts as in stock.
        /// Without a cart, a positive stored value is needed; with a cart, the cart decides, so
        /// items already in the cart can be taken into account.
        /// </summary>
        public bool HasStock
        {
            get
            {
                if (productStore.Stock == null) return true;

                if (_manager.CurrentCart == null)
                    return productStore.Stock != null && productStore.Stock.Value > 0;

                return _manager.CurrentCart.HasStock(this);
            }
        }

        /// <summary>
        /// Unlike HasStock, an untracked (null) stock gives 0 here.
        /// </summary>
        public decimal StockQuantity
        {
            get
            {
                if (productStore.Stock == null) return 0;

                if (_manager.CurrentCart == null)
                    return productStore.Stock.Value;

                return _manager.CurrentCart.StockQuantity(this);
            }
        }

        public int SuggestionOfferQuantity { get; set; }
        #endregion

        #region Fetch

        /// <summary>
        /// Blocks on the asynchronous loader's Result, so the calling thread waits until the
        /// products are loaded.
        /// </summary>
        public static List<SectionProductObject> GetProducts(Manager manager, Model.StoreObject store, bool forceUpdate = false, bool publishedFamiliesOnly = true)
        {
            return SectionProductOb.GetProductsAsync(manager, store, forceUpdate, publishedFamiliesOnly).Result;
        }

        public static void UpdateProduct(Manager manager, Model.StoreObject store, long productID)
        {
            SectionProductOb.UpdateProducts(manager: manager, store: store, productID: productID);
        }
        #endregion

        #region Change Listeners

        /// <summary>
        /// Raises StockChanged only when a handler is attached.
        /// </summary>
        internal void OnStockChanged(StockChangedArgs eventArgs)
        {
            if (StockChanged != null)
                StockChanged(null, eventArgs);
        }

        #endregion

        #region Methods (EstimatedTime, Suggestions)

        /// <summary>
        /// Re-reads this product from the store's product cache by ID. ProductionTimeType 1 returns
        /// the fixed ProductionTime. Otherwise the result is the minutes left until the store's
        /// next production time, for example 85 when that time is 1 hour 25 minutes away, or null
        /// once it has passed.
        /// </summary>
        public int? GetTimeToReady()
        {
            SectionProductObject prod = _manager._PRODUCTS_[this.productStore.StoreID].Where(x => x.product.ProductID == this.product.ProductID).FirstOrDefault();

            // Either production field missing means no estimate can be given.
            if (prod.product.ProductionTimeType == null || prod.product.ProductionTime == null) return null;

            if (prod.product.ProductionTimeType == 1) return prod.product.ProductionTime.Value;

            if (prod.productStore.ProductionNextTime > DateTime.Now)
                return prod.productStore.ProductionNextTime.Value.Subtract(DateTime.Now).Hours * 60 + prod.productStore.ProductionNextTime.Value.Subtract(DateTime.Now).Minutes;
            else
                return null;
        }
        /// <summary>
        /// Any exception, such as a missing Store, gives an empty list rather than null.
        /// </summary>
        public List<SectionProductObject> Suggestions { get {

                try
                {
                    return SectionProductSuggestion.Get(_manager, this.product.ProductID, this.Store.store.StoreID, false);
                }catch(Exception ex)
                {
                    return new List<SectionProductObject>();
                }
            }
        }
        /// <summary>
        /// Only a product without a parent can be a model; it is one when at least one product in
        /// the store cache names it as parent.
        /// </summary>
        public bool IsModel()
        {
            if (this.product.ProductParentId != null) return false;

            var childs = _manager._PRODUCTS_[this.productStore.StoreID].Where(x => x.product.ProductParentId == this.product.ProductID);
            return childs != null && childs.Count() > 0;
        }
        public List<SectionProductObject> GetModelChilds()
        {
            return _manager._PRODUCTS_[this.productStore.StoreID].Where(x => x.product.ProductParentId == this.product.ProductID).ToList();
        }
        public List<SectionProductCharacteristic> GetCharacteristics()
        {
            return _manager.GetCharacteristics(this).ToList();
        }
        public List<SectionProductUpgrade> GetProductUpgradeList()
        {
            return _manager.GetProductUpgradeList(this).ToList();
        }
        public long? GetProductUpgrade()
        {
            return _manager.GetProductUpgrade(this);
        }
        public SectionProductUpgrade GetProductUpgradeObject()
        {
            return GetProductUpgradeList().FirstOrDefault();
        }

        /// <summary>
        /// Returns null when there is no upgrade or the upgrade product is not cached, 0 when the
        /// upgrade is this product, and otherwise the price gap clamped at zero. For example, an
        /// upgrade at 7.50 over a price of 6.00 gives 1.50, and a cheaper upgrade gives 0.
        /// </summary>
        public decimal? GetProductUpgradeValueDiference()
        {
            // -1 marks the absence of an upgrade ID so that one comparison can handle it.
            long productUpgradeId = GetProductUpgrade() ?? -1;

            if (productUpgradeId == -1)
                return null;

            if (productUpgradeId == product.ProductID)
                return new decimal();

            SectionProductObject productUpgrade = _manager._PRODUCTS_[productStore.StoreID].Where(x => x.product.ProductID == productUpgradeId)?.FirstOrDefault();
            if (productUpgrade == null) return null;

            decimal diference = (productUpgrade.Price ?? 0) - (Price ?? 0);
            return diference > 0 ? diference : 0;
        }
        /// <summary>
        /// Negative discounts are reported as 0, as is a missing store or store row.
        /// </summary>
        public decimal? DiscountValue
        {
            get
            {
                if (Store == null || productStore == null) return 0;
                if (productStore.Discount < 0) return 0;

                return productStore.Discount;
            }
        }
        /// <summary>
        /// Adds the discount back onto the current price, for example Price 8 and Discount 2 give
        /// 10. A null or zero price gives 0 rather than the discount alone.
        /// </summary>
        public decimal? PriceBeforeDiscount { get
            {
                decimal? prodPrice = Price;
                if (prodPrice == null || prodPrice == 0) return 0;

                decimal? discountValue = DiscountValue;
                return prodPrice + (discountValue ?? 0);
            } }
        /// <summary>
        /// Unlike the Suggestions property, a missing product or store or any exception gives null
        /// rather than an empty list.
        /// </summary>
        public IEnumerable<SectionProductObject> GetSuggestions(bool filterAvailable = false, bool excludedFreeQuantity = false)
        {
            try
            {
                if (this.product == null || this.Store == null) return null;

                return SectionProductSuggestion.Get(_manager, this.product.ProductID, this.Store.store.StoreID, filterAvailable, excludedFreeQuantity);
            }
            catch (Exception ex)
            {

            }

            return null;
        }
        #endregion

        #region Methods (Ingredient/ExludedIngredient)
        /// <summary>
        /// Tells whether the product has ingredient links in this store, ignoring the ingredient
        /// types listed in excludedTypeIngredients. The answer is false when the store has no
        /// ingredient cache, when any template in use disallows modifiers, or when an exception
        /// occurs.
        /// </summary>
        public bool HasIngredients(List<long> excludedTypeIngredients = null)
        {
            try
            {
                if (this.Store == null) return false;

                List<SectionProductIngredient> ingredients;
                if (!_manager._PRODUCT_INGREDIENT_.TryGetValue(this.Store.store.StoreID, out ingredients))
                    return false;

                // Check if table is restricted
                if (_manager?.UsedProductTemplates?.Any(x => x.AllowModifiers == false) == true)
                    return false;


                // Get all storeProductsIngredient mapped to current product
                var productIngredients = ingredients.Where(query => query.ProductID == product.ProductID);

                // If any type exluded
                if (excludedTypeIngredients != null && productIngredients != null)
                {
                    // Exclusion compares the listed IDs with the integer value of each link's
                    // IngredientType.
                    productIngredients = productIngredients.Where(x => !excludedTypeIngredients.Any(y => y == ((int)x.IngredientType)));
                }

                return productIngredients != null && productIngredients.Any();
            }
            catch (Exception ex)
            {
                
            }
            return false;
        }
        /// <summary>
        /// Builds fresh ingredient objects for this product by joining each link to the store's
        /// product cache. Links whose ingredient product is not cached are skipped.
        /// </summary>
        public IEnumerable<SectionProductIngredient> GetIngredients()
        {
            try
            {
                if (this.Store == null) return null;

                List<SectionProductIngredient> ingredients;
                if (!_manager._PRODUCT_INGREDIENT_.TryGetValue(this.Store.store.StoreID, out ingredients))
                    return null;

                List<SectionProductObject> AllProducts;
                if (!_manager._PRODUCTS_.TryGetValue(this.Store.store.StoreID, out AllProducts))
                    return null;

                // Get all storeProductsIngredient mapped to current product
                var productIngredients = ingredients.Where(query => query.ProductID == product.ProductID);
                // An empty link set is returned before the template check, so it never turns into
                // the restricted empty list below.
                if (!productIngredients.Any()) return productIngredients;

                // Check if table is restricted
                if (_manager?.UsedProductTemplates?.Any(x => x.AllowModifiers == false) == true)
                    return new List<SectionProductIngredient>();

                List<SectionProductIngredient> _tmp_ = new List<SectionProductIngredient>();

                // For each maped storeProductIngredient
                foreach (SectionProductIngredient productIngredient in productIngredients)
                {
                    var prod = AllProducts.FirstOrDefault(query => query.product.ProductID == productIngredient.ProductIngredientID);
                    if (prod != null)
                    {
                        // Each copy starts at quantity 0. A Without-type link is limited to a
                        // maximum of 1, and other types keep the link's own MaxQuantity.
                        SectionProductIngredient spi = new SectionProductIngredient
                        {
                            ProductID = productIngredient.ProductID,
                            ProductIngredientID = productIngredient.ProductIngredientID,
                            Ingredient = prod,
                            MaxQuantity = productIngredient.IngredientType == SectionProductIngredient.TypeEnum.Without ? 1 : productIngredient.MaxQuantity,
                            quantity = 0,
                            Type = productIngredient.Type,
                            GroupTag = productIngredient.GroupTag
                        };


                        _tmp_.Add(spi);
                    }
                }


                return _tmp_;
            }
            catch (Exception ex)
            {
                
            }
            return null;
        }
        /// <summary>
        /// Decides on the ProductType string alone and is false when there is no product.
        /// </summary>
        public bool IsVoucherLink()
        {
            if (product?.ProductType == "100") return true;

            return false;
        }
        #endregion

        #region Change Stock
        /// <summary>
        /// Changes availability on the cached instance for that store and product, and raises
        /// ProductChanged with the item as sender and null arguments, but only when the value
        /// actually changes. Missing stores or products and any exception leave everything as it
        /// was.
        /// </summary>
        public static void SetAvailable(Manager manager, long storeID, long productID, bool? available)
        {
            try
            {
                List<SectionProductObject> all;
                if (manager._PRODUCTS_.TryGetValue(storeID, out all))
                {
                    SectionProductObject item = all.Where(x => x.product.ProductID == productID).FirstOrDefault();
                    if (item != null)
                    {
                        if (item.product.Available != available)
                        {
                            item.product.Available = available;
                            item.ProductChanged?.Invoke(item, null);
                        }
                    }
                }
            }catch(Exception ex)
            {

            }
        }
        #endregion
    }
    /// <summary>
    /// Pairs a product ID with a stock quantity.
    /// </summary>
    public class SectionProductDailyStock
    {
        public long ProductID { get; set; }
        public decimal Stock { get; set; }
    }
    /// <summary>
    /// Links a product to a packaging product with a quantity and a flag for whether the packaging
    /// is mandatory.
    /// </summary>
    public class SectionProductPackaging
    {
        public long ProductID { get; set; }
        public long PackagingProductID { get; set; }
        public int Quantity { get; set; }
        public bool IsMandatory { get; set; }
    }
    public class SectionProductProductFamily
    {
        public long ProductID { get; set; }
        public long ProductFamilyID { get; set; }
    }
    /// <summary>
    /// Holds one store's cached templates and their product and exclusion rows as flat lists, which
    /// GetValidTemplates groups per template.
    /// </summary>
    public class ProductsTemplate
    {
        public List<SectionProductsTemplate> sectionProductsTemplates { get; set; }
        public List<SectionProductsTemplateProduct> sectionProductsTemplateProducts { get; set; }
        public List<SectionProductsTemplateProductExclusion> sectionProductsTemplateProductExclusions { get; set; }

        /// <summary>
        /// Returns null when the store has no cached entry, because TryGetValue leaves the out
        /// value at its default.
        /// </summary>
        public static ProductsTemplate Get(Manager manager, long storeID)
        {
            ProductsTemplate templates = null;
            

            if (!manager._PRODUCT_TEMPLATES.TryGetValue(storeID, out templates))
                return templates;

            return templates;
        }
    }
    public class SectionProductsTemplate
    {
        public long TemplateID { get; set; }
        public long CompanyID { get; set; }
        public string TemplateName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Allow Ingreicents in Product
        /// </summary>
        public bool AllowModifiers { get; set; }

        /// <summary>
        /// Allow Suggestives
        /// </summary>
        public bool AllowSuggestive { get; set; }

        public IEnumerable<SectionProductsTemplateProduct> Products { get; set; }
        public IEnumerable<SectionProductsTemplateProductExclusion> ProductsExclusion { get; set; }

        /// <summary>
        /// Keeps templates listed in kioskTemplates whose StartDate to EndDate range includes
        /// dtValid, with both ends inclusive. It returns null when there is no store entry or no
        /// template matches, never an empty list.
        /// </summary>
        public static List<SectionProductsTemplate> GetValidTemplates(Manager manager, long storeId, long kioskId, List<long> kioskTemplates, DateTime dtValid)
        {
            ProductsTemplate tmps = ProductsTemplate.Get(manager, storeId);
            if (tmps == null) return null;

            var validTemplates = tmps.sectionProductsTemplates.Where(q => kioskTemplates.Any(q1 => q1 == q.TemplateID) && q.StartDate <= dtValid && q.EndDate >= dtValid);
            if(validTemplates == null || !validTemplates.Any())
                return null;

            // The filtered items are the cached template objects themselves, so the product and
            // exclusion queries attached here stay on them after ToList.
            foreach(var item in validTemplates)
            {
                item.Products = tmps.sectionProductsTemplateProducts.Where(q => q.TemplateID == item.TemplateID);
                item.ProductsExclusion = tmps.sectionProductsTemplateProductExclusions.Where(q => q.TemplateID == item.TemplateID);
            }

            return validTemplates.ToList();
        }

        /// <summary>
        /// Flattens the product IDs of all given templates; an ID linked to several templates
        /// appears once for each of them.
        /// </summary>
        public static IEnumerable<long> GetTemplateProducts(Manager manager, IEnumerable<SectionProductsTemplate> validTemplates)
        {
            List<SectionProductsTemplateProduct> prods = new List<SectionProductsTemplateProduct>();

            foreach (var validTemplate in validTemplates)
                prods.AddRange(validTemplate.Products);

            return prods.Select(q => q.ProductID);
        }

        /// <summary>
        /// Flattens the excluded product IDs in the same way, keeping duplicates across templates.
        /// </summary>
        public static IEnumerable<long> GetTemplateExcludedProducts(Manager manager, IEnumerable<SectionProductsTemplate> validTemplates)
        {
            List<SectionProductsTemplateProductExclusion> prods = new List<SectionProductsTemplateProductExclusion>();

            foreach (var validTemplate in validTemplates)
                prods.AddRange(validTemplate.ProductsExclusion);

            return prods.Select(q => q.ProductID);
        }
    }
    /// <summary>
    /// Row linking a template to a product, with display names and an optional menu ID.
    /// </summary>
    public class SectionProductsTemplateProduct
    {
        public long TemplateID { get; set; }
        public long ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductFamilyName { get; set; }
        public long? ProductMenuID { get; set; }
    }
    /// <summary>
    /// Row excluding a product from a template, within a given product menu.
    /// </summary>
    public class SectionProductsTemplateProductExclusion
    {
        public long TemplateID { get; set; }
        public long ProductMenuID { get; set; }
        public long ProductID { get; set; }
    }
}
