namespace RestaurantApp
{
    // Location JSON response
    public class AccuWeatherLocationResultObject
    {
    }

    // One-hour forecast JSON response
    public class AccuWeatherHourlyForecastResultObject
    {
    }
}
