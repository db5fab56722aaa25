using System.Xml;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// A setting kept as the text of the element or attribute that the XPath selects (for example
    /// /ServiceConfig/WebServer/Port or a channel's @port). The first match is used.
    /// </summary>
    public class XmlNodeProperty : ConfigProperty
    {
        public XmlNodeProperty(string name, string xpath)
            : base(name, xpath)
        {
        }

        protected override XmlNode SelectValueNode(XmlDocument doc)
        {
            return doc.SelectSingleNode(XPath);
        }
    }
}
