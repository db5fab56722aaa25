using System;
using System.Xml;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// The node settings of Agent.exe.config (applicationSettings,
    /// Velderen.Communications.Properties.Settings): directory address, node name and DICOM server.
    /// </summary>
    public class DicomConfiguration
    {
        /// <summary>
        /// {0} becomes the setting's name. For example, NodeName selects the setting element whose
        /// name attribute is 'NodeName'.
        /// </summary>
        internal const string SettingXPath = @"/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting[@name='{0}']";

        IProperty directoryUrl;
        IProperty nodeName;
        IProperty dicomServer;
        IProperty dicomEndpoint;

        public DicomConfiguration()
        {
            // Each name must match the setting's name attribute in Agent.exe.config exactly,
            // because it is the only key used to find the node.
            directoryUrl = new ConfigProperty("it_velderen_dicom_DirectoryWS_DirectoryWS", SettingXPath);
            nodeName = new ConfigProperty("NodeName", SettingXPath);
            dicomServer = new ConfigProperty("DicomServer", SettingXPath);
            dicomEndpoint = new ConfigProperty("DicomEndpoint", SettingXPath);
        }

        /// <summary>
        /// Each property is read independently from doc, using the XPath built from its name.
        /// </summary>
        public void ReadConfiguration(XmlDocument doc)
        {
            directoryUrl.ReadConfig(doc);
            nodeName.ReadConfig(doc);
            dicomServer.ReadConfig(doc);
            dicomEndpoint.ReadConfig(doc);
        }

        /// <summary>
        /// All four settings are written back, including any that were never changed.
        /// </summary>
        public void WriteConfig(XmlDocument doc)
        {
            directoryUrl.WriteConfig(doc);
            nodeName.WriteConfig(doc);
            dicomServer.WriteConfig(doc);
            dicomEndpoint.WriteConfig(doc);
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

        public String DicomServer
        {
            get { return dicomServer.Value; }
            set { dicomServer.Value = value; }
        }

        public String DicomEndpoint
        {
            get { return dicomEndpoint.Value; }
            set { dicomEndpoint.Value = value; }
        }
    }
}
