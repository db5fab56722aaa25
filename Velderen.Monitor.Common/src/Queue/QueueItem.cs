using System;

namespace Velderen.Monitor.Common.Queue
{
    /// <summary>
    /// One item taken from a QueueManager.
    /// </summary>
    [Serializable]
    public class QueueItem
    {
        public QueueItem(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
