/*
 * Runs a database query on each check and turns result rows into monitor events. Check opens the
 * inherited connection, executes the inherited command and hands the reader to SendEvent, which
 * publishes one event per row through the dashboard, up to MaxResults. A database error is logged
 * and published as a single error-severity event without data. The connection is closed after
 * every check, whatever the outcome.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Utilities;
using Velderen.Common.Logging;
using Velderen.Common.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Logger = Velderen.Common.Logging.Logger;
using Castle.Windsor;
using Velderen.Monitor.Model.ScriptProviders;

namespace Velderen.Monitor.Model.Events.Database
{
    public class DBQueryEventSource : DBMonitorEventSource
    {
        private int maxResults = 1;

        public DBQueryEventSource()
        {
        }

        public DBQueryEventSource(string providerName, string connectionString, string query, int commandTimeout, int maxResults)
        {
            this.ProviderName = providerName;
            this.ConnectionString = connectionString;
            this.Query = query;
            this.CommandTimeout = commandTimeout;
            this.MaxResults = maxResults;
        }

        public int MaxResults
        {
            get { return maxResults; }
            set { maxResults = value; }
        }

        /// <summary>
        /// Only DbException is caught; other exceptions propagate once the finally block has closed
        /// the connection.
        /// </summary>
        public override void Check()
        {
            try
            {
                if (connection.State == ConnectionState.Closed)
                    connection.Open();

                IDataReader reader = command.ExecuteReader();

                this.SendEvent(reader);

                reader.Close();
            }
            catch (System.Data.Common.DbException ex)
            {
                Logger.WriteError(ex);
                // The error severity is written to the source's own field, so it remains in place
                // for later checks and their row events.
                this.severity = System.Diagnostics.TraceEventType.Error;
                this.SendEvent();
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Each row becomes a new EventData mapping column name to value. The same entry object is
        /// reused for every row, so OnEventArrived receives one instance whose TargetObject is
        /// reassigned each time.
        /// </summary>
        private void SendEvent(IDataReader reader)
        {
            MonitorEventEntry entry = new MonitorEventEntry(this.id);
            entry.TimeStamp = DateTime.Now;
            entry.Title = TextHelper.Coalesce(new string[] { this.description, this.description, this.id });
            entry.Severity = this.severity;
            entry.AppDomainName = "DBCheck";
            entry.EventType = (MonitorEventType)MonitorEventTypes.ScriptedDBCheckError;

            int resultCount = 0;
            while (reader.Read())
            {
                Common.EventData.EventData eventData = new Common.EventData.EventData();

                for (int i = 0; i < reader.FieldCount; i++)
                {
                    eventData.Add(reader.GetName(i), reader.GetValue(i));
                }

                entry.TargetObject = eventData;
                
                entry.MachineName = Velderen.Communications.Directory.Directory.NodeName;
                entry.ProcessName = System.IO.Path.GetFileName(entry.ProcessName);

                Dashboard.Instance.OnEventArrived(entry, this);

                resultCount++;

                // The count is checked after publishing, so MaxResults 3 sends rows 1 to 3 and
                // then returns. A MaxResults of 0 or less never equals the count and lets every
                // row through.
                if ((resultCount == MaxResults))
                    return;
            }
        }

        /// <summary>
        /// Publishes the error event with no target object. It uses the same event type as the row
        /// events and takes its severity from the field Check has just set.
        /// </summary>
        private void SendEvent()
        {
            MonitorEventEntry entry = new MonitorEventEntry(this.id);
            entry.TimeStamp = DateTime.Now;
            entry.Title = TextHelper.Coalesce(new string[] { this.description, this.description, this.id });
            entry.Severity = this.severity;
            entry.AppDomainName = "DBCheck";
            entry.EventType = (MonitorEventType)MonitorEventTypes.ScriptedDBCheckError;
            entry.TargetObject = null;
            entry.MachineName = Velderen.Communications.Directory.Directory.NodeName;
            entry.ProcessName = System.IO.Path.GetFileName(entry.ProcessName);

            Dashboard.Instance.OnEventArrived(entry, this);
        }
    }
}
