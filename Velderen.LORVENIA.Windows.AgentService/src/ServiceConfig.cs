using System.IO;
using System.Xml.Serialization;

namespace Velderen.LORVENIA.Windows.AgentService
{
    /// <summary>
    /// service.config beside the agent (its root names this type). The agent reads the refresh interval
    /// of its own tasks; the service account and recovery options are the installer's.
    /// </summary>
    [XmlRoot("ServiceConfig")]
    public class ServiceConfig
    {
        /// <summary>
        /// Milliseconds between two reloads of the tasks and of the messaging endpoints.
        /// </summary>
        public long RefreshInterval { get; set; } = 3600000;

        public static ServiceConfig Load(string path)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (ServiceConfig)new XmlSerializer(typeof(ServiceConfig)).Deserialize(reader);
            }
        }
    }
}
