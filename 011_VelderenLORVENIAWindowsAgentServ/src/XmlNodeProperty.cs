using System.Xml;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// A setting kept as the text of the element or attribute that the XPath selects (for example
    /// /ServiceConfig/WebServer/Port or a channel's @port). The first match is used.
    /// </summary>
    public class XmlNodeProperty : IProperty
    {
        protected string name;
        protected string xpath;

        public XmlNodeProperty(string name, string xpath)
        {
            this.name = name;
            this.xpath = xpath;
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
            get { return xpath; }
        }

        public void ReadConfig(XmlDocument doc)
        {
            XmlNode node = doc.SelectSingleNode(XPath);

            // A missing node leaves Value unchanged.
            if (node != null)
            {
                Value = node.InnerText;
            }
        }

        public void WriteConfig(XmlDocument doc)
        {
            XmlNode node = doc.SelectSingleNode(XPath);

            // Only an existing node is updated; nothing is created when it is absent.
            if (node != null)
            {
                node.InnerText = this.Value;
            }
        }
    }
}
