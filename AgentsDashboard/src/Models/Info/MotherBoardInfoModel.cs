/*
 * Plain data holder for a motherboard's serial number, description, manufacturer, product and
 * status, all kept as strings.
 */
using AgentsDashboard.EventAggregator;
using AgentsDashboard.Tools;
using Serilog;

namespace AgentsDashboard.Models.Info
{
    public class MotherBoardInfoModel
    {
        public string SerialNumber { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }
        public string Product { get; set; }
        public string Status { get; set; }
    }
}
