/*
 * Maps an entity type id to its type name.
 */
using System;

namespace RestaurantApp.Model
{
    public class EntityType : GenericObject
    { 
        public int EntityTypeID { get; set; }
        public string Type { get; set; }
    }
}
