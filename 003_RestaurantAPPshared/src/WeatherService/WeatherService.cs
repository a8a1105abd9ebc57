/*
 * Client for the World Weather Online premium API that fetches local and marine weather for a
 * coordinate. One HttpClient with the service base address is built in the static constructor and
 * shared by both calls. Each call formats the coordinates, adds the key and query options to a
 * relative URL, and sends a GET. A non-success response throws an exception carrying the status
 * code and body. Otherwise Json.NET parses the JSON into the matching RootElement and its data
 * member is returned.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using WorldWeatherOnline.LocalWeather;
using WorldWeatherOnline.MarineWeather;

namespace WorldWeatherOnline
{
    public static class WorldWeatherOnline {

        /// <summary>
        /// Value sent as the key query parameter on every request.
        /// </summary>
        private static string ApiKey
        {
            get
            {
                return "YOUR_WORLDWEATHERONLINE_API_KEY";
            }
        }

        private static HttpClient HttpClient { get; set; }

        /// <summary>
        /// Runs once before first use, so both methods share one client.
        /// </summary>
        static WorldWeatherOnline()
        {
            HttpClient = new HttpClient() { BaseAddress = new Uri("https://api.WorldWeatherOnline.com/") };
        }

        public static async Task<LocalWeather.DataElement> GetLocalWeatherInfo(double latitude, double longitude) {

            await Task.Yield();

            var lat = latitude.ToString();
            var lon = longitude.ToString();

            // double.ToString uses the current culture, so a comma-decimal culture gives 38,72.
            // Replacing commas yields 38.72, which keeps the comma between latitude and longitude
            // unambiguous.
            if (lat.Contains(",") || lon.Contains(","))
            {
                lat = lat.Replace(",", ".");
                lon = lon.Replace(",", ".");
            }

            string url = "premium/v1/weather.ashx?key=" + ApiKey + "&q=" + lat + "," + lon +
                "&num_of_days=1&date=today&date_format=iso8601&tp=1&format=json";

            var response = await HttpClient.GetAsync(url);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(String.Format(
                    "World Weather Online API returned {0} {1}, \"{2}\"",
                    (int)response.StatusCode,
                    response.StatusCode,
                    content));
            }

            LocalWeather.RootElement respData = null;

            // A parse failure is caught here and leaves respData null.
            try
            {
                respData = JsonConvert.DeserializeObject<LocalWeather.RootElement>(content);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return respData.data;
        }
        /// <summary>
        /// Follows the same flow as GetLocalWeatherInfo, but calls the marine endpoint and adds
        /// tide=yes.
        /// </summary>
        public static async Task<MarineWeather.DataElement> GetMarineWeatherInfo(double latitude, double longitude)
        {

            await Task.Yield();

            var lat = latitude.ToString();
            var lon = longitude.ToString();

            if (lat.Contains(",") || lon.Contains(","))
            {
                lat = lat.Replace(",", ".");
                lon = lon.Replace(",", ".");
            }

            string url = "premium/v1/marine.ashx?key=" + ApiKey + "&q=" + lat + "," + lon +
                "&tp=1&tide=yes&format=json";

            var response = await HttpClient.GetAsync(url);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                throw new Exception(String.Format(
                    "World Weather Online API returned {0} {1}, \"{2}\"",
                    (int)response.StatusCode,
                    response.StatusCode,
                    content));
            }

            MarineWeather.RootElement respData = null;

            try
            {
                respData = JsonConvert.DeserializeObject<MarineWeather.RootElement>(content);
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return respData.data;
        }

    }
}
