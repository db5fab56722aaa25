/*
 * Describes a named string setting that is read from and written to an XmlDocument.
 */
using System.Xml;

namespace Velderen.Configuration
{
    public interface IProperty
    {
        string Name { get; }
        string Value { get; set; }
        string XPath { get; }
        void ReadConfig(XmlDocument doc);
        void WriteConfig(XmlDocument doc);
    }
}
