/*
 * Groups the analytics events of one run of an app on a kiosk, together with the application,
 * company and store it ran for and an optional tag.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class ApplicationAnalyticsSession
    {
        public Guid SessionID { get; set; }
        public long ApplicationID { get; set; }
        public long KioskID { get; set; }
        public long CompanyID { get; set; }
        public long StoreID { get; set; }
        public string Tag { get; set; }
        public List<ApplicationAnalyticsEvent> Events { get; set; }

        /// <summary>
        /// Each new session gets a fresh random Guid and an empty Events list, so events can be
        /// added at once.
        /// </summary>
        public ApplicationAnalyticsSession(long applicationID, long kioskID, long companyID, long storeID, string tag = null)
        {
            SessionID = Guid.NewGuid();
            ApplicationID = applicationID;
            KioskID = kioskID;
            CompanyID = companyID;
            StoreID = storeID;
            Tag = tag;
            Events = new List<ApplicationAnalyticsEvent>();
        }
    }
}
