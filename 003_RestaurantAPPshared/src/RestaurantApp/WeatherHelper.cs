/*
 * Holds weather readings that each carry a metric and an imperial value, plus a BeachCondition
 * type built from WorldWeatherOnline results. A BeachCondition gets its data from the static async
 * GetBeachCondition, which fetches local weather and then marine weather for the same coordinates
 * and stores both privately. Its public properties recompute on every read. They take the first
 * day's record and, for hourly values, the slot matching the current local hour. Text values are
 * parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorldWeatherOnline;

namespace RestaurantApp
{
    [System.Diagnostics.DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherCeilingObject
    {
        public AccuWeatherCeilingValueObject Metric { get; set; }

        public AccuWeatherCeilingValueObject Imperial { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherCeilingValueObject
    {
        public double Value { get; set; }

        public string Unit { get; set; }

        public int UnitType { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherPressureObject
    {
        public AccuWeatherPressureValueObject Metric { get; set; }

        public AccuWeatherPressureValueObject Imperial { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherPressureValueObject
    {

        public double Value { get; set; }

        public string Unit { get; set; }

        public int UnitType { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherPressureTendencyObject
    {
        public string LocalizedText { get; set; }

        public string Code { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherTemperatureDepartureObject
    {
        public AccuWeatherTemperatureDepartureValueObject Metric { get; set; }

        public AccuWeatherTemperatureDepartureValueObject Imperial { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherTemperatureDepartureValueObject
    {
        public double Value { get; set; }

        public string Unit { get; set; }

        public int UnitType { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("Metric: {Metric.Value}, Imperial: {Imperial.Value}")]
    public class AccuWeatherPrecipitationObject
    {
        public AccuWeatherPrecipitationValueObject Metric { get; set; }

        public AccuWeatherPrecipitationValueObject Imperial { get; set; }
    }

    [System.Diagnostics.DebuggerDisplay("{Value}{Unit}")]
    public class AccuWeatherPrecipitationValueObject
    {
        public double Value { get; set; }

        public string Unit { get; set; }

        public int UnitType { get; set; }
    }

    /// <summary>
    /// Gives precipitation totals over trailing windows from one hour to twenty-four. Each window
    /// has its own metric and imperial amounts.
    /// </summary>
    public class AccuWeatherPrecipitationSummaryObject
    {
        public AccuWeatherPrecipitationObject PastHour { get; set; }

        public AccuWeatherPrecipitationObject Past3Hours { get; set; }

        public AccuWeatherPrecipitationObject Past6Hours { get; set; }

        public AccuWeatherPrecipitationObject Past9Hours { get; set; }

        public AccuWeatherPrecipitationObject Past12Hours { get; set; }

        public AccuWeatherPrecipitationObject Past18Hours { get; set; }

        public AccuWeatherPrecipitationObject Past24Hours { get; set; }
    }

    /// <summary>
    /// Gives the temperature range seen over trailing six-, twelve- and twenty-four-hour windows.
    /// </summary>
    public class AccuWeatherTemperatureSummaryObject
    {
        public AccuWeatherTemperatureRangeObject Past6HourRange { get; set; }

        public AccuWeatherTemperatureRangeObject Past12HourRange { get; set; }

        public AccuWeatherTemperatureRangeObject Past24HourRange { get; set; }
    }

    /// <summary>
    /// Holds the low and high readings of one trailing window.
    /// </summary>
    public class AccuWeatherTemperatureRangeObject
    {
        public AccuWeatherTemperatureObject Minimum { get; set; }

        public AccuWeatherTemperatureObject Maximum { get; set; }
    }

    public class BeachCondition
    {
        /// <summary>
        /// Stays null until GetBeachCondition assigns it. Reading UVIndex on an instance built with
        /// the default constructor therefore throws NullReferenceException.
        /// </summary>
        private WorldWeatherOnline.LocalWeather.DataElement WeatherObject { get; set; }

        /// <summary>
        /// Every property except UVIndex reads from this marine result. It too is null until
        /// GetBeachCondition sets it.
        /// </summary>
        private WorldWeatherOnline.MarineWeather.DataElement MarineWeatherObject { get; set; }

        public double WaterTemperature
        {
            get
            {
                // DateTime.Now.Hour ranges from 0 to 23 and picks the hourly slot. At 14:30 it
                // reads entry 14, so the hourly data must hold an entry for each hour up to the
                // current one.
                return Convert.ToDouble(MarineWeatherObject.weather[0].hourly[DateTime.Now.Hour].waterTemp_C, System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        public double AirTemperature
        {
            get
            {
                return Convert.ToDouble(MarineWeatherObject.weather[0].hourly[DateTime.Now.Hour].tempC, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public List<TimeSpan> HighTides
        {
            get
            {
                // Only the first tides record of the first day is searched. The type match is
                // exact and case-sensitive. Each time must fit "h:mm tt": "6:05 PM" becomes
                // 18:05:00, and any other shape throws FormatException. The result is empty if no
                // entry is HIGH.
                return MarineWeatherObject.weather[0].tides[0].tide_data.Where(query => query.tide_type == "HIGH").Select(query => DateTime.ParseExact(query.tideTime, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay).ToList();
            }
        }

        public List<TimeSpan> LowTides
        {
            get
            {
                // Works like HighTides, keeping only entries typed exactly "LOW".
                return MarineWeatherObject.weather[0].tides[0].tide_data.Where(query => query.tide_type == "LOW").Select(query => DateTime.ParseExact(query.tideTime, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay).ToList();
            }
        }

        public double WindSpeed
        {
            // in kmph
            get
            {
                // Reads the same current-hour slot as WaterTemperature and AirTemperature.
                return Convert.ToDouble(MarineWeatherObject.weather[0].hourly[DateTime.Now.Hour].windspeedKmph, System.Globalization.CultureInfo.InvariantCulture);
            }
        }


        public int UVIndex
        {
            get
            {
                // Unlike the hourly values, this is one daily figure taken from the local weather
                // result rather than the marine one.
                return Convert.ToInt32(WeatherObject.weather[0].uvIndex, System.Globalization.CultureInfo.InvariantCulture);
            }
        }




        /// <summary>
        /// The two requests run one after the other, local weather first. If the first fails, the
        /// marine request is never made. Each catch rethrows the exception unchanged, so any
        /// failure reaches the caller and no half-filled BeachCondition is returned.
        /// </summary>
        public static async Task<BeachCondition> GetBeachCondition(double latitude, double longitude)
        {
            var beachCondition = new BeachCondition();

            try
            {
                beachCondition.WeatherObject = await WorldWeatherOnline.WorldWeatherOnline.GetLocalWeatherInfo(latitude, longitude);
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                beachCondition.MarineWeatherObject = await WorldWeatherOnline.WorldWeatherOnline.GetMarineWeatherInfo(latitude, longitude);
            }
            catch (Exception)
            {
                throw;
            }


            return beachCondition;
        }
    }


}
