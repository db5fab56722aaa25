/*
 * Holds just a machine name string, with no behavior of its own.
 */
using AgentsDashboard.EventAggregator;
using AgentManager.BLL.Tools;
using Serilog;

namespace AgentsDashboard.Models.Info
{
    public class MachineInfoModel
    {
        public string MachineName { get; set; }
    }
}
