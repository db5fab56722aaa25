/*
 * Task provider that builds the scheduler's task list from XML configuration nodes fetched by
 * provider name, and keeps a local XML copy of the last list fetched. Initialize must run first:
 * it sets the enabled flag and resolves the local file path. Both load methods fall back on that
 * file whenever fetching, deserializing or storing fails. A successful load rewrites the local
 * copy through a temporary file; saving tasks is not supported.
 */
using Velderen.Communications.Directory;
using Velderen.Common.Logging;
using Velderen.TaskScheduler.Actions;
using Velderen.TaskScheduler.Providers;
using Velderen.TaskScheduler.Tasks;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Velderen.LORVENIA.Common.Providers
{
    public class WSTaskServiceProvider : TaskServiceProvider
    {
        private string wsUrl;
        private string localFile = "WSTasks.xml";

        /// <summary>
        /// The description is filled in before the base call so the base receives it. The keys
        /// enabled, WSUrl and localFile are removed from config once read.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            if (string.IsNullOrEmpty(name))
                name = "WSTaskServiceProvider";

            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "WSTaskServiceProvider provider");
            }
            // Enabled is set true before base.Initialize and turned off afterwards only when the
            // enabled value equals "False" in any letter case. Any other value leaves the provider
            // enabled.
            Enabled = true;
            base.Initialize(name, config);

            if (!string.IsNullOrEmpty(config["enabled"]))
            {
                if (string.Compare(config["enabled"], bool.FalseString, true) == 0)
                {
                    Enabled = false;
                }
                config.Remove("enabled");
            }

            wsUrl = config["WSUrl"];
            config.Remove("WSUrl");

            // A missing localFile key replaces the initial "WSTasks.xml" with "DatumTasks.xml".
            // The name is then combined with the application base directory; an absolute value is
            // kept as given.
            localFile = config["localFile"];
            config.Remove("localFile");

            if (string.IsNullOrEmpty(localFile))
                localFile = "DatumTasks.xml";

            localFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localFile);
        }

        /// <summary>
        /// Returns null when disabled, and also when no node yields a list. Otherwise the lists
        /// from all nodes are concatenated in order, duplicates included.
        /// </summary>
        public override List<Task> LoadTasks()
        {
            if (!Enabled)
            {
                Logger.WriteWarning("WSTaskServiceProvider provider disabled!");
                return null;
            }

            List<Task> result = null;

            try
            {
                XmlNode[] configNodes = Velderen.Communications.Directory.Directory.GetAllConfigurations(Name);
                if (configNodes != null)
                {
                    foreach (XmlNode node in configNodes)
                    {
                        Logger.Write(node.OuterXml);
                        XmlSerializer xmlsrl = new XmlSerializer(typeof(List<Task>));
                        List<Task> listTask = xmlsrl.Deserialize(new XmlNodeReader(node)) as List<Task>;
                        if (listTask != null)
                        {
                            if (result == null)
                                result = new List<Task>();
                            result.AddRange(listTask);
                        }
                    }
                }
                // Reached only after every node has deserialized. If this store fails, the catch
                // below replaces the freshly fetched list with the older local copy.
                StoreToLocalFile(result);
            }
            catch (Exception ex)
            {
                // Any failure falls back to the local copy. With no local file, the original error
                // is wrapped in an ApplicationException and thrown.
                Logger.WriteError("Exception loading tasks: {0}\n{1}\n{2}\n. Tasks will be loaded from local file", ex.Message, ex.InnerException, ex.StackTrace);
                if (File.Exists(localFile))
                {
                    result = LoadFromLocalFile();
                }
                else
                {
                    throw new ApplicationException("WSTaskServiceProvider - Local File not Found", ex);
                }
            }

            return result;
        }

        /// <summary>
        /// With overrideTasks false this simply calls the other overload. When true, tasks already
        /// collected are skipped using Task's own equality, and a failure falls back to the local
        /// file without writing an error log.
        /// </summary>
        public override List<Task> LoadTasks(bool overrideTasks)
        {
            if (!overrideTasks)
                return LoadTasks();

            if (!Enabled)
            {
                Logger.WriteWarning("WSTaskServiceProvider provider disabled!");
                return null;
            }

            List<Task> result = null;

            try
            {
                XmlNode[] configNodes = Velderen.Communications.Directory.Directory.GetAllConfigurations(Name);
                if (configNodes != null)
                {
                    foreach (XmlNode node in configNodes)
                    {
                        Logger.Write(node.OuterXml);
                        XmlSerializer xmlsrl = new XmlSerializer(typeof(List<Task>));
                        List<Task> listTask = xmlsrl.Deserialize(new XmlNodeReader(node)) as List<Task>;
                        if (listTask != null)
                        {
                            if (result == null)
                                result = new List<Task>();
                            foreach (var task in listTask)
                            {
                                if (!result.Contains(task))
                                    result.Add(task);
                            }
                        }
                    }
                }
                StoreToLocalFile(result);
            }
            catch (Exception ex)
            {
                if (File.Exists(localFile))
                {
                    result = LoadFromLocalFile();
                }
                else
                {
                    throw new ApplicationException("WSTaskServiceProvider - Local File not Found", ex);
                }
            }
            return result;
        }

        private void StoreToLocalFile(List<Task> result)
        {
            // StreamWriter overwrites any .tmp file left by an earlier failed run. File.Replace
            // gets no backup name, so the previous copy is not kept.
            if (string.IsNullOrEmpty(localFile))
                return;

            XmlSerializer xmlsrl = new XmlSerializer(typeof(List<Task>));
            // Written to a temporary file first, which then replaces the local copy, so a failure
            // part-way keeps the last stored file to fall back on.
            string tempFile = localFile + ".tmp";
            using (StreamWriter writer = new StreamWriter(tempFile))
            {
                xmlsrl.Serialize(writer, result);
            }
            if (File.Exists(localFile))
                File.Replace(tempFile, localFile, null);
            else
                File.Move(tempFile, localFile);
        }

        private List<Task> LoadFromLocalFile()
        {
            if (string.IsNullOrEmpty(localFile))
                return null;

            string s = string.Empty;

            // A missing file would throw here, so both callers check File.Exists before calling.
            using (StreamReader reader = new StreamReader(localFile))
            {
                s = reader.ReadToEnd();
            }
            using (StringReader sr = new StringReader(s))
            {
                XmlSerializer xmlsrl = new XmlSerializer(typeof(List<Task>));
                return xmlsrl.Deserialize(sr) as List<Task>;
            }
        }

        /// <summary>
        /// This provider is read-only; any attempt to save throws NotSupportedException.
        /// </summary>
        public override void SaveTasks(List<Task> tasks)
        {
            throw new NotSupportedException();
        }
    }
}
