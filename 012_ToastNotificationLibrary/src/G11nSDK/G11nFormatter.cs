using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace G11nSDK
{
    /// <summary>
    /// Formats the values that a server message carries for the user: each placeholder
    /// {{date:V}}, {{time:V}}, {{datetime:V}} (V an ISO 8601 time, UTC when it names no offset) or
    /// {{number:V}} (V an invariant number) is replaced by V in the user's culture, time zone and
    /// preferred formats.
    /// </summary>
    public static class G11nFormatter
    {
        private static readonly Regex Placeholder = new Regex(@"\{\{(\w+):([^}]*)\}\}");

        /// <summary>
        /// Throws FormatException for a placeholder of an unknown kind or with a value that does
        /// not parse.
        /// </summary>
        public static string FormatMAString(string message, CultureInfo culture, TimeZoneInfo timeZone, G11nUserPreferences userPreferences)
        {
            return Placeholder.Replace(message, match => FormatValue(match.Groups[1].Value, match.Groups[2].Value, culture, timeZone, userPreferences));
        }

        private static string FormatValue(string kind, string value, CultureInfo culture, TimeZoneInfo timeZone, G11nUserPreferences userPreferences)
        {
            string datePattern = userPreferences?.DateFormat ?? culture.DateTimeFormat.ShortDatePattern;
            string timePattern = userPreferences?.TimeFormat ?? culture.DateTimeFormat.ShortTimePattern;
            switch (kind.ToLowerInvariant())
            {
                case "date":
                    return ToLocal(value, timeZone).ToString(datePattern, culture);
                case "time":
                    return ToLocal(value, timeZone).ToString(timePattern, culture);
                case "datetime":
                    DateTimeOffset time = ToLocal(value, timeZone);
                    return time.ToString(datePattern, culture) + " " + time.ToString(timePattern, culture);
                case "number":
                    return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture).ToString("#,##0.##", culture);
                default:
                    throw new FormatException("Unknown placeholder kind: " + kind);
            }
        }

        private static DateTimeOffset ToLocal(string value, TimeZoneInfo timeZone)
        {
            DateTimeOffset time = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            return TimeZoneInfo.ConvertTime(time, timeZone);
        }
    }
}
