/*
 * Holds one option's characteristic text in one language, keyed by option id and language id.
 */
namespace RestaurantApp.Model
{
    public class CharacteristicOptionTranslation : GenericObject
    {
        public long? ID { get; set; }
        public int CharacteristicOptionId { get; set; }
        public int LanguageId { get; set; }
        public string Characteristic { get; set; }
    }
}
