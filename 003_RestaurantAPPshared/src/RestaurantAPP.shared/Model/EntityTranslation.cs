/*
 * Holds an entity's description and business hours in one language.
 */
namespace RestaurantApp.Model
{
    public class EntityTranslation : GenericObject
    {
        /// <summary>
        /// Sets only Description; the ids and the language stay at their defaults.
        /// </summary>
        public EntityTranslation(string description)
        {
            Description = description;

        }

        public EntityTranslation()
        {
        }

        public long? ID { get; set; }
        public long EntityId { get; set; }
        public int LanguageId { get; set; }
        public string Description { get; set; }
        public string BusinessHour { get; set; }
    }
}
