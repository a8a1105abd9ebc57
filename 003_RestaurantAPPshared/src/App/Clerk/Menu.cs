/*
 * Models a product's menu as numbered levels of selectable products, read from per-store menu data
 * through Menus.Get and manager._MENUS_ and combined with the manager's product and product-family
 * lists. GetMenu finds the menu for a product and walks its distinct levels in ascending order,
 * asking GetProductsByMenu for each level's products. GetProductsByMenu joins the level's rows
 * with the store's exclusion-filtered products, drops products held back by production stock
 * rules, and sets each product's menu price. When a level comes out empty for reasons other than
 * stock, it moves on to the next level through its ref argument. The file also holds
 * nutritional-value, result-payload and product/store key types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RestaurantApp.Model
{
    public class SectionProductMenu : GenericObject
    {
        public long ProductMenuID { get; set; }
        public long ProductID { get; set; }
        public string Name { get; set; }
        public string ExternalId { get; set; }
        public int? SplitMenuBy { get; set; }
        /// <summary>
        /// Returns the first menu whose ProductID matches, or null when there is none or its
        /// product list has a count of zero.
        /// </summary>
        public static SectionProductMenu get(Manager manager, long productID, long storeId)
        {
            var menu = Menus.Get(manager, storeId).SectionProductMenu.Where(x => x.ProductID == productID).FirstOrDefault();
            if (menu == null)
                return null;
            if (SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeId)?.Count <= 0)
                return null;
            return menu;
        }
        /// <summary>
        /// Looks up a menu by its own ID, not by product ID, and applies the same
        /// empty-product-list check as get.
        /// </summary>
        public static SectionProductMenu getById(Manager manager, long menuID, long storeId)
        {
            var menu = Menus.Get(manager, storeId).SectionProductMenu.Where(x => x.ProductMenuID == menuID).FirstOrDefault();
            if (SectionProductMenuProduct.getByProductMenuID(manager, menuID, storeId)?.Count <= 0)
                return null;
            return menu;
        }

        /// <summary>
        /// Builds the product list for one level of a menu. The level argument is passed by ref
        /// because an empty level is skipped by raising it and recursing. Callers compare it
        /// afterwards to see whether the requested level was replaced. The three out values
        /// describe the level actually returned.
        /// </summary>
        public static List<SectionProductObject> GetProductsByMenu(Manager manager, long storeID, Cart cart, long menuId, ref int level, out string levelDescription, out int minProducts, out int maxProducts)
        {
            List<SectionProductObject> prodReturn = new List<SectionProductObject>();
            List<SectionProductMenuProduct> detailsList = SectionProductMenuProduct.getByProductMenuID(manager, menuId, storeID, level);
            SectionProductMenu menu = getById(manager, menuId, storeID);

            // The delivery type comes from the cart when there is one. A null cart passes null.
            var products = manager.GetFiterExclusionsProducts(storeID, manager._PRODUCTS_[storeID], (int?)cart?.DeliveryType, false, 2);

            // Join products nad product Details
            var joinedList = products.Join(
                detailsList,
                prod => prod.product.ProductID,
                details => details.ProductID,
                (prod, details) => new ProductWithDetails<SectionProductObject, SectionProductMenuProduct>(prod, details)

             ).ToList()
            .OrderBy(x => x.prod.product.Position)
            .OrderBy(x => x.details.Position)
            .ToList();

            // Set when at least one product was skipped for lack of stock. The empty-result
            // handling below uses it to decide whether to try the next level.
            bool Stock = false;
            foreach (var p in joinedList)
            {
                // Families in the store list that share this product's family ID. These drive the
                // production-stock checks.
                var productsFamily = manager._PRODUCT_ALL_FAMILY_[storeID].Where(a => a.productFamily.ProductFamilyID == p.prod.product.ProductFamilyID).ToList();

                if (productsFamily != null && productsFamily.Count() > 0)
                {
                    // Verifica se tem o produto em producao ativada e com estoque
                    if (productsFamily.First().productFamily.ProdutionTableValidation != null)
                        if (cart?.HasStock(p.prod) != true)
                        {
                            if (productsFamily.Any(x => x.productFamily.ProdutionTableValidation != null) && (p.prod.productStore.Stock ?? 0) <= 0)
                                Stock = true;
                            continue;
                        }

                }

                if (productsFamily != null)
                {
                    // A product in a production-validated family is left out when its store stock
                    // is null or at most zero, even if the earlier cart check passed.
                    if (productsFamily.Any(x => x.productFamily.ProdutionTableValidation != null))
                    {
                        if ((p.prod.productStore.Stock ?? 0) <= 0)
                        {
                            Stock = true;
                            continue;
                        }
                    }
                }

                SectionProductObject newProd = new SectionProductObject();
                newProd = p.prod.Clone();
                // Menus with an ExternalId price each choice by the row's ExtraCost. Otherwise the
                // product's normal Price is used.
                newProd.MenuCost = menu.ExternalId != null ? p.details.ExtraCost : p.prod.Price;

                prodReturn.Add(newProd);

            }
            // ADD Min e Max Products
            var lvlConfig = SectionProductMenuLevel.get(manager, storeID, menuId, level);
            levelDescription = lvlConfig != null ? lvlConfig.Name : "";
            // Both limits are raised to at least 1, so a configured 0 becomes 1. A missing level
            // configuration gives 1 and 1.
            maxProducts = lvlConfig != null ? Math.Max(lvlConfig.MaxProducts, 1) : 1;
            minProducts = lvlConfig != null ? Math.Max(lvlConfig.MinProducts, 1) : 1;

            // An empty result caused by stock is returned as is, so the caller sees the same level
            // with no products rather than being moved on.
            if (Stock)
                if (prodReturn == null || !prodReturn.Any())
                {
                    return prodReturn;
                }

            if (prodReturn == null || prodReturn.Count == 0)
            {
                var levelGroups = SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeID);
                if (levelGroups != null && levelGroups.Count > 0)
                {
                    var maxLevel = levelGroups.Max(x => x.Level);
                    // Example: menu rows at levels 1, 2 and 3 and nothing joined at level 1. The
                    // level becomes 2 and the method runs again. This repeats until a level has
                    // products or the highest level is reached.
                    if (maxLevel > level)
                    {
                        level = level + 1;
                        return GetProductsByMenu(manager, storeID, cart, menuId, ref level, out levelDescription, out minProducts, out maxProducts);
                    }
                }
            }

            return prodReturn;
        }

        /// <summary>
        /// Returns one MenuLevel per level that yields products at its own number, or null when the
        /// product has no menu or the menu has no rows.
        /// </summary>
        public static List<MenuLevel> GetMenu(Manager manager, long storeID, long productID, bool calculateCombos = false)
        {
            List<MenuLevel> productMenu = new List<MenuLevel>();

            var levelText = "";
            SectionProductMenu menu = get(manager, productID, storeID);
            if (menu == null)
            {
                return null;
            }

            List<SectionProductMenuProduct> levelGroups = SectionProductMenuProduct.getByProductMenuID(manager, menu.ProductMenuID, storeID);

            if (levelGroups == null || levelGroups.Count == 0)
                return null;

            // Detalhes de cada LEVEL
            foreach (int item in levelGroups.GroupBy(menuP => menuP.Level).OrderBy(gLevel => gLevel.Key).Select(gLevel => gLevel.Key).ToList())
            {
                int currentLevelMenu = item;
                int minProducts;
                int maxProducts;
                // A copy of the level is passed so the loop variable is untouched when
                // GetProductsByMenu skips ahead.
                var products = GetProductsByMenu(manager, storeID, manager.CurrentCart, menu.ProductMenuID, ref currentLevelMenu, out levelText, out minProducts, out maxProducts);
                // A changed level means this one was empty and a later level was returned instead.
                // That later level gets its own iteration, so nothing is added here.
                if (currentLevelMenu != item)
                    continue;

                productMenu.Add(new MenuLevel
                {
                    Name = levelText == "" ? item.ToString() : levelText,
                    Level = currentLevelMenu,
                    Products = products,
                    MenuSize = menu.SplitMenuBy
                });
            }
            // When more than one combo is found, every level's MenuSize is overwritten, replacing
            // SplitMenuBy.
            if (calculateCombos)
            {
                var cQty = SectionProductMenu.GetCombos(productMenu);
                if (cQty > 1)
                {
                    foreach (var item in productMenu)
                    {
                        item.MenuSize = cQty;
                    }
                }
            }

            return productMenu;
        }
        /// <summary>
        /// Counts levels above 2 that offer at least one product also offered at level 1, plus one.
        /// Example: level 1 offers A and B, level 3 offers A, level 4 offers only C. The count is
        /// 1, so the result is 2.
        /// </summary>
        private static int GetCombos(List<MenuLevel> menu)
        {
            var lvlProd = menu.Where(x => x.Level == 1).SelectMany(x => x.Products).ToList();
            var lvlOthers = menu.Where(x => x.Level > 2).Where(q => q.Products.Any(x => lvlProd.Any(y => y.product.ProductID == x.product.ProductID))).ToList();

            return lvlOthers?.Count + 1 ?? 0;
        }



    }

    public class SectionProductMenuLevel : GenericObject
    {
        public long ProductMenuID { get; set; }
        public int LanguageId { get; set; }
        public int Level { get; set; }
        public string Name { get; set; }
        public int MaxProducts { get; set; }
        public int MinProducts { get; set; }
        /// <summary>
        /// Returns the name and product limits for one level of a menu, or null when that level has
        /// no configuration row.
        /// </summary>
        public static SectionProductMenuLevel get(Manager manager, long storeID, long productMenuID, int currentLevelMenu)
        {
            var rLevel = manager._MENUS_[storeID].SectionProductMenuLevel.Where(x => x.ProductMenuID == productMenuID && x.Level == currentLevelMenu).FirstOrDefault();

            return rLevel;
        }

    }

    public class SectionProductMenuProduct : GenericObject
    {
        public long? ID { get; set; }
        public long ProductMenuID { get; set; }
        public long ProductID { get; set; }
        public int Level { get; set; }
        public decimal ExtraCost { get; set; }
        public int Position { get; set; }
        /// <summary>
        /// The Level comparison is lifted to int?, so a null level matches no rows. Results are
        /// ordered by Position.
        /// </summary>
        public static List<SectionProductMenuProduct> getByProductMenuID(Manager manager, long productMenuID, long storeId, int? level)
        {
            var retorno = Menus.Get(manager, storeId).SectionProductMenuProduct.Where(x => x.ProductMenuID == productMenuID && x.Level == level);
            var tmp = retorno.ToList();
            var result = retorno.OrderBy(x => x.Position).ToList();
            return result;

        }
        /// <summary>
        /// Returns every row of the menu across all levels, without ordering. Callers use it for
        /// emptiness checks and to find the highest level.
        /// </summary>
        public static List<SectionProductMenuProduct> getByProductMenuID(Manager manager, long productMenuID, long storeId)
        {
            return Menus.Get(manager, storeId).SectionProductMenuProduct.Where(x => x.ProductMenuID == productMenuID).ToList();


        }
        /// <summary>
        /// Rows in any menu that list the given product at the given level. As above, a null level
        /// matches nothing.
        /// </summary>
        public static List<SectionProductMenuProduct> getByProductID(Manager manager, long productID, int? level, long storeId)
        {
            return Menus.Get(manager, storeId).SectionProductMenuProduct.Where(x => x.ProductID == productID && x.Level == level).ToList();
        }

    }


    public class SectionProductNutritionalValue
    {
        public long ItemID { get; set; }
        public long ProductID { get; set; }
        public decimal Value { get; set; }
        public string Name { get; set; }
        public ItemValueTypesEnum ItemValueType { get; set; }

        /// <summary>
        /// Unit of Value. Zero means no unit was set.
        /// </summary>
        public enum ItemValueTypesEnum
        {
            NotDefined = 0,
            WeightInGrams = 1,
            WeightInMilligrams = 2,
            EnergyInKilocalories = 3
        }
    }

    public class ProductsResult
    {
        public List<SectionProductOb> Products { get; set; }
        public List<StoreOB> Stores { get; set; }
        public List<SectionProductImage> Images { get; set; }
    }
    public class ProductInproduction
    {
        public long code { get; set; }
        public Decimal qnt { get; set; }
        public long stockID { get; set; }
        /// <summary>
        /// Starts with zero code and quantity. stockID keeps its default of zero.
        /// </summary>
        public ProductInproduction()
        {
            code = 0;
            qnt = Decimal.Zero;
        }
    }

    public class ProductStoreKey
    {
        public long Store { get; set; }
        public long Product { get; set; }
        /// <summary>
        /// Overloads object.Equals rather than overriding it, so it is only used when called with a
        /// ProductStoreKey argument.
        /// </summary>
        public bool Equals(ProductStoreKey other)
        {
            return this.Store == other.Store && Product == other.Product;
        }
    }
    public class ProductStoreKeyComparer : IEqualityComparer<ProductStoreKey>
    {

        public bool Equals(ProductStoreKey x, ProductStoreKey y)
        {
            // Uses the non-short-circuit &, so both fields are always compared. The result matches
            // ProductStoreKey.Equals.
            return x.Product == y.Product & x.Store == y.Store;
        }
        public int GetHashCode(ProductStoreKey obj)
        {
            // Hashes the text "Product|Store", for example "12|3" for product 12 in store 3, so
            // keys with equal fields share a hash code.
            return (obj.Product.ToString() + "|" + obj.Store.ToString()).GetHashCode();
        }

    }
    /// <summary>
    /// Bundle of every product-related list for a store, including the menu, level and menu-product
    /// rows the methods above read.
    /// </summary>
    public class ProductResult
    {
        public List<SectionProductOb> Products { get; set; }
        public List<SectionProductImage> Images { get; set; }
        public List<SectionProductMenu> ProductMenu { get; set; }
        public List<SectionProductMenuProduct> ProductMenuProduct { get; set; }
        public List<SectionProductMenuLevel> ProductMenuLevel { get; set; }
        public List<SectionProductFamilyOb> ProductFamily { get; set; }
        public List<SectionProductFamilyOb> ProductALLFamily { get; set; }
        public List<SectionProductSuggestion> ProductSuggestion { get; set; }
        public List<SectionProductIngredient> ProductIngredient { get; set; }
        public List<SectionProductNutritionalValue> ProductNutritionalValues { get; set; }
        public List<SectionProductDeliveryExclusion> ProductDeliveryExclusion { get; set; }
        public List<SectionProductDayExclusion> ProductDayExclusion { get; set; }
        public List<SectionProductCharacteristic> ProductCharacteristic { get; set; }
        public List<SectionProductUpgrade> ProductUpgrade { get; set; }
        public List<SectionProductAllergenProduct> ProductAllergen { get; set; }
        public List<SectionProductDailyForNextDays> ProductDailyForNextDays { get; set; }
        public List<SectionProductSupplier> ProductSupplier { get; set; }
        public List<SectionProductDailyTypeProducts> ProductDailyTypeProducts { get; set; }


        public List<SectionProductsTemplate> SectionProductsTemplates { get; set; }
        public List<SectionProductsTemplateProduct> SectionProductsTemplateProducts { get; set; }
        public List<SectionProductsTemplateProductExclusion> SectionProductsTemplateProductExclusions { get; set; }

        public List<SectionProductGroup> SectionProductGroups { get; set; }
        public List<SectionProductGroupProduct> SectionProductGroupProducts { get; set; }
        public List<SectionProductPackaging> SectionProductPackagings { get; set; }
        public List<SectionProductProductFamily> SectionProductProductFamily { get; set; }
        public List<SectionProductDailyForNextDays> ProductDailyStoreAll { get; set; }
    }
}
