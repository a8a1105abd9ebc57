/*
 * Json.NET targets for the local-weather response. Each class mirrors one JSON object, and the
 * lowercase property names follow the response field names.
 */
using System.Collections.Generic;

namespace WorldWeatherOnline.LocalWeather
{
    public class ClimateAverageElement
    {
        public List<MonthElement> month { get; set; }
    }
    /// <summary>
    /// A list stays null when the response omits it.
    /// </summary>
    public class DataElement
    {
        public List<RequestElement> request { get; set; }
        public List<CurrentConditionElement> current_condition { get; set; }
        public List<WeatherElement> weather { get; set; }
        public List<ClimateAverageElement> ClimateAverages { get; set; }
    }
    public class RequestElement
    {
        public string type { get; set; }
        public string query { get; set; }
    }
    public class WeatherDescElement
    {
        public string value { get; set; }
    }
    public class WeatherIconUrlElement
    {
        public string value { get; set; }
    }
    /// <summary>
    /// Top-level object. GetLocalWeatherInfo returns its data member.
    /// </summary>
    public class RootElement
    {
        public DataElement data { get; set; }
    }
}
