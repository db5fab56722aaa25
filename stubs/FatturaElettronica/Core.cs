// Stand-in for the FatturaElettronica library's Core namespace (the library is not served):
// the two attributes InvoiceVelderen puts on its own classes, and a reader that fills an
// object tree from invoice XML by element name (nested objects and lists made up front,
// unknown elements skipped).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace FatturaElettronica.Core
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DataPropertyAttribute : Attribute
    {
        public DataPropertyAttribute(int order = 0)
        {
            Order = order;
        }

        public int Order { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreXmlDateFormatAttribute : Attribute
    {
    }

    /// <summary>
    /// Base of every invoice part. The constructor creates every nested part and every list, so a
    /// part missing from the XML reads as an empty object, never as null.
    /// </summary>
    public abstract class BaseClassSerializable
    {
        protected BaseClassSerializable()
        {
            foreach (PropertyInfo p in GetElementProperties(GetType()).Values)
            {
                if (IsList(p.PropertyType) || typeof(BaseClassSerializable).IsAssignableFrom(p.PropertyType))
                    p.SetValue(this, Activator.CreateInstance(p.PropertyType));
            }
        }

        /// <summary>
        /// Reads the element the reader stands on: each child element goes to the property of the
        /// same name (or XmlElement name); repeated elements are added to list properties; others
        /// are skipped.
        /// </summary>
        public virtual void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }
            reader.ReadStartElement();

            Dictionary<string, PropertyInfo> properties = GetElementProperties(GetType());
            while (true)
            {
                XmlNodeType nodeType = reader.MoveToContent();
                if (nodeType == XmlNodeType.EndElement || nodeType == XmlNodeType.None)
                    break;
                if (nodeType != XmlNodeType.Element)
                {
                    reader.Skip();
                    continue;
                }

                PropertyInfo property;
                if (!properties.TryGetValue(reader.LocalName, out property))
                {
                    reader.Skip();
                    continue;
                }

                if (IsList(property.PropertyType))
                {
                    IList list = (IList)property.GetValue(this);
                    list.Add(ReadValue(reader, property.PropertyType.GetGenericArguments()[0], null));
                }
                else
                {
                    property.SetValue(this, ReadValue(reader, property.PropertyType, property.GetValue(this)));
                }
            }
            reader.ReadEndElement();
        }

        private static object ReadValue(XmlReader reader, Type type, object current)
        {
            if (typeof(BaseClassSerializable).IsAssignableFrom(type))
            {
                BaseClassSerializable part = (BaseClassSerializable)(current ?? Activator.CreateInstance(type));
                part.ReadXml(reader);
                return part;
            }

            string text = reader.ReadElementContentAsString();
            Type valueType = Nullable.GetUnderlyingType(type) ?? type;
            if (valueType == typeof(string))
                return text;
            text = text.Trim();
            if (text.Length == 0 && valueType != type)
                return null;
            if (valueType == typeof(decimal))
                return XmlConvert.ToDecimal(text);
            if (valueType == typeof(int))
                return XmlConvert.ToInt32(text);
            if (valueType == typeof(DateTime))
                return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (valueType == typeof(byte[]))
                return Convert.FromBase64String(text);
            throw new NotSupportedException(valueType.FullName);
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static readonly Dictionary<Type, Dictionary<string, PropertyInfo>> elementProperties = new Dictionary<Type, Dictionary<string, PropertyInfo>>();

        private static Dictionary<string, PropertyInfo> GetElementProperties(Type type)
        {
            lock (elementProperties)
            {
                Dictionary<string, PropertyInfo> properties;
                if (!elementProperties.TryGetValue(type, out properties))
                {
                    properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0)
                        .ToDictionary(p => p.GetCustomAttribute<XmlElementAttribute>()?.ElementName ?? p.Name);
                    elementProperties[type] = properties;
                }
                return properties;
            }
        }
    }
}
