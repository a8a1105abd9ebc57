/*
 * Keeps a cart's automatic lines in step with its contents and settings, and holds helpers for
 * header extras and linked lines. Fee and bag lines come from the store's product list and are
 * flagged through DeliveryTax so the next pass can remove them first. Packaging lines are flagged
 * through PackagingTax and rebuilt from the packagings of the other lines. Offer quantities are
 * reset and then handed out again from the suggestion service. The IsRecalculating flag is set
 * around packaging removals and decides the runUpdate value passed to Remove.
 */
using Newtonsoft.Json;
using RestaurantApp.Model;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        /// <summary>
        /// Rebuilds the fee lines for the current delivery type. Earlier DeliveryTax lines are
        /// always removed first, so calling this again after the delivery type changes does not
        /// pile up fees. Delivery types other than TakeAway and Restaurant end with no fee lines.
        /// </summary>
        public void CheckForAutoproducts(IEnumerable<long> takeAwayFeeProductIds, IEnumerable<long> restaurantFeeProductIds, IEnumerable<long> bagFeeProductIds = null)
        {
            ClearAutoproducts();

            IEnumerable<long> takeOrRestaurantProductIds = null;
            switch (DeliveryType)
            {
                case DeliveryTypeEnum.TakeAway:
                    takeOrRestaurantProductIds = takeAwayFeeProductIds;
                    // For TakeAway, bag fee ids are appended to the take-away fee ids. A null or
                    // empty bag list leaves the take-away list as it is.
                    if (bagFeeProductIds != null && bagFeeProductIds.Any())
                    {
                        takeOrRestaurantProductIds = takeAwayFeeProductIds.ToList().Concat(bagFeeProductIds);
                    }
                    break;
                case DeliveryTypeEnum.Restaurant:
                    takeOrRestaurantProductIds = restaurantFeeProductIds;
                    break;
            }

            if (takeOrRestaurantProductIds == null || !takeOrRestaurantProductIds.Any()) return;
            // Ids are resolved against the cached store products, since refresh is false. An id
            // with no matching store product is skipped without error.
            var storeProducts = manager.GetProducts(Store, refresh: false);
            
            
            foreach (var productId in takeOrRestaurantProductIds)
            {
                var swipeProduct = storeProducts.FirstOrDefault(query => query.product.ProductID == productId);
                if (swipeProduct != null)
                {

                    var cartItem = this.Add(swipeProduct, out List<SectionProductObject> newCartSuggestions, out string headerError, null, null, false);
                    // The flag marks the line as automatic, and ClearAutoproducts relies on it to
                    // find the line on the next call. OnCartChanged is raised once for each added
                    // line.
                    cartItem.DeliveryTax = true;
                    this.OnCartChanged(null);
                }
            }
        }
        public void ClearAutoproducts()
        {
            // The query is copied with ToList before the loop because Remove changes Lines while
            // it is being enumerated.
            foreach (var autoItem in this.Lines.Where(query => query.DeliveryTax).ToList())
            {
                this.Remove(autoItem, runUpdate: true);
            }
        }
        /// <summary>
        /// Clears the loyalty state and every trace of a pending payment, empties the parsed line
        /// and resource lists, and gives the cart a new Guid ID.
        /// </summary>
        public void CleanLoyaltyAndPendingPayment()
        {
            this.ResetLoyalty();
            this.PayMethod = null;
            this.TransactionId = null;
            this.ShortTransactionId = null;
            this.Callback = null;
            this.SymeLioRequest = null;
            this.LinesParsed = new List<CartItem>();
            this.ResourcesParsed = new List<CartResourceItem>();
            this.ID = Guid.NewGuid();
        }
        public void CreateLoyaltyTokenForPromos()
        {
            // The loyaltySystem parameter is added only when LoyaltySistemGateway has a value
            // above zero, so a null or zero gateway sends the storeID alone. The response body is
            // read as a JSON string and stored as LoyaltyToken.
            string paramLoyaltyGateway = "";
            if ((this.LoyaltySistemGateway ?? 0) > 0)
            {
                paramLoyaltyGateway = $@"&loyaltySystem={this.LoyaltySistemGateway.GetValueOrDefault()}";
            }
            string resStr = manager.http.getRestResponse($@"api/loyalty/CreateLoyaltyToken?storeID=" + this.StoreId + paramLoyaltyGateway);
            this.LoyaltyToken = JsonConvert.DeserializeObject<string>(resStr);
        }
        /// <summary>
        /// Adds one cart line for each bag id found in the cached store products, raising
        /// OnCartChanged after each add. Clear only forces one more OnCartChanged at the end, and
        /// it does so even when nothing was added. Unlike CheckForAutoproducts, these lines are not
        /// flagged DeliveryTax.
        /// </summary>
        public void CheckProductBag(List<long> bagFeeProductIds, bool Clear = false)
        {
            bool refreshHeader = false;

            if (Clear)
            {
                refreshHeader = true;
            }

            if (bagFeeProductIds != null && bagFeeProductIds.Any())
            {
                var storeProducts = this.manager.GetProducts(this.Store, refresh: false);
                foreach (var productId in bagFeeProductIds)
                {
                    var swipeProduct = storeProducts.FirstOrDefault(query => query.product.ProductID == productId);
                    if (swipeProduct != null)
                    {
                        this.Add(swipeProduct, out List<SectionProductObject> newCartSuggestions, out string headerError, null, null, false);
                        this.OnCartChanged(null);
                    }
                }
            }

            if (refreshHeader)
            {
                this.OnCartChanged(null);
            }
        }
        /// <summary>
        /// Returns true as soon as any line's ProductId matches one of the ids. The list must not
        /// be null, because Any is called on it directly.
        /// </summary>
        public bool CheckIfCartHasBag(List<long> bagFeeProductIds)
        {
            if (bagFeeProductIds.Any())
            {
                foreach (var productId in bagFeeProductIds)
                {
                    CartItem cartItem = this.Lines.FirstOrDefault(query => query.ProductId == productId);
                    if (cartItem != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Removes every PackagingTax line. runUpdate follows IsRecalculating, so it is true only
        /// when RecalculatePackages calls this.
        /// </summary>
        public void CleanProductPackaging()
        {
            foreach (var packageItem in this.Lines.Where(query => query.PackagingTax).ToList())
            {
                this.Remove(packageItem, runUpdate: this.IsRecalculating);
            }
        }
        public bool HaveProductsWithPackaging()
        {
            // Returns false when PackagingValidation is 2 or less and the order is not TakeAway.
            // For example, with validation 3 in Restaurant, or validation 1 in TakeAway, the line
            // check runs. It returns true if any line's product has at least one optional
            // packaging.
            if (this.PackagingValidation <= 2 && this.DeliveryType != DeliveryTypeEnum.TakeAway)
            {
                return false;
            }

            var cartLines = this.Lines;
            if (cartLines == null) return false;

            return cartLines.Any(q =>
            {
                var productPackages = q.Product.ProductPackagings;
                if (productPackages == null) return false;

                return productPackages.Any(x => !x.IsMandatory);
            });
        }
        /// <summary>
        /// Brings packaging lines in line with the product lines. Without the cart-level
        /// PackagingTax flag, only mandatory packagings count. With it, every packaging counts.
        /// Lines that are themselves packaging lines are left out, so packaging never adds
        /// packaging for itself.
        /// </summary>
        public void RecalculatePackages()
        {
            if (this.Lines == null || !this.Lines.Any())
            {
                return;
            }

            List<SectionProductPackaging> packages;
            if (!this.PackagingTax)
            {
                packages = this.Lines
                   .Where(q => q.PackagingTax == false && q.Product.ProductPackagings != null && q.Product.ProductPackagings.Any(x => x.IsMandatory))
                   ?.SelectMany(q => q.Product.ProductPackagings.Where(x => x.IsMandatory))
                   ?.ToList();
            }
            else
            {
                packages = this.Lines
                .Where(q => q.PackagingTax == false && q.Product.ProductPackagings != null && q.Product.ProductPackagings.Any())
                ?.SelectMany(q => q.Product.ProductPackagings)
                ?.ToList();
            }

            if (packages == null || !packages.Any())
            {
                this.IsRecalculating = true;
                this.CleanProductPackaging();
                this.IsRecalculating = false;
            }

            // Grouping on every field merges identical packaging rows that come from several lines
            // of the same product. The join below already multiplies by each line, so without this
            // step the totals would be counted twice.
            var packages1 = (from c in packages
                             group c by new { c.ProductID, c.PackagingProductID, c.IsMandatory, c.Quantity } into gcs
                             select new SectionProductPackaging() { ProductID = gcs.Key.ProductID, PackagingProductID = gcs.Key.PackagingProductID, IsMandatory = gcs.Key.IsMandatory, Quantity = gcs.Key.Quantity })
                             .ToList();

            // Each line is joined to its product's packagings and then summed per packaging
            // product. For example, two lines of product 10 with quantities 2 and 3, each needing
            // 1 of package 50, give a single entry for 50 with Quantity 5.
            var mergedPackages = (from ln in Lines
                                  join pk in packages1 on ln.ProductId equals pk.ProductID
                                  select new
                                  {
                                      ProductId = ln.ProductId,
                                      PackageId = pk.PackagingProductID,
                                      PackageQtd = (ln.Quantity * pk.Quantity)
                                  })
                           .GroupBy(mergeLines => mergeLines.PackageId)
                           .Select(gmergelines => new { Id = gmergelines.Key, Quantity = gmergelines.Sum(x => x.PackageQtd) })
                           .ToList();

            IEnumerable<SectionProductObject> prds = this.manager.GetProducts(this.Store, refresh: false);

            // Packaging products to add are looked up in the store list after it has been filtered
            // by the manager for this store and delivery type.
            prds = manager.GetFiterExclusionsProducts(this.Store.store.StoreID, prds.ToList(), (int)this.DeliveryType, true);

            this.IsRecalculating = true;
            var refreshHeader = false;
            // Removes packaging lines whose product is no longer in the merged totals.
            // refreshHeader is set so the cart raises one change event at the end.
            foreach (var stalePackage in this.Lines.Where(query => query.PackagingTax && !mergedPackages.Any(m => m.Id == query.ProductId)).ToList())
            {
                this.Remove(stalePackage, runUpdate: this.IsRecalculating);
                refreshHeader = true;
            }
            foreach (var item in mergedPackages)
            {
                var packageQuantity = item.Quantity;
                // Matches any line with the packaging product id, not only PackagingTax lines.
                // Quantities are cast to int before summing. When the sum differs from the
                // required total, every matching line is set to that full total.
                var existsPackage = this.Lines.Where(query => query.ProductId == item.Id).ToList();
                if (existsPackage != null && existsPackage.Any())
                {
                    var calculatedQuantity = (decimal)existsPackage.Sum(x => (int)x.Quantity);
                    if (packageQuantity != calculatedQuantity)
                    {
                        refreshHeader = true;
                        foreach (var package in existsPackage)
                        {
                            package.Quantity = packageQuantity;
                        }
                    }
                }
                else
                {
                    var addPackage = prds.FirstOrDefault(query => query.product.ProductID == item.Id);
                    if (addPackage != null)
                    {
                        // A packaging with no cart line yet is added with the computed quantity
                        // and flagged PackagingTax. A packaging product missing from the filtered
                        // store list is skipped.
                        var cartLine = Add(addPackage, packageQuantity, out List<SectionProductObject> newCartSuggestions, out string headerError);
                        cartLine.PackagingTax = true;
                        refreshHeader = true;
                    }
                }

            }

            this.IsRecalculating = false;

            if (refreshHeader)
            {
                this.OnCartChanged(null);
            }
        }
        // Bebidas com álcool
        public bool HaveProductsWithAlchool()
        {
            if (this.Lines != null && this.Lines.Any())
            {
                if (this.Lines.FirstOrDefault(query =>
                       query.Product.GetCharacteristics().FirstOrDefault(x => x.CharacteristicId == 4)
                       ?.CharacteristicId == 4)
                       ?.Product.GetCharacteristics() != null)
                {
                    return true;
                }

            }

            return false;
        }
        /// <summary>
        /// Sends each line's product, quantity and current offer quantity to the suggestion
        /// service, which returns the products that have free quantity. The service is asked before
        /// the offers are reset, so it sees the old offer quantities.
        /// </summary>
        public void RecalculateOffers()
        {
            List<SectionProductObject> prds = null;
            if (this.Lines != null && this.Lines.Any())
            {
                var suggestions = Lines.Select(q => new SectionProductSuggestionUsed
                {
                    ProductID = q.ProductId,
                    LineQuantity = (int)q.Quantity,
                    OfferQuantity = (int)q.QuantityOffer
                }).ToList();

                prds = SectionProductSuggestion.GetSugestionsFreeQuantity(this.manager, suggestions, this.StoreId);
            }

            // Every existing offer quantity is set to zero, and the loop below hands out offers
            // again from scratch. Because of this reset, the calculatedOffer comparison later sees
            // zero.
            if (this.Lines != null && this.Lines.Any(q => q.QuantityOffer > 0))
            {
                foreach (var lin in Lines.Where(q => q.QuantityOffer > 0))
                {
                    lin.QuantityOffer = 0;
                }
            }

            if (prds == null || !prds.Any()) return;

            // Free quantities are summed per product. They are then spread across that product's
            // lines in order, and each line can take at most its Quantity minus its QuantityOffer.
            // For example, an offer of 3 over two lines of quantity 2 gives offers of 2 and 1.
            // Offers for products with no cart line are dropped.
            var groupedPrds = prds.GroupBy(q => q.product.ProductID)
                    .Select(q => new KeyValuePair<long, int>(q.Key, q.Sum(x => x.SuggestionOfferQuantity)));
            foreach (var item in groupedPrds)
            {
                decimal sugestionOfferQty = (decimal)item.Value;
                var existsProductLine = this.Lines.Where(query => query.ProductId == item.Key).ToList();
                if (existsProductLine != null && existsProductLine.Any())
                {
                    decimal calculatedOffer = (decimal)existsProductLine.Sum(x => (int)x.QuantityOffer);
                    if (sugestionOfferQty > calculatedOffer)
                    {
                        existsProductLine = this.Lines.Where(query => query.ProductId == item.Key).ToList();
                        foreach (var existsLine in existsProductLine)
                        {
                            if (sugestionOfferQty <= 0)
                            {
                                break;
                            }

                            var addQty = Math.Min(existsLine.Quantity - existsLine.QuantityOffer, sugestionOfferQty);
                            existsLine.QuantityOffer = existsLine.QuantityOffer + addQty;
                            sugestionOfferQty = sugestionOfferQty - addQty;
                        }
                    }
                }
            }
        }
        public bool MissingOffers()
        {
            List<SectionProductSuggestion> prds = null;

            if (prds == null || !prds.Any()) return false;

            var groupedPrds = prds.GroupBy(q => q.ProductSuggestionID)
                    .Select(q => new KeyValuePair<long, int?>(q.Key, q.Sum(x => x.FreeQuantity)));
            int missingOfferCount = 0;
            foreach (var item in groupedPrds)
            {
                decimal suggestionOfferQty = (decimal)(item.Value ?? 0);
                var existsProductLine = this.Lines.Where(query => query.ProductId == item.Key).ToList();
                if (existsProductLine != null && existsProductLine.Any())
                {
                    decimal calculatedOffer = (decimal)existsProductLine.Sum(x => (int)x.QuantityOffer);
                    if (suggestionOfferQty > calculatedOffer)
                    {
                        missingOfferCount++;
                    }
                }
                else
                {
                    missingOfferCount++;
                }
            }
            return missingOfferCount > 0;
        }
        /// <summary>
        /// Inserts or updates a header extra keyed by Code and Index, creating the list the first
        /// time one is added. An existing pair keeps its entry and only its Value is replaced.
        /// </summary>
        public void AddHeaderExtra(long code, int index, string value)
        {
            if (this.HeaderExtras != null && this.HeaderExtras.Any(q => q.Code == code && q.Index == index))
            {
                var exists = this.HeaderExtras.FirstOrDefault(q => q.Code == code && q.Index == index);
                exists.Value = value;
            }
            else
            {
                if (this.HeaderExtras == null)
                {
                    this.HeaderExtras = new List<DocExtra>();
                }
                this.HeaderExtras.Add(new DocExtra
                {
                    Code = code,
                    Index = index,
                    Value = value
                });
            }
        }

        /// <summary>
        /// A negative index, which is the default, removes every extra with the code. Otherwise
        /// only the exact Code and Index pair is removed. A null list is left as it is.
        /// </summary>
        public void DelHeaderExtra(long code, int index = -1)
        {
            if (this.HeaderExtras == null)
            {
                return;
            }
            if (index < 0)
            {
                this.HeaderExtras.RemoveAll(q => q.Code == code);
            }
            else
            {
                this.HeaderExtras.RemoveAll(q => q.Code == code && q.Index == index);
            }

        }

        #region Sub Items
        /// <summary>
        /// Collects the item and all of its descendants. It then returns the lines whose
        /// LinkedLineId points to any of them, leaving out a line linked to itself. It returns null
        /// when Lines is null.
        /// </summary>
        public List<CartItem> GetAllItemLinked(CartItem item)
        {
            var cartItems = new List<CartItem>();
            cartItems.Add(item);
            cartItems.AddRange(GetAllItemChilds(item));

            return this.Lines?.Where(x => cartItems.Any(q => x.LinkedLineId == q.Id && x.Id != q.Id))?.ToList();
        }
        /// <summary>
        /// Walks the ParentId tree depth first, adding each child before that child's own children.
        /// Lines must not be null here, because Where is called on it directly.
        /// </summary>
        public List<CartItem> GetAllItemChilds(CartItem item)
        {
            var cartItems = new List<CartItem>();
            var filterCartItemsLines = this.Lines.Where(x => x.ParentId == item.Id)?.ToList();
            if (filterCartItemsLines != null && filterCartItemsLines.Any())
            {
                foreach (var innerItems in filterCartItemsLines)
                {
                    cartItems.Add(innerItems);
                    cartItems.AddRange(GetAllItemChilds(innerItems));
                }
            }
            return cartItems;
        }
        /// <summary>
        /// Follows ParentId upward until it reaches a line with no parent. If a parent id matches
        /// no line, the lookup gives null and the method returns null instead of the last line it
        /// found.
        /// </summary>
        public CartItem GetTopParent(CartItem item)
        {
            if (item?.ParentId == null)
            {
                return item;
            }

            var parent = this.Lines?.FirstOrDefault(x => x.Id == item.ParentId.GetValueOrDefault());
            return GetTopParent(parent);
        }
        #endregion
    }
}
