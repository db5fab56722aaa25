using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of an EndInterchange label.
    /// </summary>
    public class VdatranslatorEndInterchangeEventArgs : EventArgs {
        /// <summary>
        /// Charset stays internal here too. No public member returns it.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Tag of the EndInterchange label(e.g. 'IEA' for X12, 'UNZ' for EDIFACT).
        /// </summary>
        internal string _Tag;
        public string Tag {
            get { return _Tag; }
        }

        /// <summary>
        /// Interchange Control Number.
        /// </summary>
        internal string _ControlNumber;
        /// <summary>
        /// ControlNumber is a string, not a number, so any leading zeros in the text survive and
        /// can be compared exactly.
        /// </summary>
        public string ControlNumber {
            get { return _ControlNumber; }
        }

        /// <summary>
        /// Raw content of the segment containing the label.
        /// </summary>
        internal string _FullSegment;
        public string FullSegment {
            get { return _FullSegment; }
        }

        /// <summary>
        /// The fields are filled in after construction, so nothing here checks that Tag,
        /// ControlNumber or FullSegment are non-null.
        /// </summary>
        public VdatranslatorEndInterchangeEventArgs() {}
    }
}
