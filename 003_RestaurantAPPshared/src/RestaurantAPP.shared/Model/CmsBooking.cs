/*
 * Describes content items booked into named groups for display, with their text, image, dates and
 * the stores they apply to, and loads them from the server. Lists fetched without a group name are
 * cached per store in the manager's _CMS_ dictionary. Group lookups always go to the server.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class CmsBooking
    {
        public long CmsID { get; set; }
        public long CmsGroupID { get; set; }
        public int Position { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public string UsernameTest { get; set; }
        public bool Published { get; set; }
        public int KeyType { get; set; }
        public long EntityKey { get; set; }
        public bool? Highlight { get; set; }
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public List<CmsBookingStore> CmsStores { get; set; }
        public long? CompanyID { get; set; }

        /// <summary>
        /// Returns the cached list for storeId when no group name is given and an entry exists;
        /// otherwise it asks the server for the current language and store.
        /// </summary>
        public static List<CmsBooking> GetCmsBooking(Manager manager, long storeId, string CmsGroupName = null)
        {
            if (string.IsNullOrEmpty(CmsGroupName) && manager._CMS_.TryGetValue(storeId, out var list))
            {
                return list;
            }

            // The cache key is the store id alone, so a list cached under one language is still
            // returned after the language changes.
            string url = string.Format("api/cms/getbygroupname?languageID={0}&storeID={1}", manager.CurrentLanguage.LanguageID, storeId);

            if (!string.IsNullOrEmpty(CmsGroupName))
            {
                url += "&CmsGroupName=" + CmsGroupName;
            }

            // No try surrounds this call, so request or parse errors reach the caller.
            var response = Utils.Deserialize<List<CmsBooking>>(manager.http.getRestResponse(url));

            // Results filtered by group go straight back and never enter the cache.
            if (!string.IsNullOrEmpty(CmsGroupName))
            {
                return response;
            }

            // Adds or replaces the store's entry, then returns the list from the dictionary.
            if (manager._CMS_.ContainsKey(storeId))
            {
                manager._CMS_[storeId] = response;
            }
            else
            {
                manager._CMS_.Add(storeId, response);
            }

            return manager._CMS_[storeId];
        }

        /// <summary>
        /// Group names in the form the CmsGroupName argument takes.
        /// </summary>
        public static class GroupNames
        {
            public const string Brands = "Brands";
            public const string Club = "Club";
            public const string DeliveryInfo = "DeliveryInfo";
            public const string Destaques = "Destaques";
            public const string Faqs = "Faqs";
            public const string Help = "Help";
            public const string IconWebApp = "IconWebApp";
            public const string Kiosk = "Kiosk";
            public const string News = "News";
            public const string Premios = "Premios";
            public const string PrivacyPolicy = "PrivacyPolicy";
            public const string TakeawayInfo = "TakeawayInfo";
            public const string TermsConditions = "TermsConditions";
            public const string Work = "Work";
        }

        /// <summary>
        /// Numbered 1 to 6; KeyType is a plain int and matches these after a cast.
        /// </summary>
        public enum KeyTypeEnum
        {
            Company = 1,
            Brand = 2,
            Store = 3,
            Family = 4,
            Product = 5,
            ResourceZone = 6,
        }
    }

}
