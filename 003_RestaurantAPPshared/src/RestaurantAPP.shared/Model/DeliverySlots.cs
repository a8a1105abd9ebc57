/*
 * Describes delivery slot capacity for a company on one date and slot type, with counts of used
 * and available slots and audit fields, and loads the list for a store.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class DeliverySlots : GenericObject
    {
        public int CompanyID { get; set; }
        public DateTime SlotDate { get; set; }
        public int DeliverySlotTypeId { get; set; }
        public int Quantity { get; set; }
        public string DeliverySlotTypeDesc { get; set; }
        public int SlotsUsed { get; set; }
        public int SlotsAvailable { get; set; }
        public DateTime CreationDate { get; set; }
        public string CreationUser { get; set; }
        public DateTime UpdateDate { get; set; }
        public string UpdateUser { get; set; }

        /// <summary>
        /// Builds the query from store.store.StoreID and deserializes the GET reply. A null store
        /// throws here, and request errors reach the caller.
        /// </summary>
        public static List<DeliverySlots> GetDeliverySlots(Manager manager, StoreObject store)
        {
            string url = "api/query/GetDeliverySlots?storeID={0}";
            url = string.Format(url,store.store.StoreID);
            return Utils.Deserialize<List<DeliverySlots>>( manager.http.getRestResponse(url));
        }
    }
}
