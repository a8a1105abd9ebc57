/*
 * Turns flat family records into family objects that pair a family with its translation. It links
 * them into a tree by parent ID, and each node's products are filtered by store, stock and group
 * order. Stock comes either from a blocking production query per family or from an already fetched
 * list. The second path raises per-product events when cart stock status flips. SetSubFamilies
 * must run before SectionProductFamilyHasProducts, because it is the only code here that fills
 * SubFamilies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace RestaurantApp.Model
{
    /// <summary>
    /// Treats two family objects as equal when their nested ProductFamilyIDs match; a null
    /// productFamily throws.
    /// </summary>
    class ProductFamilyComparer : IEqualityComparer<SectionProductFamilyObject>
    {
        public bool Equals(SectionProductFamilyObject x, SectionProductFamilyObject y)
        {
            return x.productFamily.ProductFamilyID == y.productFamily.ProductFamilyID;
        }

        public int GetHashCode(SectionProductFamilyObject obj)
        {
            return obj.productFamily.ProductFamilyID.GetHashCode();
        }

    }

    public class SectionProductFamily : GenericObject
    {
        public long ProductFamilyID { get; set; }
        public long CompanyID { get; set; }
        public long? ProductFamilyParentID { get; set; }
        public Boolean Published { get; set; }
        public string Image { get; set; }
        public string Image2 { get; set; }
        public string ProductFamilyExternalName { get; set; }
        public int Position { get; set; }
        public Boolean ProductsHasImages { get; set; }
        public int? ProdutionTableValidation { get; set; }
        public string Color { get; set; }
        public string Tag { get; set; }
        public string ProductFamilyExternalID { get; set; }

        /// <summary>
        /// When this is null, the getter substitutes a fixed default transform string, so a null
        /// ImageTransform passed by Convert still reads back as a value.
        /// </summary>
        public string imageTransform;
        public string ImageTransform
        {
            get
            {
                if (imageTransform == null)
                    return "c_lpad";
                return imageTransform;
            }
            set { imageTransform = value; }
        }

    }
    /// <summary>
    /// Flat record carrying family and translation fields together; Convert splits each one into a
    /// family and a translation.
    /// </summary>
    public class SectionProductFamilyOb
    {
        public long ProductFamilyID { get; set; }
        public long CompanyID { get; set; }
        public long? ProductFamilyParentID { get; set; }
        public Boolean Published { get; set; }
        public string Image { get; set; }
        public string Image2 { get; set; }
        public string ProductFamilyExternalName { get; set; }
        public int Position { get; set; }
        public string ImageTransform { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Boolean ProductsHasImages { get; set; }
        public int? ProdutionTableValidation { get; set; }
        public string Color { get; set; }
        public string Tag { get; set; }
        public string ProductFamilyExternalID { get; set; }

        /// <summary>
        /// Each record becomes a family object sharing the given manager. The translation Name
        /// falls back to ProductFamilyExternalName when Name is null. SubFamilies, AllProducts and
        /// StoreID stay unset until SetSubFamilies or the caller fills them.
        /// </summary>
        public static List<SectionProductFamilyObject> Convert(Manager manager, List<SectionProductFamilyOb> list)
        {
            return list.Select(x=>new SectionProductFamilyObject() 
            {
                manager = manager,
                productFamily = new SectionProductFamily() 
                { 
                    CompanyID = x.CompanyID,
                    Image = x.Image , 
                    Image2 = x.Image2,
                    ImageTransform = x.ImageTransform, 
                    Position= x.Position, 
                    ProductFamilyExternalName = x.ProductFamilyExternalName,
                    ProductFamilyID = x.ProductFamilyID, 
                    ProductFamilyParentID = x.ProductFamilyParentID, 
                    ProductsHasImages = x.ProductsHasImages,
                    ProdutionTableValidation = x.ProdutionTableValidation,
                    Color = x.Color,
                    Published = x.Published,
                    Tag = x.Tag,
                    ProductFamilyExternalID = x.ProductFamilyExternalID
                    },
                productFamilyTranslation = new SectionProductFamilyTranslation()
                { 
                    Name= x.Name != null ? x.Name : x.ProductFamilyExternalName, 
                    Description = x.Description 
                }
            }).ToList();
        }
    }
    public class SectionProductFamilyObject
    {
        public Manager manager { get; set; }
        public SectionProductFamily productFamily { get; set; }
        public SectionProductFamilyTranslation productFamilyTranslation { get; set; }

        /// <summary>
        /// Filled only by SetSubFamilies, with children ordered by Position and pruned of empty
        /// non-production branches.
        /// </summary>
        public List<SectionProductFamilyObject> SubFamilies { get; set; }
        public List<SectionProductObject> AllProducts { get; set; }
        /// <summary>
        /// When non-null, this list decides both which products getBase returns and their order,
        /// replacing ordering by Position.
        /// </summary>
        public List<SectionProductGroupProduct> FamilyProductGroup { get; set; }

        /// <summary>
        /// Set to true at the start of the query-based UpdateStock, before the request, so it stays
        /// true even if the request fails.
        /// </summary>
        public Boolean StockInit { get; set; }
        /// <summary>
        /// A value of 0 or less makes getBase return the given list without store filtering or
        /// reordering.
        /// </summary>
        public long StoreID { get; set; }

        /// <summary>
        /// For production-validated families, only products whose Stock is above 0 pass. For
        /// example, stocks of 0 and 3 keep just the second product. Stock is read from AllProducts'
        /// own objects before getBase swaps in the store's instances.
        /// </summary>
        public List<SectionProductObject> Products
        {
            get
            {
                if (productFamily.ProdutionTableValidation != null)
                {
                    List<SectionProductObject> ProductsWithStock = AllProducts?.Where(p => p.productStore.Stock > 0)?.ToList();

                    return getBase(ProductsWithStock);

                }
                else
                {
                    return getBase(AllProducts);
                }
            }
        }

        /// <summary>
        /// Joins the store's product list in manager._PRODUCTS_ with the given products by
        /// ProductID and returns the store's objects, not the ones passed in. The query is deferred
        /// and is re-run for each FirstOrDefault lookup. With a group list, products follow the
        /// list's order, and IDs with no match are skipped. For example, a group list of [7, 3, 9]
        /// with 9 filtered out gives [7, 3]. An empty group list yields an empty result rather than
        /// the Position order.
        /// </summary>
        private List<SectionProductObject> getBase(List<SectionProductObject> products)
        {
            if (StoreID <= 0)
                return products;

            var invisibleStore = from prods in manager._PRODUCTS_[StoreID]
                                 join prodsFilter in products on prods.product.ProductID equals prodsFilter.product.ProductID
                                 select prods;

            var newProds = new List<SectionProductObject>();

            if (FamilyProductGroup != null)
            {
                foreach (var item in FamilyProductGroup)
                {
                    var prod = invisibleStore.FirstOrDefault(query => query.product.ProductID == item.ProductID);
                    if (prod is null)
                        continue;
                    newProds.Add(prod);
                }
                return newProds;
            }
            else
            {
                return invisibleStore.OrderBy(x => x.product.Position).ToList();
            }
        }
        public Boolean IsDailyMenuFamily { get; set; }
        public Boolean ShowProductImages { get { return productFamily.ProductsHasImages; } }

        /// <summary>
        /// Searches recursively: true if this family or any descendant at any depth has a non-empty
        /// Products list.
        /// </summary>
        internal Boolean SectionProductFamilyHasProducts()
        {
            if (Products.Count > 0)
                return true;

            foreach (SectionProductFamilyObject fam in SubFamilies)
            {
                if (fam.Products.Count > 0)
                    return true;

                if (fam.SectionProductFamilyHasProducts())
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Picks the children whose parent ID equals this family's ID and orders them by Position.
        /// For each child, it sets the store, recurses, assigns the child's products ordered by
        /// Position, and fetches production stock unless localStock is set. This node's own StoreID
        /// and AllProducts are left for the caller. Parent links must form a tree, since a family
        /// that is its own ancestor recurses without end.
        /// </summary>
        public void SetSubFamilies(IEnumerable<SectionProductFamilyObject> all, IEnumerable<SectionProductObject> products, StoreObject store, Boolean localStock)
        {

            SubFamilies = all.Where(x => x.productFamily.ProductFamilyParentID == productFamily.ProductFamilyID).ToList();

            SubFamilies = SubFamilies.OrderBy(x => x.productFamily.Position).ToList();
            foreach (SectionProductFamilyObject obj in SubFamilies)
            {
                obj.StoreID = store.store.StoreID;
                obj.SetSubFamilies(all, products, store, localStock);
                obj.AllProducts = products.Where(x => x.product.ProductFamilyID == obj.productFamily.ProductFamilyID).OrderBy(p => p.product.Position).ToList();
                // Stock is fetched with a blocking request, one per production-validated family.
                if (obj.productFamily.ProdutionTableValidation != null && !localStock)
                    obj.UpdateStock(store.store.StoreID, (int)obj.productFamily.ProdutionTableValidation);
            }
            // Production-validated families are kept even when empty, because their visible
            // products depend on stock that can change later.
            SubFamilies = SubFamilies.Where(y => y.SectionProductFamilyHasProducts() || y.productFamily.ProdutionTableValidation != null).ToList();
        }



        /// <summary>
        /// Blocks on the HTTP call through .Result. Each product takes qnt and stockID from the
        /// first entry whose code equals its ProductExternalID, or 0 if none matches. For example,
        /// an entry {code "A", qnt 4, stockID 9} gives product A stock 4 and StockID 9, and product
        /// B gets 0 and 0. A null result leaves stock unchanged, and any exception is swallowed
        /// midway.
        /// </summary>
        public void UpdateStock(long storeID, int produtionTableValidation)
        {
            try
            {
                StockInit = true;
                string url = "api/query/productInProduction?storeID={0}&produtionTableValidation={1}";
                url = string.Format(url, storeID, produtionTableValidation);

                var result = manager.http.GetRestResponseAsync<List<ProductInproduction>>(url).Result;
                if (result != null)
                {
                    foreach (var p in AllProducts)
                    {
                        var stock = result.Where(x => x.code == p.product.ProductExternalID);
                        p.productStore.Stock = stock.Select(q => q.qnt).DefaultIfEmpty(0).FirstOrDefault();
                        p.productStore.StockID = stock.Select(q => q.stockID).DefaultIfEmpty(0).FirstOrDefault();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies an already fetched stock list using the same first-match-or-0 rule. A null list
        /// zeroes every product's stock.
        /// </summary>
        public void UpdateStock(IEnumerable<ProductInproduction> result)
        {



            if (AllProducts == null)
                return;

            Boolean stockChangedDestination = false;
            Boolean stockChanged = false;

            try
            {
                foreach (var p in AllProducts)
                {
                    if (result is null)
                    {
                        p.productStore.Stock = default; // 0
                        continue;
                    }

                    // Cart stock status is captured before and after the update. An event fires
                    // only when it flips; for example, true before and false after raises
                    // OnStockChanged with false. With no cart, both stay false and no event fires.
                    if (manager.CurrentCart != null)
                    {
                        stockChangedDestination = manager.CurrentCart.HasStock(p);
                    }

                    var stock = result
                                    .Where(x => x.code == p.product.ProductExternalID);
                    p.productStore.Stock = stock.Select(q => q.qnt)
                                            .DefaultIfEmpty(0)
                                            .FirstOrDefault();
                    p.productStore.StockID = stock.Select(q => q.stockID)
                                            .DefaultIfEmpty(0)
                                            .FirstOrDefault();

                    if (manager.CurrentCart != null)
                        stockChanged = manager.CurrentCart.HasStock(p);

                    if (stockChangedDestination != stockChanged)
                        p.OnStockChanged(new StockChangedArgs(stockChanged));
                }
            }
            catch { } //Needed, if not in production it will break
        }
    }

    /// <summary>
    /// Wraps a single int value.
    /// </summary>
    class Scalar
    {
        public int Value { get; set; }
    }
}
