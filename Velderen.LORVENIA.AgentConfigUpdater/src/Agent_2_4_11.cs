/*
 * Brings an agent service configuration document up to the settings of this step, editing the
 * passed XDocument in place and returning that same instance. It works through three sections
 * under the root in turn: MessageHandlers,
 * applicationSettings/Velderen.Communications.Properties.Settings and appSettings. Any missing
 * container element is created before anything is written into it. Handler entries go through the
 * Helper create-or-update call, while the settings and appSettings keys use the CreateIfNotExists
 * helpers instead.
 */
using System.Xml.Linq;
using Velderen.LORVENIA.CommonConfigUpdater;

namespace Velderen.LORVENIA.AgentConfigUpdater
{
    public class Agent_2_4_11 : IUpdateConfig
    {
        /// <summary>
        /// Expects xDoc to have a root element, because every section below is looked up and added
        /// directly under xDoc.Root.
        /// </summary>
        public XDocument UpdateConfig(XDocument xDoc)
        {
            //*******************************
            // Velderen.Communications.AgentService.exe.Config
            // Velderen.Communications.Framework\ConfigurationHandlers\MessageHandlers
            //
            XElement messageHandlers = xDoc.Root.Element("MessageHandlers");

            // A missing MessageHandlers section is appended as the last child of the root, so the
            // handler calls below always have a parent to write into.
            if (messageHandlers == null)
            {
                messageHandlers = new XElement("MessageHandlers");
                xDoc.Root.Add(messageHandlers);
            }

            // Each call pairs a protocol key with a handler type string in the "TypeName,
            // AssemblyName" form. The same pairs are passed every time the updater runs, including
            // on a file that was already updated.
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "ftp", "Velderen.Communications.FtpMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "sftp", "Velderen.Communications.SftpMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "http", "Velderen.Communications.HttpMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "msmq", "Velderen.Communications.MSMQMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "remoting", "Velderen.Communications.RemotingHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "filesystem", "Velderen.Communications.FileMessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "webapi", "Velderen.Communications.WebApiMessageHandler, Velderen.Communications");
            // The two AS2 keys take different handler types: AgentAS2 maps to AS2MessageHandler
            // and ServerAS2 to AS2ExternMessageHandler.
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "AgentAS2", "Velderen.Communications.AS2MessageHandler, Velderen.Communications");
            Helper.CreateOrUpdateKeyValueSection(messageHandlers, "ServerAS2", "Velderen.Communications.AS2ExternMessageHandler, Velderen.Communications");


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

            // Root.Element returns the first applicationSettings child, which is the element
            // already held in applicationSettings: either the one found above or, when none
            // existed, the one just added.
            XElement transferAgentSettings = xDoc.Root.Element("applicationSettings").Element("Velderen.Communications.Properties.Settings");

            if (transferAgentSettings == null)
            {
                transferAgentSettings = new XElement("Velderen.Communications.Properties.Settings");
                applicationSettings.Add(transferAgentSettings);
            }

            //Agent Master II related
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "NodePassword", "", "String");
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "RegisterIdentityServerUrl", "https://localhost", "String");
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "AuthorityIdentityServerUrl", "https://localhost", "String");
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "WebApiProtocolServerUrl", "https://localhost", "String");
            // Numbers and flags are all written as text with type String; for example, 1800000
            // milliseconds is 30 minutes.
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "WebApiProtocolTimeoutMillisec", "1800000", "String");
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "WebApiProtocolMaxConcurrentDownloads", "500", "String");
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "WebApiProtocolMaxGettingFiles", "500", "String");
            // The flag is written as the text False, the form bool.ToString produces, rather than
            // as a typed boolean.
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "WebApiProtocolEnabled", "False", "String");
            Helper.CreateIfNotExistsNameValueSection(transferAgentSettings, "As2From", "Velderen.As2.Client", "String");

            //For support Directory and external applications
            XElement appSettings = xDoc.Root.Element("appSettings");

            // appSettings, the standard .NET config section of key/value add entries, is appended
            // to the root when it is missing.
            if (appSettings == null)
            {
                appSettings = new XElement("appSettings");
                xDoc.Root.Add(appSettings);
            }

            // These keys are created with an empty value; a value already set is kept.
            Helper.CreateIfNotExistsKeyValueSection(appSettings, "ListenerTempFolder", "");
            Helper.CreateIfNotExistsKeyValueSection(appSettings, "DeleteOldFilesAction_Override_OlderThan_InDays", "");

            // The returned document is the same instance that was passed in, now modified.
            return xDoc;
        }
    }
}
