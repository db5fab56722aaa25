using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// Information about the result of the async operation.
    /// </summary>
    public class VdatranslatorAsyncCompletedEventArgs : EventArgs {

        /// <summary>
        /// Async execution error code (0 indicates success).
        /// </summary>
        internal int _ErrorCode;
        /// <summary>
        /// Per its own doc comment, 0 means the operation succeeded. Any other value means it
        /// failed, and Description may then explain why.
        /// </summary>
        public int ErrorCode {
            get { return _ErrorCode; }
        }

        /// <summary>
        /// Async execution error description.
        /// </summary>
        internal string _Description;
        public string Description {
            get { return _Description; }
        }

        /// <summary>
        /// ErrorCode starts at 0, so arguments that were never filled in look the same as a
        /// success.
        /// </summary>
        public VdatranslatorAsyncCompletedEventArgs() {}
    }
}
