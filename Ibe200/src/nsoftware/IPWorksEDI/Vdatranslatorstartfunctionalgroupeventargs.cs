using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of a StartFunctionalGroup label.
    /// </summary>
    public class VdatranslatorStartFunctionalGroupEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Tag of the GroupStart label(e.g. 'GS' for X12, 'UNG' for EDIFACT).
        /// </summary>
        internal string _Tag;
        public string Tag {
            get { return _Tag; }
        }

        /// <summary>
        /// Functional Group Control Number.
        /// </summary>
        internal string _ControlNumber;
        /// <summary>
        /// The control number is kept as text, so it can be matched as-is against the one on the
        /// end-of-group event.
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
        /// This class has no Count, unlike the end-of-group arguments. Only Tag, ControlNumber and
        /// FullSegment are carried.
        /// </summary>
        public VdatranslatorStartFunctionalGroupEventArgs() {}
    }
}
