/*
 * Copies named configuration sections from the directory into local files. Initialize reads a
 * CentralizedConfig object from the application configuration through
 * ConfigurationManager.GetSection, then passes each listed Section to GetSectionFromDirectory.
 * That method asks the directory for the section by name, with inheritance on, and writes the
 * returned XML to the section's FileName. A failure on one section is logged and the loop goes on
 * to the next, while any failure in Initialize itself is dropped silently.
 */
using System;
using System.Configuration;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using Velderen.Common.Logging;
using Velderen.Communications.Directory;

namespace Velderen.Communications.Configuration
{
    public class CentralizedConfig
    {
        public static void Initialize(string section)
        {
            try
            {
                // If the section is missing or is not a CentralizedConfig, cfc is null and the
                // foreach throws; the empty catch swallows this, so nothing is fetched and the
                // caller is not told.
                CentralizedConfig cfc = ConfigurationManager.GetSection(section) as CentralizedConfig;
                foreach (CentralizedConfig.Section s in cfc.Sections)
                {
                    // Errors inside GetSectionFromDirectory are caught and logged there, so one
                    // bad section does not stop the sections after it.
                    GetSectionFromDirectory(s);
                }
            }
            catch
            {
            }
        }

        private static XmlDocument doc = new XmlDocument();

        private static void GetSectionFromDirectory(Section section)
        {
            try
            {
                XmlNode node = Directory.Directory.GetConfiguration(section.Name, true);
                // A null node writes nothing, so any file left by an earlier run stays as it was.
                if (node != null)
                {
                    // A StreamWriter opened on a path creates the file or overwrites it
                    // completely, and a relative path resolves against the process's current
                    // directory.
                    using (StreamWriter sw = new StreamWriter(section.FileName))
                    {
                        sw.Write(node.OuterXml);
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex, "Unable to Get Section {0} from Directory.\r\n{1}", section.Name);
            }
        }

        private Section[] _sections;

        public Section[] Sections
        {
            get { return _sections; }
            set { _sections = value; }
        }
        
        public class Section
        {
            string _name;
            string _fileName = null;


            [XmlAttribute]
            public string FileName
            {
                // Falls back to Name when no FileName attribute was given; for example, Name
                // "appSettings" with no FileName writes to a file called "appSettings".
                get { return _fileName ?? _name; }
                set { _fileName = value; }
            }
                       
            [XmlAttribute]
            public string Name
            {
                get { return _name; }
                set { _name = value; }
            }
        }
    }
}
