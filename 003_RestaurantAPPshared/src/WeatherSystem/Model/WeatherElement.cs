/*
 * Declares JSON shapes for weather answers: the local element carries only a UV index as text, and
 * the marine element lists hourly readings and tides.
 */
using System.Collections.Generic;

namespace WorldWeatherOnline.LocalWeather
{
    public class WeatherElement
    {
        public string uvIndex { get; set; }
    }
    public class MonthElement
    {
    }
    public class CurrentConditionElement
    {
    }
}

namespace WorldWeatherOnline.MarineWeather
{
    public class WeatherElement
    {
        public List<HourlyElement> hourly { get; set; }
        public List<TidesElement> tides { get; set; }
    }
}
