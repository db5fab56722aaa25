using System.Diagnostics;

namespace Velderen.Monitor.Common.Remoting
{
    /// <summary>
    /// What the monitor server offers its agents over remoting.
    /// </summary>
    public interface IRemoteServer
    {
        /// <summary>
        /// Any non-empty answer means the server is up.
        /// </summary>
        string Ping();

        void EventArrived(MonitorEventEntry args);

        void UpdateOrCreateState(NodeStateEntry nodeState);

        void UpdateOrCreateState(MonitorEventEntry args, string stateObject, string mainPropertyName, object mainProp, TraceEventType severity);
    }
}
