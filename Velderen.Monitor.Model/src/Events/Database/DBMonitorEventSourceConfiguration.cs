/*
 * Holds the settings of a timed SQL check and turns them into a DBMonitorEventSource. Connection
 * and query settings go through the constructor, the shared EventSourceConfiguration properties
 * including Tag are copied afterwards, and any failure is logged and yields null. The resulting
 * source still needs Start before its first Check.
 */
using Velderen.Common.Logging;
using System;
using System.Xml.Serialization;
using Velderen.Monitor.Common.Utilities;
namespace Velderen.Monitor.Model.Events.Database
{
    public class DBMonitorEventSourceConfiguration : EventSourceConfiguration
    {
        #region Fields
        private String providerName;
        private String connectionString;
        private String query;
        /// <summary>
        /// Default of 30 is handed to IDbCommand.CommandTimeout, which counts seconds.
        /// </summary>
        private Int32 commandTimeout = 30;
        #endregion

        #region Public properties
        public String ProviderName
        {
            get { return providerName; }
            set { providerName = value; }
        }
        public String ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value; }
        }
        public String Query
        {
            get { return query; }
            set { query = value; }
        }
        public Int32 CommandTimeout
        {
            get { return commandTimeout; }
            set { commandTimeout = value; }
        }
        #endregion

        #region Public methods
        public override IEventSource GetEventSource()
        {
            DBMonitorEventSource eventSource = null;
            try
            {
                eventSource = new DBMonitorEventSource(providerName, connectionString, query, commandTimeout);
                eventSource.Id = Id;
                eventSource.ActionRules = ActionRules;
                eventSource.Enabled = Enabled;
                eventSource.Severity = Severity;
                eventSource.Message = Message;
                eventSource.Description = Description;
                eventSource.Interval = Interval;
                eventSource.Tag = Tag;
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(String.Format("Cannot configure Event {0} -- {1}.", Id, Description));
                Logger.WriteError(ex);
                eventSource = null;
            }
            return eventSource;
        }
        #endregion
    }
}
