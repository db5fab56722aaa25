using System.Collections.Generic;
using System.Xml.Serialization;
using Velderen.Monitor.Model.Events;

namespace Velderen.Monitor.Model
{
    /// <summary>
    /// A monitoring package: the event sources to run, each with its rules and actions. Read from
    /// XML (a file or the Directory's "monitoring" configurations).
    /// </summary>
    public class MonitorConfig
    {
        private List<EventSourceConfiguration> sourceConfigurations = new List<EventSourceConfiguration>();

        [XmlArray, XmlArrayItem(ElementName = "SourceConfiguration")]
        public List<EventSourceConfiguration> SourceConfigurations
        {
            get { return sourceConfigurations; }
            set { sourceConfigurations = value; }
        }
    }
}
