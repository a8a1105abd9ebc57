/*
 * Holds the free-text value entered for one characteristic at a store.
 */
namespace RestaurantApp.Model
{
    public class CharacteristicsFreeText : GenericObject
    {
        public int CharacteristicId { get; set; }
        public string Characteristic { get; set; }
        public long StoreId { get; set; }
        public string Value { get; set; }

    }
}
