using System;
using System.Threading;

namespace Velderen.Common.Instrumentation
{
    /// <summary>
    /// What a worker thread tells the events raised on it: the correlation id of its flow and the
    /// tag of the running task or action. Kept in the thread slot InstrumentationUtils.dataSlot.
    /// </summary>
    [Serializable]
    public class ThreadData
    {
        public string Tag { get; set; }

        public string CorrelatedId { get; set; }

        /// <summary>
        /// The data of the calling thread, or null when it has none.
        /// </summary>
        internal static ThreadData Current
        {
            get { return InstrumentationUtils.dataSlot == null ? null : Thread.GetData(InstrumentationUtils.dataSlot) as ThreadData; }
        }

        public override string ToString()
        {
            return CorrelatedId;
        }
    }
}
