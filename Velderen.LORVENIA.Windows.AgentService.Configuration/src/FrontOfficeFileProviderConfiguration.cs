using System;
using System.Text;
using System.Xml;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// The FrontOffice section of Agent.exe.config, declared by Package for the checkout
    /// component. Its content belongs to that component, so the section is kept whole, as XML
    /// text.
    /// </summary>
    public class FrontOfficeFileProviderConfiguration
    {
        const string SectionXPath = "/configuration/FrontOffice";

        /// <summary>
        /// The section element as indented XML, or null when the file has none.
        /// </summary>
        public String SectionXml
        {
            get;
            set;
        }

        public void ReadConfiguration(XmlDocument doc)
        {
            XmlNode node = doc.SelectSingleNode(SectionXPath);
            if (node == null)
                return;

            StringBuilder xml = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
                OmitXmlDeclaration = true,
                ConformanceLevel = ConformanceLevel.Fragment
            };
            using (XmlWriter writer = XmlWriter.Create(xml, settings))
            {
                node.WriteTo(writer);
            }
            SectionXml = xml.ToString();
        }

        /// <summary>
        /// Replaces the section with SectionXml, adds it when the file has none, and removes it
        /// when SectionXml is empty. Text that is not well-formed XML throws.
        /// </summary>
        public void WriteConfig(XmlDocument doc)
        {
            XmlNode node = doc.SelectSingleNode(SectionXPath);

            if (String.IsNullOrEmpty(SectionXml))
            {
                if (node != null)
                    node.ParentNode.RemoveChild(node);
                return;
            }

            XmlDocumentFragment fragment = doc.CreateDocumentFragment();
            fragment.InnerXml = SectionXml;
            if (node != null)
                node.ParentNode.ReplaceChild(fragment, node);
            else
                doc.DocumentElement.AppendChild(fragment);
        }
    }
}
