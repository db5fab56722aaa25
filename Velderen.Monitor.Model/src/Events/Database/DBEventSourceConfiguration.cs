/*
 * Holds the settings of a database event-log poller, with defaults of a 20-second command timeout
 * and 11 rows per poll, and builds a configured DBEventSource from them. GetEventSource passes the
 * connection settings through the constructor and copies the shared EventSourceConfiguration
 * properties, Query and RememberLastEvent onto the new source.
 */
using Velderen.Common.Logging;
using System;
using System.Xml.Serialization;
using Velderen.Monitor.Common.Utilities;
namespace Velderen.Monitor.Model.Events.Database
{
    [Serializable]
    public class DBEventSourceConfiguration : EventSourceConfiguration
    {
        #region Fields
        private String source;
        private String machine;
        private String oledbconnstring;
        /// <summary>
        /// Default CommandTimeout, handed to the command of every query the source runs.
        /// </summary>
        private int oledbtimeout = 20;
        /// <summary>
        /// Default for MaxNumRows, which the source binds as :MAXROWS in each poll.
        /// </summary>
        private Int32 oledbrownum = 11;
        private Double intervallo = 60000;
        private String query;
        /// <summary>
        /// Defaults to false here while DBEventSource itself defaults to true; GetEventSource
        /// always overwrites the source's value with this one.
        /// </summary>
        private Boolean rememberLastEvent;
        #endregion

        #region Poperties
        public String Query
        {
            get { return query; }
            set { query = value; }
        }
        public String ConnectionString
        {
            get { return oledbconnstring; }
            set { oledbconnstring = value; }
        }
        public Int32 CommandTimeout
        {
            get { return oledbtimeout; }
            set { oledbtimeout = value; }
        }
        public Int32 MaxNumRows
        {
            get { return oledbrownum; }
            set { oledbrownum = value; }
        }
        public Boolean RememberLastEvent
        {
            get
            {
                return rememberLastEvent;
            }
            set
            {
                rememberLastEvent = value;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Tag is not copied to the new source; on a failure it logs and returns null.
        /// </summary>
        public override IEventSource GetEventSource()
        {
            DBEventSource eventSource = null;
            try
            {
                eventSource = new DBEventSource(source, oledbconnstring, oledbtimeout, oledbrownum, intervallo);
                eventSource.Id = Id;
                eventSource.ActionRules = ActionRules;
                eventSource.Enabled = Enabled;
                eventSource.Severity = Severity;
                eventSource.Message = Message;
                eventSource.Description = Description;
                eventSource.Query = Query;
                eventSource.RememberLastEvent = RememberLastEvent;
                eventSource.Interval = Interval;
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
