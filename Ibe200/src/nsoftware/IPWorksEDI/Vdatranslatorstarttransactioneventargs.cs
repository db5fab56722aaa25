using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of a StartTransaction label.
    /// </summary>
    public class VdatranslatorStartTransactionEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Tag of the TransactionStart label(e.g. 'ST' for X12, 'UNH' for EDIFACT).
        /// </summary>
        internal string _Tag;
        public string Tag {
            get { return _Tag; }
        }

        /// <summary>
        /// Transaction Control Number.
        /// </summary>
        internal string _ControlNumber;
        public string ControlNumber {
            get { return _ControlNumber; }
        }

        /// <summary>
        /// Transaction Set Identifier.
        /// </summary>
        internal string _Code;
        /// <summary>
        /// Code is kept apart from Tag. Tag holds the segment tag, while Code holds the transaction
        /// set identifier.
        /// </summary>
        public string Code {
            get { return _Code; }
        }

        /// <summary>
        /// Raw content of the segment containing the label.
        /// </summary>
        internal string _FullSegment;
        public string FullSegment {
            get { return _FullSegment; }
        }

        /// <summary>
        /// The constructor sets nothing. All strings start as null.
        /// </summary>
        public VdatranslatorStartTransactionEventArgs() {}
    }
}
