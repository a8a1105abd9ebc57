/*
 * Changes the cart's contents. It adds catalogue products, including products chosen level by
 * level inside multi-level menus, and rebuilds lines from a past transaction or from another
 * cart's lines. It also checks stock and per-request limits against what is already in Lines, and
 * removes lines together with their child lines. Menu handling depends on line order: the last
 * line in the cart decides which menu and level the next products belong to. Most mutating methods
 * clear SymeLioRequest first and raise OnCartChanged. Removals are refused while the cart is in
 * payment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestaurantApp.Model;

namespace RestaurantApp
{
    public partial class Cart : GenericObject
    {
        #region Methods

        #region Add

        /// <summary>
        /// Adds several products at the current menu level and returns the products allowed at the
        /// next level, with that level's description and min/max counts. A single product goes to
        /// the other overload instead. After adding, the menu is re-read from the newest line to
        /// fetch the next level. If that level offers exactly one product, it is added
        /// automatically.
        /// </summary>
        public void Add(List<SectionProductObject> products, decimal quantity, out List<SectionProductObject> productsAllow, out string levelDescription, out int minProducts, out int maxProducts, string observations = null)
		{
            // Clears SymeLioRequest before the cart changes, as ReOrder, Remove and RemoveLast
            // also do.
            SymeLioRequest = null;
            List<SectionProductObject> prodLevelToShow;
            if (products.Count == 1)
            {
                // The level list that this overload returns in prodLevelToShow is discarded here.
                this.Add(products[0], quantity, out productsAllow, out levelDescription, out prodLevelToShow, out minProducts, out maxProducts, observations);
                return;
            }

            // These defaults are returned when no next menu level is found: an empty description
            // and min = max = 1.
            levelDescription = "";
            maxProducts = 1;
            minProducts = 1;

            productsAllow = null;
            int? lastmenulevel = null;
            CartItem newCartItem = null;

            int parentLevel = 0;
            // The line with the highest Line number is the reference point for working out the
            // current menu, its level and the parent level.
            var searchParent = Lines.OrderBy(x => x.Line).LastOrDefault();
            var lastProdAdded = this.GetCurrentMenu(searchParent, out lastmenulevel, out parentLevel);

            foreach (var product in products)
            {
                newCartItem = new CartItem(lastmenulevel, product, quantity, null, lastProdAdded.ProductMenuID, 0, parentLevel, this, observations);
                Lines.Add(newCartItem);
                var addedItem = newCartItem;
                // The item is copied into addedItem because newCartItem is declared outside the
                // loop. A lambda capturing newCartItem would report the last item added for every
                // line's Modified event.
                newCartItem.CartItemChanged += (a, c) => OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Modified, addedItem));
                OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Added, newCartItem));
            }

            // After the loop, newCartItem is the last product added, so the menu context is taken
            // from it.
            var menuIdForSearch = GetCurrentMenu(newCartItem, out lastmenulevel, out parentLevel);
            if (menuIdForSearch != null)
            {
                productsAllow = GetProductsByMenu(menuIdForSearch.ProductMenuID, ref parentLevel, out levelDescription, out minProducts, out maxProducts);
            }
            // Exactly one allowed product needs no choice, so it is added at once. That call
            // overwrites productsAllow and levelDescription, while minProducts and maxProducts
            // keep the values from GetProductsByMenu.
            if (productsAllow != null && productsAllow.Count == 1)
            {
                this.Add(productsAllow[0], quantity, out productsAllow, out levelDescription);
            }
		}

        /// <summary>
        /// Rebuilds lines from a past transaction against the store's current catalogue. Each
        /// line's unit price is derived from the transaction: Total 9.00 with Quantity 3 gives
        /// 3.00. Lines are added straight to Lines without raising OnCartChanged. The catalogue
        /// match comes from FirstOrDefault, so it is null for a product no longer in the store.
        /// </summary>
        public void ReOrder(Transaction transaction)
        {
            SymeLioRequest = null;
            CartItem cartItem = null;
            var current = manager.GetProducts(this.Store, true);
            foreach (var product in transaction.Products)
            {
                cartItem = new CartItem(
                    product.ParentLine,
                    current.FirstOrDefault(query => query.product.ProductID == product.ProductId),
                    product.Quantity,
                    product.Total / product.Quantity,
                    this);

                this.Lines.Add(cartItem);
            }
        }

        /// <summary>
        /// Returns null when the transaction has no modifier lines. Otherwise it returns the
        /// product's ingredient list, setting each ingredient that has a matching modifier to that
        /// quantity cut to an int (1.5 becomes 1). Ingredients with no matching modifier keep the
        /// quantity GetIngredients returned.
        /// </summary>
        private List<SectionProductIngredient> GetIngredientsForReorder(IEnumerable<TransactionItem> ingredientes, SectionProductObject product)
        {
            List<SectionProductIngredient> result = null;
            if (ingredientes.Any())
            {
                result = product.GetIngredients().ToList();
                foreach (var pi in ingredientes)
                {
                    var ing = result.Where(x => x.ProductIngredientID == pi.ProductId).FirstOrDefault();
                    if (ing != null)
                    {
                        ing.Quantity = (int)pi.Quantity;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Replays a transaction through the normal Add path, so modifiers and menus are rebuilt.
        /// Lines flagged ChangePrice are skipped, and so are products missing from the store's
        /// catalogue. A menu is added only if it can be rebuilt whole; otherwise the menu and all
        /// its components are dropped.
        /// </summary>
        public void ReOrder_v2(Transaction transaction)
        {
            SymeLioRequest = null;
            IEnumerable<TransactionItem> ingredientesProdHlj;
            List<SectionProductIngredient> modifiers;
            var storeProducts = manager.GetProducts(this.Store, true);

            foreach (var product in transaction.Products.Where(x => !x.ChangePrice))
            {
                var storeProduct = storeProducts.FirstOrDefault(query => query.product.ProductID == product.ProductId);
                if (storeProduct != null)
                {
                    if (!storeProduct.IsMenu)
                    {
                        ingredientesProdHlj = transaction.Products.Where(x => x.ParentLine == product.Line && x.Type == TransactionItem.TypeEnum.Modifier);
                        modifiers = GetIngredientsForReorder(ingredientesProdHlj, storeProduct);
                        this.Add(storeProduct, product.Quantity, null, modifiers, true);
                    }
                    else
                    {
                        // A menu's components are its Div child lines in Line order. Position i in
                        // this array must correspond to menu level i.
                        var subProds = transaction.Products.Where(x => x.ParentLine == product.Line && x.Type == TransactionItem.TypeEnum.Div && x.ChangePrice == false)
                                    .OrderBy(x => x.Line)
                                    .ToArray();

                        var menuLevels = storeProduct.GetMenu(this.StoreId);

                        // Both counts must match, and each component must be offered at its own
                        // level. With 3 levels and 3 components, component 0 must be among level
                        // 0's products, component 1 among level 1's, and so on. One miss drops the
                        // whole menu.
                        if (menuLevels.Count() == subProds.Count())
                        {
                            var addearAll = true;
                            for (var i = 0; i < subProds.Count(); i++)
                            {
                                var subitem = menuLevels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault();
                                if (subitem == null)
                                {
                                    addearAll = false;
                                    break;
                                }
                            }

                            if (addearAll)
                            {
                                ingredientesProdHlj = transaction.Products.Where(x => x.ParentLine == product.Line && x.Type == TransactionItem.TypeEnum.Modifier);
                                modifiers = GetIngredientsForReorder(ingredientesProdHlj, storeProduct);
                                // The menu line is added before its components, and the components
                                // follow in level order. This is the same pairing the check above
                                // validated.
                                this.Add(storeProduct, product.Quantity, null, modifiers);

                                for (var i = 0; i < subProds.Count(); i++)
                                {
                                    // The component is added as the catalogue object found in its
                                    // menu level, not the transaction's item. It carries the
                                    // parent menu's quantity and its own modifier lines.
                                    var itemToRemove = menuLevels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault();
                                    var searchCatalogProducts = storeProducts.Where(x => x.product.ProductID == itemToRemove.product.ProductID).FirstOrDefault();
                                    ingredientesProdHlj = transaction.Products.Where(x => x.ParentLine == subProds[i].Line && x.Type == TransactionItem.TypeEnum.Modifier);
                                    modifiers = GetIngredientsForReorder(ingredientesProdHlj, itemToRemove);
                                    this.Add(itemToRemove, product.Quantity, null, modifiers);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies lines into manager.CurrentCart using the products of newStore. Products whose
        /// Available flag is false are left out; null counts as available. Top-level lines drive
        /// the copy, and a menu is copied with its child lines only when each child is offered at
        /// the matching level.
        /// </summary>
        public static bool CopyCart(Manager manager, StoreObject newStore, List<CartItem> lines)
        {
            var current = manager.GetProducts(newStore, true).Where(x => x.product.Available != false);
            // Only lines without a parent are walked here. Menu components are reached through
            // their parent via ParentId.
            var lineasPpales = lines.Where(x => x.ParentId == null);
            foreach (var item in lineasPpales)
            {
                var storeProduct = current.Where(x => x.product.ProductID == item.ProductId).FirstOrDefault();
                if (storeProduct != null)
                {
                    if (!storeProduct.IsMenu)
                    {
                        manager.CurrentCart.Add(storeProduct, item.Quantity, null, item.ProductIngredients, true);
                    }
                    else
                    {
                        var subProds = lines.Where(x => x.ParentId == item.Id)
                                    .OrderBy(x => x.Line)
                                    .ToArray();

                        var menuLevels = storeProduct.GetMenu(newStore.store.StoreID);
                        if (menuLevels.Count() == subProds.Count())
                        {
                            var addearAll = true;
                            for (var i = 0; i < subProds.Count(); i++)
                            {
                                if (menuLevels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault() == null)
                                {
                                    addearAll = false;
                                    break;
                                }
                            }

                            if (addearAll)
                            {
                                manager.CurrentCart.Add(storeProduct, item.Quantity, null, item.ProductIngredients);
                                for (var i = 0; i < subProds.Count(); i++)
                                {
                                    manager.CurrentCart.Add(menuLevels[i].Products.Where(x => x.product.ProductID == subProds[i].ProductId).FirstOrDefault(), item.Quantity, null, subProds[i].ProductIngredients);
                                }
                            }
                        }
                    }
                }               
            }

            // Success means CurrentCart ends with as many lines as the source. For example, 4
            // source lines where one 2-line menu could not be matched leave 2 lines and return
            // false, assuming CurrentCart started empty.
            return manager.CurrentCart.Lines.Count == lines.Count;
        }

        /// <summary>
        /// Adds one unit at a caller-given price, setting both UnitPrice and PVPvalue. It neither
        /// raises OnCartChanged nor clears SymeLioRequest.
        /// </summary>
        public void Add(SectionProductObject product, decimal PVPvalue)
        {
            CartItem newCartItem = new CartItem(null, product, 1, null, null, null, null, this);
            newCartItem.UnitPrice = PVPvalue;
            newCartItem.PVPvalue = PVPvalue;
            Lines.Add(newCartItem);
        }
        /// <summary>
        /// Same as the fixed-price Add, and also tags the line with LineFuelCode.
        /// </summary>
        public void AddFuelLine(SectionProductObject product, decimal PVPvalue, long lineFuelCode)
        {
            CartItem newCartItem = new CartItem(null, product, 1, null, null, null, null, this);
            newCartItem.UnitPrice = PVPvalue;
            newCartItem.PVPvalue = PVPvalue;
            newCartItem.LineFuelCode = lineFuelCode;
            Lines.Add(newCartItem);
        }

        /// <summary>
        /// Books a resource period, but only into a cart with no product lines. If Lines has any
        /// entry, it returns null and adds nothing. The price is taken from the resource's first
        /// period marked Selected.
        /// </summary>
        public CartResourceItem Add(ResourceMatrix resourceMatrix, ResourcePeriod resourcePeriod, DateTime startingTime, DateTime endingTime)
		{
            SymeLioRequest = null;
            if (this.Lines.Count > 0) return null;
			
			CartResourceItem cartResourceItem = new CartResourceItem(this, resourceMatrix, resourcePeriod, startingTime, endingTime, resourceMatrix.Resource.ResourcesPeriod.Where(x => x.Selected).FirstOrDefault().Price);
			this.Resources.Add(cartResourceItem);
			OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Added));

			return cartResourceItem;
		}

		/// <summary>
		/// Tells whether one more unit (quantity is fixed at 1) can be added. With neither stock
		/// nor a per-request maximum, the answer is always true. With only a maximum of 3: 2 units
		/// in the cart gives 2 &lt;= 2, true; 3 units gives false. With stock, remaining stock must
		/// be above zero, and any maximum must also hold.
		/// </summary>
		internal bool HasStock(SectionProductObject product)
		{
			bool hasStock = false;
			var quantity = 1;

			if (product.productStore.Stock == null && product.product.MaxQuantityPerRequest == null)
				return true;

			var allItems = QuantityInCart(product);

			if (product.productStore.Stock == null && product.product.MaxQuantityPerRequest != null)
				return (allItems <= (product.product.MaxQuantityPerRequest - quantity));

			if ((product.productStore.Stock - allItems) > 0 && product.product.MaxQuantityPerRequest != null)
				hasStock = (allItems <= (product.product.MaxQuantityPerRequest - quantity));
			else if ((product.productStore.Stock - allItems) > 0)
				hasStock = true;

			return hasStock;
		}

        /// <summary>
        /// A null or zero MaxQuantityPerRequest means no limit, because the comparison with 0 is
        /// false. With a limit of 5 and 3 units in the cart, adding 2 passes (5 &lt;= 5) and adding
        /// 3 fails.
        /// </summary>
        public bool ValidateMaxQuantityPerRequest(SectionProductObject product, decimal quantity)
        {
            if (product.product.MaxQuantityPerRequest > 0)
            {
                var total = QuantityInCart(product);

                return (total + quantity) <= product.product.MaxQuantityPerRequest;
            }

            return true;
        }

        /// <summary>
        /// Quantity in the cart that counts against the product's stock: the lines of its stock, or of the product itself when it has no stock id.
        /// </summary>
        private decimal QuantityInCart(SectionProductObject product)
        {
            // Products sharing a StockID are summed together. Two such products with 2 and 3 units
            // count as 5 against that stock.
            return (product.productStore.StockID == null ?
                this.Lines.Where(x => x.Product.product.ProductID == product.product.ProductID).Sum(s => s.Quantity) :
                this.Lines.Where(x => x.Product.productStore.StockID == product.productStore.StockID).Sum(s => s.Quantity));
        }

		/// <summary>
		/// Units still available. It returns 0 when there is no limit at all. With stock, it is
		/// stock minus the cart quantity, and any per-request maximum is ignored (stock 10, cart 4
		/// gives 6). The result goes negative when the cart holds more than the limit.
		/// </summary>
		internal decimal StockQuantity(SectionProductObject product)
		{
			if (product.productStore.Stock == null && product.product.MaxQuantityPerRequest == null)
				return 0;

			var allItems = QuantityInCart(product);
			if (product.productStore.Stock == null)
				return (product.product.MaxQuantityPerRequest.Value - allItems);
			return (product.productStore.Stock.Value - allItems);
		}

        public List<SectionProductObject> GetProductsByMenu(long menuId, ref int level, out string levelDescription, out int minProducts, out int maxProducts)
        {
            // level is passed by reference, so the caller sees whatever level
            // SectionProductMenu.GetProductsByMenu settles on.
            return SectionProductMenu.GetProductsByMenu(this.manager, this.storeId, this, menuId, ref level, out levelDescription, out minProducts, out maxProducts);
        }

        /// <summary>
        /// Removes a line and, recursively, every line whose ParentId is its Id. With
        /// removeLinkedLines, lines whose LinkedLineId is its Id go too. Every exception, including
        /// the in-payment refusal, is caught and ignored, so a refused removal leaves the cart
        /// unchanged without telling the caller.
        /// </summary>
        public void Remove(CartItem item, bool runUpdate = true, bool removeLinkedLines = false)
        {
            SymeLioRequest = null;
            try
            {
                if (this.StatusCart == StatusCartEnum.PaymentBegins)
                {
                    throw new Exception("Cart in payment");
                }
                    
                item.Remove();
                this.Lines.Remove(item);

                // Children are looked up after their parent leaves Lines. They still match by
                // ParentId.
                var linkedItem = this.Lines.Where(x => x.ParentId == item.Id).ToList();
                if (linkedItem != null && linkedItem.Any())
                {
                    foreach(var it in linkedItem)
                    {
                        // Child removals pass runUpdate false, so only the top call raises a
                        // Removed event. removeLinkedLines is passed down so linked lines of
                        // children are removed as well.
                        this.Remove(it, false, removeLinkedLines);
                    }
                }

                if (removeLinkedLines)
                {
                    linkedItem = this.Lines.Where(x => x.LinkedLineId == item.Id).ToList();
                    if (linkedItem != null && linkedItem.Any())
                    {
                        foreach (var it in linkedItem)
                        {
                            this.Remove(it, false, removeLinkedLines);
                        }
                    }
                }

                if (this.SuggestionProductsPending.Count > 0)
                {
                    // ToList takes a snapshot, so entries can be removed from
                    // SuggestionProductsPending while iterating. Pending suggestions for the
                    // removed product are dropped.
                    foreach (var pending in this.SuggestionProductsPending.ToList().Where(x => x.Key.product.ProductID == item.Product.product.ProductID))
                        this.SuggestionProductsPending.Remove(pending);
                }

                if (runUpdate)
                {
                    OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Removed, item));
                }
            }
            catch(Exception ex)
            {
				
            }
        }

		public void Remove(CartResourceItem item, bool runUpdate = true)
		{
            SymeLioRequest = null;
            try
            {
                if (this.StatusCart == StatusCartEnum.PaymentBegins)
                {
                    throw new Exception("Cart in payment");
                }

                this.Resources.Remove(item);
                // The resource's zone is notified so listeners on its matrix see the freed period.
                item.resourceMatrix.Zone.OnMatrixChanged(EventArgs.Empty);
                OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Removed));
            }
            catch (Exception ex)
            {

            }
		}

        /// <summary>
        /// Steps back from the last entry in Lines, taken by list position rather than by Line
        /// number. It returns the product list to offer again at that entry's menu level, or null
        /// for a top-level line. On an empty cart the indexing throws, the catch swallows it, and
        /// the defaults are returned with null.
        /// </summary>
        public List<SectionProductObject> RemoveLast(out string levelDescription, out List<SectionProductObject> removed, out int minProducts, out int maxProducts)
        {
            SymeLioRequest = null;
            levelDescription = null;
            List<SectionProductObject> prodLevelToReturn = null;
            removed = null;
            maxProducts = 1;
            minProducts = 1;
            try
            {
                if (this.StatusCart == StatusCartEnum.PaymentBegins)
                {
                    throw new Exception("Cart in payment");
                }
                    
                var item = Lines[Lines.Count - 1];
                removed = new List<SectionProductObject>() { item.Product };
                // For a menu component, the products of its menu level are fetched first. Then the
                // lines parented by it, and every top-level menu line numbered after it, are
                // removed, along with their pending suggestions.
                if (item.ParentId != null)
                {
                    int level = item.MenuLevel.Value;
                    prodLevelToReturn = GetProductsByMenu(item.MenuId.Value, ref level, out levelDescription, out minProducts, out maxProducts);
                    foreach (var itemToRemove in this.Lines.Where(x => x.ParentId == item.Id || (x.Product.IsMenu && x.ParentId == null && x.Line > item.Line)).ToList())
                    {
                        itemToRemove.Remove();
                        Lines.Remove(itemToRemove);

                        if (this.SuggestionProductsPending.Count > 0)
                        {
                            foreach (var pending in this.SuggestionProductsPending.ToList().Where(x => x.Key.product.ProductID == itemToRemove.Product.product.ProductID))
                                this.SuggestionProductsPending.Remove(pending);
                        }
                    }
                }
                else
                {
                    // A top-level line is removed by position, which is the same entry read above.
                    item.Remove();
                    Lines.RemoveAt(Lines.Count - 1);

                    if (this.SuggestionProductsPending.Count > 0)
                    {
                        foreach (var pending in this.SuggestionProductsPending.ToList().Where(x => x.Key.product.ProductID == item.Product.product.ProductID))
                            this.SuggestionProductsPending.Remove(pending);
                    }
                }

                // A level that offered a single product had no real choice, so the step back
                // continues past it. It also continues when the component sits at level 0. The
                // recursive call overwrites every out value.
                if ((prodLevelToReturn != null && prodLevelToReturn.Count() == 1) || (item.ParentId != null && item.MenuLevel == 0))
                {
                    return this.RemoveLast(out levelDescription, out removed, out minProducts, out maxProducts);
                }

                // Only a call that does not recurse raises the Removed event, for the entry it
                // removed last.
                OnCartChanged(new CartChangedEventArgs(CartChangedEventArgs.ChangeTypes.Removed, item));
            }
            catch(Exception ex)
            {
				
            }

            return prodLevelToReturn;
        }
        #endregion

        #endregion
    }
}
