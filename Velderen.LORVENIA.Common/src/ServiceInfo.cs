using System;
using System.Diagnostics;

namespace Velderen.LORVENIA.Common
{
    /// <summary>
    /// Service information.
    /// </summary>
    [Serializable]
    public class ServiceInfo
    {
        private DateTime startTime;
        /// <summary>
        /// The setter stores the given Process reference as is, so holders of this object share
        /// that same instance with the caller.
        /// </summary>
        private Process process;

        /// <summary>
        /// Get and set the time when the current service instance has started to run.
        /// </summary>
        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// Get and set current service process instance.
        /// </summary>
        public Process Process
        {
            get { return process; }
            set { process = value; }
        }
    }
}
