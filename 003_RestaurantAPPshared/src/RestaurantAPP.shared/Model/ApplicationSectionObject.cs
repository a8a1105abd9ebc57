/*
 * Wraps one application section under the property name section.
 */
namespace RestaurantApp.Model
{
    public class ApplicationSectionObject
    {
        public ApplicationSection section { get; set; }
    }
}
