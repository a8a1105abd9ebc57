/*
 * Wraps three read-only calls to a remote weather service and maps their JSON replies onto plain
 * data classes. Each public method builds a relative query string with the shared key and an
 * optional language, sends a GET through one shared HttpClient, and checks the status before
 * deserializing the body. A non-success status throws with the code and raw body, while a body
 * that fails to parse yields null. The classes below hold no logic and exist only as Json.NET
 * targets, with Metric and Imperial variants of each measured quantity.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using Xamarin.Essentials;
using System.Diagnostics;

namespace RestaurantApp
{
    /// <summary>
    /// Owns one HttpClient for its lifetime, and all three methods send their requests through it,
    /// so instances can be reused for many calls.
    /// </summary>
    public class AccuWeather
    {
        // https://developer.accuweather.com/user/me/apps
        static string ApiKey
        {
            // Returns the same fixed value on every call, and each query string appends it as the
            // apikey parameter.
            get
            {
                return "YOUR_ACCUWEATHER_API_KEY";
            }
        }

        /// <summary>
        /// Set once in the constructor with a base address, which lets the methods below pass
        /// relative paths.
        /// </summary>
        HttpClient HttpClient { get; set; }

        /// <summary>
        ///     Gets location information based on latitude and longitude.
        /// </summary>
        /// <returns>The location.</returns>
        /// <param name="latitude">Latitude.</param>
        /// <param name="longitude">Longitude.</param>
        /// <param name="language">Language.</param>
        public async Task<AccuWeatherLocationResultObject> GetLocation(double latitude, double longitude, string language = "")
        {
            // Stays null if deserialization throws, so callers must handle a null result even
            // after a successful HTTP status.
            AccuWeatherLocationResultObject resultObject = null;

            // Invariant culture keeps the decimal point fixed, so 47.6 is sent as 47.6 rather than
            // 47,6, which would blur the comma that separates latitude from longitude in q.
            var queryString = $"locations/v1/cities/geoposition/search?q={latitude.ToString(CultureInfo.InvariantCulture)}," +
                    $"{longitude.ToString(CultureInfo.InvariantCulture)}&apikey={ApiKey}";

            // A null, empty or whitespace language adds nothing, and the service then picks its
            // own default.
            if (!string.IsNullOrWhiteSpace(language))
                queryString += $"&language={language}";

            // The path has no leading slash, so it resolves under the base address set in the
            // constructor.
            var response = await HttpClient.GetAsync(queryString);

            // The body is read before the status check so that an error reply's text can go into
            // the exception message.
            string jsonResponse = await response.Content.ReadAsStringAsync();

            // A 401 reply, for example, produces the message API returned 401 Unauthorized
            // followed by the quoted body.
            if (!response.IsSuccessStatusCode)
                throw new Exception($"API returned {(int)response.StatusCode} {response.StatusCode}, \"{jsonResponse}\"");

            // A parse failure is caught and dropped here, leaving resultObject as null, rather
            // than propagating to the caller.
            try
            {
                resultObject = JsonConvert.DeserializeObject<AccuWeatherLocationResultObject>(jsonResponse);
            }
            catch (Exception ex)
            {
                var exception = ex.Message;
            }
            return resultObject;
        }


        /// <summary>
        ///     Gets the one hour sampled forecast.
        ///     https://developer.accuweather.com/accuweather-forecast-api/apis/get/forecasts/v1/hourly/1hour/%7BlocationKey%7D
        /// </summary>
        /// <returns>The forecast.</returns>
        /// <param name="locationKey">The location key.</param>
        public async Task<AccuWeatherHourlyForecastResultObject> GetForecast(string locationKey, string language = "")
        {
            // Follows the same build, send, check and parse steps as GetLocation, differing only
            // in path and result type.
            AccuWeatherHourlyForecastResultObject resultObject = null;

            // The location key is inserted into the path unescaped, so it must already be safe for
            // use in a URL.
            var queryString = $"forecasts/v1/hourly/1hour/{locationKey}?apikey={ApiKey}";


            if (!string.IsNullOrWhiteSpace(language))
                queryString += $"&language={language}";

            var response = await HttpClient.GetAsync(queryString);

            string jsonResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new Exception($"API returned {(int)response.StatusCode} {response.StatusCode}, \"{jsonResponse}\"");

            try
            {
                resultObject = JsonConvert.DeserializeObject<AccuWeatherHourlyForecastResultObject>(jsonResponse);
            }
            catch (Exception ex)
            {
                var exception = ex.Message;
            }


            return resultObject;
        }

        /// <summary>
        ///     Gets the current condition.
        ///     https://developer.accuweather.com/accuweather-current-conditions-api/apis/get/currentconditions/v1/{locationKey}
        /// </summary>
        /// <returns>The current condition.</returns>
        /// <param name="locationKey">The location key.</param>
        public async Task<List<AccuWeatherCurrentConditionResultObject>> GetCurrentCondition(string locationKey, string language = "")
        {
            // The reply is a JSON array, so the target is a list, and it stays null when parsing
            // fails.
            List<AccuWeatherCurrentConditionResultObject> resultObjects = null;

            // details=true asks the service for the extended fields, such as wind, visibility and
            // pressure, that the result class declares.
            var queryString = $"currentconditions/v1/{locationKey}?apikey={ApiKey}&details=true";

            if (!string.IsNullOrWhiteSpace(language))
                queryString += $"&language={language}";

            var response = await HttpClient.GetAsync(queryString);

            string jsonResponse = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new Exception($"API returned {(int)response.StatusCode} {response.StatusCode}, \"{jsonResponse}\"");

            try
            {
                resultObjects = JsonConvert.DeserializeObject<List<AccuWeatherCurrentConditionResultObject>>(jsonResponse);
            }
            catch (Exception ex)
            {
                var exception = ex.Message;
            }
            return resultObjects;
        }

        /// <summary>
        /// No request can be sent before this runs, because every method dereferences HttpClient.
        /// </summary>
        public AccuWeather()
        {
            HttpClient = new HttpClient();
            HttpClient.BaseAddress = new Uri("https://dataservice.accuweather.com/");
        }
    }

    // Objects to Hold Location JSON Responses
    [DebuggerDisplay("{LocalizedName}")]
    public class AccuWeatherRegionObject
    {
        /// <summary>
        /// Property names match the JSON field names, which Json.NET binds without attributes and
        /// without regard to case.
        /// </summary>
        public string ID { get; set; }
        public string LocalizedName { get; set; }
        public string EnglishName { get; set; }
    }

    [DebuggerDisplay("{LocalizedName}")]
    public class AccuWeatherCountryObject
    {
        public string ID { get; set; }
        public string LocalizedName { get; set; }
        public string EnglishName { get; set; }
    }

    [DebuggerDisplay("Lat: {Latitude}, Lon: {Longitude}")]
    public class AccuWeatherGeoPositionObject
    {
        /// <summary>
        /// Plain doubles in degrees, read from the reply as numbers rather than strings.
        /// </summary>
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public AccuWeatherElevationObject Elevation { get; set; }
    }

    /// <summary>
    /// Holds the same elevation in two unit systems, so Metric.Value and Imperial.Value describe
    /// one height.
    /// </summary>
    [DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherElevationObject
    {
        public AccuWeatherElevationValueObject Metric { get; set; }
        public AccuWeatherElevationValueObject Imperial { get; set; }
    }

    [DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherElevationValueObject
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// UnitType is the service's numeric unit code and is kept as a raw integer alongside the
        /// readable Unit string.
        /// </summary>
        public int UnitType { get; set; }
    }

    [DebuggerDisplay("{LocalizedName}")]
    public class AccuWeatherSupplementalAdminAreasObject
    {
        /// <summary>
        /// Level orders this entry among the supplemental administrative areas that sit beneath the
        /// main region.
        /// </summary>
        public int Level { get; set; }
        public string LocalizedName { get; set; }
        public string EnglishName { get; set; }
    }

    [DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherTemperatureObject
    {
        public AccuWeatherTemperatureValueObject Metric { get; set; }
        public AccuWeatherTemperatureValueObject Imperial { get; set; }
    }

    [DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherTemperatureValueObject
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public int UnitType { get; set; }
    }

    /*
     * Current Condition Helper Objects
     */

    public class AccuWeatherCurrentConditionResultObject
    {
        /// <summary>
        /// The local observation time is kept as raw text, while EpochTime below gives the same
        /// moment in seconds since the Unix epoch.
        /// </summary>
        public string LocalObservationDateTime { get; set; }
        public long EpochTime { get; set; }
        public string WeatherText { get; set; }
        public int WeatherIcon { get; set; }
        public string IsDayTime { get; set; } // bool
        public AccuWeatherTemperatureObject Temperature { get; set; }

        /// <summary>
        /// RealFeel and its shade variant reuse the temperature shape, so each carries both Metric
        /// and Imperial values.
        /// </summary>
        public AccuWeatherTemperatureObject RealFeelTemperature { get; set; }
        public AccuWeatherTemperatureObject RealFeelTemperatureShade { get; set; }

        /// <summary>
        /// Relative humidity arrives as a whole-number percentage.
        /// </summary>
        public int RelativeHumidity { get; set; }

        public AccuWeatherDewPointObject DewPoint { get; set; }

        public AccuWeatherWindObject Wind { get; set; }
        public AccuWeatherWindObject WindGust { get; set; }

        public int UVIndex { get; set; }
        public string UVIndexText { get; set; }

        public AccuWeatherVisibilityObject Visibility { get; set; }
        public string ObstructionsToVisibility { get; set; }

        public int CloudCover { get; set; }
        public AccuWeatherCeilingObject Ceiling { get; set; }
        public AccuWeatherPressureObject Pressure { get; set; }
        public AccuWeatherPressureTendencyObject PressureTendency { get; set; }
        /// <summary>
        /// Describes how the temperature has changed against the reading from 24 hours earlier.
        /// </summary>
        public AccuWeatherTemperatureDepartureObject Past24HourTemperatureDeparture { get; set; }

        public AccuWeatherTemperatureObject ApparentTemperature { get; set; }
        public AccuWeatherTemperatureObject WindChillTemperature { get; set; }
        public AccuWeatherTemperatureObject WetBulbTemperature { get; set; }
        /// <summary>
        /// Precipitation for the last hour, kept separate from the longer PrecipitationSummary
        /// below.
        /// </summary>
        public AccuWeatherPrecipitationObject Precip1hr { get; set; }

        public AccuWeatherPrecipitationSummaryObject PrecipitationSummary { get; set; }
        public AccuWeatherTemperatureSummaryObject TemperatureSummary { get; set; }

        public string MobileLink { get; set; }
        public string Link { get; set; }
    }

    [DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherDewPointObject
    {
        public AccuWeatherDewPointValueObject Metric { get; set; }
        public AccuWeatherDewPointValueObject Imperial { get; set; }
    }

    [DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherDewPointValueObject
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public int UnitType { get; set; }
    }

    [DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherWindObject
    {
        public AccuWeatherWindDirectionObject Direction { get; set; }
        public AccuWeatherWindSpeedObject Speed { get; set; }
    }

    [DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherWindDirectionObject
    {
        /// <summary>
        /// Degrees gives the bearing as a number, while Localized and English give its text label
        /// in the requested language and in English.
        /// </summary>
        public double Degrees { get; set; }
        public string Localized { get; set; }
        public string English { get; set; }
    }

    [DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherWindSpeedObject
    {
        /// <summary>
        /// Wind speed uses the Metric and Imperial pair pattern, so the same speed is reported in
        /// both units.
        /// </summary>
        public AccuWeatherWindSpeedValueObject Metric { get; set; }
        public AccuWeatherWindSpeedValueObject Imperial { get; set; }
    }

    [DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherWindSpeedValueObject
    {
        public double Value { get; set; }
        public string Unit { get; set; }
        public int UnitType { get; set; }
    }

    [DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherVisibilityObject
    {
        public AccuWeatherVisibilityValueObject Metric { get; set; }
        public AccuWeatherVisibilityValueObject Imperial { get; set; }
    }

    [DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherVisibilityValueObject
    {
        /// <summary>
        /// Visibility distance, expressed in whatever unit the accompanying Unit string names.
        /// </summary>
        public double Value { get; set; }
        public string Unit { get; set; }
        public int UnitType { get; set; }
    }
}
