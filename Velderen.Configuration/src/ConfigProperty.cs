using System;
using System.Xml;

namespace Velderen.Configuration
{
    /// <summary>
    /// A setting kept as the value child of the element that the XPath format, filled with the
    /// setting's name, selects (for example an applicationSettings setting[@name='{0}']).
    /// </summary>
    public class ConfigProperty : IProperty
    {
        protected string name;
        protected string xpathFormat;

        public ConfigProperty(string name, string xpathFormat)
        {
            this.name = name;
            this.xpathFormat = xpathFormat;
        }

        public string Name
        {
            get { return name; }
        }

        public string Value
        {
            get;
            set;
        }

        public string XPath
        {
            get { return String.Format(xpathFormat, name); }
        }

        public void ReadConfig(XmlDocument doc)
        {
            XmlNode node = SelectValueNode(doc);

            // A missing setting leaves Value unchanged.
            if (node != null)
            {
                Value = node.InnerText;
            }
        }

        public void WriteConfig(XmlDocument doc)
        {
            XmlNode node = SelectValueNode(doc);

            // Only an existing setting is updated; nothing is created when it is absent.
            if (node != null)
            {
                node.InnerText = this.Value;
            }
        }

        protected virtual XmlNode SelectValueNode(XmlDocument doc)
        {
            XmlNode node = doc.SelectSingleNode(XPath);
            return node != null ? node.SelectSingleNode("value") : null;
        }
    }
}
