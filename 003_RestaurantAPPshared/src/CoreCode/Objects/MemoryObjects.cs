/*
 * A shared store of object lists keyed by string. getIstance creates the instance on its first
 * call and returns that same instance afterwards, and the constructor starts it with an empty
 * dictionary.
 */
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class MemoryObjects
    {
        static MemoryObjects _Instance;
        public Dictionary<string, IEnumerable<GenericObject>> dictionary { get; set; }

        public MemoryObjects()
        {
            this.dictionary = new Dictionary<string, IEnumerable<GenericObject>>();
        }

        public static MemoryObjects getIstance()
        {
            if (_Instance == null)
            {
                _Instance = new MemoryObjects();
            }

            return _Instance;
        }

    }
}
