/*
 * Declares no members, so an instance carries no data.
 */
namespace RestaurantApp.Model
{
    public class Characteristic
    {
    }
}
