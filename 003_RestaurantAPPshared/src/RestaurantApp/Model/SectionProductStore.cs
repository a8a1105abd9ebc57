/*
 * Defines the per-store product records and the helpers that pick suggested products for one
 * product or for a cart. The suggestion lookups read the manager's per-store suggestion and
 * product collections. They filter products through the manager's exclusion filter using the
 * current cart's delivery type, then join suggestion rows to products by the suggested product's
 * ID. The free-quantity helpers first compute, through GetFreeQuantity, how many units of each
 * suggested product the cart earns, then attach that count to the matching products. Tag lookup is
 * a separate HTTP query whose failures yield an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    public class SectionProductStore : GenericObject
    {
        public long? ID { get; set; }
        public long ProductID { get; set; }
        public long StoreID { get; set; }
        public string CultureInfo { get; set; } = "pt-PT";
        public decimal? Price { get; set; }
        public decimal? PriceHappyHour { get; set; }
        public bool Highlighted { get; set; }
        public bool HighlightOrder { get; set; }
        public decimal? Stock { get; set; }
        public long? StockID { get; set; }
        public decimal? Discount { get; set; }
        public DateTime? ProductionNextTime { get; set; }
        public bool? Available { get; set; }
        public bool? Published { get; set; }
    }

    public class SectionProductStoreTags : GenericObject
    {
        public long ProductID { get; set; }
        public long StoreID { get; set; }
        public string Tag { get; set; }
        public string FullTag { get; set; }
        /// <summary>
        /// Builds the tag query from the store's StoreID and deserializes the response. Any
        /// exception from the request or the deserialization is swallowed and an empty list is
        /// returned, so callers cannot tell a failure from a store with no tags.
        /// </summary>
        public static List<SectionProductStoreTags> GetSectionProductStoreTags(Manager manager, StoreObject store)
        {
            try
            {
                string cmd = "api/query/GetProductStoreTags?storeID={0}";
                cmd = string.Format(cmd, store.store.StoreID);

                return Utils.Deserialize<List<SectionProductStoreTags>>(manager.http.getRestResponse(cmd));
            }
            catch (Exception e) { }
            return new List<SectionProductStoreTags>();
        }
    }

    /// <summary>
    /// A suggestion row where ProductSuggestionID is the product offered alongside ProductID and
    /// Position orders the suggestions. A FreeQuantity above zero makes the row a free offer that
    /// GetFreeQuantity counts.
    /// </summary>
    public class SectionProductSuggestion : GenericObject
    {
        public long? ID { get; set; }
        public long ProductID { get; set; }
        public long ProductSuggestionID { get; set; }
        public int Position { get; set; }
        public int? MaxQuantity { get; set; }
        public int? FreeQuantity { get; set; }

        /// <summary>
        /// Returns the products suggested for one product at a store, after the manager's exclusion
        /// filter, sorted by Position. With excludedFreeQuantity, suggestions whose FreeQuantity is
        /// above zero are dropped, so null and 0 both count as not free.
        /// </summary>
        public static List<SectionProductObject> Get(Manager manager, long productID, long storeID, bool filterAvailable = false, bool excludedFreeQuantity = false)
        {
            //retrieve sugestions
            var filtered = manager._PRODUCT_SUGGESTION_[storeID].Where(x => x.ProductID == productID).ToList();
            if (filtered != null && filtered.Any() && excludedFreeQuantity)
                filtered = filtered.Where(x => x.FreeQuantity.GetValueOrDefault() == 0).ToList();

            //retrieve products
            var _prod = manager._PRODUCTS_[storeID];
            // When there is no current cart, the delivery type is passed as null.
            _prod = manager.GetFiterExclusionsProducts(storeID, _prod, (int?)(manager.CurrentCart?.DeliveryType), filterAvailable);

            //join
            var join =
                from prod in _prod
                join details in filtered on prod.product.ProductID equals details.ProductSuggestionID
                orderby details.Position
                select new { prod, details };

            // The join is an inner join, so suggested products removed by the exclusion filter
            // disappear. A product matched by several suggestion rows appears once per row.
            return join.Select(a => a.prod).ToList();
        }
        /// <summary>
        /// Works like the single-product overload, but for every product ID in _Products.
        /// Suggestions from all of them are merged and ordered by Position alone, and the stable
        /// sort keeps ties in the order of the filtered product list.
        /// </summary>
        public static List<SectionProductObject> Get(Manager manager, List<long> _Products, long storeID, bool filterAvailable = false, bool excludedFreeQuantity = false)
        {
            //filter suggestions of products in cart
            var filtered = manager._PRODUCT_SUGGESTION_[storeID].Where(x => _Products.Any(q => q == x.ProductID)).ToList();
            if (filtered != null && filtered.Any() && excludedFreeQuantity)
                filtered = filtered.Where(x => x.FreeQuantity.GetValueOrDefault() == 0).ToList();

            //retrieve products
            var _prod = manager._PRODUCTS_[storeID];
            _prod = manager.GetFiterExclusionsProducts(storeID, _prod, (int?)(manager.CurrentCart?.DeliveryType), filterAvailable);

            //join
            var join =
                from prod in _prod
                join details in filtered on prod.product.ProductID equals details.ProductSuggestionID
                orderby details.Position
                select new { prod, details };

            return join.Select(a => a.prod).ToList();
        }
        /// <summary>
        /// Returns the products the cart earns for free, each with SuggestionOfferQuantity set to
        /// the units computed by GetFreeQuantity. It returns null, not an empty list, when none of
        /// those products survive the exclusion filter.
        /// </summary>
        public static List<SectionProductObject> GetSugestionsFreeQuantity(Manager manager, List<SectionProductSuggestionUsed> _Products, long storeID, bool filterAvailable = false)
        {
            //retrieve products
            var _prod = manager._PRODUCTS_[storeID];
            _prod = manager.GetFiterExclusionsProducts(storeID, _prod, (int?)(manager.CurrentCart?.DeliveryType), filterAvailable);

            List<SectionProductObject> result = null;
            //sugestions that have free quantity
            var GroupByFreeQuantity = GetFreeQuantity(manager, _Products, storeID);

            //join: retrieve products of free quantity
            var join =
                from prod in _prod
                join details in GroupByFreeQuantity on prod.product.ProductID equals details.ProductID
                select prod;

            if (join != null && join.Any())
            {
                result = join.ToList();
                foreach (var obj in result)
                {
                    // The join guarantees a matching entry here, so FirstOrDefault does not return
                    // null.
                    obj.SuggestionOfferQuantity = GroupByFreeQuantity.FirstOrDefault(x => x.ProductID == obj.product.ProductID).OfferQuantity;
                }
            }
            return result;
        }
        /// <summary>
        /// Works like GetSugestionsFreeQuantity, but reports the free units still unclaimed. That
        /// is the earned count minus the OfferQuantity of the first _Products entry whose ProductID
        /// is the suggested product, or minus 0 when there is no such entry.
        /// </summary>
        public static List<SectionProductObject> GetSugestionsFreeQuantityMissing(Manager manager, List<SectionProductSuggestionUsed> _Products, long storeID, bool filterAvailable = false)
        {
            //retrieve products
            var _prod = manager._PRODUCTS_[storeID];
            _prod = manager.GetFiterExclusionsProducts(storeID, _prod, (int?)(manager.CurrentCart?.DeliveryType), filterAvailable);

            List<SectionProductObject> result = null;
            //sugestions that have free quantity
            var GroupByFreeQuantity = GetFreeQuantity(manager, _Products, storeID);

            //join: retrieve products of free quantity
            var join =
                from prod in _prod
                join details in GroupByFreeQuantity on prod.product.ProductID equals details.ProductID
                select prod;

            if (join != null && join.Any())
            {
                result = join.ToList();
                foreach (var obj in result)
                {
                    // Example: the cart earns 5 units of product 9 and already holds an entry for
                    // product 9 with OfferQuantity 2, so 3 remain. The result can be zero or
                    // negative when the entry's OfferQuantity reaches or exceeds the earned count.
                    obj.SuggestionOfferQuantity = GroupByFreeQuantity.FirstOrDefault(x => x.ProductID == obj.product.ProductID).OfferQuantity
                                                - (_Products.FirstOrDefault(x => x.ProductID == obj.product.ProductID)?.OfferQuantity ?? 0);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the raw suggestion rows for one product. Any exception while reading the store's
        /// suggestions yields an empty list.
        /// </summary>
        public static List<SectionProductSuggestion> GetSugestionsObjects(Manager manager, long productID, long storeID)
        {
            //retrieve sugestions
            try
            {
                return manager._PRODUCT_SUGGESTION_[storeID].Where(x => x.ProductID == productID).ToList();
            }
            catch
            {
                return new List<SectionProductSuggestion>();
            }
        }

        /// <summary>
        /// Computes the free units of each suggested product earned by the cart lines in _Products.
        /// Only suggestions with FreeQuantity above zero whose source product is in the cart take
        /// part. The returned entries reuse ProductID to hold the suggested product's ID, which is
        /// the key the callers join on.
        /// </summary>
        private static List<SectionProductSuggestionUsed> GetFreeQuantity(Manager manager, List<SectionProductSuggestionUsed> _Products, long storeID)
        {
            var productsSuggestions = manager
                ._PRODUCT_SUGGESTION_[storeID]//all available products who have suggestions
                .Where(x => _Products//match local cart
                                      .Any(q => q.ProductID == x.ProductID));

            productsSuggestions = productsSuggestions.Where(x => x.FreeQuantity.GetValueOrDefault() > 0);

            // Each cart line is paired with every free suggestion of its product, and the pairs
            // are grouped by source and suggested product. QtdToOffer is the summed line quantity
            // times the summed FreeQuantity, divided by the pair count with integer division.
            // Example: lines of product 7 with quantities 2 and 3 and one suggestion of product 9
            // with FreeQuantity 1 give Count 2, Sum 5 and SumOffer 2, so 5 × 2 / 2 = 5. The second
            // grouping adds these per suggested product, so two source products that both offer
            // product 9 add their counts.
            return
                _Products//all available products in cart
                    .Where(x => productsSuggestions//all available products who have suggestions
                                  .Any(q => q.ProductID == x.ProductID))//match local cart
                    .Join(productsSuggestions,
                        linesQtd => linesQtd.ProductID,
                        listaSugs => listaSugs.ProductID,
                        (linesQtd, listaSugs) => new
                        {
                            linesQtd.ProductID,
                            SuggestionID = listaSugs.ProductSuggestionID,
                            LineQtd = linesQtd.LineQuantity,
                            SingleOffer = listaSugs.FreeQuantity.GetValueOrDefault()
                        })
                    .GroupBy(mergeLinesSugs => new
                    {
                        mergeLinesSugs.ProductID,
                        mergeLinesSugs.SuggestionID
                    }, mergeLinesSugs => mergeLinesSugs)
                    .Select(g_mergeLinesSugs => new
                    {
                        g_mergeLinesSugs.Key.ProductID,
                        g_mergeLinesSugs.Key.SuggestionID,
                        Count = g_mergeLinesSugs.Count(),
                        Sum = g_mergeLinesSugs.Sum(x => x.LineQtd),
                        SumOffer = g_mergeLinesSugs.Sum(x => x.SingleOffer),
                        QtdToOffer = (g_mergeLinesSugs.Sum(x => x.LineQtd) * g_mergeLinesSugs.Sum(x => x.SingleOffer)) / g_mergeLinesSugs.Count()
                    })
                    .GroupBy(mergeGroup => mergeGroup.SuggestionID, mergeGroup => mergeGroup)
                    .Select(g_mergeGroup => new SectionProductSuggestionUsed()
                    {
                        ProductID = g_mergeGroup.Key,
                        OfferQuantity = g_mergeGroup.Sum(x => x.QtdToOffer)
                    })
                    .ToList();
        }
    }

    /// <summary>
    /// Used two ways. As input it is one cart entry whose LineQuantity drives the free count and
    /// whose OfferQuantity GetSugestionsFreeQuantityMissing subtracts. As output of GetFreeQuantity
    /// it is a suggested product's ID with the units earned.
    /// </summary>
    public class SectionProductSuggestionUsed
    {
        public long ProductID { get; set; }
        public int LineQuantity{ get; set; }
        public int OfferQuantity{ get; set; }
    }

    public class SectionProductSupplier
    {
        public int ProductID { get; set; }
        public int SupplierID { get; set; }
        public string BannerTitle { get; set; }
        public string BannerDescription { get; set; }
        public string SupplierName { get; set; }
        public string SupplierImage { get; set; }
    }

    public class SectionProductTranslation : GenericObject
    {
        public long? ID { get; set; }
        public long ProductID { get; set; }
        public int LanguageID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string SuggestionText { get; set; }
        public string ExtraDescription { get; set; }

        public SectionProductTranslation()
        {

        }
        /// <summary>
        /// Turns a null name into an empty string and sets Description to empty, leaving
        /// SuggestionText and ExtraDescription null.
        /// </summary>
        public SectionProductTranslation(string name)
        {
            this.Name = name;
            if (this.Name == null)
                this.Name = "";

            this.Description = "";
        }
    }

    public class SectionProductType
    {
        public int ProductTypeID { get; set; }
        public string Type { get; set; }
    }

    public class SectionProductUpgrade
    {
        public long ProductID { get; set; }
        public long ProductUpgradeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Action { get; set; }
    }
   
    public class SectionType
    {
        public int SectionTypeID { get; set; }
        public string Name { get; set; }
    }

}
