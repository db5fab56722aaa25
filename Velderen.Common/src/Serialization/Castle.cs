using System.Xml;
using System.Xml.Serialization;

namespace Velderen.Common.Serialization
{
    /// <summary>
    /// Carries a Castle Windsor &lt;castle&gt; configuration through XML serialization unchanged.
    /// </summary>
    [XmlRoot("castle")]
    public class Castle
    {
        [XmlAnyAttribute]
        public XmlAttribute[] Attributes { get; set; }

        [XmlAnyElement]
        public XmlElement[] Elements { get; set; }
    }
}
