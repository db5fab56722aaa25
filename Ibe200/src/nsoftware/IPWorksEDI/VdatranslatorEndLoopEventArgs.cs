using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// A loop in the translator has ended.
    /// </summary>
    public class VdatranslatorEndLoopEventArgs : EventArgs {
        /// <summary>
        /// This event carries no public data, only the internal Charset. A handler cannot learn
        /// which loop ended from these arguments.
        /// </summary>
        internal string Charset;

        public VdatranslatorEndLoopEventArgs() {}
    }
}
