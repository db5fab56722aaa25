/*
 * Read-only event data describing a recipient: issuer, serial number, subject key identifier and
 * encryption algorithm, all strings that code inside the assembly sets through internal fields.
 */
using System;

namespace nsoftware.IPWorksEDI {
  public class As4serverRecipientInfoEventArgs : EventArgs {
    internal string Charset;

    internal string _Issuer;
    internal string _SerialNumber;
    internal string _SubjectKeyIdentifier;
    internal string _EncryptionAlgorithm;

    public string Issuer {
      get { return _Issuer; }
    }

    public string SerialNumber {
      get { return _SerialNumber; }
    }

    public string SubjectKeyIdentifier {
      get { return _SubjectKeyIdentifier; }
    }

    public string EncryptionAlgorithm {
      get { return _EncryptionAlgorithm; }
    }

  }
}
