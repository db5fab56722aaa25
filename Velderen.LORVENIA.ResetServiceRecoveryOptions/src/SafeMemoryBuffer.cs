/*
 * Owns a block of unmanaged memory and frees it with Marshal.FreeHGlobal on release; a zero or -1
 * pointer counts as invalid and is never freed.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace Velderen.LORVENIA.ResetServiceRecoveryOptions
{
    class SafeMemoryBuffer : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeMemoryBuffer() : base(true)
        {
        }

        public SafeMemoryBuffer(int cb) : base(true)
        {
            SetHandle(Marshal.AllocHGlobal(cb));
        }

        /// <summary>
        /// The object takes ownership of the given pointer, which must come from AllocHGlobal
        /// because release frees it with FreeHGlobal.
        /// </summary>
        public SafeMemoryBuffer(IntPtr handle) : base(true)
        {
            SetHandle(handle);
        }

        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        protected override bool ReleaseHandle()
        {
            Marshal.FreeHGlobal(handle);
            return true;
        }
    }
}
