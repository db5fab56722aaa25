using System;

namespace nsoftware.IPWorksEDI {
    /// <summary>
    /// Information about warnings during EDI processing.
    /// </summary>
    public class VdatranslatorWarningEventArgs : EventArgs {
        /// <summary>
        /// Charset is internal and has no public getter.
        /// </summary>
        internal string Charset;

        /// <summary>
        /// Warning code.
        /// </summary>
        internal int _WarnCode;
        public int WarnCode {
            get { return _WarnCode; }
        }

        /// <summary>
        /// Warning message.
        /// </summary>
        internal string _Message;
        public string Message {
            get { return _Message; }
        }

        /// <summary>
        /// Current segment number.
        /// </summary>
        internal int _SegmentNumber;
        /// <summary>
        /// SegmentNumber and ElementPosition are ints, so an unset value reads as 0.
        /// </summary>
        public int SegmentNumber {
            get { return _SegmentNumber; }
        }

        /// <summary>
        /// Current segment tag.
        /// </summary>
        internal string _SegmentTag;
        public string SegmentTag {
            get { return _SegmentTag; }
        }

        /// <summary>
        /// Transaction set level error code.
        /// </summary>
        internal string _TechnicalErrorCode;
        /// <summary>
        /// The three error codes are strings, one each for the transaction set, segment and element
        /// level. Any of them may be null when that level does not apply or was not assigned.
        /// </summary>
        public string TechnicalErrorCode {
            get { return _TechnicalErrorCode; }
        }

        /// <summary>
        /// Segment level error code.
        /// </summary>
        internal string _SegmentErrorCode;
        public string SegmentErrorCode {
            get { return _SegmentErrorCode; }
        }

        /// <summary>
        /// Element level error code.
        /// </summary>
        internal string _ElementErrorCode;
        public string ElementErrorCode {
            get { return _ElementErrorCode; }
        }

        /// <summary>
        /// Current element position.
        /// </summary>
        internal int _ElementPosition;
        /// <summary>
        /// ElementPosition defaults to 0 if it is never set.
        /// </summary>
        public int ElementPosition {
            get { return _ElementPosition; }
        }

        /// <summary>
        /// None of the fields are set here. Handlers should not assume that every one of them was
        /// filled.
        /// </summary>
        public VdatranslatorWarningEventArgs() {}
    }
}
