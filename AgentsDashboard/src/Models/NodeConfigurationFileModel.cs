/*
 * Holds a node's configuration values as plain settable properties: four strings (directory, node
 * name, DICOM server and endpoint) and one integer day count.
 */
using AgentsDashboard.EventAggregator;
using AgentManager.BLL.Tools;
using Serilog;

namespace AgentsDashboard.Models
{
    /// <summary>
    /// The constructor starts every string as empty rather than null.
    /// </summary>
    public class NodeConfigurationFileModel
    {
        public NodeConfigurationFileModel()
        {
            DirectoryWS = string.Empty;
            NodeName = string.Empty;
            DicomServer = string.Empty;
            DicomEndPoint = string.Empty;
        }

        public string DirectoryWS { get; set; }

        public string NodeName { get; set; }

        public string DicomServer { get; set; }

        public string DicomEndPoint { get; set; }

        /// <summary>
        /// The constructor does not set this, so it keeps the int default of 0 until assigned.
        /// </summary>
        public int DeleteOldFilesAction_Override_OlderThan_InDays { get; set; }
    }
}
