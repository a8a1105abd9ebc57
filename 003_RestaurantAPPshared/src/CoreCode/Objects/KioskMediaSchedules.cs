/*
 * One scheduled media item for a company, optionally narrowed to a store and a kiosk, with a
 * content type, a content value, a required start date and a nullable end date.
 */
using System;


namespace RestaurantApp.Model
{
    public class KioskMediaSchedules
    {
        public long KioskContentDateID { get; set; }

        public long CompanyID { get; set; }

        public long? StoreID { get; set; }

        public long? KioskID { get; set; }

        public short ContentType { get; set; }

        public string ContentValue { get; set; }
       
        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

    }
}
