/*
 * Formats DateTime values for display according to a DateTimeFormat choice. Patterns that depend
 * on culture, such as month names, use the ru-RU culture, while purely numeric patterns use the
 * invariant culture. The relative cases compare against the device's local DateTime.Today and
 * reach the DefaultDate case by calling this method again. Values outside the listed cases fall
 * back to DateTime.ToString() in the current culture.
 */
using System;
using System.Globalization;
using Calvanix.LANNORIA.Mobile.Helpers;
using Calvanix.LANNORIA.Mobile.Models;

namespace Calvanix.LANNORIA.Mobile.Extensions
{
    public static class DateTimeExtensions
    {
        private static CultureInfo _defaultProvider = new CultureInfo("ru-RU");
        private static string _defaultDateFormat = "dd.MM.yyyy";
        private static string _defaultTimeFormat = "HH:mm";
        /// <summary>
        /// Russian words for today and yesterday, returned by RelativeDate.
        /// </summary>
        private static string _today = "сегодня";
        private static string _yesterday = "вчера";

        public static string ToString(this DateTime value, DateTimeFormat format)
        {
            switch (format)
            {
                case DateTimeFormat.DefaultDate:
                    return value.ToString(_defaultDateFormat, CultureInfo.InvariantCulture);

                // Only the date part is compared. Any time on today's date gives _today, any time
                // on the previous day gives _yesterday, and older or future dates fall through to
                // dd.MM.yyyy.
                case DateTimeFormat.RelativeDate:
                    var now = DateTime.Today;
                    if (value.Date == now)
                    {
                        return _today;
                    }
                    else if (value.Date == now.AddDays(-1))
                    {
                        return _yesterday;
                    }
                    else
                    {
                        return value.ToString(DateTimeFormat.DefaultDate);
                    }

                // Joins the relative date with 24-hour time. For example, a value today at 9:05
                // gives the word for today, a comma, a space and "09:05".
                case DateTimeFormat.RelativeDateTime:
                    return value.ToString(DateTimeFormat.RelativeDate) + ", " + value.ToString(_defaultTimeFormat, _defaultProvider);

                // Puts the Russian word for until in front of the culture's month-day pattern.
                case DateTimeFormat.ValidThroughDate:
                    return "до " + value.ToString("m", _defaultProvider);

                // The format "d" followed by a newline is longer than one character, so it is a
                // custom pattern: the day of month without a leading zero, then a line break. The
                // first three characters of the abbreviated month name come after that, and
                // Substring throws if that name is shorter than three characters.
                case DateTimeFormat.PublishDate:
                    return value.ToString("d" + Environment.NewLine, _defaultProvider) + value.ToString("MMM", _defaultProvider).Substring(0, 3);

                case DateTimeFormat.OnlyTime:
                    return value.ToString(_defaultTimeFormat, _defaultProvider) ?? "";

                case DateTimeFormat.D:
                    // Example: "5 марта 2024 г."
                    return value.ToString("D", _defaultProvider);

                case DateTimeFormat.DateMonthNameYear:
                    return value.ToString("d MMMM yyyy", _defaultProvider);

                case DateTimeFormat.Short:
                    return value.ToString("dd.MM.yy", CultureInfo.InvariantCulture);

                // Drops the year but adds 24-hour time, e.g. "05.03 09:07".
                case DateTimeFormat.ShortNoYear:
                    return value.ToString("dd.MM " + _defaultTimeFormat, CultureInfo.InvariantCulture);

                case DateTimeFormat.Moscow:
                    return value.ToString(_defaultDateFormat + " " + _defaultTimeFormat, CultureInfo.InvariantCulture);

                case DateTimeFormat.Widget:
                    return value.ToString("dd.MM.yy " + _defaultTimeFormat, CultureInfo.InvariantCulture);

            }

            return value.ToString();
        }
    }
}
