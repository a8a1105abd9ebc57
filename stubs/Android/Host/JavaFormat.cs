// Part of the Android host stand-in: java.lang.String.format as Context.GetString(id, args) uses it
// (%s, %d, %f with flags, width, precision and n$ positions; %% and %n).
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Android.Host
{
    static class JavaFormat
    {
        static readonly Regex specifier = new Regex(@"%(?:(\d+)\$)?([-#+ 0,(]*)(\d+)?(?:\.(\d+))?([sSdfxXc%n])");
        static readonly CultureInfo portuguese = CultureInfo.GetCultureInfo("pt-PT");

        static object Value(Java.Lang.Object argument) => argument switch
        {
            null => null,
            Java.Lang.Number number => number.LongValue(),
            _ => argument.ToString(),
        };

        public static string Format(string format, Java.Lang.Object[] arguments)
        {
            var next = 0;
            return specifier.Replace(format, match =>
            {
                var conversion = match.Groups[5].Value;
                if (conversion == "%")
                    return "%";
                if (conversion == "n")
                    return "\n";
                var index = match.Groups[1].Success ? int.Parse(match.Groups[1].Value) - 1 : next++;
                var value = index < arguments.Length ? Value(arguments[index]) : throw new FormatException("Missing format argument for " + match.Value);
                var flags = match.Groups[2].Value;
                string text;
                switch (conversion)
                {
                    case "d":
                        text = Convert.ToInt64(value).ToString(flags.Contains(',') ? "#,0" : "0", portuguese);
                        break;
                    case "f":
                        var precision = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 6;
                        text = Convert.ToDouble(value).ToString((flags.Contains(',') ? "#,0." : "0.") + new string('0', precision), portuguese).TrimEnd('.');
                        break;
                    case "x":
                    case "X":
                        text = Convert.ToInt64(value).ToString(conversion == "x" ? "x" : "X");
                        break;
                    default:
                        text = value?.ToString() ?? "null";
                        if (match.Groups[4].Success)
                            text = text.Substring(0, Math.Min(text.Length, int.Parse(match.Groups[4].Value)));
                        if (conversion == "S")
                            text = text.ToUpperInvariant();
                        break;
                }
                if (flags.Contains('+') && (conversion == "d" || conversion == "f") && !text.StartsWith("-"))
                    text = "+" + text;
                if (match.Groups[3].Success)
                {
                    var width = int.Parse(match.Groups[3].Value);
                    text = flags.Contains('-') ? text.PadRight(width) : flags.Contains('0') ? text.PadLeft(width, '0') : text.PadLeft(width);
                }
                return text;
            });
        }
    }
}
