/*
 * Links a store to one characteristic option by their identifiers.
 */
namespace RestaurantApp.Model
{
    public class StoreCharacteristic:GenericObject
    {
        public long? ID { get; set; }
        public int StoreId { get; set; }
        public int CharacteristicOptionId { get; set; }
    }
}
