using System;

namespace Velderen.Common.Collections
{
    /// <summary>
    /// One sample of a performance counter.
    /// </summary>
    [Serializable]
    public class PerformanceCounterData
    {
        public string Machine { get; set; }
        public string CategoryName { get; set; }
        public string CounterName { get; set; }
        public float PreviousValue { get; set; }
        public float CurrentValue { get; set; }

        public override string ToString()
        {
            return string.Format(@"\\{0}\{1}\{2}: {3} (previous {4})", Machine, CategoryName, CounterName, CurrentValue, PreviousValue);
        }
    }
}
