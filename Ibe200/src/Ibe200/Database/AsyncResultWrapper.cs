/*
 * Implements IAsyncResult as a plain holder of a caller-supplied state object and two completion
 * flags. The flags are set through the constructors or the internal fields, and the interface
 * properties only read them back. No wait handle is provided, so a caller learns about completion
 * by reading IsCompleted.
 */
using System;

namespace Ibe200.Database
{
    /// <summary>
    /// Simple object implementation of IAsyncResult.
    /// </summary>
    internal class AsyncResultWrapper : IAsyncResult
    {
        internal object State;
        /// <summary>
        /// Both flags default to false unless a constructor or caller sets them.
        /// </summary>
        internal bool CompletedSync;
        internal bool Completed;

        internal AsyncResultWrapper(object state)
        {
            State = state;
        }

        internal AsyncResultWrapper(object state, bool completedSync) : this(state)
        {
            CompletedSync = completedSync;
        }

        /// <summary>
        /// Chains through the two shorter constructors, so State and CompletedSync are set before
        /// Completed.
        /// </summary>
        internal AsyncResultWrapper(object state, bool completedSync, bool completed) : this(state, completedSync)
        {
            Completed = completed;
        }

        public object AsyncState
        {
            get
            {
                return State;
            }
        }

        public bool CompletedSynchronously
        {
            get
            {
                return CompletedSync;
            }
        }

        public bool IsCompleted
        {
            get
            {
                return Completed;
            }
        }

        public System.Threading.WaitHandle AsyncWaitHandle
        {
            get
            {
                // Always null, so a caller cannot block on a handle and must check IsCompleted
                // instead.
                return null;
            }
        }
    }
}
