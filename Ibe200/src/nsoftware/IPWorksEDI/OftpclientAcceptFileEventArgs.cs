/*
 * Carries the details of one incoming virtual file to an event handler and lets the handler
 * answer. Code in the same assembly fills the internal fields. VirtualFileName, VirtualFileDate,
 * Destination and Originator only expose their fields. Accept, Filename, Overwrite, ErrorCode and
 * ErrorDescription also write straight back to their fields, so whatever the handler sets is what
 * that code reads after the handler returns. Charset has no public property.
 */
using System;
namespace nsoftware.IPWorksEDI {
    using Ibe200.Database;

    public class OftpclientAcceptFileEventArgs : EventArgs {
        internal string Charset;
        internal string _VirtualFileName;
        internal string _VirtualFileDate;
        internal string _Destination;
        internal string _Originator;
        internal bool _Accept;
        internal string _Filename;
        internal bool _Overwrite;
        internal int _ErrorCode;
        internal string _ErrorDescription;
        public string VirtualFileName {
            get {
                return _VirtualFileName;
            }
        }
        public string VirtualFileDate {
            get {
                return _VirtualFileDate;
            }
        }
        public string Destination {
            get {
                return _Destination;
            }
        }
        public string Originator {
            get {
                return _Originator;
            }
        }
        public bool Accept {
            get {
                return _Accept;
            }
            set {
                _Accept = value;
            }
        }
        public string Filename {
            get {
                return _Filename;
            }
            set {
                _Filename = value;
            }
        }
        public bool Overwrite {
            get {
                return _Overwrite;
            }
            set {
                _Overwrite = value;
            }
        }
        /// <summary>
        /// ErrorCode and ErrorDescription are stored independently, so setting one leaves the other
        /// as it was.
        /// </summary>
        public int ErrorCode {
            get {
                return _ErrorCode;
            }
            set {
                _ErrorCode = value;
            }
        }
        public string ErrorDescription {
            get {
                return _ErrorDescription;
            }
            set {
                _ErrorDescription = value;
            }
        }
    }
}
