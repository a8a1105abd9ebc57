/*
 * Bundles a store's menus, menu products and menu levels, caching them per store in the manager
 * and fetching them synchronously on first use. MenuLevel derives how many menus its products fill
 * from a fixed menu size.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RestaurantApp.Model
{
    public class Menus
    {
        public List<SectionProductMenu> SectionProductMenu { get; set; }
        public List<SectionProductMenuProduct> SectionProductMenuProduct { get; set; }
        public List<SectionProductMenuLevel> SectionProductMenuLevel { get; set; }


        public static Menus Get(Manager manager, long storeID)
        {
            Model.Menus productGroup = null;

            // The cache is keyed only by store, so the language used on the first fetch sticks for
            // later calls with another language.
            if (manager._MENUS_.TryGetValue(storeID, out productGroup))
            {
                return productGroup;
            }
            else
            {
                string requestUri = string.Format("api/query/GetMenus?storeid={0}&languageId={1}"
                    , storeID
                    , manager.CurrentLanguage.LanguageID);
                productGroup = Utils.Deserialize<Menus>(manager.http.getRestResponse(requestUri));
                manager._MENUS_.Add(storeID, productGroup);
                return productGroup;
            }
        }
    }

    public class MenuLevel
    {
        public string Name { get; set; }
        public List<SectionProductObject> Products { get; set; }
        public int Level { get; set; }
        public int? MenuSize { get; set; }
        /// <summary>
        /// Uses integer division: 10 products with MenuSize 3 give 3. A null MenuSize gives 1, and
        /// a MenuSize of 0 throws DivideByZeroException.
        /// </summary>
        public int MenuCount
        {
            get
            {
                if (MenuSize != null)
                {
                    return this.Products.Count / MenuSize.Value;
                }
                return 1;
            }
        }
        public string NameSubTitle { get; set; }
    }
}
