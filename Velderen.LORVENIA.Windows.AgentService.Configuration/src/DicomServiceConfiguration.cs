using System;
using System.Xml;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// The agent's service.config (ServiceConfig): its web server and refresh interval. The
    /// service account and recovery options in the same file are left to the agent manager, which
    /// writes the password encrypted.
    /// </summary>
    public class DicomServiceConfiguration
    {
        IProperty webServerStartUp;
        IProperty webServerPort;
        IProperty webServerVirtualPath;
        IProperty webServerPhysicalPath;
        IProperty refreshInterval;

        public DicomServiceConfiguration()
        {
            // The paths are absolute, so doc's root element must be ServiceConfig or no node
            // matches.
            webServerStartUp = new XmlNodeProperty("StartUp", "/ServiceConfig/WebServer/StartUp");
            // The port and every other value are kept as plain strings, and nothing here parses or
            // range-checks them.
            webServerPort = new XmlNodeProperty("Port", "/ServiceConfig/WebServer/Port");
            webServerVirtualPath = new XmlNodeProperty("VirtualPath", "/ServiceConfig/WebServer/VirtualPath");
            webServerPhysicalPath = new XmlNodeProperty("PhysicalPath", "/ServiceConfig/WebServer/PhysicalPath");
            // RefreshInterval sits directly under ServiceConfig, not under WebServer.
            refreshInterval = new XmlNodeProperty("RefreshInterval", "/ServiceConfig/RefreshInterval");
        }

        /// <summary>
        /// Only these five nodes are read. The account and recovery nodes of the same file are
        /// never touched here.
        /// </summary>
        public void ReadConfiguration(XmlDocument doc)
        {
            webServerStartUp.ReadConfig(doc);
            webServerPort.ReadConfig(doc);
            webServerVirtualPath.ReadConfig(doc);
            webServerPhysicalPath.ReadConfig(doc);
            refreshInterval.ReadConfig(doc);
        }

        /// <summary>
        /// All five values are written, whether or not they changed, and the account and recovery
        /// nodes are not part of this write.
        /// </summary>
        public void WriteConfig(XmlDocument doc)
        {
            webServerStartUp.WriteConfig(doc);
            webServerPort.WriteConfig(doc);
            webServerVirtualPath.WriteConfig(doc);
            webServerPhysicalPath.WriteConfig(doc);
            refreshInterval.WriteConfig(doc);
        }

        public String WebServerStartUp
        {
            get { return webServerStartUp.Value; }
            set { webServerStartUp.Value = value; }
        }

        public String WebServerPort
        {
            get { return webServerPort.Value; }
            set { webServerPort.Value = value; }
        }

        public String WebServerVirtualPath
        {
            get { return webServerVirtualPath.Value; }
            set { webServerVirtualPath.Value = value; }
        }

        public String WebServerPhysicalPath
        {
            get { return webServerPhysicalPath.Value; }
            set { webServerPhysicalPath.Value = value; }
        }

        public String RefreshInterval
        {
            get { return refreshInterval.Value; }
            set { refreshInterval.Value = value; }
        }
    }
}
