/*
 * Builds the extras that can be attached to one resource type in a store by combining the store's
 * extra rules with the resource type definitions fetched for them. Get needs a store that
 * manager.GetStore can return for storeID.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class ResourceExtra : GenericObject
    {
        public long? ID { get; set; }
        public long ResourceTypeID { get; set; }
        public long ResourceTypeExtraID { get; set; }
        public int MaxAllowed { get; set; }
        public decimal? Price { get; set; }
        public ResourceType Resource { get; set; }

        public static List<ResourceExtra> Get(Manager manager, long storeID, long resourceTypeID)
        {
            // Keeps the store's extra rules for the requested type, where each rule's
            // ResourceTypeExtraID names a type that can be added.
            var resourceTypeExtras =
                manager.GetStore(storeID).ResourcesExtra.Where(x => x.ResourceTypeID == resourceTypeID);

            var resourceTypes =
                ResourceType
                .Get(
                  manager,
                  storeID,
                  resourceTypeExtras.Select(x => x.ResourceTypeExtraID));

            // Inner join: rules whose extra type is not among the fetched types are dropped, and a
            // type that matches several rules yields one entry per rule. Each Resource is a new
            // object carrying the manager and storeID, and ID is left unset.
            var resourceExtras = resourceTypeExtras.Join(
                resourceTypes, e => e.ResourceTypeExtraID, r => r.ResourceTypeID, (e, r) =>
                new ResourceExtra
                {
                    MaxAllowed = e.MaxAllowed,
                    Price = e.Price,
                    Resource =
                        new ResourceType
                        {
                            Capacity = r.Capacity,
                            manager = manager,
                            Description = r.Description,
                            Name = r.Name,
                            ResourceTypeID = r.ResourceTypeID,
                            CompanyID = r.CompanyID,
                            ProductID = r.ProductID,
                            Type = r.Type,
                            StoreID = storeID
                        },
                    ResourceTypeExtraID = e.ResourceTypeExtraID,
                    ResourceTypeID = e.ResourceTypeID
                }
                ).ToList();

            return resourceExtras;
        }
    }
}
