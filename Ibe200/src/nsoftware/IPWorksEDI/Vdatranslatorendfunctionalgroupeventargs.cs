using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of an EndFunctionalGroup label.
    /// </summary>
    public class VdatranslatorEndFunctionalGroupEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public accessor, so handlers never see it; only code in
        /// this assembly can read or set it.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Tag of the GroupEnd label(e.g. 'GE' for X12, 'UNE' for EDIFACT).
        /// </summary>
        internal string _Tag;
        /// <summary>
        /// The property is get-only and _Tag is internal, so a handler cannot change the value. If
        /// it is never assigned, it reads as null.
        /// </summary>
        public string Tag {
            get { return _Tag; }
        }

        /// <summary>
        /// Functional Group Control Number.
        /// </summary>
        internal string _ControlNumber;
        public string ControlNumber {
            get { return _ControlNumber; }
        }

        /// <summary>
        /// Referenced functional group 'count'.
        /// </summary>
        internal int _Count;
        /// <summary>
        /// Count is an int, so an unset value reads as 0. A handler cannot tell that apart from a
        /// real count of zero.
        /// </summary>
        public int Count {
            get { return _Count; }
        }

        /// <summary>
        /// Raw content of the segment containing the label.
        /// </summary>
        internal string _FullSegment;
        /// <summary>
        /// FullSegment holds the whole raw segment. A handler that needs other elements can parse
        /// it here without another event.
        /// </summary>
        public string FullSegment {
            get { return _FullSegment; }
        }

        /// <summary>
        /// The constructor leaves every field at its default, null for strings and 0 for ints,
        /// until code in this assembly assigns them.
        /// </summary>
        public VdatranslatorEndFunctionalGroupEventArgs() {}
    }
}
