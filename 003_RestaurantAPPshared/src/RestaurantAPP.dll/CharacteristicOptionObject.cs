/*
 * Pairs a characteristic option with its translation so both move as one value.
 */
namespace RestaurantApp.Model
{
    public class CharacteristicOptionObject : GenericObject
    {
        public CharacteristicOptionTranslation translate { get; set; }
        public CharacteristicOption option { get; set; }

    }
}
