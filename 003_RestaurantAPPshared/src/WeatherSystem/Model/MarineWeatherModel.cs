/*
 * Json.NET targets for the marine-weather response read by GetMarineWeatherInfo. Every value
 * arrives as a string. HourlyElement and AstronomyElement add members that convert these strings
 * on each call, either to numbers for a chosen unit or to a TimeSpan from 12-hour clock text.
 * These members throw when the text cannot be parsed.
 */
using System;
using System.Collections.Generic;

namespace WorldWeatherOnline.MarineWeather
{
    /// <summary>
    /// Top-level object. Its data member is what GetMarineWeatherInfo returns.
    /// </summary>
    public class RootElement
    {
        public DataElement data { get; set; }
    }

    /// <summary>
    /// One forecast hour. Fields keep the raw response strings, and the typed members below parse
    /// them each time they are called.
    /// </summary>
    public class HourlyElement
    {
        /// <summary>
        /// NotDefined takes the default 0, followed by the sixteen compass points clockwise from
        /// North.
        /// </summary>
        public enum CardinalPoints
        {
            NotDefined,
            North,
            North_Northeast,
            Northeast,
            East_Northeast,
            East,
            East_Southeast,
            Southeast,
            South_Southeast,
            South,
            South_Southwest,
            Southwest,
            West_Southwest,
            West,
            West_Northwest,
            Northwest,
            North_Northwest
        }
        /// <summary>
        /// NotDefined is the default 0, and every getter that takes a unit rejects it.
        /// </summary>
        public enum MeasurementUnit
        {
            NotDefined,
            Metric,
            NonMetric
        }

        public string time { get; set; }
        public string tempC { get; set; }
        public string tempF { get; set; }
        public string windspeedMiles { get; set; }
        public string windspeedKmph { get; set; }
        public string winddirDegree { get; set; }
        public string winddirection { get; set; }
        public string winddir16Point { get; set; }
        public string weatherCode { get; set; }
        public List<WeatherDescElement> weatherDesc { get; set; }
        public List<WeatherIconUrlElement> weatherIconUrl { get; set; }
        public string precipMM { get; set; }
        public string humidity { get; set; }
        public string visibility { get; set; }
        public string pressure { get; set; }
        public string cloudcover { get; set; }
        public string sigHeight_m { get; set; }
        public string swellHeight_m { get; set; }
        public string swell_Height_ft { get; set; }
        public string swellDir { get; set; }
        public string swellDir16Point { get; set; }
        public string swellPeriod_secs { get; set; }
        public string waterTemp_C { get; set; }
        public string waterTemp_F { get; set; }

        /// <summary>
        /// Parses time with the invariant pattern h:mm tt, so "3:00 PM" gives 15:00:00. A null
        /// value or any other format is rethrown as an Exception whose inner exception is the
        /// original error.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                try
                {
                    return DateTime.ParseExact(time, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to parse time to TimeSpan", ex);
                }
            }
        }

        /// <summary>
        /// Metric reads tempC and NonMetric reads tempF. NotDefined throws ArgumentException. A
        /// value outside the enum leaves the empty string, which fails in the conversion.
        /// </summary>
        public double GetAirTemperature(MeasurementUnit unit)
        {
            string temp = "";

            switch (unit)
            {
                case MeasurementUnit.NotDefined:
                    throw new ArgumentException("Measurement unit not valid.", nameof(unit));
                case MeasurementUnit.Metric:
                    temp = this.tempC;
                    break;
                case MeasurementUnit.NonMetric:
                    temp = this.tempF;
                    break;
            }

            // Convert.ToSingle parses with the invariant culture, so "21.5" gives 21.5 on any
            // device locale, and a null field gives 0. The float is widened to double, so "0.1"
            // comes back as about 0.10000000149.
            return Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Follows the rules of GetAirTemperature, reading waterTemp_C or waterTemp_F.
        /// </summary>
        public double GetWaterTemperature(MeasurementUnit unit)
        {
            string temp = "";

            switch (unit)
            {
                case MeasurementUnit.NotDefined:
                    throw new ArgumentException("Measurement unit not valid.", nameof(unit));
                case MeasurementUnit.Metric:
                    temp = this.waterTemp_C;
                    break;
                case MeasurementUnit.NonMetric:
                    temp = this.waterTemp_F;
                    break;
            }

            return Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Metric reads windspeedKmph and NonMetric reads windspeedMiles. Parsing and errors follow
        /// GetAirTemperature.
        /// </summary>
        public double GetWindSpeed(MeasurementUnit unit)
        {
            string speed = "";

            switch (unit)
            {
                case MeasurementUnit.NotDefined:
                    throw new ArgumentException("Measurement unit not valid.", nameof(unit));
                case MeasurementUnit.Metric:
                    speed = this.windspeedKmph;
                    break;
                case MeasurementUnit.NonMetric:
                    speed = this.windspeedMiles;
                    break;
            }

            return Convert.ToSingle(speed, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
    public class RequestElement
    {
        public string type { get; set; }
        public string query { get; set; }
    }

    /// <summary>
    /// Sun and moon times kept as strings, with one TimeSpan getter per field using the h:mm tt
    /// parsing of HourlyElement.Time. Each getter reparses on every read and wraps a failure in a
    /// message naming its field.
    /// </summary>
    public class AstronomyElement
    {
        public string sunrise { get; set; }
        public string sunset { get; set; }
        public string moonrise { get; set; }
        public string moonset { get; set; }

        public TimeSpan Sunrise
        {
            get
            {
                try
                {
                    return DateTime.ParseExact(sunrise, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to parse sunrise to TimeSpan", ex);
                }
            }
        }
        public TimeSpan Sunset
        {
            get
            {
                try
                {
                    return DateTime.ParseExact(sunset, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to parse sunset to TimeSpan", ex);
                }
            }
        }
        public TimeSpan Moonrise
        {
            get
            {
                try
                {
                    return DateTime.ParseExact(moonrise, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to parse moonrise to TimeSpan", ex);
                }
            }
        }
        public TimeSpan Moonset
        {
            get
            {
                try
                {
                    return DateTime.ParseExact(moonset, "h:mm tt", System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                }
                catch (Exception ex)
                {
                    throw new Exception("Unable to parse moonset to TimeSpan", ex);
                }
            }
        }
    }

    /// <summary>
    /// One tide entry, kept as raw strings with no conversion members.
    /// </summary>
    public class TideElement
    {
        public string tideTime { get; set; }
        public string tideHeight_mt { get; set; }
        public string tide_type { get; set; }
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
    /// Wraps the tide_data list, and its property name must match the JSON key for Json.NET to fill
    /// it.
    /// </summary>
    public class TidesElement
    {
        public List<TideElement> tide_data { get; set; }
    }

    /// <summary>
    /// Top of the marine payload: the echoed request and the weather list. Either stays null when
    /// the JSON omits it.
    /// </summary>
    public class DataElement
    {
        public List<RequestElement> request { get; set; }
        public List<WeatherElement> weather { get; set; }
    }
}
