/*
 * Describes a delivery slot that can still be booked, with its hour range, delivery value, product
 * id and delay, and loads the slots available for a store and a cart value.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class DeliverySlotsAvailable : GenericObject
    {
        public int CompanyID { get; set; }
        public int DeliverySlotTypeId { get; set; }
        public DateTime SlotDate { get; set; }
        public int Quantity { get; set; }
        public string DeliverySlotTypeDesc { get; set; }
        public int SlotsUsed { get; set; }
        public int SlotsAvailable { get; set; }
        public string FromHour { get; set; }
        public string ToHour { get; set; }
        public decimal? DeliveryValue { get; set; }
        public long? DeliveryProductId { get; set; }
        public int? DeliverySlotDelay { get; set; }

        public static List<DeliverySlotsAvailable> GetDeliverySlotsAvailable(Manager manager, StoreObject store, decimal cartValue)
        {
            string url = "api/query/GetDeliverySlotsAvailable?storeID={0}&CartValue={1}";
            // The cart value is written with two decimals, and any comma becomes a dot, so 12.5
            // under a comma culture goes from "12,50" to "12.50". The format emits no thousands
            // separator.
            url = string.Format(url, store.store.StoreID,cartValue.ToString("0.00").Replace(",", "."));
            return Utils.Deserialize<List<DeliverySlotsAvailable>>(manager.http.getRestResponse(url));
        }

    }
}
