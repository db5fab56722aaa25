/*
 * Provides a name/value pair that serializes to XML as a namedValue element, with the name as an
 * attribute and the value as text. Alongside it is an ArrayList-based collection of such pairs
 * with typed accessors and lookup by name.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using Velderen.Common.Reflection;

namespace Velderen.Monitor.Model.Collections
{
    [Serializable()]
    [XmlType("namedValue")]
    public class NamedValue
    {
        private string name;
        private string value;

        [XmlAttribute(AttributeName="name", DataType="string")]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [XmlText(DataType="string")]
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
    
    /// <summary>
    /// The typed indexers and the name lookup cast every item to NamedValue, so any item added
    /// through the untyped ArrayList members must also be a NamedValue.
    /// </summary>
    [Serializable()]
    public class NameValueCollection : ArrayList
    {
        public NamedValue Add(NamedValue obj)
        {
            base.Add(obj);
            return obj;
        }
        
        public NamedValue Add()
        {
            return this.Add(new NamedValue());
        }
        
        public void Insert(int index, NamedValue obj)
        {
            base.Insert(index, obj);
        }
        
        public void Remove(NamedValue obj)
        {
            base.Remove(obj);
        }
        
        public NamedValue this[int index]
        {
            get { return (NamedValue)base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Lookup is a linear scan with ordinal, case-sensitive comparison. The getter returns the
        /// first match's value, or null when nothing matches, which looks the same as a stored null
        /// value.
        /// </summary>
        public String this[String name]
        {
            get {
                foreach (NamedValue item in this)
                {
                    if (item.Name == name)
                        return item.Value;
                }

                return null;
            }
            // Updates the first matching item, or appends a new pair when none exists. Setting "a"
            // twice therefore leaves one item holding the second value.
            set {
                foreach (NamedValue item in this)
                {
                    if (item.Name == name)
                    {
                        item.Value = value;
                        return;
                    }
                }

                NamedValue nv = this.Add();

                nv.Name = name;
                nv.Value = value;               
            }
        }
    }
}
