/*
 * Helpers for an agent's service setup. They build a default ServiceConfig XML document, save a
 * document as indented XML, tell a root agent folder from a numbered one, read a Windows service's
 * start mode through WMI, and record a start type under LastStartupType. The XML helpers work on
 * an XDocument owned by the caller. Edits made by AddOrUpdateLastServiceStartupInXDoc therefore
 * reach disk only once SaveConfigOnFile is called.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Management;

namespace Velderen.LORVENIA.Common.Utility
{
    public static class ServiceConfig
    {
        /// <summary>
        /// Captures the run of digits at the end of a line. The lazy prefix leaves all trailing
        /// digits to the group, so "Agent12" yields 12. Multiline lets $ match before a newline.
        /// </summary>
        private static readonly Regex AgentNameRegex = new Regex(@"^.*?(\d+)$", RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static void SaveConfigOnFile(XDocument xDoc, string filePath)
        {
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;

            // XmlWriter.Create creates the file at filePath or overwrites an existing one.
            using (XmlWriter writer = XmlWriter.Create(filePath, ws))
            {
                xDoc.Save(writer);
            }
        }

        public static XDocument GetBaseServiceConfig(string serviceConfigIdentityService)
        {
            // Only the type attribute depends on the argument. The web server, refresh interval
            // and start-up values are fixed, and the recovery and account values start empty.
            return new System.Xml.Linq.XDocument(
                    new System.Xml.Linq.XDeclaration("1.0", "utf-8", "yes"),
                    new System.Xml.Linq.XElement("ServiceConfig",
                        new System.Xml.Linq.XAttribute("type", $"Velderen.LORVENIA.Windows.{serviceConfigIdentityService}.ServiceConfig, Agent"),
                        new System.Xml.Linq.XElement("WebServer",
                            new System.Xml.Linq.XElement("StartUp", "true"),
                            new System.Xml.Linq.XElement("Port", "8076"),
                            new System.Xml.Linq.XElement("VirtualPath", "/dicom"),
                            new System.Xml.Linq.XElement("PhysicalPath", "Web")),
                        new System.Xml.Linq.XElement("RefreshInterval", "3600000"),
                        new System.Xml.Linq.XElement("RecoveryOptions",
                            new System.Xml.Linq.XElement("FirstFailureActionType", ""),
                            new System.Xml.Linq.XElement("SecondFailureActionType", ""),
                            new System.Xml.Linq.XElement("ThirdFailureActionType", ""),
                            new System.Xml.Linq.XElement("ResetCountAfterDays", ""),
                            new System.Xml.Linq.XElement("RestartAfterMinutes", "")),
                        new System.Xml.Linq.XElement("ServiceAccount",
                            new System.Xml.Linq.XElement("AccountName", ""),
                            new System.Xml.Linq.XElement("Password", ""),
                            new System.Xml.Linq.XElement("IsPasswordEncrypted", ""))));
        }

        /// <summary>
        /// Root means GetAgentNumber on the last folder name of the installation path returns 0.
        /// </summary>
        public static bool IsAgentRoot(string installationPath)
        {
            // GetFileName returns the last path segment. A path ending in a separator gives an
            // empty name, which counts as root.
            string agentName = System.IO.Path.GetFileName(installationPath);

            return GetAgentNumber(agentName) == 0;
        }

        private static int GetAgentNumber(string agentName)
        {
            int agentNumber = 0; // ROOT
            Match m = AgentNameRegex.Match(agentName);
            // A name with no trailing digits stays 0, and so does a name ending in 0, such as
            // "Agent0". A digit run too large for int makes int.Parse throw OverflowException.
            if (m.Success)
            {
                agentNumber = int.Parse(m.Groups[1].Value);
            }

            return agentNumber;
        }

        public static string GetServiceStartType(string serviceName)
        {
            try
            {
                // Backslashes and single quotes are escaped for the WQL string literal, and a null
                // name becomes an empty one.
                string escapedServiceName = (serviceName ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
                string query = $"SELECT StartMode FROM Win32_Service WHERE Name = '{escapedServiceName}'";

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (ManagementObject service in collection)
                    {
                        string startType = service["StartMode"]?.ToString();
                        // Only the first returned service is read. WMI's Auto is reported as
                        // Automatic, other modes pass through unchanged, and a missing StartMode
                        // returns null.
                        return startType == "Auto" ? "Automatic" : startType; // Convert "Auto" to "Automatic" if needed
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"An error occurred: {ex.Message}");
            }

            // Reached when no service matches or the query failed, so callers cannot tell those
            // cases apart from a real automatic start.
            return "Automatic"; // Default return value if service not found or error occurs
        }

        public static void AddOrUpdateLastServiceStartupInXDoc(XDocument xDoc, string serviceName, string serviceStartup)
        {
            XElement lastStartupType = xDoc.Root.Elements("LastStartupType").FirstOrDefault();

            if (lastStartupType == null)
            {
                lastStartupType = new XElement("LastStartupType");
                XElement xElementValueName = new XElement("value", serviceStartup);

                lastStartupType.Add(xElementValueName);
                xDoc.Root.Add(lastStartupType);
            }
            else
            {
                // If an existing LastStartupType element has no value child, Element returns null
                // and SetValue throws NullReferenceException.
                XElement xElementValueName = xDoc.Root.Element("LastStartupType").Element("value");
                xElementValueName.SetValue(serviceStartup);
            }
        }
    }
}
