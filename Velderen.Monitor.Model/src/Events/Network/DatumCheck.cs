using System;
using System.Collections.Generic;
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
using System.Net;
using Velderen.LORVENIA.Common;



namespace Velderen.Monitor.Model.Events.Network
{
    /// <summary>
    /// Checks that a node's remoting imaging service answers PingService within Timeout
    /// milliseconds.
    /// </summary>
    public class DatumCheck : BaseNodeCheck
    {
        private int _timeout = 30000;
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        // Optional number of minutes a node must have been down before a failed check
        // is reported as "Critical" instead of "Error".
        private int? _minMinutesDownCriticalState = null;
        public int? MinMinutesDownCriticalState
        {
            get { return _minMinutesDownCriticalState;  }
            set { _minMinutesDownCriticalState = value; }
        }


        protected override void CheckNode(Velderen.Communications.Node node)
        {
            if (node == null)
                return;


            // When svc is null, the next calls throw, and the catch reports the service as down
            // with Error.
            IDicomService svc = RuntimeService.GetNodeProxy(node);
            string description = string.Empty;
            bool isRemotingServiceUp = false;
            TraceEventType severity = TraceEventType.Information;
       
            if (svc == null)
            {
                severity = TraceEventType.Error;
                isRemotingServiceUp = false;
            }

            try
            {
                //I don't want the socket to hang.  I just want to try to get a respons back within a few seconds.
                System.Collections.IDictionary channelProperties = System.Runtime.Remoting.Channels.ChannelServices.GetChannelSinkProperties(svc);
                // The channel "timeout" is set to 10 seconds, separate from the wait in
                // PingServiceAsynch, which defaults to 30 seconds.
                try { channelProperties["timeout"] = 10000; } catch (NotSupportedException) { } // Mono's sink properties are read-only
           
                // Only completion within Timeout counts as up. The returned round-trip time is
                // ignored.
                isRemotingServiceUp = PingServiceAsynch(svc);

            }
            catch (Exception ex)
            {
                Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Write(string.Format("Pinging Dicom Service on {0} raised an exception\r\n{1}", (node != null && !string.IsNullOrEmpty(node.IPAddress)) ? node.IPAddress : "Unknown", ex), "network");
                severity = TraceEventType.Error;
                isRemotingServiceUp = false;
            }

            description = (isRemotingServiceUp) ? "Service is up." : "Service is down.";

            this.SendEvent(node, isRemotingServiceUp, description, severity);
        }

        public delegate TimeSpan PingServiceDelegate();

        private bool PingServiceAsynch(IDicomService service)
        {
            bool result = false;
            // The delegate is invoked asynchronously so the caller can stop waiting after Timeout
            // without aborting the call.
            PingServiceDelegate dp = new PingServiceDelegate(service.PingService);
            TimeSpan time = TimeSpan.MinValue;

            AsyncCallback result_callback = new AsyncCallback(GetPingServiceResult);
            try
            {
                IAsyncResult ar = dp.BeginInvoke(result_callback, null);
                // With the line below we block until the result time which equals the timeout
                ar.AsyncWaitHandle.WaitOne(this.Timeout, false);
          
                // On a timeout EndInvoke is never called, so the pending call keeps running in the
                // background.
                if (ar.IsCompleted)
                {
                    time = dp.EndInvoke(ar);
                    ar.AsyncWaitHandle.Close();
                    result = true;
                }
                else
                {
                    ar.AsyncWaitHandle.Close();
                    result = false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;

        }
     

        /// <summary>
        /// This callback is required by BeginInvoke but does nothing; the result is collected
        /// synchronously above.
        /// </summary>
        private static void GetPingServiceResult(IAsyncResult ar)
        {
        }
        
        private void SendEvent(Velderen.Communications.Node node, bool datumStatus, string description, TraceEventType severity)
        {

            //severity can change since we log a duplicate event, if the alert state changes.
            MonitorEventEntry logentry = new MonitorEventEntry(this.id);
            logentry.TimeStamp = DateTime.Now;

            logentry.Title = TextHelper.Coalesce(this.id, description, this.description);
            logentry.Message = description;
            logentry.AppDomainName = "DatumCheck";
            logentry.EventType = MonitorEventType.ScriptEventSourceAlert;
            DateTime? oldDownTime = null;   // stays null if this method is called on the DICOM monitors
            //ie, we are running on the server
            if (AppDomain.CurrentDomain.FriendlyName.Contains("Server"))
            {
                //monitor client will copy these to its current state.
                DateTime? createTime;
                DateTime? downTime;
                // downTime holds the time the node went down. That value is what the
                // critical-time test below uses.
                GetStateData(node, datumStatus, out downTime, out createTime);


                logentry.TargetObject = EventHelper.GetEventData(new { Message = logentry.Title, Name = node.Name, DatumStatus = datumStatus, DownTime = downTime, CreateTime = createTime });

                //if we are the server we store our own name in MachineName so when the requests are resolved, the server does not simply resolve to
                //itself and deliver the message. It needs to know not to respond back to the requesting monitor, but to send it to the name stored here.
                logentry.MachineName = node.Name; 
                // the time the node went down, null if not known
                oldDownTime = downTime;
            }

            //we are on the monitor, so the MachineName is the monitor name.
            else
            {
                logentry.TargetObject = EventHelper.GetEventData(new { Message = logentry.Title, Name = node.Name, DatumStatus = datumStatus });
                logentry.MachineName = Directory.NodeName;
                //oldDownTime will stay null
            }

            //knock the exe extension off.
            logentry.ProcessName = System.IO.Path.GetFileName(logentry.ProcessName);

            // Escalation to Critical needs both the setting and a known down time, so it only
            // happens on the server.
            if (MinMinutesDownCriticalState.HasValue && oldDownTime.HasValue)
            {
                // raise severity to "Critical" only if the node has been down for at least the configured minutes
                if (!datumStatus && (DateTime.UtcNow - oldDownTime.Value).TotalMinutes >= MinMinutesDownCriticalState.Value)
                    severity = TraceEventType.Critical;
            }
            // Severity is assigned last so that the escalation above takes effect.
            logentry.Severity = severity;

            Dashboard.Instance.OnEventArrived(logentry, this);
        }


        /// <summary>
        /// Same state rules as CustomPortCheck, but read from the "DatumCheck" entry and its
        /// "DatumStatus" key.
        /// </summary>
        private static void GetStateData(Node node, bool datumStatus, out DateTime? downTime, out DateTime? timesOutTime)
        {

            DateTime? oldTimesOutTime = null;

            EventData oldEventData = null;
            bool? oldDatumStatus = null;
            DateTime? oldDownTime = null;
            NodeStateEntry state = Dashboard.GetOldStateInfo(node.Id, "DatumCheck");
            if (state != null)
            {
                oldTimesOutTime = state.Timestamp;

                oldEventData = state.EventData;
                if (oldEventData != null)
                {

                    oldDatumStatus = bool.Parse(oldEventData["DatumStatus"].ToString());
                    oldDownTime = oldEventData["DownTime"] as DateTime?;
                  
                }
            }

            downTime = oldDownTime; 
            if ((!datumStatus && (oldDatumStatus == true || oldDownTime == null)))
                downTime = DateTime.UtcNow;

            timesOutTime = null;
            if (oldTimesOutTime.HasValue)
            {
                timesOutTime = DateTime.UtcNow.AddTicks(2 * (DateTime.UtcNow - oldTimesOutTime.Value).Ticks);
            }

        }
    }

    #region Datum Configuration

    [Serializable]
    public class DatumCheckConfiguration : EventSourceConfiguration
    {
        private string _itemIdOrName;

        [XmlElement]
        public string ItemIdOrName
        {
            get { return _itemIdOrName; }
            set { _itemIdOrName = value; }
        }

        private int _timeout = 30000;
        [XmlElement]
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        private int? _minMinutesDownCriticalState = null;
        [XmlElement]
        public int? MinMinutesDownCriticalState
        {
            get { return _minMinutesDownCriticalState; }
            set { _minMinutesDownCriticalState = value; }
        }

      


        #region IEventSourceConfiguration Members

        /// <summary>
        /// Description is not copied to the source, so the title fallback in SendEvent uses the
        /// source's own value.
        /// </summary>
        public override IEventSource GetEventSource()
        {
            DatumCheck source = null;


            try
            {
                source = new DatumCheck();

                source.Interval = this.Interval;
                source.ItemIdOrName = this.ItemIdOrName;
                
                source.Id = this.Id;
                source.Message = this.Message;
                source.Tag = this.Tag;
                source.Timeout = this.Timeout;
                source.MinMinutesDownCriticalState = this.MinMinutesDownCriticalState;
                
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
