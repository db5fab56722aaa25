/*
 * Passes a handler the details of an end response for a virtual file: its name and date, the
 * originator, destination and creator, the reason code and text, the file hash, the signature and
 * the direction. Code in the same assembly fills the internal fields. Every property is read-only
 * except FileHash, whose setter writes straight to its field, so a hash the handler assigns
 * replaces the one supplied. Charset stays internal with no property.
 */
using System;
namespace nsoftware.IPWorksEDI {
    using Ibe200.Database;

    public class OftpclientEndResponseEventArgs : EventArgs {
        internal string Charset;
        internal string _VirtualFileName;
        internal string _VirtualFileDate;
        internal string _Destination;
        internal string _Originator;
        internal string _Creator;
        internal int _ReasonCode;
        internal string _ReasonText;
        internal string _FileHash;
        internal string _Signature;
        internal int _Direction;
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
        public string Creator {
            get {
                return _Creator;
            }
        }
        public int ReasonCode {
            get {
                return _ReasonCode;
            }
        }
        public string ReasonText {
            get {
                return _ReasonText;
            }
        }
        /// <summary>
        /// This is the only writable member, and the setter stores the value as given, including
        /// null or an empty string.
        /// </summary>
        public string FileHash {
            get {
                return _FileHash;
            }
            set {
                _FileHash = value;
            }
        }
        public string Signature {
            get {
                return _Signature;
            }
        }
        public int Direction {
            get {
                return _Direction;
            }
        }
    }
}
