using System;
using System.Xml;
using Velderen.Configuration;

namespace Velderen.LORVENIA.Windows.AgentService.Configuration
{
    /// <summary>
    /// The identity-server and web API protocol settings of Agent.exe.config, in the same settings
    /// section as DicomConfiguration.
    /// </summary>
    public class WebApiProtocolConfiguration
    {
        /// <summary>
        /// Each field is one setting element of the DicomConfiguration section.
        /// </summary>
        IProperty registerIdentityServerUrl;
        IProperty authorityIdentityServerUrl;
        IProperty serverUrl;
        IProperty timeoutMillisec;
        IProperty maxConcurrentDownloads;
        IProperty maxGettingFiles;
        IProperty enabled;

        /// <summary>
        /// The shared DicomConfiguration.SettingXPath means these keys sit next to the Dicom
        /// settings. A key must therefore not collide with a Dicom one, which is why the protocol
        /// settings carry the "WebApiProtocol" prefix. The two identity-server keys keep their
        /// property names.
        /// </summary>
        public WebApiProtocolConfiguration()
        {
            registerIdentityServerUrl = new ConfigProperty("RegisterIdentityServerUrl", DicomConfiguration.SettingXPath);
            authorityIdentityServerUrl = new ConfigProperty("AuthorityIdentityServerUrl", DicomConfiguration.SettingXPath);
            serverUrl = new ConfigProperty("WebApiProtocolServerUrl", DicomConfiguration.SettingXPath);
            timeoutMillisec = new ConfigProperty("WebApiProtocolTimeoutMillisec", DicomConfiguration.SettingXPath);
            maxConcurrentDownloads = new ConfigProperty("WebApiProtocolMaxConcurrentDownloads", DicomConfiguration.SettingXPath);
            maxGettingFiles = new ConfigProperty("WebApiProtocolMaxGettingFiles", DicomConfiguration.SettingXPath);
            enabled = new ConfigProperty("WebApiProtocolEnabled", DicomConfiguration.SettingXPath);
        }

        /// <summary>
        /// A setting must appear in this method and in WriteConfig in step. One left out of
        /// ReadConfiguration is never loaded, and one left out of WriteConfig is never saved.
        /// </summary>
        public void ReadConfiguration(XmlDocument doc)
        {
            registerIdentityServerUrl.ReadConfig(doc);
            authorityIdentityServerUrl.ReadConfig(doc);
            serverUrl.ReadConfig(doc);
            timeoutMillisec.ReadConfig(doc);
            maxConcurrentDownloads.ReadConfig(doc);
            maxGettingFiles.ReadConfig(doc);
            enabled.ReadConfig(doc);
        }

        public void WriteConfig(XmlDocument doc)
        {
            registerIdentityServerUrl.WriteConfig(doc);
            authorityIdentityServerUrl.WriteConfig(doc);
            serverUrl.WriteConfig(doc);
            timeoutMillisec.WriteConfig(doc);
            maxConcurrentDownloads.WriteConfig(doc);
            maxGettingFiles.WriteConfig(doc);
            enabled.WriteConfig(doc);
        }

        public String RegisterIdentityServerUrl
        {
            get { return registerIdentityServerUrl.Value; }
            set { registerIdentityServerUrl.Value = value; }
        }

        public String AuthorityIdentityServerUrl
        {
            get { return authorityIdentityServerUrl.Value; }
            set { authorityIdentityServerUrl.Value = value; }
        }

        public String ServerUrl
        {
            get { return serverUrl.Value; }
            set { serverUrl.Value = value; }
        }

        /// <summary>
        /// Milliseconds, as text. No conversion or range check is done here.
        /// </summary>
        public String TimeoutMillisec
        {
            get { return timeoutMillisec.Value; }
            set { timeoutMillisec.Value = value; }
        }

        public String MaxConcurrentDownloads
        {
            get { return maxConcurrentDownloads.Value; }
            set { maxConcurrentDownloads.Value = value; }
        }

        public String MaxGettingFiles
        {
            get { return maxGettingFiles.Value; }
            set { maxGettingFiles.Value = value; }
        }

        /// <summary>
        /// Stored as text. "True"/"False" is only what the editor label asks for.
        /// </summary>
        public String Enabled
        {
            get { return enabled.Value; }
            set { enabled.Value = value; }
        }
    }
}
