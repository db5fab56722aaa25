using System.Reflection;

namespace Velderen.Common.Reflection
{
    /// <summary>
    /// Copies the values of public properties to the properties of the same name and a compatible
    /// type on another object.
    /// </summary>
    public static class ObjectCopier
    {
        public static void Copy(object from, object to)
        {
            foreach (PropertyInfo source in from.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!source.CanRead || source.GetIndexParameters().Length > 0)
                    continue;
                PropertyInfo target = to.GetType().GetProperty(source.Name, BindingFlags.Public | BindingFlags.Instance);
                if (target == null || !target.CanWrite || target.GetIndexParameters().Length > 0
                    || !target.PropertyType.IsAssignableFrom(source.PropertyType))
                    continue;
                target.SetValue(to, source.GetValue(from, null), null);
            }
        }
    }
}
