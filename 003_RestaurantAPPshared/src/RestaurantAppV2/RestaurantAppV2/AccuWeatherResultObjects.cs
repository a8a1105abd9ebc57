using System.Collections.Generic;
using System.Diagnostics;

namespace RestaurantApp
{
    // Location JSON response
    [DebuggerDisplay("{LocalizedName}")]
    public class AccuWeatherLocationResultObject
    {
        public string Key { get; set; }
        public string LocalizedName { get; set; }
        public string EnglishName { get; set; }
        public AccuWeatherRegionObject Region { get; set; }
        public AccuWeatherCountryObject Country { get; set; }
        public AccuWeatherGeoPositionObject GeoPosition { get; set; }
        public List<AccuWeatherSupplementalAdminAreasObject> SupplementalAdminAreas { get; set; }
    }

    // One-hour forecast JSON response
    [DebuggerDisplay("{IconPhrase}")]
    public class AccuWeatherHourlyForecastResultObject
    {
        public string DateTime { get; set; }
        public int WeatherIcon { get; set; }
        public string IconPhrase { get; set; }
        public AccuWeatherTemperatureValueObject Temperature { get; set; }
        public int PrecipitationProbability { get; set; }
    }
}
