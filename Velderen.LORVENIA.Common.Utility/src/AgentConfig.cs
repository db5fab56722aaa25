/*
 * Reads and edits settings in the agent's XML config file, Agent.exe.config, under an install
 * folder. Each lookup goes from the root to applicationSettings, then to the settings section
 * element. It takes the first setting element whose name attribute matches, and throws if no
 * setting has that name. IsAgentRegistered loads the file once and passes the result to the
 * XDocument overload. UpdateExeSetting changes only the document in memory, so the caller must
 * save it afterwards.
 */
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace Velderen.LORVENIA.Common.Utility
{
    public static class AgentConfig
    {
        public static bool IsAgentRegistered(string installLocation)
        {
            var configPath = Path.Combine(installLocation, "Agent.exe.config");
            // A missing file means the agent is not registered, but a file that exists without a
            // NodeName setting still throws from GetSettingValue.
            if (!File.Exists(configPath)) return false;
            XDocument configXml = XDocument.Load(configPath);
            return !string.IsNullOrEmpty(GetSettingValue(configXml, "NodeName"));
        }

        public static string GetSettingValue(string installLocation, string propName)
        {
            var configPath = Path.Combine(installLocation, "Agent.exe.config");
            XDocument configXml = XDocument.Load(configPath);

            // If applicationSettings or the section element is absent, Element returns null and
            // the next call throws NullReferenceException rather than the not-found exception
            // below.
            XElement setting = configXml.Root
                .Element("applicationSettings")
                .Element("Velderen.Communications.Properties.Settings")
                .Descendants("setting")
                .FirstOrDefault(e => (string)e.Attribute("name") == propName);

            if (setting == null) throw new System.Exception($"Setting {propName} not found");
            return setting.Element("value").Value;
        }

        public static string GetSettingValue(XDocument xDoc, string propName)
        {
            XElement setting = xDoc.Root
                .Element("applicationSettings")
                .Element("Velderen.Communications.Properties.Settings")
                .Descendants("setting")
                .FirstOrDefault(e => (string)e.Attribute("name") == propName);

            if (setting == null) throw new System.Exception($"Setting {propName} not found");
            return setting.Element("value").Value;
        }

        public static void UpdateExeSetting(XDocument xDoc, string propName, string value)
        {
            XElement setting = xDoc.Root
                .Element("applicationSettings")
                .Element("Velderen.Communications.Properties.Settings")
                .Descendants("setting")
                .FirstOrDefault(e => (string)e.Attribute("name") == propName);


            if (setting == null) throw new System.Exception($"Setting {propName} not found");
            // This changes only the in-memory document; nothing is written to disk here.
            setting.Element("value").Value = value;
        }
    }
}
