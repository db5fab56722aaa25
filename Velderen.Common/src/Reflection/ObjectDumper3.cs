using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Velderen.Common.Reflection
{
    /// <summary>
    /// Writes an object as text: simple values as they are, other objects as one "Name: value" line
    /// per public field and property, indented by level. Collections list their items. An object
    /// already being written is shown by its type name only, so cycles end.
    /// </summary>
    public static class ObjectDumper3
    {
        public static string Dump(object element)
        {
            return Dump(element, 0);
        }

        public static string Dump(object element, int depth)
        {
            StringBuilder text = new StringBuilder();
            Write(text, element, 0, depth, new HashSet<object>());
            return text.ToString();
        }

        private static void Write(StringBuilder text, object element, int level, int depth, HashSet<object> path)
        {
            if (element == null || element is ValueType || element is string || element is Type)
            {
                text.Append(element == null ? "null" : element.ToString());
                return;
            }
            if (level > depth || !path.Add(element))
            {
                text.Append("{").Append(element.GetType().FullName).Append("}");
                return;
            }
            string indent = new string(' ', (level + 1) * 2);
            IEnumerable items = element as IEnumerable;
            if (items != null)
            {
                text.Append("...");
                foreach (object item in items)
                {
                    text.AppendLine().Append(indent);
                    Write(text, item, level + 1, depth, path);
                }
            }
            else
            {
                text.Append("{").Append(element.GetType().FullName).Append("}");
                foreach (MemberInfo member in element.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
                {
                    FieldInfo field = member as FieldInfo;
                    PropertyInfo property = member as PropertyInfo;
                    if (field == null && (property == null || !property.CanRead || property.GetIndexParameters().Length > 0))
                        continue;
                    object value;
                    try
                    {
                        value = field != null ? field.GetValue(element) : property.GetValue(element, null);
                    }
                    catch (Exception ex)
                    {
                        value = "<" + ex.GetType().Name + ">";
                    }
                    text.AppendLine().Append(indent).Append(member.Name).Append(": ");
                    Write(text, value, level + 1, depth, path);
                }
            }
            path.Remove(element);
        }
    }
}
