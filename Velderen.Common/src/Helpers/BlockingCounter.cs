using System;
using System.Threading;

namespace Velderen.Common.Helpers
{
    /// <summary>
    /// A counter between zero and a maximum. Increment waits while the maximum is reached,
    /// Decrement while the counter is zero, CloseAndWait until it is back to zero. Timeouts are in
    /// milliseconds, -1 waits without end; each call returns false when its timeout passed.
    /// </summary>
    public sealed class BlockingCounter : IDisposable
    {
        private readonly int maximum;
        private int count;
        private bool closed;

        public BlockingCounter(int maximum)
        {
            if (maximum < 1)
                throw new ArgumentOutOfRangeException("maximum");
            this.maximum = maximum;
        }

        public bool WaitableIncrement(int millisecondsTimeout)
        {
            lock (this)
            {
                if (closed)
                    throw new InvalidOperationException("The counter is closed.");
                if (!WaitWhile(() => count >= maximum, millisecondsTimeout))
                    return false;
                count++;
                Monitor.PulseAll(this);
                return true;
            }
        }

        public bool WaitableDecrement(int millisecondsTimeout)
        {
            lock (this)
            {
                if (!WaitWhile(() => count == 0, millisecondsTimeout))
                    return false;
                count--;
                Monitor.PulseAll(this);
                return true;
            }
        }

        /// <summary>
        /// Refuses further increments and waits until the counter is zero.
        /// </summary>
        public bool CloseAndWait(int millisecondsTimeout)
        {
            lock (this)
            {
                closed = true;
                return WaitWhile(() => count > 0, millisecondsTimeout);
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                closed = true;
                Monitor.PulseAll(this);
            }
        }

        private bool WaitWhile(Func<bool> condition, int millisecondsTimeout)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(millisecondsTimeout);
            while (condition())
            {
                int left = millisecondsTimeout < 0 ? Timeout.Infinite : (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (millisecondsTimeout >= 0 && left <= 0)
                    return false;
                Monitor.Wait(this, left);
            }
            return true;
        }
    }
}
