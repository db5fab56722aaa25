using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of master schema resolution request.
    /// </summary>
    public class VdatranslatorResolveSchemaEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// The value of the TransactionCode Label for the current segment.
        /// </summary>
        internal string _TransactionCode;
        /// <summary>
        /// Both properties are get-only, so a handler can read the lookup keys here but cannot
        /// return a schema through these arguments.
        /// </summary>
        public string TransactionCode {
            get { return _TransactionCode; }
        }

        /// <summary>
        /// The version string of the currently described standard.
        /// </summary>
        internal string _StandardVersion;
        public string StandardVersion {
            get { return _StandardVersion; }
        }

        /// <summary>
        /// TransactionCode and StandardVersion stay null until code in this assembly sets them.
        /// </summary>
        public VdatranslatorResolveSchemaEventArgs() {}
    }
}
