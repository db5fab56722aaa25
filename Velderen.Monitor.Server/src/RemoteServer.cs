using System;
using System.Diagnostics;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Remoting;
using Velderen.Monitor.Model;

namespace Velderen.Monitor.Server
{
    /// <summary>
    /// What the agents call over remoting (SendRemoteAction, UpdateRemoteStateAction): their events go to the
    /// dashboard's RemoteEventSources, their node states to its store.
    /// </summary>
    public class RemoteServer : MarshalByRefObject, IRemoteServer
    {
        public string Ping()
        {
            return Environment.MachineName;
        }

        public void EventArrived(MonitorEventEntry args)
        {
            Dashboard.Instance.OnRemoteEventArrived(args);
        }

        // A remoting call does not tell the object the caller's address: no client IP for the log.
        public void UpdateOrCreateState(NodeStateEntry nodeState)
        {
            Dashboard.Instance.UpdateOrCreateState(nodeState, null);
        }

        public void UpdateOrCreateState(MonitorEventEntry args, string stateObject, string mainPropertyName, object mainProp, TraceEventType severity)
        {
            Dashboard.Instance.UpdateOrCreateState(args, stateObject, mainPropertyName, mainProp, severity, null);
        }
    }
}
