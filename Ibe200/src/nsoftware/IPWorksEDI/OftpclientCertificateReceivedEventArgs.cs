/*
 * Passes a received certificate's file name and exchange type to a handler as read-only values,
 * filled through internal fields by code in the same assembly.
 */
using System;
namespace nsoftware.IPWorksEDI {
    using Ibe200.Database;

    public class OftpclientCertificateReceivedEventArgs : EventArgs {
        internal string Charset;
        internal string _CertificateFileName;
        internal int _CertificateExchangeType;
        public string CertificateFileName {
            get {
                return _CertificateFileName;
            }
        }
        public int CertificateExchangeType {
            get {
                return _CertificateExchangeType;
            }
        }
    }
}
