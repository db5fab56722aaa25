using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Velderen.Monitor.Common.EventData
{
    /// <summary>
    /// Named values carried by an event. A missing name reads as null.
    /// </summary>
    [Serializable]
    public class EventData : Hashtable
    {
        public EventData()
        {
        }

        protected EventData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
