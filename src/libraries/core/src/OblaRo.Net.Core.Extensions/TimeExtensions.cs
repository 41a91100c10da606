using System;
using System.Globalization;

namespace OblaRo.Extensions
{
    public static class TimeExtensions
    {
        /// <summary>Formats a duration as "m:ss", or "h:mm:ss" from one hour on or when <paramref name="alwaysShowHours"/> is set.</summary>
        public static string ToDurationString(this TimeSpan duration, int fractionDigits = 0, bool alwaysShowHours = false)
        {
            var secondsFormat = fractionDigits > 0 ? @"ss\." + new string('f', fractionDigits) : "ss";
            var seconds = duration.ToString(secondsFormat, CultureInfo.InvariantCulture);

            var hours = (int)duration.TotalHours;
            return hours > 0 || alwaysShowHours
                ? $"{hours}:{duration.Minutes:00}:{seconds}"
                : $"{duration.Minutes}:{seconds}";
        }

        /// <summary>Formats a deposition date as "MM/dd/yyyy", followed by the time of day when <paramref name="includeTime"/> is set.</summary>
        public static string ToTranscriptDateTimeString(this DateTime date, bool includeTime = true)
        {
            return date.ToString(includeTime ? "MM/dd/yyyy h:mm tt" : "MM/dd/yyyy", CultureInfo.InvariantCulture);
        }
    }
}
