using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// Information about errors during EDI processing.
    /// </summary>
    public class VdatranslatorErrorEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and no public member exposes it.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Error code
        /// </summary>
        internal int _ErrorCode;
        /// <summary>
        /// ErrorCode defaults to 0 if it is never assigned. This class gives 0 no separate meaning.
        /// </summary>
        public int ErrorCode {
            get { return _ErrorCode; }
        }

        /// <summary>
        /// Error description.
        /// </summary>
        internal string _Description;
        public string Description {
            get { return _Description; }
        }

        /// <summary>
        /// Description may be null if only ErrorCode was assigned.
        /// </summary>
        public VdatranslatorErrorEventArgs() {}
    }
}
