/*
 * Holds one network interface's details and an IP address with its family, all as plain strings,
 * with no logic or validation of its own.
 */
using AgentsDashboard.EventAggregator;
using AgentManager.BLL.Tools;
using Serilog;

namespace AgentsDashboard.Models.Info
{
    public class NetworkInterfaceInfoModel
    {
        public string Description { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public string OperationalStatus { get; set; }
        public string NetworkInterfaceType { get; set; }
        public string PhysicalAddress { get; set; }
        public string IpAddress { get; set; }
        public string IpAddressFamily { get; set; }
    }
}
