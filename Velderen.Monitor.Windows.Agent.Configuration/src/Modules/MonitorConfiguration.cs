/*
 * Maps three agent settings between an XML configuration document and string properties.
 * MonitorConfiguration creates one property object per setting. ReadConfiguration and WriteConfig
 * pass the same XmlDocument to each of the three in turn, so a caller reads a loaded document,
 * changes values through the properties, then writes them back into that document before saving
 * it. Two settings are located through an applicationSettings XPath template given to the
 * ConfigProperty base. The third goes through RemotingUrlProperty, which reads and writes the url
 * attribute of a remoting client wellknown element chosen by its type.
 */
using System;
using Velderen.Configuration;
using System.Xml;

namespace Velderen.Monitor.Windows.Agent.Configuration.Modules
{
    public class MonitorConfigProperty : ConfigProperty
    {
        /// <summary>
        /// Template with one {0} slot for a setting name; the constructor passes both the name and
        /// this template to the base class.
        /// </summary>
        const string setting_XPath = @"/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting[@name='{0}']";

        public MonitorConfigProperty(string name) : base(name, setting_XPath) { }
    }

    public class MonitorConfiguration
    {
        IProperty directoryUrl;
        IProperty nodeName;
        IProperty remotingUrl;

        public MonitorConfiguration()
        {
            directoryUrl = new MonitorConfigProperty("it_velderen_dicom_DirectoryWS_DirectoryWS");
            nodeName = new MonitorConfigProperty("NodeName");
            // Unlike the other two, this entry is matched by the type string given second, not by
            // the name given first.
            remotingUrl = new RemotingUrlProperty("IRemoteServerUrl", "Velderen.Monitor.Common.Remoting.IRemoteServer, Velderen.Monitor.Common");
        }
        
        public void ReadConfiguration(XmlDocument doc)
        {
            directoryUrl.ReadConfig(doc);
            nodeName.ReadConfig(doc);
            remotingUrl.ReadConfig(doc);
        }

        public void WriteConfig(XmlDocument doc)
        {
            directoryUrl.WriteConfig(doc);
            nodeName.WriteConfig(doc);
            remotingUrl.WriteConfig(doc);
        }

        public String DirectoryUrl
        {
            get { return directoryUrl.Value; }
            set { directoryUrl.Value = value; }
        }

        public String NodeName
        {
            get { return nodeName.Value; }
            set { nodeName.Value = value; }
        }

        public String RemotingUrl
        {
            get { return remotingUrl.Value; }
            set { remotingUrl.Value = value; }
        }
    }

    public class RemotingUrlProperty : IProperty
    {
        const string xPath = @"/configuration/system.runtime.remoting/application/client/wellknown[@type='{0}']";
        protected string name;
        protected string type;

        public RemotingUrlProperty(string name) : this(name, String.Empty) {}

        public RemotingUrlProperty(string name, string type)
        {
            this.name = name;
            this.type = type;
        }

        public string Name
        {
            get { return name; }
        }

        public void ReadConfig(XmlDocument doc)
        {
            // A missing wellknown element leaves Value unchanged, which is null if nothing was
            // read before.
            XmlNode node = SelectNode(doc);

            if (node != null)
            {
                Value = node.Attributes.GetNamedItem("url").Value;
            }
        }

        public string Value
        {
            get;
            set;
        }

        public void WriteConfig(XmlDocument doc)
        {
            // When the element is absent, nothing is written and no element is created.
            XmlNode node = SelectNode(doc);

            if (node != null)
            {
                node.Attributes["url"].Value = this.Value;
            }
        }

        public string XPath
        {
            get { return xPath; }
        }

        private XmlNode SelectNode(XmlDocument doc)
        {
            // The type fills the {0} slot, so a type of "A.B, C" gives a query ending in
            // wellknown[@type='A.B, C'].
            return doc.SelectSingleNode(String.Format(XPath, type));
        }
    }
}
