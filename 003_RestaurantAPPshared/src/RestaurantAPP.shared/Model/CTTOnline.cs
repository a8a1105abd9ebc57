/*
 * Lists the logged-in user's documents and fetches one document's image through the server's
 * document endpoints, and supplies a JSON date converter for a fixed day-month-year text format.
 * Both fetches make no request and return an empty result when no user is logged in, and they
 * swallow request errors.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace RestaurantApp.Model
{
    public class CTTOnlineDocs : GenericObject
    {
        public string DocumentId { get; set; }
        public string DocumentNumber { get; set; }
        public DateTime DocDate { get; set; }
        public string SymeLioProcessID { get; set; }
        public int Total { get; set; }
        public long? StoreID { get; set; }
        public string StoreName { get; set; }


        /// <summary>
        /// Posts the filter object as JSON and sorts the reply newest first by DocDate; with no
        /// logged-in user it returns an empty list without sending a request.
        /// </summary>
        public static List<CTTOnlineDocs> GetCTTOnlineDocs(Manager manager, CTTOnlineRequestObj request)
        {
            List<CTTOnlineDocs> items = new List<CTTOnlineDocs>();

            if (!manager.UserLogged)
            {
                return items;
            }

            string url = "api/cttonline/getlist";

            try
            {
                var content = new System.Net.Http.StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                items = Utils.Deserialize<List<CTTOnlineDocs>>(manager.http.postRestResponse(url, content, false));
                 return items.OrderByDescending(x=> x.DocDate).ToList();                
            }
            catch (Exception)
            {

            }

            return items;
        }

        /// <summary>
        /// Returns the raw reply text for one document, or null when no user is logged in or the
        /// request throws.
        /// </summary>
        public static string GetCTTOnlineDocImage(Manager manager, string documentID)
        {
            if (!manager.UserLogged)
            {
                return null;
            }

            string url = "api/cttonline/getdocumentimage";

            try
            {
                // The body is a hand-built JSON object with a single DocumentId field.
                var content = new System.Net.Http.StringContent("{\"DocumentId\":\"" + documentID + "\"}", Encoding.UTF8, "application/json");
                return manager.http.postRestResponse(url, content, false);
            }
            catch (Exception)
            {

            }

            return null;
        }
    }

    /// <summary>
    /// Filter posted to the list endpoint: a card code, a tax number and a date window.
    /// </summary>
    public class CTTOnlineRequestObj
    {
        public string CodCartao { get; set; }
        public string TaxNumber { get; set; }
        public DateTime AfterDate { get; set; }
        public DateTime BeforeDate { get; set; }

    }

    /// <summary>
    /// Converts DateTime values to and from text in the fixed Format below.
    /// </summary>
    public class CustomDateTimeConverter : DateTimeConverterBase
    {
        private const string Format = "dd. MM. yyyy HH:mm";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToString(Format));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token reads back as null. Text that does not match Format exactly under the
            // invariant culture reads as the current local time instead of failing.
            if (reader.Value == null) { return null; }
            if (DateTime.TryParseExact(reader.Value.ToString(), Format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime dt))
            {
                return dt;
            }

            return DateTime.Now;
        }
    }

}
