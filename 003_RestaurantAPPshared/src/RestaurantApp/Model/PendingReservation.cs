/*
 * Holds one pending reservation's ID, contact details and total; DateT parses the raw date string
 * on each read and returns DateTime.MinValue when parsing fails.
 */
using System;

namespace RestaurantApp.Model
{
    public class PendingReservation
    {
        public long ResourceReservationID { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string date { get; set; }
        public DateTime DateT {
            get {
                DateTime result;
                result = new DateTime();
                DateTime.TryParse(this.date, out result);
                return result;
            }
        }
        public double Total { get; set; }
        

    }
}
