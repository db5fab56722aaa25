using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    /// <summary>
    /// Token handle from OpenThreadToken, closed once on release.
    /// </summary>
    class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Passing true makes this handle own the token, so ReleaseHandle closes it exactly once.
        /// </summary>
        public SafeTokenHandle() : base(true)
        {
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
}
