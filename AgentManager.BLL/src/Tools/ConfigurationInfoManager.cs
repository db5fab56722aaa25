/*
 * Reads and rewrites three XML files kept in an agent folder: Agent.exe.config, service.config and
 * remoting.config. Each Get/Update pair loads the file into an XmlDocument and walks fixed XPath
 * locations. A getter copies values into a model; an update writes model values back and
 * overwrites the whole file with indented output. Exceptions are caught, turned into text by
 * ExceptionFormatter and logged with Serilog, never rethrown. Getters then return null or a partly
 * filled model, and updaters return false or give no signal. Two small helpers also map setting
 * names to values on _environments and compare version strings.
 */
using AgentManager.BLL.Models;
using AgentsDashboard.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml;
using Newtonsoft.Json.Linq;
using System;
using Velderen.LORVENIA.Common.Utility;
using System.Linq;
using Velderen.LORVENIA.AgentConfigUpdater;

namespace AgentManager.BLL.Tools
{
    public static partial class ConfigurationInfoManager
    {
        /// <summary>
        /// File names are joined to the folder passed in as configPath; only the service file name
        /// is public.
        /// </summary>
        const string APPLICATION_CONFIG_FILE = "Agent.exe.config";
        public const string SERVICE_CONFIG_FILE = "service.config";
        const string REMOTING_CONFIG_FILE = "remoting.config";

        /// <summary>
        /// Writes the four known settings from the model into the existing setting elements.
        /// Settings with other names are left as they are, and a known name missing from the file
        /// is not added.
        /// </summary>
        public static void UpdateNodeConfigurationFile(string configPath, NodeConfigurationFileModel model)
        {
            string nodeConfigurationFile = System.IO.Path.Combine(configPath, APPLICATION_CONFIG_FILE);

            Serilog.Log.Information(string.Format("Update Node Configuration File \"{0}\"", nodeConfigurationFile));

            try
            {
                XmlDocument xdoc = new XmlDocument();

                xdoc.Load(nodeConfigurationFile);
                XmlNodeList xNodeList_Setting = xdoc.SelectNodes("/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting");

                foreach (XmlNode node in xNodeList_Setting)
                {
                    // A setting element without a name attribute throws here, which abandons the
                    // whole update before anything is written.
                    switch (node.Attributes["name"].Value)
                    {
                        case "it_velderen_dicom_DirectoryWS_DirectoryWS": UpdateNode(node, model.DirectoryWS); break;
                        case "NodeName": UpdateNode(node, model.NodeName); break;
                        case "DicomServer": UpdateNode(node, model.DicomServer); break;
                        case "DicomEndpoint": UpdateNode(node, model.DicomEndPoint); break;
                    }
                }

                // The file is only opened for writing after every in-memory edit has succeeded, so
                // a failure while loading or editing leaves it unchanged.
                XmlTextWriter xWriter = new XmlTextWriter(nodeConfigurationFile, null);
                xWriter.Formatting = Formatting.Indented;
                xdoc.WriteTo(xWriter);
                xWriter.Flush();
                xWriter.Close();
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible Update Node Configuration File \"{0}\"", nodeConfigurationFile));

                Serilog.Log.Error(strEx);
            }
        }

        /// <summary>
        /// Returns null if the file can't be loaded. Once the model exists, a later failure returns
        /// it partly filled, with whatever was read before the exception.
        /// </summary>
        public static NodeConfigurationFileModel GetNodeConfigurationFile(string configPath)
        {
            NodeConfigurationFileModel result = null;

            string nodeConfigurationFile = System.IO.Path.Combine(configPath, APPLICATION_CONFIG_FILE);

            Serilog.Log.Information(string.Format("Get Node Configuration File \"{0}\"", nodeConfigurationFile));

            try
            {
                XmlDocument xdoc = new XmlDocument();

                xdoc.Load(nodeConfigurationFile);
                XmlNodeList xNodeList_Setting = xdoc.SelectNodes("/configuration/applicationSettings/Velderen.Communications.Properties.Settings/setting");

                result = new NodeConfigurationFileModel();
                foreach (XmlNode node in xNodeList_Setting)
                {
                    switch (node.Attributes["name"].Value)
                    {
                        case "it_velderen_dicom_DirectoryWS_DirectoryWS": result.DirectoryWS = GetNodevalue(node); break;
                        case "NodeName": result.NodeName = GetNodevalue(node); break;
                        case "DicomServer": result.DicomServer = GetNodevalue(node); break;
                        case "DicomEndpoint": result.DicomEndPoint = GetNodevalue(node); break;
                    }
                }

                // The older-than override lives under appSettings as an add element with key/value
                // attributes, not among the typed settings above.
                XmlNodeList xNodeList_AppSetting = xdoc.SelectNodes("/configuration/appSettings/add");

                foreach (XmlNode node in xNodeList_AppSetting)
                {
                    switch (node.Attributes["key"].Value)
                    {
                        case "DeleteOldFilesAction_Override_OlderThan_InDays":
                            {
                                // Conversion from string to int
                                int oldThanInDays;
                                // A value that isn't an integer becomes int.MinValue as a "no
                                // override" marker. This includes the empty string written when
                                // the override is disabled. For example, "" gives int.MinValue and
                                // "30" gives 30. The continue moves on to the next add element.
                                if (!Int32.TryParse(node.Attributes["value"].Value, out oldThanInDays))
                                {
                                    result.DeleteOldFilesAction_Override_OlderThan_InDays = int.MinValue;
                                    continue;
                                }
                            }

                            // Reached only after TryParse succeeded, so this second parse can't
                            // fail.
                            result.DeleteOldFilesAction_Override_OlderThan_InDays = int.Parse(node.Attributes["value"].Value);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible Get Node Configuration File \"{0}\"", nodeConfigurationFile));

                Serilog.Log.Error(strEx);
            }

            return result;
        }

        /// <summary>
        /// Returns true once the file is rewritten and false after any logged failure, in which
        /// case the file is left untouched.
        /// </summary>
        public static Boolean UpdateNodeConfigurationFile_OverrideOlderThan(string configPath, Boolean isEnabledOverrideOlderThanInDays, int olderThanInDays)
        {
            // read path config file
            string nodeConfigurationFile = System.IO.Path.Combine(configPath, APPLICATION_CONFIG_FILE);

            Serilog.Log.Information(string.Format("Update Node Configuration File \"{0}\" (override OlderThan parameter)", nodeConfigurationFile));
            try
            {
                // edit new value of DeleteOldFilesAction_Override_OlderThan_InDays
                string valueOverride = isEnabledOverrideOlderThanInDays ? olderThanInDays.ToString() : string.Empty;

                // load
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(nodeConfigurationFile);

                // look for DeleteOldFilesAction_Override_OlderThan_InDays
                XmlNodeList xNodeList_AppSetting = xdoc.SelectNodes("/configuration/appSettings/add");

                Boolean isExist = false;
                // SingleOrDefault throws if the key appears twice, and an add element without a
                // key attribute throws too; either case returns false.
                var overrideSetting = xNodeList_AppSetting.Cast<XmlNode>().Where(n => n.Attributes["key"].Value == "DeleteOldFilesAction_Override_OlderThan_InDays").SingleOrDefault();

                isExist = (overrideSetting != null);

                // exist ?
                if (isExist)
                {
                    // yes => replace
                    overrideSetting.Attributes["value"].Value = valueOverride;
                }
                else
                {
                    // no => add
                    var newSetting = xdoc.CreateElement("add");
                    newSetting.SetAttribute("key", "DeleteOldFilesAction_Override_OlderThan_InDays");
                    newSetting.SetAttribute("value", valueOverride);
                    // If the file has no appSettings element, this is null and AppendChild throws,
                    // so the method returns false.
                    var appSettings = xdoc.SelectSingleNode("/configuration/appSettings");
                    appSettings.AppendChild(newSetting);
                }

                // save doc
                XmlTextWriter xWriter = new XmlTextWriter(nodeConfigurationFile, null);
                xWriter.Formatting = Formatting.Indented;
                xdoc.WriteTo(xWriter);
                xWriter.Flush();
                xWriter.Close();
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible Update Node Configuration File \"{0}\" (override OlderThan parameter)", nodeConfigurationFile));

                Serilog.Log.Error(strEx);

                return false;
            }

            return true;
        }


        /// <summary>
        /// Sets the service account name and password in service.config and keeps the
        /// IsPasswordEncrypted flag in step with how the password was stored. If any of the three
        /// elements is missing, a null node throws, the file isn't rewritten and false is returned.
        /// </summary>
        public static Boolean UpdateNodeServiceFileUsernameAndPassword(string configPath, string userName, string password)
        {
            string serviceConfigurationFile = System.IO.Path.Combine(configPath, SERVICE_CONFIG_FILE);
            // Stays "false" unless a non-empty password gets encrypted below.
            string passwordIsEncripted = "false";

            Serilog.Log.Information(string.Format("Update UserName and Password in Node Configuration Service File \"{0}\"", serviceConfigurationFile));

            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(serviceConfigurationFile);

                // set username
                var xNode = xdoc.SelectSingleNode("/ServiceConfig/ServiceAccount/AccountName");
                xNode.InnerText = userName;
                // set password
                xNode = xdoc.SelectSingleNode("/ServiceConfig/ServiceAccount/Password");
                if (!string.IsNullOrEmpty(password))
                {
                    // Only non-empty passwords are encrypted. A null or empty one is stored as
                    // empty text with the flag "false", which GetServiceConfigFromFile reads back
                    // as an empty password.
                    xNode.InnerText = PasswordManager.Encrypt(password);
                    passwordIsEncripted = "true";
                }
                else
                    xNode.InnerText = string.Empty;
                // set flag encoding to password
                xNode = xdoc.SelectSingleNode("/ServiceConfig/ServiceAccount/IsPasswordEncrypted");
                xNode.InnerText = passwordIsEncripted;

                // save file
                XmlTextWriter xWriter = new XmlTextWriter(serviceConfigurationFile, null);
                xWriter.Formatting = Formatting.Indented;
                xdoc.WriteTo(xWriter);
                xWriter.Flush();
                xWriter.Close();

                return true;
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible update UserName and Password in Node Configuration Service File \"{0}\"", serviceConfigurationFile));

                Serilog.Log.Error(strEx);
            }

            return false;
        }

        /// <summary>
        /// Only the web server port is written; no other field of the model reaches the file.
        /// </summary>
        public static void UpdateNodeServiceFile(string configPath, NodeServiceFileModel model)
        {
            string nodeConfigurationFile = System.IO.Path.Combine(configPath, SERVICE_CONFIG_FILE);

            Serilog.Log.Information(string.Format("Update Node Configuration Service File \"{0}\"", nodeConfigurationFile));

            try
            {
                XmlDocument xdoc = new XmlDocument();

                xdoc.Load(nodeConfigurationFile);
                var xNode = xdoc.SelectSingleNode("/ServiceConfig/WebServer/Port");
                xNode.InnerText = model.port.ToString();

                XmlTextWriter xWriter = new XmlTextWriter(nodeConfigurationFile, null);
                xWriter.Formatting = Formatting.Indented;
                xdoc.WriteTo(xWriter);
                xWriter.Flush();
                xWriter.Close();
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible Update Node Configuration Service File \"{0}\"", nodeConfigurationFile));

                Serilog.Log.Error(strEx);
            }
        }

        /// <summary>
        /// Unlike the other methods, this takes a full file path rather than a folder.
        /// </summary>
        public static NodeServiceFileModel GetServiceConfigFromFile(string fileName)
        {
            NodeServiceFileModel result = null;

            Serilog.Log.Information(string.Format("Get Node Configuration Service File \"{0}\"", fileName));

            try
            {
                // load service.config
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(fileName);

                // node (port)
                var xNode = xdoc.SelectSingleNode("/ServiceConfig/WebServer/Port");

                // create object to store sorce config
                result = new NodeServiceFileModel();
                // set port
                result.port = int.Parse(xNode.InnerText);

                // get username
                xNode = xdoc.SelectSingleNode("/ServiceConfig/ServiceAccount/AccountName");
                result.accountName = xNode.InnerText;

                // get password
                xNode = xdoc.SelectSingleNode("/ServiceConfig/ServiceAccount/Password");
                string pasw = xNode.InnerText;
                xNode = xdoc.SelectSingleNode("/ServiceConfig/ServiceAccount/IsPasswordEncrypted");
                // The password is decrypted only when the flag reads "true" in any letter case.
                // With no flag or any other text, the stored text is returned as it is.
                if (xNode != null && xNode.InnerText.ToLower() == "true")
                    result.password = PasswordManager.Decrypt(pasw);
                else
                    result.password = pasw;


                // load recovery options
                xNode = xdoc.SelectSingleNode("/ServiceConfig/RecoveryOptions");
                // The RecoveryOptions block may be absent. When present, each of its five children
                // must exist, or the null child throws and the later recovery fields stay unset.
                if (xNode != null)
                {
                    int intValue = 0;

                    result.recoveryOption.FirstFailureActionType = (xNode.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "FirstFailureActionType").SingleOrDefault()).InnerText;
                    result.recoveryOption.SecondFailureActionType = (xNode.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "SecondFailureActionType").SingleOrDefault()).InnerText;
                    result.recoveryOption.ThirdFailureActionType = (xNode.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "ThirdFailureActionType").SingleOrDefault()).InnerText;
                    // Text that isn't an integer leaves the current value in place. The same
                    // intValue is reused for the next TryParse, so it needs no reset.
                    if (int.TryParse((xNode.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "ResetCountAfterDays").SingleOrDefault()).InnerText, out intValue))
                        result.recoveryOption.ResetCountAfterDays = intValue;
                    if (int.TryParse((xNode.ChildNodes.Cast<XmlNode>().Where(child => child.Name == "RestartAfterMinutes").SingleOrDefault()).InnerText, out intValue))
                        result.recoveryOption.RestartAfterMinutes = intValue;
                }
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible Get Node Configuration Service File \"{0}\"", fileName));

                Serilog.Log.Error(strEx);
            }

            return result;
        }

        /// <summary>
        /// Writes the same port onto every channel element; a channel without a port attribute
        /// aborts the update before the file is written.
        /// </summary>
        public static void UpdateNodeRemotingFile(string configPath, NodeRemotingFileModel model)
        {
            string nodeConfigurationFile = System.IO.Path.Combine(configPath, REMOTING_CONFIG_FILE);

            Serilog.Log.Information(string.Format("Update Node Remoting File \"{0}\"", nodeConfigurationFile));

            try
            {
                XmlDocument xdoc = new XmlDocument();

                xdoc.Load(nodeConfigurationFile);
                XmlNodeList xNodeList_Channel = xdoc.SelectNodes("/configuration/system.runtime.remoting/application/channels/channel");

                foreach (XmlNode node in xNodeList_Channel)
                {
                    node.Attributes["port"].Value = model.Port.ToString();
                }

                XmlTextWriter xWriter = new XmlTextWriter(nodeConfigurationFile, null);
                xWriter.Formatting = Formatting.Indented;
                xdoc.WriteTo(xWriter);
                xWriter.Flush();
                xWriter.Close();
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible Update Node Remoting File \"{0}\"", nodeConfigurationFile));

                Serilog.Log.Error(strEx);
            }
        }

        /// <summary>
        /// Returns null if loading fails. With no channel elements, it returns a model with its
        /// default Port.
        /// </summary>
        public static NodeRemotingFileModel GetNodeRemotingFile(string configPath)
        {
            NodeRemotingFileModel nrfm = null;

            string nodeConfigurationFile = System.IO.Path.Combine(configPath, REMOTING_CONFIG_FILE);

            Serilog.Log.Information(string.Format("Get Node Remoting File \"{0}\"", nodeConfigurationFile));

            try
            {
                XmlDocument xdoc = new XmlDocument();

                xdoc.Load(nodeConfigurationFile);
                XmlNodeList xNodeList_Channel = xdoc.SelectNodes("/configuration/system.runtime.remoting/application/channels/channel");

                nrfm = new NodeRemotingFileModel();
                foreach (XmlNode node in xNodeList_Channel)
                {
                    // Each channel overwrites Port, so with several channels the last one's port
                    // wins.
                    nrfm.Port = int.Parse(node.Attributes["port"].Value);
                }
            }
            catch (Exception ex)
            {
                string strEx = ExceptionFormatter.LogException(ex, string.Format("Impossible Get Node Remoting File \"{0}\"", nodeConfigurationFile));

                Serilog.Log.Error(strEx);
            }
            return nrfm;
        }

        /// <summary>
        /// Maps exactly three setting names, matched case-sensitively, to values on _environments;
        /// any other name returns an empty string.
        /// </summary>
        public static string GetSettingValueByEnvironment(string propName)
        {
            switch (propName)
            {
                case "RegisterIdentityServerUrl":
                    return _environments.RegisterIdentityServerUrl;
                case "AuthorityIdentityServerUrl":
                    return _environments.AuthorityIdentityServerUrl;
                case "WebApiProtocolServerUrl":
                    return _environments.WebApiProtocolServerUrl;
            }
            return "";
        }

        #region Private Methods

        /// <summary>
        /// Edits the first child element named value inside the setting; a setting without one
        /// makes this throw.
        /// </summary>
        static void UpdateNode(XmlNode node, string newValue)
        {
            XmlNode valueNode = node.SelectNodes("value")[0];
            valueNode.InnerText = newValue;
        }

        static string GetNodevalue(XmlNode node)
        {
            XmlNode valueNode = node.SelectNodes("value")[0];
            return valueNode.InnerText;
        }

        #endregion Private Methods
        /// <summary>
        /// Returns true when versionToCompare is greater than versionRef
        /// </summary>
        public static Boolean IsVersionGreater(String versionToCompare, String versionRef)
        {
            // verify versions
            Version v1 = new Version(versionToCompare);
            // The Version constructor throws on null or malformed text such as "1.x", and nothing
            // here catches it.
            Version v2 = new Version(versionRef);
            
            // Compares component by component as numbers, so "1.2.10" is greater than "1.2.9". A
            // missing component counts as lower than zero, so "1.2.0" is greater than "1.2".
            int result = v1.CompareTo(v2);
            return result > 0;
        }
    }
}
