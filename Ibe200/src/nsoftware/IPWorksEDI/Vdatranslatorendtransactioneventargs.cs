using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of an EndTransaction label.
    /// </summary>
    public class VdatranslatorEndTransactionEventArgs : EventArgs {
        /// <summary>
        /// The field is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Tag of the TransactionEnd label(e.g. 'SE' for X12, 'UNT' for EDIFACT).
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
        /// Referenced transaction 'count'.
        /// </summary>
        internal int _Count;
        /// <summary>
        /// An unset Count reads as 0, the default for int.
        /// </summary>
        public int Count {
            get { return _Count; }
        }

        /// <summary>
        /// Raw content of the segment containing the label.
        /// </summary>
        internal string _FullSegment;
        /// <summary>
        /// FullSegment is kept as raw text. The Tag, ControlNumber and Count properties do not
        /// change it.
        /// </summary>
        public string FullSegment {
            get { return _FullSegment; }
        }

        /// <summary>
        /// The constructor sets nothing. Every property keeps its default until code in this
        /// assembly assigns the backing fields.
        /// </summary>
        public VdatranslatorEndTransactionEventArgs() {}
    }
}
