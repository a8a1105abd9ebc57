/*
 * A language record plus a loader. GetLanguages deserializes the whole response body from the
 * languages endpoint as a list. A null or empty body yields an empty list, and any exception
 * yields null. Callers must therefore handle a filled list, an empty list and null.
 */
using System;
using System.Collections.Generic;

namespace RestaurantApp.Model
{
    public class Language : GenericObject
    {
        public enum LanguageEnum
        {
            pt_PT = 1,
            en_GB = 2,
            es_ES = 3
        }
        
        public int LanguageID { get; set; }
        public string LanguageName { get; set; }
        public string Locale { get; set; }
       
        public static List<Language> GetLanguages(Manager manager)
        {
            string url = "api/query/GetLanguages";
            try
            {
                string response = manager.http.getRestResponse(url);
                if (!string.IsNullOrEmpty(response))
                    return Utils.Deserialize<List<Language>>(response);
                else
                    return new List<Language>();
            }
            catch (Exception ex)
            {
                //ignore the error, try later
                return null;
            }
        }

    }
}
