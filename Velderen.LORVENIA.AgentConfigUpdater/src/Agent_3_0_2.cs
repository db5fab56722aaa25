/*
 * Writes caller-supplied server addresses into the Velderen.Communications.Properties.Settings
 * section of the agent service configuration, creating applicationSettings and that section under
 * the root when they are missing. The GenericSetup flag picks the helper: the value N sends all
 * five settings through CreateOrUpdateNameValueSection, and any other value sends them through
 * CreateIfNotExistsNameValueSection. Unlike the other step classes, it does not implement
 * IUpdateConfig, and its UpdateConfig takes the addresses as extra parameters. UpdaterAgent calls
 * it from a separate entry point.
 */
using System.Xml.Linq;
using Velderen.LORVENIA.CommonConfigUpdater;

namespace Velderen.LORVENIA.AgentConfigUpdater
{
    public class Agent_3_0_2
    {
        public XDocument UpdateConfig(XDocument xDoc, string DirectoryUrl, string DicomServer, string RegisterServerUrl, string AuthorityServerUrl, string WebApiServerUrl, string GenericSetup)
        {
            //*******************************
            // Velderen.Communications.AgentService.exe.Config
            // Section Velderen.Communications.Properties.Settings
            //
            XElement applicationSettings = xDoc.Root.Element("applicationSettings");

            if (applicationSettings == null)
            {
                applicationSettings = new XElement("applicationSettings");
                xDoc.Root.Add(applicationSettings);
            }

            // This chain yields the same element as applicationSettings: the first such child of
            // the root, or the one just appended.
            XElement transferAgentSettings = xDoc.Root.Element("applicationSettings").Element("Velderen.Communications.Properties.Settings");

            if (transferAgentSettings == null)
            {
                transferAgentSettings = new XElement("Velderen.Communications.Properties.Settings");
                applicationSettings.Add(transferAgentSettings);
            }

            // The comparison is exact and case-sensitive, so n, null or an empty string all take
            // the else branch.
            if (GenericSetup == "N")
            {
                // The setting named it_velderen_dicom_DirectoryWS_DirectoryWS is given
                // DirectoryUrl.
                Helper.CreateOrUpdateNameValueSection(transferAgentSettings, "it_velderen_dicom_DirectoryWS_DirectoryWS", DirectoryUrl, "String");
                Helper.CreateOrUpdateNameValueSection(transferAgentSettings, "RegisterIdentityServerUrl", RegisterServerUrl, "String");
                Helper.CreateOrUpdateNameValueSection(transferAgentSettings, "AuthorityIdentityServerUrl", AuthorityServerUrl, "String");
                Helper.CreateOrUpdateNameValueSection(transferAgentSettings, "WebApiProtocolServerUrl", WebApiServerUrl, "String");
                Helper.CreateOrUpdateNameValueSection(transferAgentSettings, "DicomServer", DicomServer, "String");
            }
            else
            {
                // These calls pass the same five names and values as the N branch; only the Helper
                // method differs.
                Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "it_velderen_dicom_DirectoryWS_DirectoryWS", DirectoryUrl, "String");
                Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "RegisterIdentityServerUrl", RegisterServerUrl, "String");
                Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "AuthorityIdentityServerUrl", AuthorityServerUrl, "String");
                Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "WebApiProtocolServerUrl", WebApiServerUrl, "String");
                Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "DicomServer", DicomServer, "String");
            }

            // The returned document is the same instance that was passed in.
            return xDoc;
        }
    }
}
