/*
 * Formats a DateTime as ISO 8601 text that ends with a UTC offset.
 */
using System;
using System.Globalization;

namespace Velderen.MultipleNotificationMaker.Extensions
{
    public static class DateTimeExtension
    {
        public static string ToStringWithLocalOffset(this DateTime dateTime)
        {
            // zzz writes the local machine's offset, such as +01:00; the invariant culture keeps
            // digits and separators fixed.
            return dateTime.ToString(@"yyyy-MM-dd""T""HH:mm:sszzz", CultureInfo.InvariantCulture);
        }
    }
}
