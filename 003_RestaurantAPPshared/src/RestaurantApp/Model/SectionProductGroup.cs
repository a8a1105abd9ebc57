/*
 * Plain data for a product group: its ID, name and image.
 */
using System.Net.Http.Headers;

namespace RestaurantApp.Model
{
    public class SectionProductGroup
    {
        public long ProductGroupID { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }

    }
}
