/*
 * Small extension helpers over object and enum values that forward to reflection-based dump and
 * copy routines or add null handling.
 */
using Velderen.Common.Reflection;

namespace Velderen.Common.Extensions
{
    public static class ObjectExtensions
    {
        public static string Dump(this object o)
        {
            return ObjectDumper3.Dump(o, System.Int32.MaxValue);
        }

        public static void CopyTo(this object from, object targetObject)
        {
            ObjectCopier.Copy(from, targetObject);
        }

        public static T Copy<T>(this System.Enum e)
        {
            // Converts by member name, so the target enum needs a member with the same name or
            // Enum.Parse throws.
            return (T)System.Enum.Parse(typeof(T), e.ToString());
        }

        public static string ToStringSafe(this object o)
        {
            if (o == null)
                return string.Empty;
            else
                return o.ToString();
        }
    }
}
