/*
 * Formats a DateTime as day, short month name, year and 24-hour time, using the invariant culture.
 */
using System;
using System.Globalization;

namespace Torrador.DeviceManager.Extensions
{
    public static class DateTimeExtensions
    {
        public static string AsString(this DateTime dateTime)
            => dateTime.ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    }
}
