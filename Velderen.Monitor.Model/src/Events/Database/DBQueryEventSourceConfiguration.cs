/*
 * Holds the XML-configurable settings for a database query source and builds a DBQueryEventSource
 * from them. The connection, query, timeout and result limit go through the constructor, and the
 * shared source settings are copied afterward.
 */
using System;
using System.Xml.Serialization;

using Velderen.Common.Logging;
using Velderen.Monitor.Model.Actions;
using Velderen.Monitor.Common;

namespace Velderen.Monitor.Model.Events.Database
{
    public class DBQueryEventSourceConfiguration : DBMonitorEventSourceConfiguration
    {
        /// <summary>
        /// Defaults to one row per check, matching the source's own default.
        /// </summary>
        private int maxResults = 1;

        public int MaxResults
        {
            get { return maxResults; }
            set { maxResults = value; }
        }

        public override IEventSource GetEventSource()
        {
            DBQueryEventSource es = null;

            try
            {
                es = new DBQueryEventSource(this.ProviderName, this.ConnectionString, this.Query, this.CommandTimeout, this.MaxResults);
                es.Id = this.Id;
                es.ActionRules = this.ActionRules;
                es.Enabled = this.Enabled;
                es.Severity = this.Severity;
                es.Description = this.Description;
                es.Interval = this.Interval;
                es.Tag = this.Tag;
            }
            catch (Exception ex)
            {
                Logger.WriteWarning(String.Format("Cannot configure Event {0} -- {1}.", this.Id, this.Description));
                Logger.WriteError(ex);
                // Any failure while building is logged with the id and description, and null is
                // returned in place of a partly set source.
                es = null;
            }

            return es;
        }        
    }
}
