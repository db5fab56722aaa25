using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of a StartInterchange label.
    /// </summary>
    public class VdatranslatorStartInterchangeEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Tag of the StartInterchange label(e.g. 'ISA' for X12, 'UNB' for EDIFACT).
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
        /// The control number is kept as a string, so it can be compared exactly with the one on
        /// the end-of-interchange event.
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
        /// The fields stay at their null defaults until code in this assembly assigns them.
        /// </summary>
        public VdatranslatorStartInterchangeEventArgs() {}
    }
}
