/*
 * Polls an Oracle event log table and forwards each new row to the dashboard as a monitor event.
 * Check first makes sure lastId is known, taken from an XML file beside the application or,
 * failing that, from the table's current MAX(EVENT_LOG_ID). ReadDB then runs Query with lastId and
 * MaxNumRows as parameters, sends each returned row through SendEvent and advances lastId. lastId
 * is written back to the file after every poll and every MAX lookup, so a restart resumes from the
 * last forwarded id when RememberLastEvent is true. The file name and its lock are static, so
 * every instance in the process reads and writes the same file.
 */
using Velderen.Common.Logging;
using Velderen.Monitor.Common;
using Velderen.Monitor.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Velderen.Monitor.Model.Events.Database
{
    public class DBEventSource : EventSource
    {
        #region Fields
        private const String LastIdFilename = "OracleDBLastId.xml";
        private static Object semaphore = new Object();
        /// <summary>
        /// Guards both the read in loadLastId and the write in saveLastId across all instances.
        /// </summary>
        private static object cacheLock = new object();
        /// <summary>
        /// Id of the last row forwarded; 0 means not yet known and makes the next Check call
        /// loadLastId.
        /// </summary>
        private Decimal lastId = 0;
        /// <summary>
        /// Set only by GetLastID when the MAX lookup fails, holding the error text.
        /// </summary>
        public String output = null;
        private String source;
        private Double intervallo = 60000;
        public string ConnectionString { get; set; }
        public int CommandTimeout { get; set; }
        /// <summary>
        /// Bound to :MAXROWS in GetDBEventInfo as a Decimal.
        /// </summary>
        public int MaxNumRows { get; set; }
        private String query;
        private Boolean _rememberLastEvent = true;
        #endregion

        #region Public Properties
        public String Query
        {
            get { return query; }
            set { query = value; }
        }

        /// <summary>
        /// When false, loadLastId ignores the stored file and always takes the id from the table,
        /// while saveLastId still writes the file.
        /// </summary>
        public Boolean RememberLastEvent
        {
            get 
            { 
                return _rememberLastEvent; 
            }
            set 
            { 
                _rememberLastEvent = value; 
            }
        }
        #endregion

        #region Constructors
        public DBEventSource()
            : base()
        { }

        /// <summary>
        /// Query and RememberLastEvent are not constructor parameters and must be set afterwards as
        /// properties, as DBEventSourceConfiguration does.
        /// </summary>
        public DBEventSource(string source, string ConnString, int Timeout, int Rownum, Double interval)
        {
            this.source = source;
            CommandTimeout = Timeout;
            MaxNumRows = Rownum;
            ConnectionString = ConnString;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Takes lastId from the file only when remembering is on and the file yields a non-zero
        /// id; a missing file, unreadable XML or a stored 0 all fall through to GetLastID. The
        /// stored text is parsed as Int32, so an id beyond that range throws, is logged and also
        /// falls through.
        /// </summary>
        public void loadLastId()
        {
            var LastIdFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LastIdFilename);
            // Load the last ID only when maintian across new sessions is enabled
            if (RememberLastEvent)
            {
                if (File.Exists(LastIdFullPath))
                {
                    try
                    {
                        lock (cacheLock)
                        {
                            var doc = new XmlDocument();
                            doc.Load(LastIdFullPath);
                            lastId = Int32.Parse(doc.SelectSingleNode("LastID").InnerText);
                            if (lastId != 0) return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteError("Impossibile leggere l'ultimo ID dal file." + ex.ToString(), ex);
                    }
                }
            }
            GetLastID();
        }

        public void saveLastId()
        {
            var LastIdFullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LastIdFilename);
            lock (cacheLock)
            {
                // Writes the same root element that loadLastId selects, e.g. lastId 1520 gives
                // <LastID>1520</LastID>.
                File.WriteAllText(LastIdFullPath, String.Format("<?xml version='1.0' ?><LastID>{0}</LastID>", lastId));
            }
        }

        /// <summary>
        /// lastId is 0 on the first call and again after a failed MAX lookup, so the lookup is
        /// retried on each Check until it yields an id.
        /// </summary>
        public override void Check()
        {
            if (lastId == 0)
            {
                loadLastId();
            }

            ReadDB();
        }

        public override void Start()
        { }

        /// <summary>
        /// lastId is advanced only after SendEvent returns for a row, so it ends on the id of the
        /// last row sent, in the order the query returns them. If a send throws, the remaining rows
        /// are dropped from this poll and the finally still saves the id reached so far.
        /// </summary>
        private void ReadDB()
        {
            try
            {
                int i = 0;
                IList<DBEventInfo> eventInfos = GetDBEventInfo();
                foreach (DBEventInfo info in eventInfos)
                {
                    SendEvent(info);
                    lastId = info.Id;
                    i++;
                }
                Logger.WriteInfo("Inviati {0} eventi. Ultimo id: {1}", i, lastId);
            }
            catch (Exception ex)
            {
                Logger.WriteError("Errore polling:\r\n{0}", ex);
            }
            finally
            {
                saveLastId();
            }
        }

        public override void Stop()
        { }
        
        /// <summary>
        /// Sets lastId to the highest EVENT_LOG_ID, so with no stored id polling starts from the
        /// newest existing row. On an empty table MAX returns a single NULL row, the Decimal cast
        /// throws, and the catch resets lastId to 0 and records the message in output. The finally
        /// releases reader, command and connection and saves lastId in both outcomes.
        /// </summary>
        private void GetLastID()
        {
            OracleConnection conn = new OracleConnection();
            conn.ConnectionString = this.ConnectionString;

            OracleCommand cmd = new OracleCommand();
            cmd.Connection = conn;
            cmd.CommandTimeout = this.CommandTimeout;

            //Inserisco la fetch select e le valorizzo
            cmd.CommandText = "SELECT MAX(EVENT_LOG_ID) FROM EVENT_LOG";

            OracleDataReader loDataReader = null;

            try
            {
                //Apro la connessione
                conn.Open();

                //Eseguo la select
                loDataReader = cmd.ExecuteReader();

                //Estraggo l'ultimo id estratto dalla select
                loDataReader.Read();
                if (loDataReader.HasRows)
                {
                    lastId = (Decimal)loDataReader[0];
                }

                //Chiudo il reader e la connessione
                loDataReader.Close();
                conn.Close();

            }
            catch (Exception ex)
            {
                Logger.WriteError("Errore recupero max log_id:\r\n{0}", ex);
                output = "Errore recupero max log_id: " + ex.Message;
                lastId = 0;
            }
            finally
            {
                //tolto da catch perché non consentiva la chiusura delle connessioni in uscita alla select 07/04/11
                if (loDataReader != null) { loDataReader.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();

                saveLastId();
            }
        }
        /// <summary>
        /// Runs Query with :LASTID bound to lastId and :MAXROWS bound to MaxNumRows, and maps each
        /// row by column name. Any failure, including a DBNull in a column that is cast directly,
        /// is logged and swallowed: the rows mapped before it are returned, or an empty list when
        /// the connection fails.
        /// </summary>
        public IList<DBEventInfo> GetDBEventInfo()
        {
            OracleConnection conn = new OracleConnection();
            conn.ConnectionString = this.ConnectionString;

            OracleCommand cmd = new OracleCommand();
            cmd.Connection = conn;
            cmd.CommandTimeout = this.CommandTimeout;
            cmd.CommandType = System.Data.CommandType.Text;

            //Inserisco la fetch select e le valorizzo
            cmd.CommandText = this.Query;
            
            OracleParameter lastIdParam = cmd.Parameters.Add(":LASTID", OracleType.Number);
            OracleParameter maxRowsParam = cmd.Parameters.Add(":MAXROWS", OracleType.Number);
            lastIdParam.Value = lastId;
            maxRowsParam.Value = (Decimal)MaxNumRows;

            OracleDataReader loDataReader = null;
            List<DBEventInfo> infos = new List<DBEventInfo>();

            try
            {
                //Apro la connessione
                conn.Open();

                //Eseguo la select
                loDataReader = cmd.ExecuteReader();

                while (loDataReader.Read())
                {
                    DBEventInfo info = new DBEventInfo();
                    info.Caller = loDataReader["CALLER"].ToString().Trim();
                    info.CorrelatedID = (Decimal)loDataReader["CORRELATED_ID"];
                    info.Id = (Decimal)loDataReader["EVENT_LOG_ID"];
                    info.Message = loDataReader["MESSAGE"].ToString();
                    // SEVERITY comes back as an Oracle NUMBER, so it is unboxed as Decimal before
                    // narrowing to Int32.
                    info.Severity = (Int32)(Decimal)loDataReader["SEVERITY"];
                    info.Tag = loDataReader["TAG"].ToString().Trim();
                    info.TimeStamp = (DateTime)loDataReader["TIME_STAMP"];
                    infos.Add(info);
                }

                //Chiudo il reader e la connessione
                loDataReader.Close();
                conn.Close();
            }
            catch (Exception ex)
            {
                Logger.WriteError("Errore connessione al database:\r\n{0}", ex);
            }
            finally
            {
                //tolto da catch perché non consentiva la chiusura delle connessioni in uscita alla select 07/04/11
                if (loDataReader != null) { loDataReader.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (conn != null) conn.Dispose();
            }
                
            return infos;
        }

        private void SendEvent(DBEventInfo info)
        {
            MonitorEventEntry entry = new MonitorEventEntry(this.id);
            entry.TimeStamp = info.TimeStamp;
            entry.Message = info.Message;
            entry.Title = TextHelper.Coalesce(description, this.id);
            // The stored integer is taken as a TraceEventType value, e.g. 2 gives Error and 8
            // gives Information; Enum.ToObject does not reject numbers outside the enum.
            entry.Severity = (TraceEventType)Enum.ToObject(typeof(TraceEventType), info.Severity);
            entry.AppDomainName = "DBEventLog";
            entry.EventType = MonitorEventType.Database;
            entry.TargetObject = EventHelper.GetEventData(info);
            entry.MachineName = Velderen.Communications.Directory.Directory.NodeName;

            // Strip off NL from process name returned by Trace.CorrelationManager.ActivityId
            entry.ProcessName = Path.GetFileName(entry.ProcessName);
            entry.CorrelatedId = IntToGuid(info.CorrelatedID);
            entry.Tag = info.Tag;

            // Hand the entry off to the event manager
            Dashboard.Instance.OnEventArrived(entry, this);
        }

        /// <summary>
        /// Puts the id in the first 32-bit field with zeros elsewhere, e.g. 42 becomes
        /// 0000002a-0000-0000-0000-000000000000. The cast to int throws OverflowException for ids
        /// outside the Int32 range.
        /// </summary>
        private Guid IntToGuid(decimal id)
        {
            return new Guid((int)id, 0, 0, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 });
        }

        #endregion
    }
}
