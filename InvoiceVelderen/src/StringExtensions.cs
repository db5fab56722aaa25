/*
 * Length rule used by InvoiceValidator; a true result means the value breaks the rule.
 */
using System;

namespace InvoiceVelderen
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null or empty becomes defaultValue first, and optional values skip the minimum check.
        /// Example: "ABC" with min 4 and max 4 gives true.
        /// </summary>
        public static bool ValidateLength(this string str, int min, int max, bool isOptional = false, string defaultValue = "")
        {
            if (String.IsNullOrEmpty(str))
                str = defaultValue;
            return (!isOptional && str.Length < min) || str.Length > max;
        }
    }
}
