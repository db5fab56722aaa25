// Stand-in for Enterprise Library Caching's AbsoluteTime expiration (not served).
using System;

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Expirations
{
    /// <summary>
    /// Expires at a fixed moment.
    /// </summary>
    public class AbsoluteTime : ICacheItemExpiration
    {
        private readonly DateTime absoluteExpirationTime;

        public AbsoluteTime(DateTime absoluteTime)
        {
            absoluteExpirationTime = absoluteTime.ToUniversalTime();
        }

        /// <summary>
        /// Expires this long after now.
        /// </summary>
        public AbsoluteTime(TimeSpan timeFromNow)
            : this(DateTime.Now + timeFromNow)
        {
        }

        public bool HasExpired()
        {
            return DateTime.UtcNow >= absoluteExpirationTime;
        }
    }
}
