/*
 * Runs a fixed SQL command against any ADO.NET provider on each check and reports whether it
 * succeeded and how long it took. Start must run first: it builds the connection and command from
 * ProviderName, ConnectionString, Query and CommandTimeout, and disables the source if that fails.
 * Check opens the connection, times ExecuteNonQuery, closes the connection and sends one event,
 * Information with the elapsed time or Error when the database throws.
 */
using System;
using Velderen.Common.Logging;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Utilities;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
namespace Velderen.Monitor.Model.Events.Database
{
    public class DBMonitorEventSource : EventSource
    {
        #region Fields
        protected IDbCommand command;
        protected IDbConnection connection = null;
        #endregion

        #region Public properties
        public String ProviderName
        {
            get;
            set;
        }
        public String ConnectionString
        {
            get;
            set;
        }
        public String Query
        {
            get;
            set;
        }
        public Int32 CommandTimeout
        {
            get;
            set;
        }
        #endregion

        #region Constructors
        public DBMonitorEventSource()
            : base()
        { }
        public DBMonitorEventSource(String providerName, String connectionString, String query, Int32 commandTimeout)
        {
            ProviderName = providerName;
            ConnectionString = connectionString;
            Query = query;
            CommandTimeout = commandTimeout;
        }
        #endregion

        #region Public methods
        public override void Start()
        {
            try
            {
                // Create Connection using provider factory object
                connection = DbProviderFactories.GetFactory(ProviderName).CreateConnection();
                connection.ConnectionString = ConnectionString;

                // Create the command object from the connection
                command = connection.CreateCommand();
                command.CommandType = CommandType.Text;
                command.CommandTimeout = CommandTimeout;
                command.CommandText = Query;
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex.ToString());
                // Disables the source instead of rethrowing, so a bad provider name leaves both
                // connection and command unset.
                Enabled = false;
            }
        }

        public override void Check()
        {
            var severity = TraceEventType.Information;
            TimeSpan? timeTaken = null;
            try
            {
                // The connection is closed at the end of every Check, so this reopens it on each
                // run.
                if (connection.State == ConnectionState.Closed)
                    connection.Open();

                // Start the stopwatch
                Stopwatch sw = new Stopwatch();
                // The stopwatch covers only the command, not opening the connection.
                sw.Start();

                // Execute the query
                command.ExecuteNonQuery();

                // Stop the stopwatch when done
                sw.Stop();
                timeTaken = sw.Elapsed;
            }
            catch (DbException ex)
            { 
                Logger.WriteError(ex);
                severity = TraceEventType.Error;
            }
            finally
            {
                connection.Close();

                SendEvent(severity, timeTaken);
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Title falls back from description to id; time_taken uses the default TimeSpan format,
        /// e.g. 00:00:00.1234567, or Undefined when the command did not complete.
        /// </summary>
        private void SendEvent(TraceEventType severity, TimeSpan? timeTaken)
        {
            MonitorEventEntry entry = new MonitorEventEntry(this.id);
            entry.TimeStamp = DateTime.Now;
            entry.Title = TextHelper.Coalesce(description, this.description, this.id);
            entry.Severity = severity;
            entry.AppDomainName = "DBCheck";
            entry.EventType = MonitorEventType.Database;
            // Format time taken
            String displayTimetaken = "Undefined";
            if (timeTaken != null)
                displayTimetaken = timeTaken.Value.ToString();
            entry.TargetObject = EventHelper.GetEventData(new { status = entry.Title, 
                                                                time_taken = displayTimetaken });
            entry.MachineName = Velderen.Communications.Directory.Directory.NodeName;

            // Strip off NL from process name returned by Trace.CorrelationManager.ActivityId
            entry.ProcessName = Path.GetFileName(entry.ProcessName);

            // Hand the entry off to the event manager
            Dashboard.Instance.OnEventArrived(entry, this);
        }

        #endregion
    }
}
