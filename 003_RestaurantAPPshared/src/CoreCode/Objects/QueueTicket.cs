/*
 * A client's queue ticket in one zone, with its call status and the zone details. NumberShort
 * gives the last three digits of Number for display.
 */
using System;

namespace RestaurantApp.Model
{
    public class QueueTicket
    {
        public long ID { get; set; }
        public long ZoneID { get; set; }
        public long ClientID { get; set; }
        public int LanguageID { get; set; }
        public long? Number { get; set; }

        /// <summary>
        /// Number is turned into text and only its last three characters are parsed. For example,
        /// 12345 gives 345, and 1007 gives 7 because the leading zero is lost. A null Number
        /// becomes an empty string, so the result is 0.
        /// </summary>
        public long NumberShort
        {
            get
            {
                string strNumber = Number.ToString();
                if (strNumber.Length > 3)
                {
                    return int.Parse(strNumber.Substring(strNumber.Length - 3));
                }
                return Number.GetValueOrDefault();
            }
        }
        public int? Persons { get; set; }
        public bool Called { get; set; }
        public DateTime? CallDate { get; set; }
        public bool SentWarning { get; set; }
        public long ApplicationID { get; set; }
        public QueueZone ZoneInformation { get; set; }
    }
}
