/*
 * Empty base class that many model types derive from; it adds no members.
 */
namespace RestaurantApp.Model
{
    public class GenericObject
    {
    }
}
