/*
 * Names one option of a characteristic, tied to a characteristic id and a store.
 */
namespace RestaurantApp.Model
{
    public class CharacteristicOption : GenericObject
    {
        public int Id { get; set; }
        public int CharacteristicId { get; set; }
        public string Characteristic { get; set; }
        public long StoreId { get; set; }
    }
}
