using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// The details of a segment.
    /// </summary>
    public class VdatranslatorSegmentEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// The tag of the current segment.
        /// </summary>
        internal string _Tag;
        public string Tag {
            get { return _Tag; }
        }

        /// <summary>
        /// The name of the current segment.
        /// </summary>
        internal string _Name;
        public string Name {
            get { return _Name; }
        }

        /// <summary>
        /// The name of the current loop.
        /// </summary>
        internal string _LoopName;
        /// <summary>
        /// LoopName is kept apart from Name, so a handler can tell which loop the segment falls in.
        /// </summary>
        public string LoopName {
            get { return _LoopName; }
        }

        /// <summary>
        /// The full content of the current segment.
        /// </summary>
        internal string _FullSegment;
        public string FullSegment {
            get { return _FullSegment; }
        }

        /// <summary>
        /// Every string property stays null until assigned. A handler should allow for a null
        /// LoopName or Name.
        /// </summary>
        public VdatranslatorSegmentEventArgs() {}
    }
}
