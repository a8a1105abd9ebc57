/*
 * Restaurant characteristic kinds are numbered explicitly from 1, so zero matches no named member.
 */
using Newtonsoft.Json;

namespace RestaurantApp.Model
{
    public enum CharacteristicEnum
    {
        WiFi = 1,
        CuisineTypes = 2
    }
}
