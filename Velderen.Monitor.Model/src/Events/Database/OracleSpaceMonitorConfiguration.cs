/*
 * Holds the XML-configurable OleDb connection string, timeout and tablespace list for the Oracle
 * space monitor. It builds the monitor from them together with the shared source settings.
 */
using System;
using Velderen.Monitor.Common;
using Velderen.Monitor.Model.Actions;
using System.Xml.Serialization;
using Velderen.Common.Logging;
using System.Threading;

namespace Velderen.Monitor.Model.Events.Database
{
    public class OracleSpaceMonitorConfiguration : EventSourceConfiguration
    {
        private string source;
        private string machine;
        private string oledbconnstring;
        private string _tablespaces;
        /// <summary>
        /// The timeout defaults to 20 seconds here, and that replaces the monitor's own 60-second
        /// default whenever the monitor is built from configuration.
        /// </summary>
        private int oledbtimeout = 20;

        public string OleDbConnString
        {
            get { return oledbconnstring; }
            set { oledbconnstring = value; }
        }

        public int OleDbTimeout
        {
            get { return oledbtimeout; }
            set { oledbtimeout = value; }
        }

        public string Tablespaces
        {
            get { return _tablespaces; }
            set { _tablespaces = value; }
        }

        public override IEventSource GetEventSource()
        {
            OracleSpaceMonitor es = null;

            try
            {
                // The interval is passed both to the constructor and, below, to the Interval
                // property. As in the query source configuration, a failure is logged and null is
                // returned.
                es = new OracleSpaceMonitor(OleDbConnString, Interval, OleDbTimeout, Tablespaces);
                es.Id = this.Id;
                es.ActionRules = this.ActionRules;
                es.Enabled = this.Enabled;
                es.Severity = this.Severity;
                es.Description = this.Description;
                es.Interval = this.Interval;
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(String.Format("Cannot configure Event {0} -- {1}.", this.Id, this.Description));
                Logger.WriteError(ex);
                es = null;
            }

            return es;
        }            
    }
}
