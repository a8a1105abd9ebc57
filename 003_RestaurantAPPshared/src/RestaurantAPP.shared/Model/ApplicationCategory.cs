/*
 * Names an application category, with an optional parent that nests it under another category.
 */
namespace RestaurantApp.Model
{
    public class ApplicationCategory
    {
        public int ApplicationCategoryID { get; set; }
        public int? ApplicationCategoryParentID { get; set; }
        public string Name { get; set; }
    }
}
