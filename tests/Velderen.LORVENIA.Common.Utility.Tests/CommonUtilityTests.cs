using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Velderen.LORVENIA.Common.Utility.Tests
{
    public class CommonUtilityTests
    {
        /// <summary>
        /// A random temporary folder, left behind after the test.
        /// </summary>
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ReadsAndUpdatesAgentConfigSettings()
        {
            string dir = NewFolder();
            // Without a config file the agent counts as unregistered.
            Assert.False(AgentConfig.IsAgentRegistered(dir));
            string path = Path.Combine(dir, "Agent.exe.config");
            File.WriteAllText(path,
@"<configuration><applicationSettings><Velderen.Communications.Properties.Settings>
  <setting name=""NodeName"" serializeAs=""String""><value></value></setting>
  <setting name=""DicomServer"" serializeAs=""String""><value>127.0.0.1</value></setting>
</Velderen.Communications.Properties.Settings></applicationSettings></configuration>");

            // A present but empty NodeName still counts as unregistered.
            Assert.False(AgentConfig.IsAgentRegistered(dir));
            Assert.Equal("127.0.0.1", AgentConfig.GetSettingValue(dir, "DicomServer"));

            XDocument xDoc = XDocument.Load(path);
            AgentConfig.UpdateExeSetting(xDoc, "NodeName", "NODE01");
            // An unknown setting throws instead of being added; Assert.Throws needs exactly
            // Exception, not a subclass.
            Assert.Throws<Exception>(() => AgentConfig.UpdateExeSetting(xDoc, "Missing", "x"));
            ServiceConfig.SaveConfigOnFile(xDoc, path);

            Assert.True(AgentConfig.IsAgentRegistered(dir));
            Assert.Equal("NODE01", AgentConfig.GetSettingValue(dir, "NodeName"));
        }

        [Fact]
        public void SetsAndBlanksTheLicenceFieldsOfNodeInfoRegistration()
        {
            string path = Path.Combine(NewFolder(), "NodeInfoRegistration.json");
            File.WriteAllText(path, @"{ ""NodeName"": ""OLD"", ""Port"": 1971 }");

            // Existing keys are overwritten and missing ones added.
            NodeInfoRegistrationUtils.AddLicenceReferenceFromNodeInfoRegistration(path, "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "NODE01", "LIC-TEXT");
            JObject json = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("3f2504e0-4f89-11d3-9a0c-0305e82c3301", (string)json["NodeGuid"]);
            Assert.Equal("NODE01", (string)json["NodeName"]);
            Assert.Equal("LIC-TEXT", (string)json["NodeLicense"]);

            // Removal blanks the licence fields to empty strings instead of deleting them, and
            // other keys such as Port are kept.
            NodeInfoRegistrationUtils.RemoveLicenceReferenceFromNodeInfoRegistration(path);
            json = JObject.Parse(File.ReadAllText(path));
            Assert.Equal("", (string)json["NodeGuid"]);
            Assert.Equal("", (string)json["NodeName"]);
            Assert.Equal("", (string)json["NodeLicense"]);
            Assert.Equal(1971, (int)json["Port"]);
        }

        [Fact]
        public void EncryptsAndDecryptsAPasswordAndRejectsAlteredText()
        {
            string encrypted = PasswordManager.Encrypt("S3cret: pässword");

            // Three colon-separated parts even though the plain text itself holds a colon.
            Assert.Equal(3, encrypted.Split(':').Length);
            // Two encryptions of the same text differ.
            Assert.NotEqual(encrypted, PasswordManager.Encrypt("S3cret: pässword"));
            Assert.Equal("S3cret: pässword", PasswordManager.Decrypt(encrypted));

            string[] pieces = encrypted.Split(':');
            string otherCipher = PasswordManager.Encrypt("other").Split(':')[2];
            // Pairing the first two parts with another encryption's third part must throw.
            Assert.Throws<Exception>(() => PasswordManager.Decrypt(pieces[0] + ":" + pieces[1] + ":" + otherCipher));
        }

        [Fact]
        public void BuildsTheBaseServiceConfig()
        {
            string path = Path.Combine(NewFolder(), "service.config");
            XDocument xDoc = ServiceConfig.GetBaseServiceConfig("AgentService");
            ServiceConfig.AddOrUpdateLastServiceStartupInXDoc(xDoc, "DATUMAgent", "Manual");
            // The second call replaces the first, leaving one LastStartupType element.
            ServiceConfig.AddOrUpdateLastServiceStartupInXDoc(xDoc, "DATUMAgent", "Automatic");
            ServiceConfig.SaveConfigOnFile(xDoc, path);

            XElement root = XDocument.Load(path).Root;
            Assert.Equal("Velderen.LORVENIA.Windows.AgentService.ServiceConfig, Agent", (string)root.Attribute("type"));
            Assert.Equal("8076", root.Element("WebServer").Element("Port").Value);
            Assert.Equal("/dicom", root.Element("WebServer").Element("VirtualPath").Value);
            Assert.Equal(5, root.Element("RecoveryOptions").Elements().Count());
            Assert.Equal("", root.Element("ServiceAccount").Element("AccountName").Value);
            Assert.Equal("Automatic", root.Elements("LastStartupType").Single().Element("value").Value);
        }
    }
}
