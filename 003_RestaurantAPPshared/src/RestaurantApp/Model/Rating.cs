/*
 * Client-side model and REST helpers for ratings. Ratings are fetched from the rating API, read
 * from the response's Data array and sorted for display. Posting or removing a rating is followed
 * by a refetch. For type 1 that refetch also writes the vote count and overall score into the
 * store that the Manager returns, so Rate and Unrate refresh that store as a side effect. Requests
 * go through manager.http, Rate and Unrate need manager.user to be set, and failures are turned
 * into null, false or an empty overall object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RestaurantApp.Model
{
    public class Rating
    {
        public long Id { get; set; }
        public int ClientId { get; set; }
        public double Stars { get; set; }
        public long RatingResourceId { get; set; }
        public long ResourceId { get; set; }
        public string Text { get; set; }
        public bool Published { get; set; }
        public List<RatingCategory> Categories { get; set; }
        public string ClientName { get; set; }
        public string Image { get; set; }
        public string StoreImage { get; set; }
        public string Title { get; set; }
        public string StoreName { get; set; }
        public long StoreId { get; set; }
        public string CreationDate { get; set; }
        /*order by comment first */
        public int order { get { return Title != null && Title.Length > 0 ? 1 : 0; } }
        /// <summary>
        /// Calendar day of CreationDate with the time dropped. DateTime.Parse throws on a null or
        /// unparseable string, and this property is read while GetRatings sorts.
        /// </summary>
        public DateTime RatingDate { get { return DateTime.Parse(CreationDate).Date; } }

        public static List<Rating> GetRatings(Manager manager, long typeId, long resourceId)
        {
            // typeId chooses the endpoint. Type 2 adds resourcesForStoreId with the same
            // resourceId before formatting, type 3 replaces the whole query with the client
            // endpoint, and any other value uses the plain getall query.
            string query = "/api/rating/getall?typeId={0}&resourceId={1}";
            if (typeId == 2)
                query = query + "&resourcesForStoreId=" + resourceId;  // where type =2 is store, resourceid is storeId, else the resource for the store id
            query = string.Format(query, typeId, resourceId);

            if (typeId == 3)
            {
                query = "/api/rating/GetAllForClient?clientId={0}";

                query = string.Format(query, resourceId);
            }
            List<Rating> ratings = new List<Rating>();
            try
            {
                string json = manager.http.getRestResponse(query);
                JObject stuff = JObject.Parse(json);
                // The ratings sit under the response's Data array. If Data is missing or is not an
                // array, the next line throws and the method returns null.
                JArray data = stuff["Data"] as JArray;
                ratings = Utils.Deserialize<List<Rating>>((data as JArray).ToString());

                // For type 1 a second request fetches the overall score, and the vote count is set
                // to the number of ratings just returned. An exception here also makes the method
                // return null.
                if (typeId == 1)
                {
                    //update store and get overall
                    StoreObject store = manager.GetStore(resourceId);
                    store.store.TotalVotes = ratings.Count;
                    store.ratingOverall = GetRatingsOverall(manager, typeId, resourceId);
                }
            }

            catch (Exception ex)
            {
                return null;
            }
            // LINQ ordering is stable, so the second sort puts titled ratings first while keeping
            // the newest day first within each group. For example, untitled today, titled
            // yesterday and titled today sort as titled today, titled yesterday, untitled today.
            return ratings.OrderByDescending(x => x.RatingDate).OrderByDescending(x => x.order).ToList();
        }

        public static RatingOverall GetRatingsOverall(Manager manager, long typeId, long resourceId)
        {
            string query = "/api/rating/overall?typeId={0}&resourceId={1}";
            query = string.Format(query, typeId, resourceId);
            RatingOverall ratings = new RatingOverall();
            try
            {
                string json = manager.http.getRestResponse(query);
                // Parsing first makes malformed JSON throw before deserializing. On any failure
                // the empty RatingOverall created above is returned, so the result is never null.
                JObject stuff = JObject.Parse(json);
                ratings = Utils.Deserialize<RatingOverall>(json);
            }

            catch (Exception ex)
            {

            }
            return ratings;
        }

        public static bool Rate(Manager manager, string text, long typeId, long resourceId, string title, int stars)
        {
            // The int converts to int?, so this overload always sends Stars and never sends
            // Categories.
            return Rate(manager, null, text, typeId, resourceId, title, stars);
        }

        public static bool Rate(Manager manager, List<Rate> rates, string text, long typeId, long resourceId, string title, int? stars)
        {
            string query = "/api/rating/rate";

            if (manager.user == null)
            {
                throw new UserException("User not found");

            }

            // The body is built by hand: every field is followed by a comma, and the last comma is
            // trimmed before the object is closed.
            string postData = "{";
            postData = postData + "\"ResourceId\":" + resourceId + ",";
            postData = postData + "\"TypeId\":" + typeId + ",";
            if (stars != null)
                postData = postData + "\"Stars\":" + stars + ",";
            // Text and Title pass through JsonText so that quotes and control characters are
            // escaped, and null is sent as an empty string.
            postData = postData + "\"Text\":\"" + JsonText(text) + "\" ,";
            postData = postData + "\"Title\":\"" + JsonText(title) + "\" ,";
            if (rates != null)
            {
                postData = postData + "\"Categories\":" + "[";
                foreach (Rate rate in rates)
                {
                    postData = postData + "{\"RatingCategoryId\":" + rate.RatingCategoryId + ",";
                    // The comma replace keeps the decimal point that JSON needs under cultures
                    // such as de-DE, where 3.5 formats as 3,5.
                    postData = postData + "\"Stars\":" + rate.Stars.ToString("0.0").Replace(",", ".") + "},";
                }
                // With an empty rates list the last character is the opening bracket, not a comma,
                // so nothing is trimmed and Categories is sent as an empty array.
                if (postData.EndsWith(","))
                    postData = postData.Substring(0, postData.Length - 1);
                postData = postData + "]}";
            }
            else
            {
                if (postData.EndsWith(","))
                    postData = postData.Substring(0, postData.Length - 1);
                postData = postData + "}";
            }
            try
            {
                System.Net.Http.HttpContent content = new System.Net.Http.StringContent(postData,
                                                                                       System.Text.Encoding.UTF8, "application/json");
                manager.http.postRestResponse(query, content);
                // This refetch updates the store's totals for type 1. Its result is discarded and
                // it catches its own errors, so only a failed post returns false.
                Rating.GetRatings(manager, typeId, resourceId);
                return true;
            }
            catch (Exception ex)
            { return false; }
        }

        public static bool Unrate(Manager manager, long ratingTypeID, long resourceID)
        {
            if (manager.user == null)
            {
                throw new UserException("User not found");

            }

            try
            {
                // The parameters travel in the query string, and no body is sent.
                manager.http.postRestResponse("/api/rating/unrate?ratingTypeID=" + ratingTypeID + "&resourceID=" + resourceID, null);
                Rating.GetRatings(manager, ratingTypeID, resourceID);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private static string JsonText(string value)
        {
            // JsonConvert.ToString returns a quoted, escaped JSON literal, and stripping the outer
            // quotes leaves text that can be placed between quotes. For example, say "hi" becomes
            // say \"hi\".
            string quoted = JsonConvert.ToString(value ?? "");
            return quoted.Substring(1, quoted.Length - 2);
        }

    }

    public class RatingCategory
    {
        public long RatingId { get; set; }
        public long RatingCategoryId { get; set; }
        public double Stars { get; set; }
        public string Name { get; set; }
        public int TotalVotes { get; set; }

    }
    public class Rate
    {
        public long RatingCategoryId { get; set; }
        public double Stars { get; set; }

    }
    public class CategoryOverall
    {
        public int RatingCategoryId { get; set; }
        public string Name { get; set; }
        public double Stars { get; set; }
        public int TotalVotes { get; set; }
        public string UpdateDate { get; set; }
    }
    public class RatingOverall : GenericObject
    {
        public int ResourceId { get; set; }
        public int TypeId { get; set; }
        public double Stars { get; set; }
        public int TotalVotes { get; set; }
        public List<CategoryOverall> Categories { get; set; }
        public List<StarsGroup> StarsGroup { get; set; }
        public string UpdateDate { get; set; }
    }
    public class StarsGroup
    {
        public int Stars { get; set; }
        public int Count { get; set; }
    }
}
