/*
 * Holds one row read from the event log table by DBEventSource.GetDBEventInfo, which SendEvent
 * then turns into a monitor event.
 */
using System;

namespace Velderen.Monitor.Model.Events.Database
{
    public class DBEventInfo
    {
        public Decimal Id { get; set; }
        public Decimal CorrelatedID { get; set; }
        public String Tag { get; set; }
        public DateTime TimeStamp { get; set; }
        public Int32 Severity { get; set; }
        public String Message { get; set; }
        public String Caller { get; set; }
    }
}
