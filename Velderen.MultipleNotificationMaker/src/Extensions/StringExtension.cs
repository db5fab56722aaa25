/*
 * Helpers that wrap text in a CDATA section or cut it to a maximum length.
 */
namespace Velderen.MultipleNotificationMaker.Extensions
{
    public static class StringExtension
    {
        public static string FormatAsCData(this string value)
        {
            return $"<![CDATA[{value}]]>";
        }

        public static string Truncate(this string value, int maxLength)
        {
            // Null or empty input comes back unchanged.
            if (string.IsNullOrEmpty(value)) return value;
        
            // For example, "abcdef" with maxLength 4 gives "abcd"; a negative maxLength makes
            // Substring throw.
            return value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
