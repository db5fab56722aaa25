using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// A loop in the translator has started.
    /// </summary>
    public class VdatranslatorStartLoopEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Name of the loop that was started.
        /// </summary>
        internal string _Name;
        public string Name {
            get { return _Name; }
        }

        /// <summary>
        /// Name stays null until assigned. The end-loop arguments carry no name, so a handler has
        /// to keep its own record of open loops to pair them.
        /// </summary>
        public VdatranslatorStartLoopEventArgs() {}
    }
}
