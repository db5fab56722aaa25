/*
 * Checks whether each target node can be reached, using repeated ICMP echo requests, and reports
 * the outcome to the dashboard as a monitor event. CheckNode sends Retries echoes, each waiting up
 * to Timeout milliseconds, and counts the successes. It maps that count to Error, Information or
 * Warning, then calls SendEvent with the last reply. SendEvent builds a MonitorEventEntry whose
 * payload carries an up, down or unknown status and the round-trip time. In a process whose
 * AppDomain name contains "Server", it also calls GetStateData to carry a down time forward and to
 * project a timeout.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Velderen.Communications;
using Castle.Core;
using Velderen.Common.Logging;
using Velderen.Monitor.Common.Utilities;
using Velderen.Monitor.Common;
using System.Net.NetworkInformation;
using Velderen.Communications.Directory;
using Velderen.Monitor.Common.EventData;
using System.Diagnostics;


namespace Velderen.Monitor.Model.Events.Network
{
    public class PingCheck : BaseNodeCheck
    {
        private int _retries = 5;
        public int Retries
        {
            get { return _retries; }
            set { _retries = value; }
        }

        /// <summary>
        /// Milliseconds each echo may wait. Sources built by PingCheckConfiguration get that
        /// class's default of 2000 instead.
        /// </summary>
        private int _timeout = 30000;
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        protected override void CheckNode(Velderen.Communications.Node node)
        {

            if (node == null)
                return;

            int successCount = 0;
            TraceEventType severity = TraceEventType.Information;
            string description = string.Empty;
            PingReply reply = null;

            
            // With Retries of zero or less, the loop never runs, successCount stays 0 and the node
            // is reported offline.
            for (int i = 1; i <= Retries; i++)
            {
                // Reset on each pass, so after the loop reply holds only the last attempt, or null
                // if that attempt threw.
                reply = null;
               

                // A new Ping and a fixed ASCII payload are built for every attempt, and the Ping
                // is disposed in finally.
                Ping pingSender = new Ping();
                PingOptions options = new PingOptions();
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);

               
                try
                {

                     reply = pingSender.Send(node.IPAddress??node.HostName, Timeout, buffer, options);
                }
                catch (Exception ex)
                {
                    Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("Pinging {0} raised an exception\r\n{1}", (node != null && !string.IsNullOrEmpty(node.IPAddress)) ? node.IPAddress : "Unknown", ex), "network");
                    severity = TraceEventType.Error;
                }

                finally
                {
                    if (pingSender != null)
                    {
                        pingSender.Dispose();
                    }
                }

                if (reply != null && reply.Status == IPStatus.Success)
                    successCount++;
            }


            // The final severity depends only on the count. For Retries of 5, 0 successes gives
            // Error, 5 gives Information, and 1 to 4 gives Warning.
            if (successCount == 0)
            {
                severity = TraceEventType.Error;
                description = "Node is offline.";
            }

            else if (successCount == Retries)
            {
                severity = TraceEventType.Information;
                // In this branch every attempt succeeded, so the last reply is not null. A round
                // trip of 0 ms is shown as under 1 ms.
                if (reply.RoundtripTime > 0)
                    description = string.Format("Success. Ping {0} ms.", reply.RoundtripTime);

                else
                    description = "Success. Ping < 1 ms.";
            }

            else if (successCount < Retries)
            {
                severity = TraceEventType.Warning;
                description = "Network congestion. Not all ping succeeded.";
            }



            // Only the last reply is passed on, so its status and round-trip time stand for the
            // whole run.
            this.SendEvent(node, reply, description, severity);
        }

        private void SendEvent(Velderen.Communications.Node node, PingReply pingReply, string description, TraceEventType severity)
        {

            
           

            //severity can change since we log a duplicate event, if the alert state changes.
            MonitorEventEntry logentry = new MonitorEventEntry(this.id);
            logentry.TimeStamp = DateTime.Now;

            logentry.Title = TextHelper.Coalesce(this.id, description, this.description);
            logentry.Message = description;
            logentry.Severity = severity;
           logentry.AppDomainName = "PingCheck";
            logentry.EventType = MonitorEventType.ScriptEventSourceAlert;

            //this is nice, but does not work too good except on warnings
            bool? isPingUp;
            // A partial success is reported with an unknown (null) ICMPStatus. Otherwise the
            // status follows the last reply alone.
            if (severity == TraceEventType.Warning)
                isPingUp = null;
           
            
            else
            {
                isPingUp = (pingReply != null && pingReply.Status == IPStatus.Success);
            }


            //ie, we are running on the server
            if (AppDomain.CurrentDomain.FriendlyName.Contains("Server"))
            {
                //monitor client will copy these to its current state.
                DateTime? createTime;
                DateTime? downTime;
                GetStateData(node, pingReply, out downTime, out createTime);

                // RoundtripTime falls back to 0 when there is no reply. GetStateData reads
                // ICMPStatus and DownTime back by these names from the previous state's event
                // data.
                logentry.TargetObject = EventHelper.GetEventData(new { Message = logentry.Title, Name = node.Name, ICMPStatus = isPingUp, RoundtripTime = (pingReply != null) ? pingReply.RoundtripTime : 0, CreateTime = createTime, DownTime = downTime });

                //if we are the server we store our own name in MachineName so when the requests are resolved, the server does not simply resolve to
                //itself and deliver the message. It needs to know not to respond back to the requesting monitor, but to send it to the name stored here.
                logentry.MachineName = node.Name;
            }

            //we are on the monitor client, so the MachineName is the monitor client name.
            else
            {
                logentry.TargetObject = EventHelper.GetEventData(new { Message = logentry.Title, Name = node.Name, ICMPStatus = isPingUp, RoundtripTime = (pingReply != null) ? pingReply.RoundtripTime : 0 });
                // Off the server, the payload has no DownTime or CreateTime, and no previous state
                // is read.
                logentry.MachineName = Directory.NodeName;
            }

            //knock the exe extension off.
            logentry.ProcessName = System.IO.Path.GetFileName(logentry.ProcessName);

            Dashboard.Instance.OnEventArrived(logentry, this);


        }


        /// <summary>
        /// Derives the node's down time and projected timeout from its previous "PingCheck"
        /// dashboard state. A stored status that is null, as a partial success writes it, is
        /// skipped rather than parsed.
        /// </summary>
        private static void GetStateData(Node node, PingReply pingReply, out DateTime? downTime, out DateTime? timesOutTime)
        {

            DateTime? oldTimesOutTime = null;

            EventData oldEventData = null;
            bool? oldPingStatus = null;
            DateTime? oldDownTime = null;
            NodeStateEntry state = Dashboard.GetOldStateInfo(node.Id, "PingCheck");
            if (state != null)
            {
                oldTimesOutTime = state.Timestamp;

                oldEventData = state.EventData;
                if (oldEventData != null)
                {
                    if (oldEventData["ICMPStatus"] != null)
                        oldPingStatus = bool.Parse(oldEventData["ICMPStatus"].ToString());

                    oldDownTime = oldEventData["DownTime"] as DateTime?;
                }
            }

            downTime = oldDownTime;
            // Down here means the last reply was not a success. A previous status of true or
            // unknown, or no stored down time, stamps UtcNow. A previous false with a stored time
            // keeps that time. A partial-success run whose last echo failed also counts as down
            // here.
            if ((!(pingReply != null && pingReply.Status == IPStatus.Success) && (oldPingStatus != false || oldDownTime == null)))
                downTime = DateTime.UtcNow;

            timesOutTime = null;
            if (oldTimesOutTime.HasValue)
            {
                // Projects ahead by twice the gap since the previous entry's timestamp. For
                // example, a timestamp 2 minutes ago gives now plus 4 minutes.
                timesOutTime = DateTime.UtcNow.AddTicks(2 * (DateTime.UtcNow - oldTimesOutTime.Value).Ticks);
            }

        }
    }

    #region Ping/ICMP Configuration

    /// <summary>
    /// XML-serialized ping settings. GetEventSource copies them onto a new PingCheck, and any
    /// failure there is logged and yields null.
    /// </summary>
    [Serializable]
    public class PingCheckConfiguration : EventSourceConfiguration
    {
        [XmlElement]
        public int Retries
        {
            get { return retries; }
            set { retries = value; }
        }
       

        

        private string _itemIdOrName;

        [XmlElement]
        public string ItemIdOrName
        {
            get { return _itemIdOrName; }
            set { _itemIdOrName = value; }
        }

        private int _timeout = 2000;
        [XmlElement]
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        #region IEventSourceConfiguration Members

        int retries = 5;
        public override IEventSource GetEventSource()
        {
            PingCheck source = null;


            try
            {
                source = new PingCheck();

                source.Interval = this.Interval;
                source.ItemIdOrName = this.ItemIdOrName;
                source.Id = this.Id;
                source.Message = this.Message;
                source.Tag = this.Tag;
                source.Timeout = this.Timeout;
                source.Retries = this.Retries;
                source.Severity = this.Severity;
                source.ActionRules = this.ActionRules;
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(String.Format("Cannot configure Event {0} -- {1}.", this.Id, this.Description));
                Logger.WriteError(ex);

                source = null;
            }

            return source;
        }

        #endregion
    }

    #endregion

}
