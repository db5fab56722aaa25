/*
 * Holds one port number, which the constructor starts at zero until a caller sets it.
 */
using AgentsDashboard.EventAggregator;
using AgentsDashboard.Tools;
using Serilog;
using System.Xml.Serialization;

namespace AgentsDashboard.Models
{
    public class NodeServiceFileModel
    {
        public NodeServiceFileModel()
        {
            Port = 0;
        }

        public int Port { get; set; }
    }
}
