/*
 * Holds a single port number that the constructor sets to zero by default.
 */
using AgentsDashboard.EventAggregator;
using AgentManager.BLL.Tools;
using Serilog;

namespace AgentsDashboard.Models
{
    public class NodeRemotingFileModel
    {
        public NodeRemotingFileModel()
        {
            Port = 0;
        }

        public int Port { get; set; }
    }
}
