/*
 * Reports Oracle tablespace usage as monitor events. Each Check runs a resource-held SQL query
 * over OleDb, maps each row to a TablespaceInfo, and keeps the rows whose names appear in the
 * configured Tablespaces text. It then publishes one information event per kept row through the
 * dashboard. Read failures are logged and simply produce no events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Timers;
using System.Data;
using System.Data.OleDb;

using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Utilities;
using Velderen.Common.Logging;
using Velderen.Common.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Logger = Velderen.Common.Logging.Logger;


namespace Velderen.Monitor.Model.Events.Database
{
    internal class OracleSpaceMonitor : EventSource
    {
        static object semaphore = new object();

        private string _connectionString;
        private double _interval = 60*1000*1000;
        private int _commandTimeout = 60;       // one minute default
        private Timer _dbPoller = new Timer();
        private string _tablespaces = string.Empty;
        /// <summary>
        /// The query text is loaded once for the type from the resource and is shared by all
        /// instances.
        /// </summary>
        static string sqlText = Resource.OracleSpaceSQL;

        public OracleSpaceMonitor()
        {

        }

        public OracleSpaceMonitor(string connectionString, int commandTimeout, string tablespaces)
        {
            ConnectionString = connectionString;
            CommandTimeout = commandTimeout;
            Tablespaces = tablespaces;
        }

        public OracleSpaceMonitor(string connectionString, double interval, int commandTimeout, string tablespaces)
        {
            ConnectionString = connectionString;
            _interval = interval;
            CommandTimeout = commandTimeout;
            Tablespaces = tablespaces;
        }

        //
        // Properties
        //
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { _commandTimeout = value; }
        }

        public string Tablespaces
        {
            get { return _tablespaces; }
            set {  _tablespaces = value; }
        }
        
        //
        // Event Handlers
        //
        public override void Start()
        {
        }

        public override void Stop()
        {
        }

        /// <summary>
        /// Start and Stop are empty, so the database is read only when Check runs, and each call
        /// queries afresh with no state kept between checks.
        /// </summary>
        public override void Check()
        {
            CheckDB();
        }

        /// <summary>
        /// Opens a fresh OleDb connection on each call and reads every row of the query into
        /// TablespaceInfo objects. Any exception is logged and the rows read so far are returned,
        /// so a failed connection gives an empty list rather than an error.
        /// </summary>
        public IList<TablespaceInfo> GetTablespaceInfo()
        {

            OleDbConnection cn = new OleDbConnection();
            cn.ConnectionString = ConnectionString;

            OleDbCommand cmd = new OleDbCommand();
            cmd.Connection = cn;
            cmd.CommandTimeout = CommandTimeout;
            cmd.CommandText = sqlText;

            OleDbDataReader reader = null;
            List<TablespaceInfo> tablespaces = new List<TablespaceInfo>();

            try
            {
                cn.Open();
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // The debug line reads columns 0 and 1 by position as string and decimal. The
                    // query's first two columns must have those types, or the row fails before it
                    // is stored.
                    Debug.WriteLine(String.Format("{0}: {1}", reader.GetString(0), reader.GetDecimal(1)));
                    TablespaceInfo tablespace = new TablespaceInfo();
                    tablespace.Tablespace = reader["Tablespace"].ToString();
                    // The direct decimal casts need the query to return numeric columns; a NULL
                    // free value, as when a tablespace has no free-space row, is read as no free space.
                    tablespace.SizeMB = (decimal)reader["Size_MB"];
                    tablespace.FreeMB = reader["Free_MB"] == DBNull.Value ? 0m : (decimal)reader["Free_MB"];
                    tablespace.FreePerc = reader["Free_Perc"] == DBNull.Value ? 0m : (decimal)reader["Free_Perc"];
                    // When Used_Perc is NULL it is derived from the free percent. FreePerc 12.5
                    // gives UsedPerc 87.5, and a NULL Free_Perc as well gives 100.
                    tablespace.UsedPerc = reader["Used_Perc"] == DBNull.Value ? 100m - tablespace.FreePerc : (decimal)reader["Used_Perc"];
                    tablespaces.Add(tablespace);
                }
                // These closes run only on success. The finally block disposes the reader, command
                // and connection on every path, including after a failed Open.
                reader.Close();
                cn.Close();        
            }
            catch (Exception ex)
            {
                Logger.WriteError("Errore connessione al database:\r\n{0}", ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (cmd != null) cmd.Dispose();
                if (cn != null) cn.Dispose();
            }
            return tablespaces;
        }

        private void DBPoller_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckDB();
        }

        private void CheckDB()
        {
            IList<TablespaceInfo> results = GetTablespaceInfo();

            // Filtering is a substring test against the configured text. With Tablespaces
            // "USERS,SYSTEM", tablespaces named USER or SYS also match, and a tablespace with an
            // empty name matches any list.
            foreach (TablespaceInfo result in results)
            {
                // String compare ignoring case sensitivity
                if (Tablespaces.ToUpper().Contains(result.Tablespace.ToUpper()))
                {
                    SendEvent(result);
                }
            }
        }

        /// <summary>
        /// Each matching tablespace is sent as its own Information event. Its message is a text
        /// dump of the object, and its target object is the event data form of it.
        /// </summary>
        private void SendEvent(TablespaceInfo info)
        {
            Common.MonitorEventEntry entry = new Common.MonitorEventEntry(this.id);
            entry.TimeStamp = DateTime.Now;
            entry.Message = string.Format("Tablespace Info:\r\n{0}", ObjectDumper3.Dump(info));
            entry.Title = TextHelper.Coalesce(new string[] { this.description, this.id });
            entry.Severity = TraceEventType.Information;
            entry.AppDomainName = "OracleMonitor";
            entry.EventType = (MonitorEventType)MonitorEventTypes.OracleDB;
            entry.TargetObject = EventHelper.GetEventData(info);
            entry.MachineName = Velderen.Communications.Directory.Directory.NodeName;
            entry.ProcessName = System.IO.Path.GetFileName(entry.ProcessName);
            
            Dashboard.Instance.OnEventArrived(entry, this);
        }

    }

    /// <summary>
    /// A utility  class that holds the querey results
    /// </summary>
    public class TablespaceInfo
    {
        /// <summary>
        /// The tablespace name.
        /// </summary>
        public string Tablespace { get; set; }

        /// <summary>
        /// The current free megabytes available in the tablespace.
        /// </summary>
        public decimal FreeMB { get; set; }

        /// <summary>
        /// The total number of megabytes allocated to the tablespace.
        /// </summary>
        public decimal SizeMB { get; set; }

        /// <summary>
        /// The used megabytes. This can be computed from Size and Free.
        /// </summary>
        public decimal UsedMB { get { return SizeMB - FreeMB; } }

        /// <summary>
        /// The percent free tablespace.
        /// </summary>
        public decimal FreePerc { get; set; }

        /// <summary>
        /// The percent used tablespace.
        /// </summary>
        public decimal UsedPerc { get; set; }
    }
}
