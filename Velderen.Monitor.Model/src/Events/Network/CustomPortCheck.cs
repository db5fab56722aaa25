/*
 * Probes a TCP port on each target node and reports the result to the dashboard as a monitor
 * event. CheckNode connects to the node on CustomPort and passes the online or offline outcome to
 * SendEvent. SendEvent builds a MonitorEventEntry and hands it to Dashboard.Instance. In a process
 * whose AppDomain name contains "Server", SendEvent first calls GetStateData. GetStateData reads
 * the node's previous CustomPortCheck state to carry a down time forward and to project a timeout.
 * CustomPortCheckConfiguration holds the XML-serialized settings and builds a configured
 * CustomPortCheck from them.
 */
using System;
using System.Net.Sockets;
using Castle.Core;
using Velderen.Communications;
using Velderen.Communications.Directory;
using Velderen.Scripting;
using Velderen.Monitor.Common.Utilities;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.EventData;
using System.Diagnostics;
using Velderen.Monitor.Model.Events;
using Velderen.Common.Logging;
using System.Xml.Serialization;
using Velderen.LORVENIA.Common;

namespace Velderen.Monitor.Model.Events.Network
{
    public class CustomPortCheck : BaseNodeCheck
    {

        int customPort;

        public int CustomPort
        {
            get { return customPort; }
            set { customPort = value; }
        }


        protected override void CheckNode(Velderen.Communications.Node node)
        {

            if (node == null)
                return;

            // An IPv4 TCP socket, opened and closed anew for every node check.
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            bool isSocketConnected = false;
            string description = string.Empty;
            TraceEventType severity = TraceEventType.Information;

            try
            {
                // Connect blocks until it succeeds or throws. The host name is used only when
                // IPAddress is null, not when it is empty.
                socket.Connect(node.IPAddress??node.HostName, CustomPort);
                isSocketConnected = true;
                
            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("Custom port check on {0} raised an exception\r\n{1}", (node != null && !string.IsNullOrEmpty(node.IPAddress)) ? node.IPAddress : "Unknown", ex), "network");
                // Connect signals failure only by throwing. So an offline result always carries
                // Error, and an online one carries Information.
                severity = TraceEventType.Error;
                           
                isSocketConnected = false;
            }
            finally
            {
                // Closing in finally releases the socket whether or not the connection was made.
                if (socket != null)
                    socket.Close();
            }

          
            description = (isSocketConnected) ? "Port is online." : "Port is offline.";
          

            this.SendEvent(node, isSocketConnected, description, severity);
        }

        private void SendEvent(Velderen.Communications.Node node, bool customPortStatus, string description, TraceEventType severity)
        {
            

            //severity can change since we log a duplicate event, if the alert state changes.
            MonitorEventEntry logentry = new MonitorEventEntry(this.id);
            logentry.TimeStamp = DateTime.Now;

            logentry.Title = TextHelper.Coalesce(this.id, description, this.description);
            logentry.Message = description;
            logentry.Severity = severity;
            // The same literal is the key that GetStateData passes to Dashboard.GetOldStateInfo.
            logentry.AppDomainName = "CustomPortCheck";
            logentry.EventType = MonitorEventType.ScriptEventSourceAlert;

            //ie, we are running on the server
            if (AppDomain.CurrentDomain.FriendlyName.Contains("Server"))
            {
                //monitor client will copy these to its current state.
                DateTime? createTime;
                DateTime? downTime;
                // The callee's first out, the down time, lands in downTime, and its second, the
                // extrapolated timeout, lands in createTime. The payload keys follow that order.
                GetStateData(node, customPortStatus, out downTime, out createTime);

                // GetStateData looks up the keys CustomPortStatus and DownTime by name in the
                // previous state's event data, so these property names must match those keys.
                logentry.TargetObject = EventHelper.GetEventData(new { Message = logentry.Title, Name = node.Name, CustomPortStatus = customPortStatus, DownTime = downTime, CreateTime = createTime });

                //if we are the server we store our own name in MachineName so when the requests are resolved, the server does not simply resolve to
                //itself and deliver the message. It needs to know not to respond back to the requesting monitor, but to send it to the name stored here.
                logentry.MachineName = node.Name;
            }

            //we are on the monitor, so the MachineName is the monitor name.
            else
            {
                logentry.TargetObject = EventHelper.GetEventData(new { Message = logentry.Title, Name = node.Name, CustomPortStatus = customPortStatus });

                // Off the server, the payload omits DownTime and CreateTime, and no previous state
                // is read.
                logentry.MachineName = Directory.NodeName;
            }

            //knock the exe extension off.
            logentry.ProcessName = System.IO.Path.GetFileName(logentry.ProcessName);

            Dashboard.Instance.OnEventArrived(logentry, this);
        }

        /// <summary>
        /// Derives a node's down time and projected timeout from its previous dashboard state. With
        /// no previous state, both start from null.
        /// </summary>
        private static void GetStateData(Node node, bool customPortStatus, out DateTime? downTime, out DateTime? timesOutTime)
        {

            DateTime? oldTimesOutTime = null;

            EventData oldEventData = null;
            bool? oldCustomPortCheckStatus = null;
            DateTime? oldDownTime = null;
            NodeStateEntry state = Dashboard.GetOldStateInfo(node.Id, "CustomPortCheck");
            if (state != null)
            {
                oldTimesOutTime = state.Timestamp;

                oldEventData = state.EventData;
                if (oldEventData != null)
                {
                    // The stored status is turned back into a bool through its string form, so it
                    // must read as true or false.
                    oldCustomPortCheckStatus = bool.Parse(oldEventData["CustomPortStatus"].ToString());
                    oldDownTime = oldEventData["DownTime"] as DateTime?;
                }
            }

            downTime = oldDownTime;
            // The down time is stamped only on a transition. For example, a previous status of
            // true with the port now offline gives UtcNow, while a port that stays offline keeps
            // the stored time. When the port is up, the stored value is carried over unchanged.
            if ((!customPortStatus && (oldCustomPortCheckStatus == true || oldDownTime == null)))
                downTime = DateTime.UtcNow;

            timesOutTime = null;
            if (oldTimesOutTime.HasValue)
            {
                // Projects ahead by twice the gap since the previous entry's timestamp. For
                // example, a timestamp 5 minutes before now gives now plus 10 minutes.
                timesOutTime = DateTime.UtcNow.AddTicks(2 * (DateTime.UtcNow - oldTimesOutTime.Value).Ticks);
            }

        }
    }

    /// <summary>
    /// XML-serialized settings for a custom port check. GetEventSource copies them onto a new
    /// CustomPortCheck.
    /// </summary>
    [Serializable]
    public class CustomPortCheckConfiguration : EventSourceConfiguration
    {
        #region Properties
       
        int _customPort;
        string _itemIdOrName;

        [XmlElement]
        public string ItemIdOrName
        {
            get { return _itemIdOrName; }
            set { _itemIdOrName = value; }
        }

        [XmlElement]
        public int CustomPort
        {
            get { return _customPort; }
            set { _customPort = value; }
        }
        #endregion Properties

        #region IEventSourceConfiguration Members

        public override IEventSource GetEventSource()
        {
            CustomPortCheck source = null;


            try
            {
                source = new CustomPortCheck();

                source.Interval = this.Interval;
                source.ItemIdOrName = this.ItemIdOrName;               
                source.Id = this.Id;
                source.Message = this.Message;
                source.Tag = this.Tag;
                source.CustomPort = this.CustomPort;
                source.Severity = this.Severity;
                source.ActionRules = this.ActionRules;
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(String.Format("Cannot configure Event {0} -- {1}.", this.Id, this.Description));
                Logger.WriteError(ex);

                // On any failure, the warning and the exception are logged and null is returned,
                // so callers must handle a missing source.
                source = null;
            }

            return source;
        }
        #endregion
    }
}
