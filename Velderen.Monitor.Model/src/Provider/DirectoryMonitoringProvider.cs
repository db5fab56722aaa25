/*
 * Loads monitoring configuration from the directory service and keeps a local XML copy. Initialize
 * reads and removes the cacheTimeout and localfile attributes, then rejects a leftover attribute.
 * The localfile path is moved into the entry assembly's folder. GetPackage fetches every
 * "monitoring" configuration node, deserializes each one as a MonitorConfig, and merges their
 * source configurations into one result, which is then written to the local file. Errors are
 * logged rather than thrown, so callers get null when no node could be loaded. LoadFromLocalFile
 * reads the stored copy back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Configuration;
using System.Xml;
using System.Xml.Serialization;

using Velderen.Common.Caching;
using Velderen.Common.Logging;
using Velderen.Communications.Directory;

namespace Velderen.Monitor.Model.Provider
{
    public class DirectoryMonitoringProvider : MonitoringProvider
    {
        /// <summary>
        /// 3600 * 1000 = 3,600,000; replaced when a cacheTimeout attribute is configured.
        /// </summary>
        private int cacheTimeout = 3600 * 1000;
        private string localFile;

        private void StoreToLocalFile(MonitorConfig ret)
        {
            // With no localfile configured, nothing is written.
            if (string.IsNullOrEmpty(localFile)) return;
            XmlSerializer ser = new XmlSerializer(typeof (MonitorConfig));
            using (StreamWriter writer = new StreamWriter(localFile))
            {
                ser.Serialize(writer, ret);
            }
        }

        private MonitorConfig LoadFromLocalFile()
        {
            // Returns null when no local path is configured.
            if (string.IsNullOrEmpty(localFile)) return null;
            XmlSerializer ser = new XmlSerializer(typeof (MonitorConfig));
            using (StreamReader reader = new StreamReader(localFile))
            {
                return ser.Deserialize(reader) as MonitorConfig;
            }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null) throw new ArgumentNullException("config");

            if (string.IsNullOrEmpty(name)) name = "DirectoryPackageProvider";

            // Removing before adding matters because NameValueCollection.Add appends to an
            // existing key rather than replacing it.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "DirectoryPackageProvider provider");
            }

            // The base class must see the final name and description, so the defaults are filled
            // in first.
            base.Initialize(name, config);

            string n = config["cacheTimeout"];
            // A non-numeric value makes int.Parse throw, failing initialization.
            if (!string.IsNullOrEmpty(n)) cacheTimeout = int.Parse(n);
            // Known attributes are removed so that the unrecognized-attribute check below does not
            // trip on them.
            config.Remove("cacheTimeout");

            // Without a localfile attribute, config returns null, the path stays null, and local
            // storage is switched off.
            localFile = PrepreLocalFilePath(config["localfile"]);
            config.Remove("localfile");

            // Only the first leftover key is checked, and an empty key passes.
            if (config.Count > 0)
            {
                string key = config.GetKey(0);
                if (!string.IsNullOrEmpty(key))
                    throw new ProviderException("Unrecognized attribute: " + key);
            }
        }

        public override MonitorConfig GetPackage()
        {
            Logger.WriteInfo("DirectoryPackageProvider - GetPackage");

            MonitorConfig ret = null;
            try
            {
                XmlNode[] nodes = null;
                try
                {
                    // If this call fails, nodes stays null and the else branch below logs that
                    // there was no result.
                    nodes = Velderen.Communications.Directory.Directory.GetAllConfigurations("monitoring");
                }
                catch (Exception ex)
                {
                    Logger.WriteError("Unable to retrieve package: {0}", ex);
                }

                if (nodes != null)
                {
                    Logger.WriteInfo("DirectoryPackageProvider - got {0} items from Directory.", nodes.Length);

                    foreach (XmlNode node in nodes)
                    {
                        Logger.WriteInfo("DirectoryPackageProvider - got from Directory: " + node.OuterXml);

                        XmlSerializer ser = new XmlSerializer(typeof (MonitorConfig));

                        MonitorConfig t = ser.Deserialize(new StringReader(node.OuterXml)) as MonitorConfig;
                        if (t != null)
                        {
                            // ret is created only when a node deserializes, so it stays null when
                            // none do.
                            if (ret == null) ret = new MonitorConfig();
                            ret.SourceConfigurations.AddRange(t.SourceConfigurations);
                        }
                    }

                    StoreToLocalFile(ret);
                }
                else
                {
                    Logger.WriteError("DirectoryPackageProvider - no result from Directory");
                }
            }
            catch (Exception ex)
            {
                // If an exception occurs partway through the loop, ret may already hold
                // configurations merged from earlier nodes, and that partial result is returned.
                Logger.WriteInfo("ERror: " + ex);
                Logger.WriteError("DirectoryPackageProvider - {0}", ex);
            }
            return ret;
        }

        /// <summary>
        /// Rebases the path into the entry assembly's folder unless it is already there. For
        /// example, "logs\monitor.xml" with an exe folder of "C:\app" gives "C:\app\monitor.xml". A
        /// bare file name has an empty directory, which also differs, so it is moved too.
        /// </summary>
        private string PrepreLocalFilePath(string localFile)
        {
            if (localFile != null)
            {
                string dir = Path.GetDirectoryName(localFile);
                string exe = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                if (string.CompareOrdinal(dir, exe) != 0)
                    localFile = Path.Combine(exe, Path.GetFileName(localFile));

                Logger.Write("Local file path: {0}", localFile);
            }
            return localFile;
        }
    }
}
